// Stand-in for the Unity engine: Font (a text font asset, known by name; nothing is drawn).
namespace UnityEngine
{
    public class Font : Object
    {
    }
}
