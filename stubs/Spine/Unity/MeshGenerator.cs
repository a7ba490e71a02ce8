// Stand-in for the Spine-Unity runtime: MeshGenerator, which builds the render mesh of a skeleton. Nothing is drawn,
// so it builds nothing; it exists as the type that MeshGeneratorBuffers (src/Spine) refers to.
namespace Spine.Unity
{
    public class MeshGenerator
    {
    }
}
