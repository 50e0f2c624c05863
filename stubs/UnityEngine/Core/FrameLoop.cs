// Stand-in for Unity's player loop: the entry that the Player host and the tests call to run frames.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    public static class FrameLoop
    {
        private static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        private static double s_LastTickClock = -1;

        // If > 0, each frame advances Time by exactly this many seconds (deterministic tests); else by the real time elapsed.
        public static float FixedDeltaTime { get; set; }

        // Set by Application.Quit.
        public static bool QuitRequested { get; internal set; }

        // Runs the action on the main thread at the start of the next frame; callable from any thread.
        public static void Post(Action action)
        {
            s_Posted.Enqueue(action);
        }

        // One frame: posted actions, time, finished async operations, Start, Update, Invoke, coroutines, LateUpdate,
        // WaitForEndOfFrame coroutines, then the objects destroyed during the frame.
        public static void Tick()
        {
            while (s_Posted.TryDequeue(out var action))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            AdvanceTime();
            AsyncOperation.RunPending();
            Engine.RunStart();
            Engine.Broadcast("FixedUpdate");
            Engine.Broadcast("Update");
            Invokes.Run();
            Coroutines.Run(false);
            Engine.Broadcast("LateUpdate");
            Coroutines.Run(true);
            Engine.ProcessDestroyQueue();
        }

        public static void Tick(int frames)
        {
            for (var i = 0; i < frames; i++)
            {
                Tick();
            }
        }

        // Runs frames (paced to Application.targetFrameRate, 60 if unset) until the condition holds or maxSeconds of
        // real time have passed. Returns whether the condition became true.
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            var start = Time.ClockSeconds;
            while (true)
            {
                if (condition())
                {
                    return true;
                }
                if (Time.ClockSeconds - start >= maxSeconds)
                {
                    return false;
                }
                var frameStart = Time.ClockSeconds;
                Tick();
                var frameTime = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                var wait = frameTime - (Time.ClockSeconds - frameStart);
                if (wait > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
            }
        }

        // Runs frames until Application.Quit or until the given seconds of real time have passed.
        public static void Run(float seconds)
        {
            RunUntil(() => QuitRequested, seconds);
        }

        // Sends OnApplicationPause(paused) to the scripts, as when the app goes to or comes back from the background.
        public static void ApplicationPause(bool paused)
        {
            Engine.Broadcast("OnApplicationPause", paused);
        }

        // Destroys every object and clears the scenes, coroutines, invokes, queued work and time (for tests).
        // FixedDeltaTime is kept.
        public static void Reset()
        {
            Engine.Reset();
            Coroutines.Reset();
            Invokes.Reset();
            AsyncOperation.Reset();
            SceneManagement.SceneManager.Reset();
            Resources.Reset();
            while (s_Posted.TryDequeue(out _))
            {
            }
            Time.Reset();
            Input.Reset();
            s_LastTickClock = -1;
            QuitRequested = false;
        }

        private static void AdvanceTime()
        {
            var now = Time.ClockSeconds;
            float delta;
            if (FixedDeltaTime > 0f)
            {
                delta = FixedDeltaTime;
                Time.s_RealOffset += FixedDeltaTime;
            }
            else
            {
                delta = s_LastTickClock < 0 ? 0f : (float)(now - s_LastTickClock);
                delta = Math.Min(delta, Time.maximumDeltaTime);
            }
            s_LastTickClock = now;
            Time.frameCount++;
            Time.unscaledDeltaTime = delta;
            Time.unscaledTime += delta;
            Time.deltaTime = delta * Time.timeScale;
            Time.time += Time.deltaTime;
        }
    }
}
