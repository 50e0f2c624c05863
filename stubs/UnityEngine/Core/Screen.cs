// Stand-in for Unity's Screen, SystemInfo and their enums: a fixed 1080x1920 portrait screen and a plain device description.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1080;

        public static int height { get; private set; } = 1920;

        public static float dpi => 326f;

        public static bool fullScreen { get; set; } = true;

        /// <summary>
        /// This is read-only and stays Portrait here, while Unity lets orientation be set.
        /// </summary>
        public static ScreenOrientation orientation { get; } = ScreenOrientation.Portrait;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        /// <summary>
        /// Width, height and fullScreen change at once here, whereas Unity applies a resolution
        /// switch only after the current frame finishes.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Stand-in";

        public static string deviceName => Environment.MachineName;

        public static string deviceUniqueIdentifier => "standin-" + Environment.MachineName.ToLowerInvariant();

        public static string graphicsDeviceName => "Null Device";

        public static string graphicsDeviceVendor => "None";

        public static string graphicsDeviceVersion => "Null";

        public static int graphicsDeviceID => 0;

        public static int graphicsDeviceVendorID => 0;

        public static int graphicsShaderLevel => 50;

        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
    }
}
