// Stand-in for Unity's Time: frame time kept by the frame loop (FrameLoop).
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static float s_TimeScale = 1f;
        internal static double s_RealOffset;

        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static float unscaledTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; }

        public static int frameCount { get; internal set; }

        public static float maximumDeltaTime { get; } = 0.33333334f;

        public static float timeScale => s_TimeScale;

        // Real seconds since start; with FrameLoop.FixedDeltaTime set it advances by that step each frame instead.
        public static float realtimeSinceStartup => FrameLoop.FixedDeltaTime > 0f ? (float)s_RealOffset : (float)s_Clock.Elapsed.TotalSeconds;

        internal static double ClockSeconds => s_Clock.Elapsed.TotalSeconds;

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
            s_TimeScale = 1f;
            s_RealOffset = 0;
        }
    }
}
