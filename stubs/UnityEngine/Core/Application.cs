// Stand-in for Unity's Application: platform, paths, frame-rate settings, Quit and OpenURL (logged only).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string s_PersistentDataPath;

        /// <summary>
        /// Picks one of three desktop player values from the host OS, unlike Unity, which reports
        /// the platform of the running build and gives an editor value such as WindowsEditor inside
        /// the editor.
        /// </summary>
        public static RuntimePlatform platform => Environment.OSVersion.Platform == PlatformID.Win32NT
            ? RuntimePlatform.WindowsPlayer
            : (Environment.OSVersion.Platform == PlatformID.MacOSX ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer);

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        // A folder for saved data: $UNITY_PERSISTENT_DATA_PATH if set, else <user data folder>/Pellabex/Outpost.
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    var path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(path))
                    {
                        var home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        if (string.IsNullOrEmpty(home))
                        {
                            home = Path.GetTempPath();
                        }
                        path = Path.Combine(home, "Pellabex", "Outpost");
                    }
                    Directory.CreateDirectory(path);
                    s_PersistentDataPath = path;
                }
                return s_PersistentDataPath;
            }
        }

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            if (FrameLoop.QuitRequested)
            {
                return;
            }
            FrameLoop.QuitRequested = true;
            Engine.Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }
    }

    /// <summary>
    /// Holds only six of Unity's members, each with Unity's number.
    /// </summary>
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        WebGLPlayer = 17
    }
}
