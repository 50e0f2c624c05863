// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityEvent<T0>): listeners set in data really run on Invoke.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// A listener set in data (a prefab): a method of the target called by name, with no argument, the
    /// event's argument, or the argument kept here that fits the method's one parameter.
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        public Object m_ObjectArgument;
        public int m_IntArgument;
        public float m_FloatArgument;
        public string m_StringArgument;
        public bool m_BoolArgument;
        public bool m_UseEventArgument;

        internal void Invoke(object[] eventArgs)
        {
            if (m_Target == null || string.IsNullOrEmpty(m_MethodName))
            {
                return;
            }

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // The method is taken by name and by the shape of its parameters, the first that fits
            // in reflection order; Unity instead picks it by the listener mode and argument type
            // stored with the call.
            foreach (var method in m_Target.GetType().GetMethods(flags))
            {
                if (method.Name != m_MethodName)
                {
                    continue;
                }

                var parameters = method.GetParameters();
                if (parameters.Length == 0 && !m_UseEventArgument)
                {
                    method.Invoke(m_Target, null);
                    return;
                }

                if (parameters.Length != 1)
                {
                    continue;
                }

                var parameterType = parameters[0].ParameterType;
                if (m_UseEventArgument)
                {
                    if (eventArgs.Length == 1 && (eventArgs[0] == null || parameterType.IsInstanceOfType(eventArgs[0])))
                    {
                        method.Invoke(m_Target, eventArgs);
                        return;
                    }

                    continue;
                }

                object argument;
                if (parameterType == typeof(int))
                {
                    argument = m_IntArgument;
                }
                else if (parameterType == typeof(float))
                {
                    argument = m_FloatArgument;
                }
                else if (parameterType == typeof(string))
                {
                    argument = m_StringArgument;
                }
                else if (parameterType == typeof(bool))
                {
                    argument = m_BoolArgument;
                }
                else if (typeof(Object).IsAssignableFrom(parameterType))
                {
                    argument = m_ObjectArgument;
                }
                else
                {
                    continue;
                }

                method.Invoke(m_Target, new[] {argument});
                return;
            }

            Debug.LogWarning($"UnityEvent: {m_Target.GetType().Name} has no method {m_MethodName} to call");
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField]
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected void InvokePersistentCalls(object[] eventArgs)
        {
            if (m_PersistentCalls == null)
            {
                return;
            }

            foreach (var call in m_PersistentCalls.ToArray())
            {
                call.Invoke(eventArgs);
            }
        }
    }

    /// <summary>
    /// This stub keeps only the calls set in data and has no AddListener, so nothing added at run
    /// time is called; Unity's Invoke runs those listeners as well.
    /// </summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void Invoke()
        {
            InvokePersistentCalls(new object[0]);
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0)
        {
            InvokePersistentCalls(new object[] {arg0});
        }
    }
}
