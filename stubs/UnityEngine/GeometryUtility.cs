// Stand-in for the Unity engine: GeometryUtility (a camera's view frustum as planes; box-against-frustum test).
namespace UnityEngine
{
    /// <summary>
    /// Unity builds frustum planes from the camera's projection and world-to-camera matrices and
    /// also offers matrix and output-array overloads. This stub has only the Camera overload. It
    /// builds the planes from the eight viewport corners at the near and far clip distances, then
    /// flips each plane so a point in the middle of the frustum is on its positive side.
    /// </summary>
    public static class GeometryUtility
    {
        // The six planes in Unity's order (left, right, bottom, top, near, far), normals pointing into the frustum.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            float near = camera.nearClipPlane;
            float far = camera.farClipPlane;
            Vector3 nbl = camera.ViewportToWorldPoint(new Vector3(0f, 0f, near));
            Vector3 ntl = camera.ViewportToWorldPoint(new Vector3(0f, 1f, near));
            Vector3 ntr = camera.ViewportToWorldPoint(new Vector3(1f, 1f, near));
            Vector3 nbr = camera.ViewportToWorldPoint(new Vector3(1f, 0f, near));
            Vector3 fbl = camera.ViewportToWorldPoint(new Vector3(0f, 0f, far));
            Vector3 ftl = camera.ViewportToWorldPoint(new Vector3(0f, 1f, far));
            Vector3 ftr = camera.ViewportToWorldPoint(new Vector3(1f, 1f, far));
            Vector3 fbr = camera.ViewportToWorldPoint(new Vector3(1f, 0f, far));
            Vector3 inside = camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, (near + far) * 0.5f));
            return new Plane[]
            {
                Inward(new Plane(nbl, ntl, fbl), inside),
                Inward(new Plane(nbr, fbr, ntr), inside),
                Inward(new Plane(nbl, fbl, nbr), inside),
                Inward(new Plane(ntl, ntr, ftl), inside),
                Inward(new Plane(nbl, nbr, ntl), inside),
                Inward(new Plane(fbl, ftl, fbr), inside)
            };
        }

        // False when the box lies wholly behind one of the planes.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal;
                Vector3 farthest = new Vector3(n.x >= 0f ? max.x : min.x, n.y >= 0f ? max.y : min.y, n.z >= 0f ? max.z : min.z);
                if (plane.GetDistanceToPoint(farthest) < 0f)
                {
                    return false;
                }
            }
            return true;
        }

        private static Plane Inward(Plane plane, Vector3 inside)
        {
            return plane.GetDistanceToPoint(inside) < 0f ? new Plane(-plane.normal, -plane.distance) : plane;
        }
    }
}
