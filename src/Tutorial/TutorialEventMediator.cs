using System;
using System.Collections.Generic;
using System.Linq;
using PelnoLor.Hospital.UI;
using PelnoLor.UI;
using NonPlayerCharacter;
using UnityEngine;

namespace Tutorial
{
    /// <summary>
    /// This component wraps a triggered event to a common void callback routine
    /// providing useful common data of the triggered event.
    /// <para>
    /// Use this class to trigger method(s) if certain events occur (such as OnMouseOver or OnNPCSpawn). Unlike TutorialAnchor, this class does not trigger methods which live in scripts you have to write.
    /// This is usefull to trigger hand interactions or other configuration inside the GameObjects hierarchy.
    /// </para>
    /// <para>
    /// You can not create new instances using this class's constructor.
    /// Especially, attaching this class to Unity's debugger, 
    /// betraying a singleton pattern like this is mandatory
    /// because Unity only supports creating components via AddComponent.
    /// </para>
    /// <para>To create this component correctly you can:
    /// <list type="bullet">
    /// <item>Use the <see cref="TutorialEventMediator.CreateOn(GameObject)"/>
    /// or <see cref="TutorialEventMediator.CreateOn(Component)"/> method to set up
    /// a new instance properly.
    /// </item>
    /// <item>
    /// Attach the TutorialAnchorObject Prefab to a GameObject which supports static non-generic events via Unity's inspector.
    /// </item>
    /// </list>
    /// </para>
    /// </summary>
    internal class TutorialEventMediator : MonoBehaviour
    {
        #region Arg Subclass

        class TutorialAnchorArgs : EventArgs
        {
            private object[] values;

            /// <summary>
            /// Initialises a new instance of a TutorialAnchor.Args class
            /// that wraps the passed anchor and its generic values
            /// for a common callback.
            /// </summary>
            /// <param name="values">The generic values passed by a triggered event.</param>
            public TutorialAnchorArgs(object[] values)
            {
                this.values = values;
            }

            /// <summary>
            /// Retrieves the value of given generic type.
            /// This does not create a unique mapping against the given types:
            /// If the underlaying context contains multiple values of the same type,
            /// the first value is received.
            /// </summary>
            /// <typeparam name="T">The type of the value to receive.</typeparam>
            /// <returns>The first value of the type supplied.</returns>
            public T GetValue<T>()
            {
                return values.OfType<T>().FirstOrDefault();
            }

            /// <summary>
            /// Returns the underlaying values of the given type.
            /// </summary>
            /// <typeparam name="T">The type of the values to be retrieved.</typeparam>
            /// <returns>An array of values of given type.</returns>
            public T[] GetValues<T>()
            {
                return values.OfType<T>().ToArray();
            }

            /// <summary>
            /// Invokes all Action values inside the encapsulated value of type T.
            /// Use this method to invoke EVENTS which live in methods
            /// of the parent class TutorialAnchor if you passed the methods
            /// with TutorialAnchor.AddValue(T value).
            /// </summary>
            public void InvokeAll()
            {
                foreach (Action action in GetValues<Action>())
                {
                    action.Invoke();
                }
            }

            /// <summary>
            /// Invokes all Action values inside the encapsulated value of type
            /// T with the parameter of the given type.
            /// Use this method to invoke EVENTS which live in methods
            /// of the parent class TutorialAnchor if you passed the methods
            /// with TutorialAnchor.AddValue(T value).
            /// </summary>
            /// <typeparam name="T"></typeparam>
            /// <param name="t"></param>
            public void InvokeAll<T>(T t)
            {
                foreach (Action<T> action in GetValues<Action<T>>())
                {
                    action.Invoke(t);
                }
            }

            /// <summary>
            /// Invokes all Action values inside the encapsulated value of type
            /// T with the parameters of the given types.
            /// Use this method to invoke EVENTS which live in methods
            /// of the parent class TutorialAnchor if you passed the methods
            /// with TutorialAnchor.AddValue(T value).
            /// </summary>
            /// <typeparam name="T1"></typeparam>
            /// <typeparam name="T2"></typeparam>
            /// <param name="t1"></param>
            /// <param name="t2"></param>
            public void InvokeAll<T1, T2>(T1 t1, T2 t2)
            {
                foreach (Action<T1, T2> action in GetValues<Action<T1, T2>>())
                {
                    action.Invoke(t1, t2);
                }
            }

