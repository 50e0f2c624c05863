// Stand-in for Unity's coroutine scheduler and yield instructions: null (next frame), WaitForSeconds (scaled time),
// WaitForSecondsRealtime, WaitForEndOfFrame (after LateUpdate), a nested Coroutine or IEnumerator, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal bool m_Done;
        internal object m_Wait;
        internal float m_ResumeTime;
        internal int m_LastStepFrame;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_WaitUntil;

        public WaitForSecondsRealtime(float time)
        {
            // The deadline here is fixed when the object is made, so an instance yielded a second
            // time does not wait again. Unity counts from the first check and resets once the wait
            // ends, so a reused instance waits again.
            m_WaitUntil = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting => Time.realtimeSinceStartup < m_WaitUntil;
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            owner.m_Coroutines.Add(coroutine);
            s_Running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        private static void Step(Coroutine coroutine)
        {
            coroutine.m_LastStepFrame = Time.frameCount;
            try
            {
                if (!coroutine.m_Routine.MoveNext())
                {
                    Finish(coroutine);
                    ResumeWaiters(coroutine);
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Finish(coroutine);
                ResumeWaiters(coroutine);
                return;
            }
            if (coroutine.m_Done)
            {
                return;
            }
            var current = coroutine.m_Routine.Current;
            switch (current)
            {
                case WaitForSeconds wait:
                    coroutine.m_ResumeTime = Time.time + wait.m_Seconds;
                    break;
                case CustomYieldInstruction _:
                    break;
                case IEnumerator nested:
                    current = Start(coroutine.m_Owner, nested, null);
                    break;
            }
            coroutine.m_Wait = current;
        }

        // A coroutine waiting on one that just ended goes on in the same frame.
        private static void ResumeWaiters(Coroutine finished)
        {
            foreach (var waiter in s_Running.ToArray())
            {
                if (!waiter.m_Done && waiter.m_Wait == finished)
                {
                    Step(waiter);
                }
            }
        }

        private static void Finish(Coroutine coroutine)
        {
            coroutine.m_Done = true;
            coroutine.m_Owner.m_Coroutines.Remove(coroutine);
            s_Running.Remove(coroutine);
        }

        private static bool Ready(Coroutine coroutine, bool endOfFrame)
        {
            switch (coroutine.m_Wait)
            {
                case WaitForEndOfFrame _:
                    return endOfFrame;
                case WaitForSeconds _:
                    return !endOfFrame && Time.time >= coroutine.m_ResumeTime;
                case CustomYieldInstruction custom:
                    return !endOfFrame && !custom.keepWaiting;
                case Coroutine inner:
                    return !endOfFrame && inner.m_Done;
                case AsyncOperation operation:
                    return !endOfFrame && operation.isDone;
                default:
                    return !endOfFrame && coroutine.m_LastStepFrame < Time.frameCount;
            }
        }

        // Resumes the coroutines whose wait is over: after Update (endOfFrame false) or at the end of the frame.
        internal static void Run(bool endOfFrame)
        {
            foreach (var coroutine in s_Running.ToArray())
            {
                if (!coroutine.m_Done && Ready(coroutine, endOfFrame))
                {
                    Step(coroutine);
                }
            }
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var coroutine in owner.m_Coroutines.ToArray())
            {
                if (match(coroutine))
                {
                    Finish(coroutine);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner) => Stop(owner, c => true);

        internal static void Reset() => s_Running.Clear();
    }

    internal static class Invokes
    {
        private sealed class Entry
        {
            internal MonoBehaviour Owner;
            internal string Method;
            internal float Time;
        }

        private static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string methodName, float time)
        {
            s_Entries.Add(new Entry { Owner = owner, Method = methodName, Time = UnityEngine.Time.time + time });
        }

        internal static void Cancel(MonoBehaviour owner, string methodName = null)
        {
            s_Entries.RemoveAll(e => e.Owner == owner && (methodName == null || e.Method == methodName));
        }

        internal static void Run()
        {
            foreach (var entry in s_Entries.ToArray())
            {
                if (entry.Time > UnityEngine.Time.time || !s_Entries.Contains(entry))
                {
                    continue;
                }
                if (entry.Owner.m_Destroyed)
                {
                    s_Entries.Remove(entry);
                    continue;
                }
                s_Entries.Remove(entry);
                if (Engine.FindMethod(entry.Owner.GetType(), entry.Method, 0) == null)
                {
                    Debug.LogError("Trying to Invoke method: " + entry.Owner.GetType().Name + "." + entry.Method + " couldn't be called.");
                    continue;
                }
                Engine.CallMessage(entry.Owner, entry.Method);
            }
        }

        internal static void Reset() => s_Entries.Clear();
    }
}
