// Stand-in for Unity's native object lifecycle: Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy
// sent by name (private methods too), activation, the destroy queue and the scene roots.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();

        internal static void GameObjectCreated(GameObject go)
        {
            if (!go.m_IsAsset)
            {
                AttachRoot(go);
            }
        }

        internal static void AttachRoot(GameObject go)
        {
            if (go.m_IsAsset)
            {
                return;
            }
            go.m_Scene = SceneManager.GetActiveScene();
            SceneManager.Roots(go.m_Scene).Add(go.transform);
        }

        internal static void Detach(Transform t)
        {
            if (t.m_Parent != null)
            {
                t.m_Parent.m_Children.Remove(t);
                t.m_Parent = null;
            }
            else
            {
                SceneManager.Roots(t.gameObject.m_Scene).Remove(t);
            }
        }

        internal static List<Transform> RootList(GameObject go) => SceneManager.Roots(go.m_Scene);

        internal static void ComponentAdded(Component component)
        {
            if (component is MonoBehaviour mb && component.gameObject.activeInHierarchy)
            {
                WakeUp(mb);
            }
        }

        internal static void ScriptableObjectCreated(ScriptableObject so)
        {
            CallMessage(so, "Awake");
            CallMessage(so, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            var isActive = go.activeInHierarchy;
            if (!wasActive && isActive)
            {
                Activate(go);
            }
            else if (wasActive && !isActive)
            {
                Deactivate(go);
            }
        }

        internal static void Activate(GameObject go)
        {
            if (!go.m_ActiveSelf || go.m_Destroyed)
            {
                return;
            }
            foreach (var component in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                if (component is MonoBehaviour mb)
                {
                    WakeUp(mb);
                }
            }
            foreach (var child in go.transform.m_Children.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    Activate(child.gameObject);
                }
            }
        }

        private static void WakeUp(MonoBehaviour mb)
        {
            if (mb.m_Destroyed)
            {
                return;
            }
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                s_Behaviours.Add(mb);
                CallMessage(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                CallMessage(mb, "OnEnable");
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var component in go.m_Components.ToArray())
            {
                if (component is MonoBehaviour mb)
                {
                    Disable(mb);
                    Coroutines.StopAll(mb);
                }
            }
            foreach (var child in go.transform.m_Children.ToArray())
            {
                if (child.gameObject.m_ActiveSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                CallMessage(mb, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour mb) || !mb.m_Awoken || mb.m_Destroyed || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.m_Enabled)
            {
                WakeUp(mb);
            }
            else
            {
                Disable(mb);
            }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void ProcessDestroyQueue()
        {
            var due = new List<Object>();
            for (var i = 0; i < s_DestroyQueue.Count; i++)
            {
                if (s_DestroyQueue[i].Value <= Time.time)
                {
                    due.Add(s_DestroyQueue[i].Key);
                    s_DestroyQueue.RemoveAt(i);
                    i--;
                }
            }
            foreach (var obj in due)
            {
                if (!Object.IsNull(obj))
                {
                    DestroyNow(obj);
                }
            }
            s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy)
                    {
                        Deactivate(go);
                    }
                    DestroyTree(go);
                    Detach(go.transform);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component component:
                    if (component is MonoBehaviour mb)
                    {
                        Disable(mb);
                        DestroyComponent(mb);
                    }
                    component.gameObject.m_Components.Remove(component);
                    component.m_Destroyed = true;
                    break;
                case ScriptableObject so:
                    CallMessage(so, "OnDisable");
                    CallMessage(so, "OnDestroy");
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (var component in go.m_Components.ToArray())
            {
                if (component is MonoBehaviour mb)
                {
                    DestroyComponent(mb);
                }
            }
            foreach (var child in go.transform.m_Children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            foreach (var component in go.m_Components)
            {
                component.m_Destroyed = true;
            }
            go.m_Destroyed = true;
        }

        private static void DestroyComponent(MonoBehaviour mb)
        {
            Coroutines.StopAll(mb);
            Invokes.Cancel(mb);
            if (mb.m_Awoken && !mb.m_Destroyed)
            {
                CallMessage(mb, "OnDestroy");
            }
            mb.m_Destroyed = true;
        }

        // Every object of the given type in the tree of go (active ones only unless includeInactive), depth first.
        internal static void CollectInTree(GameObject go, Type type, bool includeInactive, List<Object> results)
        {
            if (go.m_Destroyed || (!includeInactive && !go.ActiveInChain))
            {
                return;
            }
            if (type == typeof(GameObject))
            {
                results.Add(go);
            }
            else
            {
                foreach (var component in go.m_Components)
                {
                    if (type.IsInstanceOfType(component) && !component.m_Destroyed)
                    {
                        results.Add(component);
                    }
                }
            }
            foreach (var child in go.transform.m_Children)
            {
                CollectInTree(child.gameObject, type, includeInactive, results);
            }
        }

        internal static void RunStart()
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Started && mb.m_OnEnableCalled && !mb.m_Destroyed)
                {
                    mb.m_Started = true;
                    CallMessage(mb, "Start");
                }
            }
        }

        internal static void Broadcast(string message, object argument = null)
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (message == "Update" || message == "LateUpdate" || message == "FixedUpdate")
                {
                    if (!mb.m_Started || !mb.m_OnEnableCalled)
                    {
                        continue;
                    }
                }
                CallMessage(mb, message, argument);
            }
        }

        internal static void Reset()
        {
            foreach (var root in SceneManager.AllRootObjects(true))
            {
                try
                {
                    DestroyNow(root);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            s_Behaviours.Clear();
            s_DestroyQueue.Clear();
        }

        // Sends a message by name as Unity does: any access level, declared on the type or a base script type.
        internal static void CallMessage(Object target, string name, object argument = null)
        {
            var method = FindMethod(target.GetType(), name, argument == null ? 0 : 1) ?? (argument == null ? null : FindMethod(target.GetType(), name, 0));
            if (method == null)
            {
                return;
            }
            try
            {
                var result = method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
                // Any message returning IEnumerator starts a coroutine here, Update and Awake
                // included. Unity reports an error for an Update written as a coroutine.
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                {
                    Coroutines.Start(mb, routine, null);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            var key = type.AssemblyQualifiedName + ":" + name + ":" + parameterCount;
            if (s_Methods.TryGetValue(key, out var cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && found == null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
            }
            s_Methods[key] = found;
            return found;
        }
    }
}
