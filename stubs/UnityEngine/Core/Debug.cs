// Stand-in for Unity's Debug: log messages written to the console (warnings and errors to standard error).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("Log", message, Console.Out);

        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));

        public static void LogWarning(object message) => Write("Warning", message, Console.Error);

        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));

        public static void LogError(object message) => Write("Error", message, Console.Error);

        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));

        public static void LogException(Exception exception) => Write("Exception", exception, Console.Error);

        // Pauses the editor in Unity; the stand-in only notes it.
        public static void Break() => Write("Break", "Debug.Break", Console.Out);

        private static void Write(string kind, object message, System.IO.TextWriter writer)
        {
            lock (typeof(Debug))
            {
                writer.WriteLine("[" + kind + "] " + (message ?? "Null"));
            }
        }
    }
}
