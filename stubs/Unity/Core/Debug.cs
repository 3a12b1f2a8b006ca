// Stand-in for UnityEngine.Debug, LogType and UnityException: messages go to stdout and to Application.logMessageReceived(Threaded).
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context is ignored here; Unity uses it to link the message to that object in the
        /// Editor.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            var text = exception.GetType().Name + ": " + exception.Message;
            Console.WriteLine("[Exception] " + exception);
            Application.RaiseLog(text, exception.StackTrace ?? "", LogType.Exception);
        }

        /// <summary>Nothing is drawn headless.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }

        static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
            // Log-level messages get an empty stack trace here; Unity gives them one by default.
            var stack = type == LogType.Log ? "" : new System.Diagnostics.StackTrace(2, false).ToString();
            Application.RaiseLog(text, stack, type);
        }
    }
}
