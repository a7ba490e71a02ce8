// Stand-in for the Unity engine: Collider, the shape that physics ray casts hit (Physics.RaycastAll tests its bounds).
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // The world-space box around the collider.
        public Bounds bounds
        {
            get { return GetWorldBounds(); }
        }

        internal virtual Bounds GetWorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        // The world-space box around a local box of this object (all eight corners transformed).
        internal Bounds LocalToWorldBounds(Vector3 center, Vector3 size)
        {
            Vector3 extents = size * 0.5f;
            Bounds result = new Bounds(transform.TransformPoint(center - extents), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                Vector3 corner = new Vector3(
                    (i & 1) == 0 ? -extents.x : extents.x,
                    (i & 2) == 0 ? -extents.y : extents.y,
                    (i & 4) == 0 ? -extents.z : extents.z);
                result.Encapsulate(transform.TransformPoint(center + corner));
            }
            return result;
        }
    }
}
