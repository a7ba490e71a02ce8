// Stand-in for the Unity engine: PlayerPrefs (key/value preferences), kept in
// PlayerPrefs.json under Application.persistentDataPath: loaded on first use, written on every set and on Save.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";

        private class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        private static readonly object sync = new object();
        private static Store store;
        private static string loadedFrom;

        public static void SetInt(string key, int value)
        {
            lock (sync)
            {
                Store s = Current();
                RemoveKey(s, key);
                s.ints[key] = value;
                // Unity keeps set values in memory and writes them to disk only on Save or when
                // the application quits, while this stub rewrites the whole file on every change.
                Write(s);
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (sync)
            {
                int value;
                return Current().ints.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static void SetString(string key, string value)
        {
            lock (sync)
            {
                Store s = Current();
                RemoveKey(s, key);
                s.strings[key] = value ?? string.Empty;
                Write(s);
            }
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (sync)
            {
                string value;
                return Current().strings.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static bool HasKey(string key)
        {
            lock (sync)
            {
                Store s = Current();
                return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (sync)
            {
                Store s = Current();
                RemoveKey(s, key);
                Write(s);
            }
        }

        public static void DeleteAll()
        {
            lock (sync)
            {
                Store s = Current();
                s.ints.Clear();
                s.floats.Clear();
                s.strings.Clear();
                Write(s);
            }
        }

        public static void Save()
        {
            lock (sync)
            {
                Write(Current());
            }
        }

        private static void RemoveKey(Store s, string key)
        {
            s.ints.Remove(key);
            s.floats.Remove(key);
            s.strings.Remove(key);
        }

        // The store belongs to the current persistentDataPath; when that setting changes, the other file is used.
        private static Store Current()
        {
            // Unity keeps preferences in a platform store, such as the Windows registry, rather
            // than in a file under persistentDataPath, so this location is the stub's own.
            string file = Path.Combine(Application.persistentDataPath, FileName);
            if (store == null || loadedFrom != file)
            {
                store = Load(file);
                loadedFrom = file;
            }
            return store;
        }

        private static Store Load(string file)
        {
            if (!File.Exists(file))
            {
                return new Store();
            }
            try
            {
                Store loaded = JsonConvert.DeserializeObject<Store>(File.ReadAllText(file));
                if (loaded == null)
                {
                    return new Store();
                }
                loaded.ints = loaded.ints ?? new Dictionary<string, int>();
                loaded.floats = loaded.floats ?? new Dictionary<string, float>();
                loaded.strings = loaded.strings ?? new Dictionary<string, string>();
                return loaded;
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + file + ": " + e.Message);
                return new Store();
            }
        }

        private static void Write(Store s)
        {
            string file = loadedFrom;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            string temp = file + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(s, Formatting.Indented));
            File.Move(temp, file, true);
        }
    }
}
