// Stand-in for the Unity engine: MeshFilter, the component holding an object's mesh.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;

        // As in Unity, reading the mesh of an empty filter gives it a new empty mesh.
        public Mesh mesh
        {
            get
            {
                if ((object)m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                    m_Mesh.name = name + " Instance";
                }
                return m_Mesh;
            }
            set { m_Mesh = value; }
        }

        // The mesh itself, no copy made (empty filters give null).
        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }
    }
}
