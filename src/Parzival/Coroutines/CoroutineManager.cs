/*
 * Lets code that is not a MonoBehaviour start and stop Unity coroutines on one shared component,
 * reached through the static Instance set in Awake. Each public method first checks that the
 * GameObject still exists, using Equals(null) to catch Unity objects that were destroyed but are
 * still referenced. If it is gone, the method does nothing or returns null. The Delayed variants
 * start a wrapper coroutine that waits in real time and then starts or stops the target. Because
 * that wrapper runs on this component, disabling or destroying the component drops any pending
 * delayed call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Parzival.Coroutines
{
    public class CoroutineManager : MonoBehaviour
    {
        public static CoroutineManager Instance { get; private set; }

        private void Awake()
        {
            // The first instance to wake keeps Instance; later ones leave it unchanged but are not
            // destroyed.
            if (Instance != null)
            {
                return;
            }
            Instance = this;
        }

        /// <summary>
        /// Unity resolves a coroutine started by name against the methods of this component, so
        /// methodName must name an IEnumerator method declared on it; the same holds for the string
        /// overloads that stop coroutines.
        /// </summary>
        public Coroutine StartExternalCoroutine(string methodName)
        {
            if(gameObject == null || gameObject.Equals(null))
            {
                return null;
            }
            return StartCoroutine(methodName);
        }

        public Coroutine StartExternalCoroutine(IEnumerator routine)
        {
            if(gameObject == null || gameObject.Equals(null))
            {
                return null;
            }
            return StartCoroutine(routine);
        }

        public Coroutine StartExternalCoroutine(string methodName, object value)
        {
            if (gameObject == null || gameObject.Equals(null))
            {
                return null;
            }
            return StartCoroutine(methodName, value);
        }

        public void StartExternalCoroutineDelayed(string methodName, float delay)
        {
            if (gameObject == null || gameObject.Equals(null))
            {
                return;
            }
            StartCoroutine(InternalStartExternalCoroutineDelayed(methodName, delay));
        }

        private IEnumerator InternalStartExternalCoroutineDelayed(string methodName, float delay)
        {
            // WaitForSecondsRealtime ignores Time.timeScale, so the delay keeps running while the
            // game is paused with a time scale of zero.
            yield return new WaitForSecondsRealtime(delay);
            StartCoroutine(methodName);
        }

        public void StartExternalCoroutineDelayed(IEnumerator routine, float delay)
        {
            if (gameObject == null || gameObject.Equals(null))
            {
                return;
            }
            StartCoroutine(InternalStartExternalCoroutineDelayed(routine, delay));
        }

        private IEnumerator InternalStartExternalCoroutineDelayed(IEnumerator routine, float delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            StartCoroutine(routine);
        }

        public void StartExternalCoroutineDelayed(string methodName, object value, float delay)
        {
            if (gameObject == null || gameObject.Equals(null))
            {
                return;
            }
            StartCoroutine(InternalStartExternalCoroutineDelayed(methodName, value, delay));
        }

        private IEnumerator InternalStartExternalCoroutineDelayed(string methodName, object value, float delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            StartCoroutine(methodName, value);
        }

        public void StopExternalCoroutine(string methodName)
        {
            if (gameObject == null || gameObject.Equals(null))
            {
                return;
            }
            StopCoroutine(methodName);
        }

        /// <summary>
        /// Stopping by IEnumerator only matches the same enumerator instance that was passed in
        /// when the coroutine was started.
        /// </summary>
        public void StopExternalCoroutine(IEnumerator routine)
        {
            if (gameObject == null || gameObject.Equals(null))
            {
                return;
            }
            StopCoroutine(routine);
        }

        public void StopExternalCoroutine(Coroutine coroutine)
        {
            if (gameObject == null || gameObject.Equals(null))
            {
                return;
            }
            StopCoroutine(coroutine);
        }

        /// <summary>
        /// The routine keeps running for delay seconds of real time and is then stopped; if it has
        /// finished by then, the stop has no effect.
        /// </summary>
        public void StopExternalCoroutineDelayed(IEnumerator routine, float delay)
        {
            if (gameObject == null || gameObject.Equals(null))
            {
                return;
            }
            StartCoroutine(InternalStopExternalCoroutineDelayed(routine, delay));
        }

        private IEnumerator InternalStopExternalCoroutineDelayed(IEnumerator routine, float delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            StopCoroutine(routine);
        }

        public void StopExternalCoroutineDelayed(Coroutine coroutine, float delay)
        {
            if (gameObject == null || gameObject.Equals(null))
            {
                return;
            }
            StartCoroutine(InternalStopExternalCoroutineDelayed(coroutine, delay));
        }

        private IEnumerator InternalStopExternalCoroutineDelayed(Coroutine coroutine, float delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            StopCoroutine(coroutine);
        }
    }
}
