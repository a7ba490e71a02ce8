// Stand-in for the Unity engine: MeshRenderer, the renderer of a MeshFilter's mesh. Nothing is drawn.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
