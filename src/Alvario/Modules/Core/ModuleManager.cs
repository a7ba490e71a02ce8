using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Alvario.Modules.Core
{
    public static class ModuleManager
    {
        private static readonly Dictionary<Type, IModule> Modules = new Dictionary<Type, IModule>();

        /// <summary>
        /// Registers a module
        /// </summary>
        /// <typeparam name="T">The type of the module.</typeparam>
        /// <param name="module">The instance of the module.</param>
        /// <returns>The instance of the given module.</returns>
        public static T RegisterModule<T>(T module) where T : IModule
        {
            if (Modules.TryGetValue(typeof(T), out IModule registered))
            {
                Debug.LogWarning("[Modules] - Module " + typeof(T).Name + " already registered!");
                return (T)registered;
            }

            try
            {
                Modules.Add(typeof(T), module);
                module.OnRegister();
            }
            catch (Exception e)
            {
                Debug.LogWarning("Module cannot be registered! " + e);
            }

            return module;
        }

        /// <summary>
        /// Registers a module from a given type -> uses the activator to create/find the instance.
        /// </summary>
        /// <typeparam name="T">The type of the module.</typeparam>
        /// <returns>The instance of the given module.</returns>
        public static T RegisterModule<T>() where T : IModule
        {
            var type = typeof(T);
            if (Modules.ContainsKey(type))
            {
                Debug.LogWarning("[Modules] - Module " + type.Name + " already registered!");
                return (T)Modules[type];
            }

            if (type.IsSubclassOf(typeof(MonoBehaviour)))
            {
                var inScene = UnityEngine.Object.FindObjectOfType(type);
                if (inScene != null)
                {
                    var monoModule = ((MonoBehaviour)inScene).GetComponent<T>();
                    Modules.Add(typeof(T), monoModule);
                    monoModule.OnRegister();
                    return monoModule;
                }

                var activeScene = SceneManager.GetActiveScene();
                var moduleRoot = activeScene.isLoaded ? activeScene.GetRootGameObjects().FirstOrDefault(g => g.name == "MODULES") : GameObject.Find("MODULES");
                if (moduleRoot == null)
                {
                    moduleRoot = new GameObject("MODULES");
                }

                var fromActivator = (IModule)moduleRoot.AddComponent(type);
                Modules.Add(typeof(T), fromActivator);
                fromActivator.OnRegister();
                return (T)fromActivator;
            }
            else
            {
                var fromActivator = Activator.CreateInstance<T>();
                Modules.Add(typeof(T), fromActivator);
                fromActivator.OnRegister();
                return fromActivator;
            }
        }

        /// <summary>
        /// Get a module of a given type.
        /// </summary>
        /// <typeparam name="T">The type to look for in the current module list.</typeparam>
        /// <returns>The module instance of the given type</returns>
        public static T GetModule<T>() where T : IModule
        {
            try
            {
                Modules.TryGetValue(typeof(T), out IModule module);
                return (T)module;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unregisters a module from a given type. Calls the dispose method of the module.
        /// </summary>
        /// <typeparam name="T">The type to unregister.</typeparam>
        public static void UnregisterModule<T>() where T : IModule
        {
            if (Modules.TryGetValue(typeof(T), out IModule module))
            {
                module.Dispose();
                Modules.Remove(typeof(T));
            }
        }

        /// <summary>
        /// Unregisters all modules and calls the dispose method on all modules.
        /// </summary>
        public static void UnregisterAllModules()
        {
            Type[] keys = Modules.Keys.ToArray();
            for (int i = keys.Length - 1; i >= 0; i--)
            {
                Modules[keys[i]].Dispose();
                Modules.Remove(keys[i]);
            }
            Modules.Clear();
        }

        public static void OnFinishLoading()
        {
            foreach (KeyValuePair<Type, IModule> module in Modules)
            {
                module.Value.OnGameInitialized();
            }
        }
    }
}
