// Stand-in for the Unity engine (internal): finds the message methods a script declares (Awake, Update, OnApplicationPause, ...)
// by name, public or not, anywhere in its class hierarchy, and calls them; an exception is logged and ends only that call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<(Type, string, Type), MethodInfo> cache = new Dictionary<(Type, string, Type), MethodInfo>();

        // The method `name` taking no argument (argType null) or one argument of argType.
        internal static MethodInfo Find(Type type, string name, Type argType)
        {
            var key = (type, name, argType);
            MethodInfo method;
            lock (cache)
            {
                if (cache.TryGetValue(key, out method))
                {
                    return method;
                }
            }
            Type[] parameters = argType == null ? Type.EmptyTypes : new[] { argType };
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                method = t.GetMethod(name, Flags, null, parameters, null);
                if (method != null && !method.IsAbstract && !method.ContainsGenericParameters)
                {
                    break;
                }
                method = null;
            }
            lock (cache)
            {
                cache[key] = method;
            }
            return method;
        }

        internal static void Send(Object target, string name)
        {
            MethodInfo method = Find(target.GetType(), name, null);
            if (method != null)
            {
                Invoke(target, method, null);
            }
        }

        // A message with a bool argument (OnApplicationPause, OnApplicationFocus); a method without the argument also receives it.
        internal static void Send(Object target, string name, bool argument)
        {
            MethodInfo method = Find(target.GetType(), name, typeof(bool));
            if (method != null)
            {
                Invoke(target, method, new object[] { argument });
                return;
            }
            Send(target, name);
        }

        private static void Invoke(Object target, MethodInfo method, object[] arguments)
        {
            try
            {
                object result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, arguments, null);
                IEnumerator routine = result as IEnumerator;
                MonoBehaviour behaviour = target as MonoBehaviour;
                if (routine != null && (object)behaviour != null)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // A delegate for a per-frame message (Update, LateUpdate, FixedUpdate), or null if the script has none.
        internal static Action FrameDelegate(MonoBehaviour target, string name)
        {
            MethodInfo method = Find(target.GetType(), name, null);
            if (method == null || method.ReturnType != typeof(void))
            {
                return null;
            }
            return (Action)Delegate.CreateDelegate(typeof(Action), target, method);
        }
    }
}
