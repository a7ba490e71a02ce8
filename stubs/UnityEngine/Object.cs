// Stand-in for the Unity engine: UnityEngine.Object, base of every engine object (name, identity, equality with null
// once destroyed, Destroy at the end of the frame, Instantiate as a copy, DontDestroyOnLoad, FindObjectOfType).
using System;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceId;

        private int instanceId;
        private string objectName;

        // Set once the object is destroyed (it then equals null); "destroying" while its OnDisable/OnDestroy run.
        internal bool isDestroyed;
        internal bool isDestroying;
        internal bool dontDestroyOnLoad;

        public Object()
        {
            instanceId = Interlocked.Increment(ref nextInstanceId);
            if (!(this is GameObject) && !(this is Component))
            {
                FrameLoop.RegisterLooseObject(this);
            }
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return objectName;
        }

        internal virtual void SetName(string value)
        {
            objectName = value;
        }

        internal void AssignNewInstanceId()
        {
            instanceId = Interlocked.Increment(ref nextInstanceId);
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override bool Equals(object other)
        {
            Object otherObject = other as Object;
            if ((object)otherObject == null && other != null)
            {
                return false;
            }
            return CompareBaseObjects(this, otherObject);
        }

        public override string ToString()
        {
            return (name ?? string.Empty) + " (" + GetType().FullName + ")";
        }

        private static bool IsAlive(Object o)
        {
            return !o.isDestroyed;
        }

        private static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = (object)lhs == null;
            bool rhsNull = (object)rhs == null;
            if (lhsNull && rhsNull)
            {
                return true;
            }
            if (rhsNull)
            {
                return !IsAlive(lhs);
            }
            if (lhsNull)
            {
                return !IsAlive(rhs);
            }
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y)
        {
            return CompareBaseObjects(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !CompareBaseObjects(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return !CompareBaseObjects(exists, null);
        }

        // --- Destroy ---

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if ((object)obj == null || obj.isDestroyed)
            {
                return;
            }
            FrameLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if ((object)obj == null || obj.isDestroyed)
            {
                return;
            }
            FrameLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (target == null)
            {
                return;
            }
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if ((object)go != null)
            {
                if ((object)go.transform.parent != null)
                {
                    Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                    return;
                }
                // Only this flag is set here; Unity also moves the root GameObject into its
                // separate DontDestroyOnLoad scene.
                go.dontDestroyOnLoad = true;
            }
            else
            {
                target.dontDestroyOnLoad = true;
            }
        }

        // --- Instantiate ---

        public static Object Instantiate(Object original)
        {
            return ObjectCloner.Clone(original, null, false, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return ObjectCloner.Clone(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        // --- Find ---

        public static Object FindObjectOfType(Type type)
        {
            return FrameLoop.FindObjects(type).FirstOrDefault();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FrameLoop.FindObjects(typeof(T)).Cast<T>().ToArray();
        }
    }
}
