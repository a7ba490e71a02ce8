// Stand-in for the Unity engine: Physics (ray casts against the enabled colliders of active objects, by their bounds).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        // Every collider on a layer in layerMask that the ray enters within maxDistance, nearest first.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                float distance;
                Vector3 normal;
                if (Enter(ray, collider.bounds, out distance, out normal) && distance <= maxDistance)
                {
                    hits.Add(new RaycastHit(collider, ray.GetPoint(distance), normal, distance));
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // Slab test: where the ray enters the box (0 if it starts inside) and the normal of the face it enters by.
        private static bool Enter(Ray ray, Bounds box, out float distance, out Vector3 normal)
        {
            float tMin = 0f;
            float tMax = float.MaxValue;
            normal = -ray.direction;
            Vector3 min = box.min;
            Vector3 max = box.max;
            for (int axis = 0; axis < 3; axis++)
            {
                float origin = ray.origin[axis];
                float direction = ray.direction[axis];
                if (Math.Abs(direction) < 1e-8f)
                {
                    if (origin < min[axis] || origin > max[axis])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (min[axis] - origin) / direction;
                float t2 = (max[axis] - origin) / direction;
                float sign = -1f;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                    sign = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    normal = Vector3.zero;
                    normal[axis] = sign;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    distance = 0f;
                    return false;
                }
            }
            distance = tMin;
            return true;
        }
    }
}
