/*
 * Filters messages by one global level, formats each once and passes it to a snapshot of the
 * registered listeners.
 */
using System;
using System.Collections.Generic;
using allalor.common.log.listeners;

namespace allalor.common.log
{
    /// <summary>
    /// The library's log: formats each message and hands it to the registered listeners.
    /// </summary>
    public static class Log
    {
        private static readonly List<LogListener> Listeners = new List<LogListener>();

        public static LogLevel Level { get; set; } = LogLevel.DEBUG;

        public static void AddListener<T>() where T : LogListener, new()
        {
            lock (Listeners)
            {
                // At most one listener that is a T is kept; repeated adds do nothing.
                if (!Listeners.Exists(l => l is T))
                    Listeners.Add(new T());
            }
        }

        public static void RemoveListener<T>() where T : LogListener
        {
            lock (Listeners)
            {
                Listeners.RemoveAll(l => l is T);
            }
        }

        public static void Trace(string format, params object[] args) { Write(LogLevel.TRACE, format, args); }
        public static void Debug(string format, params object[] args) { Write(LogLevel.DEBUG, format, args); }
        public static void Info(string format, params object[] args) { Write(LogLevel.INFO, format, args); }
        public static void Warning(string format, params object[] args) { Write(LogLevel.WARN, format, args); }
        public static void Error(string format, params object[] args) { Write(LogLevel.ERROR, format, args); }
        public static void Fatal(string format, params object[] args) { Write(LogLevel.FATAL, format, args); }

        private static void Write(LogLevel level, string format, object[] args)
        {
            // Levels compare by enum order, so with the default DEBUG only TRACE messages are
            // dropped.
            if (level < Level)
                return;
            LogListener[] listeners;
            lock (Listeners)
            {
                if (Listeners.Count == 0)
                    return;
                // The copy lets listeners run outside the lock, so a listener's Write does not
                // block AddListener or RemoveListener.
                listeners = Listeners.ToArray();
            }
            // Without arguments the format is passed on as is, so braces in it need no escaping;
            // with arguments a malformed format makes string.Format throw.
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            foreach (var listener in listeners)
                listener.Write(message, level);
        }
    }
}
