// Stand-in for Unity's MonoBehaviour: a script component with lifecycle messages, coroutines and Invoke by name.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_OnEnableCalled;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var method = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)method.Invoke(this, value == null ? null : new[] { value });
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, c => c.m_Routine == routine);

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, c => c == routine);

        public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.m_MethodName == methodName);

        /// <summary>
        /// This stub offers only Invoke and CancelInvoke by method name; Unity's MonoBehaviour also
        /// has InvokeRepeating, IsInvoking and a CancelInvoke that cancels every pending call.
        /// </summary>
        public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time);

        public void CancelInvoke(string methodName) => Invokes.Cancel(this, methodName);

    }
}
