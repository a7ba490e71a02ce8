// Stand-in for the Spine runtime: AtlasPage, one texture page of an atlas (only the type that TextureLoader names).
namespace Spine
{
    public class AtlasPage
    {
    }
}
