// Stand-in for the Unity engine: the player's frame loop and scene registry (the stand-in's own class, not a Unity name).
// Step() runs one frame as the engine does: advance Time, fixed steps (FixedUpdate, WaitForFixedUpdate), Start of new
// scripts, Update, coroutines, LateUpdate, end-of-frame coroutines, then the Destroy calls that are due.
// The example program and the tests drive it; Application.Quit calls Quit().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class FrameLoop
    {
        private struct PendingDestroy
        {
            public Object target;
            public double time;
        }

        private static readonly List<GameObject> sceneObjects = new List<GameObject>();
        private static readonly List<GameObject> assetObjects = new List<GameObject>();
        internal static readonly List<Transform> roots = new List<Transform>();
        private static readonly ConditionalWeakTable<Object, object> looseObjects = new ConditionalWeakTable<Object, object>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> updateList = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> lateUpdateList = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> fixedUpdateList = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();

        internal static int fixedStepCount;
        private static double fixedTime;
        private static bool inFrame;
        private static bool inFixedUpdate;
        private static bool pastEndOfFrame;
        private static bool quitPending;
        private static bool behavioursDirty;

        // True once Quit() has run (Application.Quit); the example stops its loop then.
        public static bool QuitRequested { get; private set; }

        // --- Driving ---

        public static void Step(float deltaTime = 1f / 60f)
        {
            if (inFrame)
            {
                throw new InvalidOperationException("FrameLoop.Step was called during a frame.");
            }
            inFrame = true;
            pastEndOfFrame = false;
            try
            {
                // deltaTime is used exactly as given. Unity clamps a frame's time to
                // Time.maximumDeltaTime, which limits both Time.deltaTime and how many fixed steps
                // one frame can run; here a long deltaTime runs every fixed step that fits.
                Time.m_FrameCount++;
                Time.m_UnscaledDeltaTime = deltaTime;
                Time.unscaledTimeDouble += deltaTime;
                float scaled = deltaTime * Time.timeScale;
                Time.m_DeltaTime = scaled;
                Time.timeDouble += scaled;

                float fixedDelta = Time.fixedDeltaTime;
                if (fixedDelta > 0f)
                {
                    while (fixedTime + fixedDelta <= Time.timeDouble + 1e-6)
                    {
                        fixedTime += fixedDelta;
                        fixedStepCount++;
                        Time.m_DeltaTime = fixedDelta;
                        RunPendingStarts();
                        inFixedUpdate = true;
                        // Only FixedUpdate runs in each fixed step. The engine's physics
                        // simulation and its trigger and collision messages have no counterpart
                        // here.
                        RunFrameMessage(fixedUpdateList, 2);
                        inFixedUpdate = false;
                        foreach (Coroutine coroutine in coroutines.ToArray())
                        {
                            if (!coroutine.done && coroutine.IsReadyAfterFixedUpdate())
                            {
                                coroutine.Step();
                            }
                        }
                    }
                    Time.m_DeltaTime = scaled;
                }

                RunPendingStarts();
                RunFrameMessage(updateList, 0);
                foreach (Coroutine coroutine in coroutines.ToArray())
                {
                    if (!coroutine.done && coroutine.IsReadyAfterUpdate() && !coroutine.done)
                    {
                        coroutine.Step();
                    }
                }
                RunPendingStarts();
                RunFrameMessage(lateUpdateList, 1);

                // Unity renders the frame and runs OnGUI before it resumes WaitForEndOfFrame
                // coroutines; neither happens in this loop.
                pastEndOfFrame = true;
                foreach (Coroutine coroutine in coroutines.ToArray())
                {
                    if (!coroutine.done && coroutine.IsReadyAtEndOfFrame())
                    {
                        coroutine.Step();
                    }
                }
                // Pending Destroy calls are carried out only here, after the end-of-frame
                // coroutines. Unity completes them before rendering, so in Unity an object
                // destroyed during Update is already gone when a WaitForEndOfFrame coroutine
                // resumes.
                ProcessDestroys();
            }
            finally
            {
                inFrame = false;
                inFixedUpdate = false;
            }
            if (quitPending)
            {
                quitPending = false;
                DoQuit();
            }
        }

        // Sends OnApplicationQuit to every live script, then unloads the scene (OnDisable, OnDestroy) as the player does on exit.
        // Called during a frame, it takes effect at the end of that frame.
        public static void Quit()
        {
            if (inFrame)
            {
                quitPending = true;
                return;
            }
            DoQuit();
        }

        private static void DoQuit()
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                Messages.Send(behaviour, "OnApplicationQuit");
            }
            QuitRequested = true;
            DestroyScene(true);
        }

        public static void Focus(bool focused)
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                Messages.Send(behaviour, "OnApplicationFocus", focused);
            }
        }

        // The scene's root objects, in order (for SceneManager).
        public static GameObject[] GetRootGameObjects()
        {
            return roots.Select(t => t.m_GameObject).Where(g => !g.isDestroyed).ToArray();
        }

        // Unloads the scene's objects (all of them, or those not marked DontDestroyOnLoad).
        internal static void DestroyScene(bool includeDontDestroyOnLoad)
        {
            foreach (Transform root in roots.ToArray())
            {
                GameObject go = root.m_GameObject;
                if (includeDontDestroyOnLoad || !go.dontDestroyOnLoad)
                {
                    DestroyNow(go);
                }
            }
        }

        // --- Registry ---

        internal static void RegisterGameObject(GameObject go)
        {
            if (go.isAsset)
            {
                assetObjects.Add(go);
            }
            else
            {
                sceneObjects.Add(go);
                if ((object)go.m_Transform.m_Parent == null)
                {
                    roots.Add(go.m_Transform);
                }
            }
        }

        internal static void RegisterLooseObject(Object obj)
        {
            lock (looseObjects)
            {
                looseObjects.AddOrUpdate(obj, null);
            }
        }

        // Moves a hierarchy into or out of the scene (e.g. a copy under construction becomes live).
        internal static void SetAssetState(GameObject go, bool asset)
        {
            foreach (GameObject g in Subtree(go))
            {
                if (g.isAsset == asset)
                {
                    continue;
                }
                g.isAsset = asset;
                if (asset)
                {
                    sceneObjects.Remove(g);
                    roots.Remove(g.m_Transform);
                    assetObjects.Add(g);
                }
                else
                {
                    assetObjects.Remove(g);
                    sceneObjects.Add(g);
                    if ((object)g.m_Transform.m_Parent == null)
                    {
                        roots.Add(g.m_Transform);
                    }
                }
            }
        }

        internal static void RootAdded(Transform t)
        {
            if (!t.m_GameObject.isAsset && !roots.Contains(t))
            {
                roots.Add(t);
            }
        }

        internal static void RootRemoved(Transform t)
        {
            roots.Remove(t);
        }

        internal static GameObject[] SceneGameObjects()
        {
            return sceneObjects.ToArray();
        }

        // Every object: scene objects and their components, assets (if asked) and loose objects (ScriptableObject, ...).
        internal static IEnumerable<Object> AllObjects(bool includeAssets)
        {
            IEnumerable<GameObject> gameObjects = includeAssets ? sceneObjects.Concat(assetObjects).ToArray() : sceneObjects.ToArray();
            foreach (GameObject go in gameObjects)
            {
                yield return go;
                foreach (Component component in go.components.ToArray())
                {
                    yield return component;
                }
            }
            KeyValuePair<Object, object>[] loose;
            lock (looseObjects)
            {
                loose = looseObjects.ToArray();
            }
            foreach (KeyValuePair<Object, object> pair in loose)
            {
                if (!pair.Key.isDestroyed)
                {
                    yield return pair.Key;
                }
            }
        }

        // What FindObjectOfType finds: objects of active scene objects (no assets), and loaded non-scene objects.
        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (Object obj in AllObjects(false))
            {
                if (!type.IsInstanceOfType(obj))
                {
                    continue;
                }
                GameObject go = obj as GameObject ?? (obj as Component)?.m_GameObject;
                if ((object)go != null && (!go.activeInHierarchy || go.isDestroyed))
                {
                    continue;
                }
                yield return obj;
            }
        }

        // The object and its descendants, depth first (inactive ones included).
        internal static List<GameObject> Subtree(GameObject go)
        {
            List<GameObject> result = new List<GameObject>();
            AddSubtree(go, result);
            return result;
        }

        private static void AddSubtree(GameObject go, List<GameObject> result)
        {
            result.Add(go);
            foreach (Transform child in go.m_Transform.children)
            {
                AddSubtree(child.m_GameObject, result);
            }
        }

        // After an active-state change (SetActive, new parent, becoming live): Awake/OnEnable/OnDisable as needed.
        internal static void RefreshHierarchy(GameObject go)
        {
            foreach (GameObject g in Subtree(go))
            {
                if (g.isDestroyed)
                {
                    continue;
                }
                foreach (Component component in g.components.ToArray())
                {
                    Behaviour behaviour = component as Behaviour;
                    if ((object)behaviour != null)
                    {
                        behaviour.RefreshState();
                    }
                }
            }
        }

        // --- Scripts ---

        internal static void RegisterBehaviour(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
            behaviour.m_Update = Messages.FrameDelegate(behaviour, "Update");
            behaviour.m_LateUpdate = Messages.FrameDelegate(behaviour, "LateUpdate");
            behaviour.m_FixedUpdate = Messages.FrameDelegate(behaviour, "FixedUpdate");
            if (behaviour.m_Update != null)
            {
                updateList.Add(behaviour);
            }
            if (behaviour.m_LateUpdate != null)
            {
                lateUpdateList.Add(behaviour);
            }
            if (behaviour.m_FixedUpdate != null)
            {
                fixedUpdateList.Add(behaviour);
            }
        }

        internal static void QueueStart(MonoBehaviour behaviour)
        {
            pendingStarts.Add(behaviour);
        }

        private static void RunPendingStarts()
        {
            while (pendingStarts.Count > 0)
            {
                MonoBehaviour[] batch = pendingStarts.ToArray();
                pendingStarts.Clear();
                foreach (MonoBehaviour behaviour in batch)
                {
                    behaviour.m_StartQueued = false;
                    if (behaviour.isDestroyed || behaviour.m_Started || !behaviour.m_EnableCalled)
                    {
                        continue;
                    }
                    behaviour.m_Started = true;
                    Messages.Send(behaviour, "Start");
                }
            }
        }

        private static void RunFrameMessage(List<MonoBehaviour> list, int which)
        {
            if (behavioursDirty)
            {
                behavioursDirty = false;
                behaviours.RemoveAll(b => b.isDestroyed);
                updateList.RemoveAll(b => b.isDestroyed);
                lateUpdateList.RemoveAll(b => b.isDestroyed);
                fixedUpdateList.RemoveAll(b => b.isDestroyed);
            }
            foreach (MonoBehaviour behaviour in list.ToArray())
            {
                if (behaviour.isDestroyed || !behaviour.m_EnableCalled || !behaviour.m_Started)
                {
                    continue;
                }
                try
                {
                    switch (which)
                    {
                        case 0:
                            behaviour.m_Update();
                            break;
                        case 1:
                            behaviour.m_LateUpdate();
                            break;
                        default:
                            behaviour.m_FixedUpdate();
                            break;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            return behaviours.Where(b => !b.isDestroyed && b.IsLive).ToList();
        }

        // --- Coroutines ---

        internal static void AddCoroutine(Coroutine coroutine)
        {
            coroutines.Add(coroutine);
        }

        internal static void RemoveCoroutine(Coroutine coroutine)
        {
            coroutines.Remove(coroutine);
        }

        // The frame whose end a WaitForEndOfFrame yielded now waits for.
        internal static int EndOfFrameTarget()
        {
            return inFrame && !pastEndOfFrame ? Time.frameCount : Time.frameCount + 1;
        }

        internal static int FixedStepTarget()
        {
            return inFixedUpdate ? fixedStepCount : fixedStepCount + 1;
        }

        // --- Destroy ---

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new PendingDestroy { target = obj, time = Time.timeDouble + Math.Max(0f, delay) });
        }

        private static void ProcessDestroys()
        {
            for (int round = 0; round < 100 && pendingDestroys.Count > 0; round++)
            {
                double now = Time.timeDouble + 1e-6;
                List<PendingDestroy> due = pendingDestroys.Where(p => p.time <= now).ToList();
                if (due.Count == 0)
                {
                    return;
                }
                pendingDestroys.RemoveAll(p => p.time <= now);
                foreach (PendingDestroy pending in due)
                {
                    DestroyNow(pending.target);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.isDestroyed || obj.isDestroying)
            {
                return;
            }
            if (obj is GameObject)
            {
                DestroyGameObject((GameObject)obj);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
            }
            else if (obj is Component)
            {
                DestroyComponent((Component)obj);
            }
            else
            {
                obj.isDestroying = true;
                if (obj is ScriptableObject)
                {
                    Messages.Send(obj, "OnDisable");
                    Messages.Send(obj, "OnDestroy");
                }
                obj.isDestroyed = true;
                obj.isDestroying = false;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<GameObject> all = Subtree(go);
            foreach (GameObject g in all)
            {
                g.isDestroying = true;
            }
            foreach (GameObject g in all)
            {
                foreach (Component component in g.components.ToArray())
                {
                    Behaviour behaviour = component as Behaviour;
                    if ((object)behaviour != null && !behaviour.isDestroyed)
                    {
                        behaviour.RefreshState();
                    }
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component component in g.components.ToArray())
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if ((object)behaviour != null && behaviour.m_Awoken && !behaviour.isDestroyed)
                    {
                        Messages.Send(behaviour, "OnDestroy");
                    }
                }
            }
            Transform parent = go.m_Transform.m_Parent;
            if ((object)parent != null)
            {
                parent.children.Remove(go.m_Transform);
            }
            foreach (GameObject g in all)
            {
                foreach (Component component in g.components)
                {
                    component.isDestroyed = true;
                    component.isDestroying = false;
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if ((object)behaviour != null)
                    {
                        behaviour.StopAllCoroutines();
                        behavioursDirty = true;
                    }
                }
                g.isDestroyed = true;
                g.isDestroying = false;
            }
            if (go.isAsset)
            {
                assetObjects.RemoveAll(g => g.isDestroyed);
            }
            else
            {
                sceneObjects.RemoveAll(g => g.isDestroyed);
            }
            roots.Remove(go.m_Transform);
        }

        private static void DestroyComponent(Component component)
        {
            component.isDestroying = true;
            Behaviour behaviour = component as Behaviour;
            if ((object)behaviour != null)
            {
                behaviour.RefreshState();
            }
            MonoBehaviour script = component as MonoBehaviour;
            if ((object)script != null && script.m_Awoken)
            {
                Messages.Send(script, "OnDestroy");
            }
            if ((object)component.m_GameObject != null)
            {
                component.m_GameObject.components.Remove(component);
            }
            component.isDestroyed = true;
            component.isDestroying = false;
            if ((object)script != null)
            {
                script.StopAllCoroutines();
                behavioursDirty = true;
            }
        }
    }
}
