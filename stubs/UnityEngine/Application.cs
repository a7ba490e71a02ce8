// Stand-in for the Unity engine: Application (platform, language, data folder, URL opening, quitting).
// Settings come from environment variables, read on each access:
//   GAME_DATA_PATH      persistentDataPath (default: <temp>/hospital-game)
//   GAME_PLATFORM       a RuntimePlatform name (default: WindowsPlayer)
//   GAME_LANGUAGE       a SystemLanguage name (default: English)
//   GAME_REACHABILITY   a NetworkReachability name (default: ReachableViaLocalAreaNetwork)
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Every message logged through Debug, as Unity passes it on.</summary>
        public static event LogCallback logMessageReceived;

        private static string createdPath;

        static Application()
        {
            Debug.MessageLogged += (condition, stackTrace, type) =>
            {
                LogCallback handler = logMessageReceived;
                if (handler != null)
                {
                    handler(condition, stackTrace, type);
                }
            };
        }

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetTempPath(), "hospital-game");
                }
                path = Path.GetFullPath(path);
                // Unlike Unity, the folder is created on first read and again if it has been
                // deleted since.
                if (path != createdPath || !Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                    createdPath = path;
                }
                return path;
            }
        }

        public static RuntimePlatform platform
        {
            get { return Setting("GAME_PLATFORM", RuntimePlatform.WindowsPlayer); }
        }

        public static SystemLanguage systemLanguage
        {
            get { return Setting("GAME_LANGUAGE", SystemLanguage.English); }
        }

        public static NetworkReachability internetReachability
        {
            get { return Setting("GAME_REACHABILITY", NetworkReachability.ReachableViaLocalAreaNetwork); }
        }

        public static bool isMobilePlatform
        {
            get
            {
                RuntimePlatform p = platform;
                return p == RuntimePlatform.Android || p == RuntimePlatform.IPhonePlayer;
            }
        }

        public static bool isEditor
        {
            // Always false here, so code takes its player paths; Unity returns true when running
            // inside the editor.
            get { return false; }
        }

        public static string version
        {
            // Fixed in this stub; Unity returns the version set in the project's player settings.
            get { return "1.0.0"; }
        }

        public static string unityVersion
        {
            get { return "2017.4.0f1"; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            // This only logs the address; Unity opens it in the browser or whichever app handles
            // it.
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            FrameLoop.Quit();
        }

        private static T Setting<T>(string name, T fallback) where T : struct
        {
            string value = Environment.GetEnvironmentVariable(name);
            T result;
            if (!string.IsNullOrEmpty(value) && Enum.TryParse(value.Trim(), true, out result))
            {
                return result;
            }
            return fallback;
        }
    }
}
