// Stand-in for the Unity engine: RemoteSettings (key/value settings served by the Unity Analytics service). No service
// is called: the values are those the host set with the stand-in's own Set method (none by default, so every Get
// answers its default). ForceUpdate "fetches" them and raises Updated in the next frame, as the service answers later.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static event UpdatedEventHandler Updated;

        public static bool GetBool(string key)
        {
            string value;
            bool result;
            return values.TryGetValue(key, out value) && bool.TryParse(value, out result) && result;
        }

        public static string GetString(string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : string.Empty;
        }

        public static void ForceUpdate()
        {
            Debug.Log("RemoteSettings.ForceUpdate");
            GameObject runner = new GameObject("RemoteSettingsUpdate");
            Object.DontDestroyOnLoad(runner);
            runner.AddComponent<UpdateRunner>();
        }

        private static void RaiseUpdated()
        {
            if (Updated != null)
            {
                Updated();
            }
        }

        // Raises Updated in its first Update, then goes away.
        private sealed class UpdateRunner : MonoBehaviour
        {
            private void Update()
            {
                Destroy(gameObject);
                RaiseUpdated();
            }
        }
    }
}
