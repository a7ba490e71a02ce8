// Stand-in for the Unity engine: Texture2D, a 2D image of a given size (no pixels are kept, nothing is drawn).
namespace UnityEngine
{
}