            /// <summary>
            /// Invokes all Action values inside the encapsulated value of type
            /// T with the parameters of the given types.
            /// Use this method to invoke EVENTS which live in methods
            /// of the parent class TutorialAnchor if you passed the methods
            /// with TutorialAnchor.AddValue(T value).
            /// </summary>
            /// <typeparam name="T1"></typeparam>
            /// <typeparam name="T2"></typeparam>
            /// <typeparam name="T3"></typeparam>
            /// <param name="t1"></param>
            /// <param name="t2"></param>
            /// <param name="t3"></param>
            public void InvokeAll<T1, T2, T3>(T1 t1, T2 t2, T3 t3)
            {
                foreach (Action<T1, T2, T3> action in GetValues<Action<T1, T2, T3>>())
                {
                    action.Invoke(t1, t2, t3);
                }
            }

            /// <summary>
            /// Invokes all Action values inside the encapsulated value of type
            /// T with the parameters of the given types.
            /// Use this method to invoke EVENTS which live in methods
            /// of the parent class TutorialAnchor if you passed the methods
            /// with TutorialAnchor.AddValue(T value).
            /// </summary>
            /// <typeparam name="T1"></typeparam>
            /// <typeparam name="T2"></typeparam>
            /// <typeparam name="T3"></typeparam>
            /// <typeparam name="T4"></typeparam>
            /// <param name="t1"></param>
            /// <param name="t2"></param>
            /// <param name="t3"></param>
            /// <param name="t4"></param>
            public void InvokeAll<T1, T2, T3, T4>(T1 t1, T2 t2, T3 t3, T4 t4)
            {
                foreach (Action<T1, T2, T3, T4> action in GetValues<Action<T1, T2, T3, T4>>())
                {
                    action.Invoke(t1, t2, t3, t4);
                }
            }
        }

        #endregion

        #region Exception Subclass

        class TutorialAnchorException : Exception
        {
            public TutorialAnchorException(string message) : base(message) { }
        }

        #endregion

        #region Fields

        private readonly List<object> tutorialArgumentValues = new List<object>();

        #endregion

        #region Constructors

        /// <summary>
        /// This constructor is private because this class is designed as a Component. 
        /// A component cannot be created using the new keyword 
        /// but has to be created using the static method AddComponent(T t). 
        /// As a developer you can use TutorialAnchor.CreateOn(GameObject g), 
        /// to create a new TutorialAnchor on a GameObject.
        /// </summary>
        private TutorialEventMediator()
        {
        }

        #endregion

        #region Unity Methods

        /// <summary>
        /// Registers this component on the events it listens to.
        /// </summary>
        private void Awake()
        {
            this.EnableEventListening(true);
        }
        
        /// <summary>
        /// Handles the destruction of this component on registered events, such as scene restarts.
        /// </summary>
        private void OnDestroy()
        {
            EnableEventListening(false);
        }

        #endregion

        #region Listening

        private void EnableEventListening(bool enabled)
        {
            if(enabled)
            {
                Controller.Instance.Ended += OnTutorialEnded;
                NonPlayerCharacter.NPC.Created += Invoke;
                NonPlayerCharacter.NPC.PathEnded += Invoke;
                PinFactory.Created += Invoke;
                MedicineItem.Renamed += Invoke;
            }
            else
            {
                Controller.Instance.Ended -= OnTutorialEnded;
                NonPlayerCharacter.NPC.Created -= Invoke;
                NonPlayerCharacter.NPC.PathEnded -= Invoke;
                PinFactory.Created -= Invoke;
                MedicineItem.Renamed -= Invoke;
            }
        }

        #endregion

        #region Public API

        public bool ShallBeDestroyedAfterInvoke { get; set; }

