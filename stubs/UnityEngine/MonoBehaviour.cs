// Stand-in for the Unity engine: MonoBehaviour, the base of scripts (lifecycle messages, coroutines). The messages
// (Awake, Start, Update, ...) are declared by the scripts themselves and found by name, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_EnableCalled;
        internal bool m_Started;
        internal bool m_StartQueued;
        internal Action m_Update;
        internal Action m_LateUpdate;
        internal Action m_FixedUpdate;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        internal bool IsLive
        {
            get
            {
                GameObject go = m_GameObject;
                return !isDestroyed && !isDestroying && !go.isAsset && !go.isDestroyed && !go.isDestroying && go.activeInHierarchy;
            }
        }

        internal override void RefreshState()
        {
            if (isDestroyed)
            {
                return;
            }
            bool live = IsLive;
            if (live && !m_Awoken)
            {
                m_Awoken = true;
                FrameLoop.RegisterBehaviour(this);
                Messages.Send(this, "Awake");
                if (isDestroyed)
                {
                    return;
                }
                live = IsLive;
            }
            bool shouldBeEnabled = live && m_Enabled;
            if (shouldBeEnabled && !m_EnableCalled)
            {
                m_EnableCalled = true;
                if (!m_Started && !m_StartQueued)
                {
                    m_StartQueued = true;
                    FrameLoop.QueueStart(this);
                }
                Messages.Send(this, "OnEnable");
            }
            else if (!shouldBeEnabled && m_EnableCalled)
            {
                m_EnableCalled = false;
                Messages.Send(this, "OnDisable");
            }
            if (!live)
            {
                StopAllCoroutines();
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            m_Coroutines.Add(coroutine);
            FrameLoop.AddCoroutine(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine coroutine in m_Coroutines.ToArray())
            {
                if (ReferenceEquals(coroutine.routine, routine))
                {
                    coroutine.Stop();
                }
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if ((object)routine != null && ReferenceEquals(routine.owner, this))
            {
                routine.Stop();
            }
        }

        // Stops the coroutines running the iterator method of that name.
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine coroutine in m_Coroutines.ToArray())
            {
                if (coroutine.methodName == methodName)
                {
                    coroutine.Stop();
                }
            }
        }

        public void StopAllCoroutines()
        {
            if (m_Coroutines.Count == 0)
            {
                return;
            }
            foreach (Coroutine coroutine in m_Coroutines.ToArray())
            {
                coroutine.Stop();
            }
        }
    }
}
