// Stand-in for the Unity engine: QualitySettings (render quality options; held, nothing is drawn).
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
