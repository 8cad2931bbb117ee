// Stand-in for the Unity engine: Debug, raising Application.logMessageReceived (printed when nothing listens)
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        // The loader listens here, as it does to put the engine's log in its own.
        public static event LogCallback logMessageReceived;

        // False when nothing listens.
        internal static bool Raise(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            return logMessageReceived != null;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            // Messages reach listeners with an empty stack trace here; Unity passes the caller's
            // trace for Log, LogWarning and LogError by default.
            Write(message?.ToString(), "", LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Write(message?.ToString(), "", LogType.Warning);
        }

        public static void LogError(object message)
        {
            Write(message?.ToString(), "", LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        private static void Write(string message, string stackTrace, LogType type)
        {
            if (!Application.Raise(message, stackTrace, type))
            {
                Console.WriteLine(type == LogType.Log ? message : type + ": " + message + (stackTrace.Length > 0 ? "\n" + stackTrace : ""));
            }
        }
    }
}
