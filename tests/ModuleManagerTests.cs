/*
 * Checks ModuleManager's lifecycle with two counting modules: a plain class registered under the
 * ICounterModule interface and a MonoBehaviour registered by its own type. Registering calls
 * OnRegister once, and GetModule returns the instance by its registration type. Unregistering
 * calls Dispose and clears the lookup, and registering a type already held keeps the first
 * instance. Each test unregisters what it registered, so the static manager starts empty for the
 * next one.
 */
using Alvario.Modules.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public interface ICounterModule : IModule
    {
        int Registered { get; }
        int Disposed { get; }
    }

    public class CounterModule : ICounterModule
    {
        /// <summary>
        /// Incremented by OnRegister and Dispose, so the tests can see how often the manager called
        /// each.
        /// </summary>
        public int Registered { get; private set; }
        public int Disposed { get; private set; }
        public void OnRegister() { Registered++; }
        public void OnGameInitialized() { }
        public void Dispose() { Disposed++; }
    }

    public class SceneCounterModule : MonoBehaviour, IModule
    {
        public int Registered;
        public void OnRegister() { Registered++; }
        public void OnGameInitialized() { }
        public void Dispose() { }
    }

    [Collection("Engine")]
    public class ModuleManagerTests
    {
        [Fact]
        public void RegistersGetsAndUnregistersAModule()
        {
            var module = new CounterModule();
            Assert.Same(module, ModuleManager.RegisterModule<ICounterModule>(module));
            Assert.Same(module, ModuleManager.GetModule<ICounterModule>());
            Assert.Equal(1, module.Registered);

            ModuleManager.UnregisterModule<ICounterModule>();

            Assert.Null(ModuleManager.GetModule<ICounterModule>());
            Assert.Equal(1, module.Disposed);
        }

        [Fact]
        public void ASecondModuleOfTheSameTypeIsNotRegistered()
        {
            var first = ModuleManager.RegisterModule<ICounterModule>(new CounterModule());
            var second = new CounterModule();

            // Ignored while the first module is registered, so second never gets OnRegister.
            ModuleManager.RegisterModule<ICounterModule>(second);

            Assert.Same(first, ModuleManager.GetModule<ICounterModule>());
            Assert.Equal(0, second.Registered);
            ModuleManager.UnregisterModule<ICounterModule>();
        }

        [Fact]
        public void RegisteringABehaviourTypeAddsItToTheModulesObject()
        {
            // With no instance passed, the manager creates the component on a GameObject named
            // MODULES. Registering again returns that same component.
            var module = ModuleManager.RegisterModule<SceneCounterModule>();

            Assert.Same(module, GameObject.Find("MODULES").GetComponent<SceneCounterModule>());
            Assert.Same(module, ModuleManager.RegisterModule<SceneCounterModule>());
            Assert.Equal(1, module.Registered);
            ModuleManager.UnregisterModule<SceneCounterModule>();
            Object.DestroyImmediate(module);
        }
    }
}
