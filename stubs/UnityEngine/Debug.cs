// Stand-in for the Unity engine: Debug, the log (written to the console). Every message also goes to MessageLogged
// (condition, stack trace, type), which Application.logMessageReceived passes on.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private static readonly object consoleLock = new object();

        internal static event Action<string, string, LogType> MessageLogged;

        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? string.Empty : type + ": ";
            lock (consoleLock)
            {
                Console.Out.WriteLine(prefix + text);
            }
            Raise(text, string.Empty, type);
        }

        private static void Raise(string condition, string stackTrace, LogType type)
        {
            Action<string, string, LogType> handler = MessageLogged;
            if (handler == null)
            {
                return;
            }
            try
            {
                handler(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                lock (consoleLock)
                {
                    Console.Out.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// Unity's Log, LogWarning and LogError also have overloads taking a context object, which
        /// this stub lacks. Here the stack trace handed to MessageLogged is always empty, whereas
        /// Unity supplies one unless stack trace logging is turned off.
        /// </summary>
        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            lock (consoleLock)
            {
                Console.Out.WriteLine(exception);
            }
            Raise(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty, LogType.Exception);
        }

        // Lines are drawn only in the editor's scene view; a run without one draws nothing.
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }
    }
}
