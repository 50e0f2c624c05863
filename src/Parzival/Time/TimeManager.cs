using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Parzival.Time
{
    /// <summary>
    /// Named repeating timers and per-frame update callbacks for code that is not a MonoBehaviour.
    /// The first StartTimer or RegisterUpdateCallback creates a hidden object that survives scene
    /// loads; its Update drives everything from the engine's frame loop.
    /// Timer callbacks are kept per timer id apart from the timers themselves, so a callback can be
    /// registered before its timer starts and stays registered when the timer is stopped.
    /// </summary>
    public class TimeManager : MonoBehaviour
    {
        /// <summary>
        /// Started once by the bootstrap with a one-second interval; shared by every countdown.
        /// </summary>
        public const string OneSecondTimer = "TimeManager.OneSecondTimer";

        private class Timer
        {
            public float IntervalSeconds;
            public float NextTickTime;
        }

        private static readonly Dictionary<string, Timer> timers = new Dictionary<string, Timer>();

        private static readonly Dictionary<string, List<Action<string, float>>> timerCallbacks =
            new Dictionary<string, List<Action<string, float>>>();

        private static readonly List<Action<float>> updateCallbacks = new List<Action<float>>();

        private static readonly List<string> tickingTimerIds = new List<string>();

        private static TimeManager instance;

        /// <summary>
        /// Starting a timer id that already runs restarts it with the new interval. Timers run on
        /// real time (Time.unscaledTime), so a time scale or pause does not slow them.
        /// </summary>
        public static void StartTimer(string timerId, float intervalSeconds)
        {
            CreateInstance();

            timers[timerId] = new Timer
            {
                IntervalSeconds = intervalSeconds,
                NextTickTime = UnityEngine.Time.unscaledTime + intervalSeconds
            };
        }

        public static void StopTimer(string timerId)
        {
            timers.Remove(timerId);
        }

        /// <summary>
        /// The callback gets the timer id and its interval at every tick.
        /// </summary>
        public static void RegisterTimerCallback(string timerId, Action<string, float> callback)
        {
            if (!timerCallbacks.TryGetValue(timerId, out var callbacks))
            {
                callbacks = new List<Action<string, float>>();
                timerCallbacks.Add(timerId, callbacks);
            }

            callbacks.Add(callback);
        }

        public static void UnregisterTimerCallback(string timerId, Action<string, float> callback)
        {
            if (timerCallbacks.TryGetValue(timerId, out var callbacks))
            {
                callbacks.Remove(callback);
            }
        }

        /// <summary>
        /// The callback gets Time.deltaTime once per frame.
        /// </summary>
        public static void RegisterUpdateCallback(Action<float> callback)
        {
            CreateInstance();

            updateCallbacks.Add(callback);
        }

        public static void UnregisterUpdateCallback(Action<float> callback)
        {
            updateCallbacks.Remove(callback);
        }

        private static void CreateInstance()
        {
            if (instance != null)
            {
                return;
            }

            var timeManagerGameObject = new GameObject("[TimeManager]");
            DontDestroyOnLoad(timeManagerGameObject);
            instance = timeManagerGameObject.AddComponent<TimeManager>();
        }

        private void Update()
        {
            // Callbacks may register or unregister callbacks and timers while they run, so each
            // list is copied before it is walked.
            var deltaTime = UnityEngine.Time.deltaTime;
            foreach (var callback in updateCallbacks.ToArray())
            {
                callback(deltaTime);
            }

            var now = UnityEngine.Time.unscaledTime;
            tickingTimerIds.Clear();
            tickingTimerIds.AddRange(timers.Keys);
            foreach (var timerId in tickingTimerIds)
            {
                // A timer stopped by an earlier callback in this frame does not tick. At most one
                // tick per frame: after a long frame the timer catches up over the next frames.
                if (!timers.TryGetValue(timerId, out var timer) || now < timer.NextTickTime)
                {
                    continue;
                }

                timer.NextTickTime += timer.IntervalSeconds;

                if (!timerCallbacks.TryGetValue(timerId, out var callbacks))
                {
                    continue;
                }

                foreach (var callback in callbacks.ToArray())
                {
                    callback(timerId, timer.IntervalSeconds);
                }
            }
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
