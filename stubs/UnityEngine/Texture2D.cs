// Stand-in for the Unity engine: Texture2D, a 2D image of a given size (no pixels are kept, nothing is drawn).
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
