// Engine stand-in: UnityEngine.Debug. Log lines print to the console with their kind.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public class Logger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        public static Logger logger { get; private set; } = new Logger();
        internal static void Reset() { logger = new Logger(); }

        static void Write(LogType type, object message)
        {
            if (!logger.logEnabled) return;
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine("[" + type + "] " + text);
            StandIn.Write(type, text);
        }
        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context is ignored here; in the Unity Editor it marks the object that a click on the
        /// log entry selects.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
    }
}
