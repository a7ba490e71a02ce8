// Stand-in for the Unity engine: Screen (the game window's size in pixels). Settings from environment variables:
//   GAME_SCREEN_WIDTH, GAME_SCREEN_HEIGHT   the display (currentResolution) and the window's starting size (default 1920x1080)
// SetResolution changes the window size (Screen.width/height); the display stays as it is.
using System;

namespace UnityEngine
{
    public static class Screen
    {
        private static int windowWidth;
        private static int windowHeight;
        private static bool windowSet;

        public static int width
        {
            get { return windowSet ? windowWidth : currentResolution.width; }
        }

        public static int height
        {
            get { return windowSet ? windowHeight : currentResolution.height; }
        }

        public static Resolution currentResolution
        {
            get
            {
                Resolution resolution = new Resolution();
                resolution.width = Setting("GAME_SCREEN_WIDTH", 1920);
                resolution.height = Setting("GAME_SCREEN_HEIGHT", 1080);
                resolution.refreshRate = 60;
                return resolution;
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            windowWidth = width;
            windowHeight = height;
            windowSet = true;
            Debug.Log("Screen.SetResolution: " + width + "x" + height + (fullscreen ? " fullscreen" : " windowed"));
        }

        private static int Setting(string name, int fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            int result;
            if (!string.IsNullOrEmpty(value) && int.TryParse(value.Trim(), out result) && result > 0)
            {
                return result;
            }
            return fallback;
        }
    }
}
