// Stand-in for the Unity engine: Outline (a Shadow drawn on all four sides).
namespace UnityEngine.UI
{
    public class Outline : Shadow
    {
    }
}