        public void AddArg<T>(T value)
        {
            tutorialArgumentValues.Add(value);
        }

        public void Invoke()
        {
            PrintLog();
            TutorialAnchorArgs args = new TutorialAnchorArgs(tutorialArgumentValues.ToArray());
            args.InvokeAll();

            if (ShallBeDestroyedAfterInvoke)
            {
                Destroy(this);
            }
        }

        public void Invoke<T>(T t)
        {
            PrintLog(t);
            TutorialAnchorArgs args = new TutorialAnchorArgs(tutorialArgumentValues.ToArray());
            args.InvokeAll<T>(t);

            if (ShallBeDestroyedAfterInvoke)
            {
                Destroy(this);
            }
        }

        public void Invoke<T1, T2>(T1 t1, T2 t2)
        {
            PrintLog(t1, t2);
            TutorialAnchorArgs args = new TutorialAnchorArgs(tutorialArgumentValues.ToArray());
            args.InvokeAll<T1, T2>(t1, t2);

            if (ShallBeDestroyedAfterInvoke)
            {
                Destroy(this);
            }
        }

        public void Invoke<T1, T2, T3>(T1 t1, T2 t2, T3 t3)
        {
            PrintLog(t1, t2, t3);
            TutorialAnchorArgs args = new TutorialAnchorArgs(tutorialArgumentValues.ToArray());
            args.InvokeAll<T1, T2, T3>(t1, t2, t3);

            if (ShallBeDestroyedAfterInvoke)
            {
                Destroy(this);
            }
        }

        public void Invoke<T1, T2, T3, T4>(T1 t1, T2 t2, T3 t3, T4 t4)
        {
            PrintLog(t1, t2, t3, t4);
            TutorialAnchorArgs args = new TutorialAnchorArgs(tutorialArgumentValues.ToArray());
            args.InvokeAll<T1, T2, T3, T4>(t1, t2, t3, t4);

            if (ShallBeDestroyedAfterInvoke)
            {
                Destroy(this);
            }
        }

        void OnTutorialEnded()
        {
            Destroy(this);
        }

        private static bool isLoggingEnabled = false;
        public static bool IsLoggingEnabled
        {
            get { return isLoggingEnabled; }
            set { isLoggingEnabled = value; }
        }

        void PrintLog(params object[] objects)
        {
            if (!IsLoggingEnabled) return;
            Debug.Log("Parameters (" +
                string.Join(", ", objects
                .Select(o => o.ToString()).ToArray()) +
                ") invoked " + this.name + " at " + DateTime.Now);
        }

        /// <summary>
        /// Creates a new instance of TutorialAnchor.
        /// Instead of using the component class constructor this method creates
        /// a new instance in correct way.
        /// </summary>
        /// <param name="g">The GameObject this component shall be created on.</param>
        /// <returns>Returns a new component of type TutorialAnchor.</returns>
        public static TutorialEventMediator CreateOn(GameObject g)
        {
            if (g == null) throw new TutorialAnchorException("Given GameObject is null!");
            Debug.Log($"[TutorialEventMediator > CreateOn({g.name})]");
            TutorialEventMediator mediator = g.GetComponent<TutorialEventMediator>();
            if (mediator != null) Destroy(mediator);
            mediator = g.AddComponent<TutorialEventMediator>();
            return mediator;
        }

        /// <summary>
        /// Creates a new instance of TutorialAnchor on the gameobject 
        /// the given component lives on.
        /// Instead of using the component class constructor this method creates
        /// a new instance in correct way.
        /// </summary>
        /// <param name="c">The component to create a new TutorialAnchor</param>
        /// <returns>Returns a new component of type TutorialAnchor.</returns>
        public static TutorialEventMediator CreateOn(Component c)
        {
            if (c == null) throw new TutorialAnchorException("Given Component is null!");
            TutorialEventMediator mediator = c.gameObject.GetComponent<TutorialEventMediator>();
            if (mediator != null) Destroy(mediator);
            mediator = c.gameObject.AddComponent<TutorialEventMediator>();
            return mediator;
        }

        #endregion
    }
}
