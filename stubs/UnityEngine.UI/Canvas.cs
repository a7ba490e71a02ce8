// Stand-in for the Unity engine: Canvas (root of a UI tree and how it is rendered; nothing is drawn) and RenderMode.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        /// <summary>
        /// Unity brings every canvas layout up to date here; the stand-in lays nothing out.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }
}
