// Stand-in for the deltaDNA analytics SDK (not its code): records calls and events in memory, sends nothing.
using System.Collections.Generic;

namespace DeltaDNA
{
    /// <summary>The SDK entry point. Nothing leaves the process; tests read the public state.</summary>
    public class DDNA
    {
        private static DDNA sInstance;

        public static DDNA Instance
        {
            get { return sInstance ?? (sInstance = new DDNA()); }
        }

        /// <summary>Drops the instance and everything it recorded (for tests).</summary>
        public static void Reset()
        {
            sInstance = null;
        }

        /// <summary>Every event passed to RecordEvent, in order.</summary>
        public readonly List<GameEvent> RecordedEvents = new List<GameEvent>();

        public bool HasStarted { get; private set; }
        public string EnvironmentKey { get; private set; }
        public string CollectURL { get; private set; }
        public string EngageURL { get; private set; }
        public Logger.Level LoggingLevel { get; private set; } = Logger.Level.WARNING;
        public string ClientVersion { get; set; }

        public void StartSDK(string envKey, string collectURL, string engageURL)
        {
            EnvironmentKey = envKey;
            CollectURL = collectURL;
            EngageURL = engageURL;
            HasStarted = true;
        }

        public void SetLoggingLevel(Logger.Level level)
        {
            LoggingLevel = level;
        }

        public void RecordEvent(GameEvent gameEvent)
        {
            RecordedEvents.Add(gameEvent);
        }
    }

    public static class Logger
    {
        public enum Level
        {
            DEBUG,
            INFO,
            WARNING,
            ERROR
        }
    }
}
