// Stand-in for the Unity engine: RaycastHit (one hit of a physics ray cast; filled by Physics).
namespace UnityEngine
{
    public struct RaycastHit
    {
        public RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }
}
