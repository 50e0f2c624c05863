// Stand-in for Unity's Object: base of every engine object; a destroyed object compares equal to null.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextInstanceId;

        private int m_InstanceID;
        private string m_Name;
        internal bool m_Destroyed;

        public Object()
        {
            // Instance IDs in this stub count up from 1 for every object; Unity gives objects
            // created at runtime negative IDs, so the sign means nothing here.
            m_InstanceID = Interlocked.Increment(ref s_NextInstanceId);
        }

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => m_Name;

        internal virtual void SetName(string value)
        {
            m_Name = value;
        }

        public int GetInstanceID() => m_InstanceID;

        public override bool Equals(object other)
        {
            var otherObject = other as Object;
            if (otherObject == null && other != null && !(other is Object))
            {
                return false;
            }
            return this == otherObject;
        }

        public override int GetHashCode() => m_InstanceID;

        public override string ToString() => (m_Destroyed ? "null" : GetName()) + " (" + GetType().FullName + ")";

        public static implicit operator bool(Object exists) => !IsNull(exists);

        public static bool operator ==(Object x, Object y)
        {
            var xNull = IsNull(x);
            var yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        // A copy of this object for Instantiate; GameObject, Component and ScriptableObject copy their serialized fields instead.
        internal virtual Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_InstanceID = Interlocked.Increment(ref s_NextInstanceId);
            copy.m_Destroyed = false;
            return copy;
        }

        public static Object Instantiate(Object original) => Cloner.Instantiate(original);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
            {
                Engine.QueueDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                Engine.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsNull(go))
            {
                // The root of the given object's hierarchy is moved without any message; for a
                // child object Unity logs a warning that DontDestroyOnLoad only works for root
                // GameObjects or their components.
                SceneManagement.SceneManager.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
            }
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            var all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var all = FindObjectsOfType(typeof(T));
            var result = new T[all.Length];
            Array.Copy(all, result, all.Length);
            return result;
        }

        // Active objects in the loaded scenes only, as Unity does.
        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (var root in SceneManagement.SceneManager.AllRootObjects())
            {
                Engine.CollectInTree(root, type, false, result);
            }
            return result.ToArray();
        }
    }
}
