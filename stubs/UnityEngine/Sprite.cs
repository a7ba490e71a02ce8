// Stand-in for the Unity engine: Sprite, a rectangle of a texture (its size in pixels is what the code reads).
// A blank placeholder sprite (Resources) has an empty rectangle and no texture.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Rect rect { get; private set; }
    }
}
