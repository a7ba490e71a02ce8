// Stand-in for the Unity engine (internal): what Instantiate does. A GameObject (or a component's GameObject) is copied
// with its whole hierarchy and components; each component is made anew and gets the serialized fields of the original
// (public or [SerializeField], of serializable types; all fields of the engine's own components), lists, arrays and
// [Serializable] objects copied deeply, and references to objects inside the copied hierarchy pointing to their copies.
// Other objects (ScriptableObject, ...) are copied field by field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Nested [Serializable] objects stop being copied past this depth, which is shallower than
        /// the 10 levels Unity's serializer allows.
        /// </summary>
        private const int MaxDepth = 7;

        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceRoot = original as GameObject;
            if ((object)sourceRoot == null && original is Component)
            {
                sourceRoot = ((Component)original).m_GameObject;
            }
            if ((object)sourceRoot == null)
            {
                return ClonePlain(original);
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copyRoot = CopyHierarchy(sourceRoot, map);
            copyRoot.name = sourceRoot.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
            {
                Component source = pair.Key as Component;
                if ((object)source != null && !(source is Transform))
                {
                    CopyComponentFields(source, (Component)pair.Value, map);
                }
            }

            Transform t = copyRoot.m_Transform;
            Transform sourceTransform = sourceRoot.m_Transform;
            if (parent == null)
            {
                parent = null;
            }
            if (hasPose)
            {
                if ((object)parent != null)
                {
                    t.SetParentRaw(parent, false);
                }
                t.rotation = rotation;
                t.position = position;
            }
            else if ((object)parent != null)
            {
                if (worldPositionStays)
                {
                    t.rotation = sourceTransform.rotation;
                    t.position = sourceTransform.position;
                }
                t.SetParentRaw(parent, worldPositionStays);
            }
            else if ((object)sourceTransform.m_Parent != null)
            {
                t.rotation = sourceTransform.rotation;
                t.position = sourceTransform.position;
            }

            if ((object)parent == null || !parent.m_GameObject.isAsset)
            {
                FrameLoop.SetAssetState(copyRoot, false);
                FrameLoop.RefreshHierarchy(copyRoot);
            }
            return map[original];
        }

        // A new GameObject tree (outside the scene for now) with new, not yet filled components.
        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            Transform sourceTransform = source.m_Transform;
            GameObject go = new GameObject(source.name, true, sourceTransform is RectTransform);
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;

            Transform t = go.m_Transform;
            map[sourceTransform] = t;
            t.m_LocalRotation = sourceTransform.m_LocalRotation;
            t.m_LocalScale = sourceTransform.m_LocalScale;
            t.m_LocalPosition = sourceTransform.m_LocalPosition;
            if (sourceTransform is RectTransform)
            {
                ((RectTransform)t).CopyLayoutFrom((RectTransform)sourceTransform);
            }

            foreach (Component component in source.components.ToArray())
            {
                if (component is Transform || component.isDestroyed)
                {
                    continue;
                }
                Component copy = go.CreateComponent(component.GetType());
                go.components.Add(copy);
                map[component] = copy;
                if (component is Behaviour)
                {
                    ((Behaviour)copy).m_Enabled = ((Behaviour)component).m_Enabled;
                }
            }
            foreach (Transform child in sourceTransform.children.ToArray())
            {
                GameObject childCopy = CopyHierarchy(child.m_GameObject, map);
                childCopy.m_Transform.m_Parent = t;
                t.children.Add(childCopy.m_Transform);
            }
            return go;
        }

        private static bool IsEngineType(Type type)
        {
            string ns = type.Namespace;
            return ns != null && (ns == "UnityEngine" || ns.StartsWith("UnityEngine.", StringComparison.Ordinal));
        }

        private static void CopyComponentFields(Component source, Component copy, Dictionary<Object, Object> map)
        {
            for (Type type = source.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                CopyDeclaredFields(type, source, copy, map, IsEngineType(type), 0);
            }
        }

        // Copies the fields that type declares: all of them for the engine's own components, else the serialized ones.
        private static void CopyDeclaredFields(Type type, object source, object copy, Dictionary<Object, Object> map, bool allFields, int depth)
        {
            foreach (FieldInfo field in type.GetFields(FieldFlags))
            {
                if (field.IsStatic || field.IsInitOnly || field.IsLiteral)
                {
                    continue;
                }
                if (!allFields && !IsSerializedField(field))
                {
                    continue;
                }
                object value = field.GetValue(source);
                object copied;
                if (TryCopyValue(value, map, depth, out copied))
                {
                    field.SetValue(copy, copied);
                }
            }
        }

        private static bool IsSerializedField(FieldInfo field)
        {
            if (field.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
            {
                return false;
            }
            return IsSerializableType(field.FieldType, true);
        }

        private static bool IsSerializableType(Type type, bool allowCollection)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string))
            {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }
            if (type.IsArray)
            {
                return allowCollection && type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType(), false);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return allowCollection && IsSerializableType(type.GetGenericArguments()[0], false);
            }
            if (type.Namespace != null && type.Namespace.StartsWith("System", StringComparison.Ordinal))
            {
                return false;
            }
            if (type.IsInterface || type.IsAbstract || type.IsGenericType || type.IsPointer)
            {
                return false;
            }
            // Any struct outside System namespaces passes here, with or without [Serializable];
            // Unity serializes a custom struct only when it carries [Serializable].
            return type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false);
        }

        // The value for the copy's field; false if the copy keeps the value its own constructor gave it.
        private static bool TryCopyValue(object value, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = value;
            // A null stays null in the copy even for a field of a plain [Serializable] class type;
            // Unity's serializer cannot hold null there and gives the copy a new default instance.
            if (value == null)
            {
                return true;
            }
            Object obj = value as Object;
            if ((object)obj != null)
            {
                Object mapped;
                if (map.TryGetValue(obj, out mapped))
                {
                    copy = mapped;
                }
                return true;
            }
            if (value is Delegate)
            {
                return false;
            }
            Type type = value.GetType();
            if (type.IsValueType || value is string)
            {
                return true;
            }
            Array array = value as Array;
            if (array != null)
            {
                if (array.Rank != 1)
                {
                    return false;
                }
                Array newArray = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object element = array.GetValue(i);
                    object copiedElement;
                    newArray.SetValue(TryCopyValue(element, map, depth + 1, out copiedElement) ? copiedElement : (element is Delegate ? null : element), i);
                }
                copy = newArray;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList newList = (IList)Activator.CreateInstance(type);
                foreach (object element in (IList)value)
                {
                    if (element is Delegate)
                    {
                        continue;
                    }
                    object copiedElement;
                    newList.Add(TryCopyValue(element, map, depth + 1, out copiedElement) ? copiedElement : element);
                }
                copy = newList;
                return true;
            }
            if (depth < MaxDepth && IsSerializableType(type, false))
            {
                object newObject = CreateInstance(type);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    CopyDeclaredFields(t, value, newObject, map, false, depth + 1);
                }
                copy = newObject;
                return true;
            }
            return false;
        }

        private static object CreateInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        // Objects that are not GameObjects or components: a field-by-field copy with its own lists and arrays.
        private static Object ClonePlain(Object original)
        {
            // A ScriptableObject copied here shares the original's nested class instances and
            // keeps its non-serialized field values, since only lists and arrays are renewed;
            // Unity copies such objects through serialization, which gives new nested instances
            // and constructor values for non-serialized fields.
            Object copy = (Object)memberwiseClone.Invoke(original, null);
            copy.AssignNewInstanceId();
            copy.isDestroyed = false;
            copy.isDestroying = false;
            copy.dontDestroyOnLoad = false;
            FrameLoop.RegisterLooseObject(copy);
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            for (Type type = original.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(FieldFlags))
                {
                    if (field.IsStatic || field.IsLiteral)
                    {
                        continue;
                    }
                    object value = field.GetValue(original);
                    object copied;
                    if ((value is Array || value is IList) && TryCopyValue(value, map, 0, out copied))
                    {
                        field.SetValue(copy, copied);
                    }
                }
            }
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject)
            {
                Messages.Send(copy, "Awake");
                Messages.Send(copy, "OnEnable");
            }
            return copy;
        }
    }
}
