// Stand-in for the Unity engine: GameObject (components, active state, tag, layer, Find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // The GameObject whose component is being constructed, so a component knows its gameObject already in its constructor.
        [ThreadStatic]
        internal static GameObject constructing;

        internal readonly List<Component> components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        // True for objects that are not in the scene: assets (prefabs loaded by Resources) and copies under construction.
        // They get no lifecycle messages and are not found by Find/FindObjectOfType.
        internal bool isAsset;
        private string m_Name;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            if (components != null)
            {
                foreach (Type type in components)
                {
                    AddComponent(type);
                }
            }
        }

        internal GameObject(string name, bool asset, bool rectTransform)
        {
            m_Name = name;
            isAsset = asset;
            m_Transform = rectTransform ? (Transform)CreateComponent(typeof(RectTransform)) : (Transform)CreateComponent(typeof(Transform));
            components.Add(m_Transform);
            FrameLoop.RegisterGameObject(this);
        }

        // Makes an asset object (a prefab as Resources.Load returns it): not in the scene, no lifecycle messages, not found by
        // Find/FindObjectOfType; Instantiate of it makes a live scene copy.
        internal static GameObject CreateAsset(string name)
        {
            return new GameObject(name, true, false);
        }

        internal override string GetName()
        {
            return m_Name;
        }

        internal override void SetName(string value)
        {
            m_Name = value;
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is kept in this stub, unlike Unity, which logs an error and keeps the old layer
        /// for values outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return m_Tag; }
            // Any string is taken as the tag in this stub, unlike Unity, which throws when the tag
            // is not defined in the project's tag list.
            set { m_Tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return m_Tag == tag;
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf)
                {
                    return false;
                }
                Transform parent = m_Transform.m_Parent;
                return (object)parent == null || parent.m_GameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || isDestroyed)
            {
                return;
            }
            m_ActiveSelf = value;
            FrameLoop.RefreshHierarchy(this);
        }

        // --- Components ---

        internal Component CreateComponent(Type type)
        {
            GameObject previous = constructing;
            constructing = this;
            try
            {
                Component component = (Component)Activator.CreateInstance(type, true);
                component.m_GameObject = this;
                return component;
            }
            finally
            {
                constructing = previous;
            }
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent asking for invalid type");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                {
                    return ReplaceTransformWithRectTransform();
                }
                return componentType.IsInstanceOfType(m_Transform) ? m_Transform : null;
            }
            // This stub adds only the first type named by each RequireComponent and never checks
            // DisallowMultipleComponent, unlike Unity, which adds every required type and refuses
            // a second component of a type marked DisallowMultipleComponent.
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (require.m_Type0 != null && (object)GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            Component component = CreateComponent(componentType);
            components.Add(component);
            Behaviour behaviour = component as Behaviour;
            if ((object)behaviour != null)
            {
                behaviour.RefreshState();
            }
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        private RectTransform ReplaceTransformWithRectTransform()
        {
            Transform old = m_Transform;
            RectTransform rect = (RectTransform)CreateComponent(typeof(RectTransform));
            rect.TakeOverFrom(old);
            m_Transform = rect;
            components[components.IndexOf(old)] = rect;
            old.isDestroyed = true;
            return rect;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            // A T that is neither a component type nor an interface just gives default here,
            // unlike Unity, which throws an ArgumentException.
            foreach (Component component in components)
            {
                if (component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        public Component[] GetComponents(Type type)
        {
            return components.Where(c => type.IsInstanceOfType(c)).ToArray();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return EnumerateChildren(includeInactive).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return EnumerateChildren(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return EnumerateParents(false).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        }

        // This object and its descendants, depth first, skipping inactive ones unless asked.
        internal IEnumerable<GameObject> EnumerateChildren(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            foreach (Transform child in m_Transform.children.ToArray())
            {
                foreach (GameObject go in child.m_GameObject.EnumerateChildren(includeInactive))
                {
                    yield return go;
                }
            }
        }

        internal IEnumerable<GameObject> EnumerateParents(bool includeInactive)
        {
            for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
            {
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                {
                    yield return t.m_GameObject;
                }
            }
        }

        // --- Find ---

        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (name.IndexOf('/') < 0)
            {
                return FrameLoop.SceneGameObjects().FirstOrDefault(g => g.m_Name == name && g.activeInHierarchy);
            }
            bool fromRoot = name.StartsWith("/", StringComparison.Ordinal);
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject candidate in FrameLoop.SceneGameObjects())
            {
                if (candidate.m_Name != parts[parts.Length - 1] || !candidate.activeInHierarchy)
                {
                    continue;
                }
                Transform t = candidate.m_Transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0; i--)
                {
                    t = t.m_Parent;
                    if ((object)t == null || t.m_GameObject.m_Name != parts[i])
                    {
                        match = false;
                        break;
                    }
                }
                if (match && (!fromRoot || (object)t.m_Parent == null))
                {
                    return candidate;
                }
            }
            return null;
        }
    }
}
