// Stand-in for the Unity engine: BoxCollider, a box collider given by center and size in the object's local space.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;

        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds GetWorldBounds()
        {
            return LocalToWorldBounds(center, size);
        }
    }
}
