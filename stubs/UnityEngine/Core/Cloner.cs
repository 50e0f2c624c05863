// Stand-in for Unity's object copying (Instantiate): copies an object tree, its components and their serialized
// fields (Unity's rules), with references inside the tree pointing at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const int MaxDepth = 10;

        internal static Object Instantiate(Object original)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(source, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            root.name = source.name + "(Clone)";
            Engine.AttachRoot(root);
            if (root.activeInHierarchy)
            {
                Engine.Activate(root);
            }
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false, source.transform is RectTransform);
            copy.m_ActiveSelf = source.m_ActiveSelf;
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            var st = source.transform;
            var ct = copy.transform;
            // Local position, rotation and scale are copied as they stand, so when the source is a
            // child its local position and rotation become the root copy's world values; Unity
            // instead gives the clone the original's world position and rotation.
            ct.m_LocalPosition = st.m_LocalPosition;
            ct.m_LocalRotation = st.m_LocalRotation;
            ct.m_LocalScale = st.m_LocalScale;
            map[st] = ct;
            if (st is RectTransform)
            {
                CopyFields(st, ct, map);
            }
            foreach (var component in source.m_Components)
            {
                if (component is Transform || component.m_Destroyed)
                {
                    continue;
                }
                var c = (Component)Activator.CreateInstance(component.GetType(), true);
                c.m_GameObject = copy;
                if (component is Behaviour b)
                {
                    ((Behaviour)c).m_Enabled = b.m_Enabled;
                }
                copy.m_Components.Add(c);
                map[component] = c;
            }
            foreach (var child in st.m_Children)
            {
                var childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.m_Parent = ct;
                ct.m_Children.Add(childCopy.transform);
            }
            return copy;
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var field in SerializedFields(source.GetType()))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), map, depth + 1));
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                // A null field stays null in the copy, while Unity's serializer keeps no null for
                // a field of a custom serializable class and gives the copy a new instance of that
                // class.
                case null:
                    return null;
                case Object o:
                    return map != null && map.TryGetValue(o, out var copy) ? copy : o;
                case string _:
                    return value;
                case Delegate _:
                    return null;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type == typeof(decimal))
            {
                return value;
            }
            if (depth > MaxDepth)
            {
                return type.IsValueType ? value : null;
            }
            if (type.IsArray)
            {
                var source = (Array)value;
                var array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (var i = 0; i < source.Length; i++)
                {
                    array.SetValue(CopyValue(source.GetValue(i), map, depth + 1), i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    list.Add(CopyValue(item, map, depth + 1));
                }
                return list;
            }
            if (type.IsValueType)
            {
                // value is a boxed copy already; its fields are copied in place.
                foreach (var field in SerializedFields(type))
                {
                    field.SetValue(value, CopyValue(field.GetValue(value), map, depth + 1));
                }
                return value;
            }
            var instance = CreateInstance(type);
            CopyFields(value, instance, map, depth);
            return instance;
        }

        internal static object CreateInstance(Type type)
        {
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : FormatterServices.GetUninitializedObject(type);
        }

        private static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

        // The fields Unity serializes: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.
        // The engine stand-in's own types keep all such fields, whatever their access.
        internal static List<FieldInfo> SerializedFields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var cached))
                {
                    return cached;
                }
                var fields = new List<FieldInfo>();
                var chain = new List<Type>();
                for (var t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }
                foreach (var t in chain)
                {
                    foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.IsInitOnly || field.IsNotSerialized || !IsSerializableType(field.FieldType))
                        {
                            continue;
                        }
                        if (field.IsPublic || field.IsDefined(typeof(SerializeField), true) || IsEngineType(t))
                        {
                            fields.Add(field);
                        }
                    }
                }
                s_Fields[type] = fields;
                return fields;
            }
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) ||
                   t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject);
        }

        private static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

        internal static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return type != typeof(IntPtr) && type != typeof(UIntPtr);
            }
            if (type.IsArray)
            {
                var element = type.GetElementType();
                return type.GetArrayRank() == 1 && !IsCollection(element) && IsSerializableType(element);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var element = type.GetGenericArguments()[0];
                return !IsCollection(element) && IsSerializableType(element);
            }
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.IsGenericTypeDefinition || type.IsPointer)
            {
                return false;
            }
            if (IsEngineType(type))
            {
                return true;
            }
            if (type.Namespace != null && type.Namespace.StartsWith("System"))
            {
                return false;
            }
            return type.IsSerializable;
        }

        private static bool IsCollection(Type type)
        {
            return type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>));
        }
    }
}
