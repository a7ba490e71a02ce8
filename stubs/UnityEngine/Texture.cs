// Stand-in for the Unity engine: Texture (an image's size; no pixels are kept, nothing is drawn).
namespace UnityEngine
{
}
