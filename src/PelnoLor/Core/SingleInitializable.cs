/*
 * Base of the plain singletons that GameController initialises once (NamesContainer, NPCController,
 * SceneInitialisationController, the raw data containers). Initialize runs TryToInitialize once the
 * object can be initialised and until it has succeeded: a run that returns marks the object as
 * initialised, a run that throws is logged and leaves it uninitialised, so a later call tries again.
 */
using UnityEngine;

namespace PelnoLor.Core
{
    public abstract class SingleInitializable : IInitializable
    {
        private bool initialisationEnabled;

        public bool IsInitialized { get; protected set; }

        /// <summary>
        /// By default an object can be initialised once EnableInitialisation was called.
        /// </summary>
        public virtual bool CanBeInitialized
        {
            get { return initialisationEnabled; }
        }

        public virtual void EnableInitialisation()
        {
            initialisationEnabled = true;
        }

        public void Initialize()
        {
            if (IsInitialized || !CanBeInitialized)
            {
                return;
            }

            try
            {
                TryToInitialize();
                IsInitialized = true;
            }
            catch (System.Exception e)
            {
                IsInitialized = false;
                Debug.LogError("Unable to initialize " + this + "! " + e);
            }
        }

        protected abstract void TryToInitialize();

        /// <summary>
        /// Instantiates a copy of a prefab, for subclasses that create scene objects.
        /// </summary>
        protected static T Instantiate<T>(T original) where T : UnityEngine.Object
        {
            return UnityEngine.Object.Instantiate(original);
        }
    }
}
