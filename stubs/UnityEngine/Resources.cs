// Stand-in for the Unity engine: Resources (assets by path). Text assets are read from Resources/<path>.<ext> beside the
// binaries; art and scene content (sprites, textures, audio, materials, fonts, Spine data, prefabs) is not shipped, so those
// loads give blank placeholders named after the path: a GameObject load a blank asset GameObject, a component-typed load a
// blank asset GameObject with that component. Repeated loads of one path give the same asset, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".json", ".csv", ".bytes", ".xml", ".html", ".htm", ".yaml", ".fnt" };

        private static readonly object sync = new object();
        private static readonly Dictionary<string, Dictionary<Type, Object>> loaded = new Dictionary<string, Dictionary<Type, Object>>();

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        // Without a type the asset kind is unknown: an asset already loaded at the path, else a text asset, else null.
        public static Object Load(string path)
        {
            lock (sync)
            {
                Dictionary<Type, Object> byType;
                if (loaded.TryGetValue(path, out byType))
                {
                    foreach (Object asset in byType.Values)
                    {
                        if (asset != null)
                        {
                            return asset;
                        }
                    }
                }
            }
            return Load(path, typeof(TextAsset));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null || systemTypeInstance == null)
            {
                return null;
            }
            if (systemTypeInstance == typeof(Object))
            {
                return Load(path);
            }
            lock (sync)
            {
                Dictionary<Type, Object> byType;
                if (!loaded.TryGetValue(path, out byType))
                {
                    byType = new Dictionary<Type, Object>();
                    loaded[path] = byType;
                }
                Object asset;
                if (byType.TryGetValue(systemTypeInstance, out asset) && asset != null)
                {
                    return asset;
                }
                asset = Create(path, systemTypeInstance);
                if (asset != null)
                {
                    byType[systemTypeInstance] = asset;
                }
                return asset;
            }
        }

        // Every loaded object of the type: scene objects (inactive ones too), assets and other loaded objects.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return FrameLoop.AllObjects(true).OfType<T>().Where(o => !o.isDestroyed).Distinct().ToArray();
        }

        private static Object Create(string path, Type type)
        {
            string name = AssetName(path);
            if (typeof(TextAsset).IsAssignableFrom(type))
            {
                string file = FindTextFile(path);
                if (file == null)
                {
                    return null;
                }
                TextAsset text = new TextAsset(File.ReadAllBytes(file));
                text.name = name;
                return text;
            }
            if (type == typeof(GameObject))
            {
                return GameObject.CreateAsset(name);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract)
                {
                    return null;
                }
                GameObject holder = GameObject.CreateAsset(name);
                return holder.AddComponent(type);
            }
            if (type.IsAbstract || type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
            {
                return null;
            }
            Object placeholder = (Object)Activator.CreateInstance(type, true);
            placeholder.name = name;
            return placeholder;
        }

        private static string FindTextFile(string path)
        {
            string root = Path.Combine(AppContext.BaseDirectory, "Resources");
            string basePath = Path.Combine(root, path.Replace('\\', '/').TrimStart('/'));
            foreach (string extension in TextExtensions)
            {
                string candidate = basePath + extension;
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
            return null;
        }

        private static string AssetName(string path)
        {
            string trimmed = path.Replace('\\', '/').TrimEnd('/');
            int slash = trimmed.LastIndexOf('/');
            return slash >= 0 ? trimmed.Substring(slash + 1) : trimmed;
        }
    }
}
