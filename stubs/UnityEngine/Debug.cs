// Stand-in for Unity's Debug: every message is printed to the console and raised on Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object s_lock = new object();

        static void Write(LogType type, string message, string stackTrace = "")
        {
            lock (s_lock)
            {
                Console.WriteLine(type == LogType.Log ? message : $"[{type}] {message}");
                Application.RaiseLog(message, stackTrace, type);
            }
        }

        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        /// <summary>
        /// The context object is ignored here and in the overloads below; Unity uses it to
        /// highlight that object in the editor when the message is selected.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => LogFormat(format, args);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);
        public static void LogException(Exception exception) => Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");
        public static void LogException(Exception exception, Object context) => LogException(exception);

        public static void Assert(bool condition, object message = null)
        {
            if (!condition) Write(LogType.Assert, message?.ToString() ?? "Assertion failed");
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Debug.Break pauses the editor.
        /// </summary>
        public static void Break() { }
    }
}
