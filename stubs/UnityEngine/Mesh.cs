// Stand-in for the Unity engine: Mesh (vertices; its bounds follow the vertices). Nothing is drawn.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];

        public Mesh()
        {
        }

        // Setting the vertices recalculates the bounds, as Unity does when vertices are assigned.
        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds result = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 vertex in m_Vertices)
            {
                result.Encapsulate(vertex);
            }
            bounds = result;
        }
    }
}
