// Stand-in for UnityEngine.Debug: log lines go to Engine.log.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Engine.log?.Invoke(message?.ToString() ?? "Null"); }
        public static void LogWarning(object message) { Engine.log?.Invoke("Warning: " + (message?.ToString() ?? "Null")); }
        public static void LogError(object message) { Engine.log?.Invoke("Error: " + (message?.ToString() ?? "Null")); }
        public static void LogException(Exception e) { Engine.log?.Invoke("Exception: " + e); }

        public static void Assert(bool condition)
        {
            if (!condition)
                LogError("Assertion failed");
        }

        /// <summary>
        /// Break only writes a log line here. In Unity it pauses the editor.
        /// </summary>
        public static void Break() { Log("Debug.Break"); }
    }
}
