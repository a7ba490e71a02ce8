// Stand-in for the Unity engine: AudioClip, a sound of a given length (no samples are kept; nothing is heard).
// A blank placeholder clip (Resources) has length 0.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        private int samples;
        private int frequency;

        // Seconds.
        public float length
        {
            get { return frequency == 0 ? 0f : (float)samples / frequency; }
        }
    }
}
