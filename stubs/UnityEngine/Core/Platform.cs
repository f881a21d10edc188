// Stand-in for Unity's UnityEngine API (not Unity's code): Time, Input, Screen, Application, Debug, PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Frame time, advanced by HostLoop.Step.</summary>
    public static class Time
    {
        private static float s_DeltaTime;
        internal static bool s_InFixedUpdate;

        /// <summary>Scaled frame time (fixedDeltaTime inside FixedUpdate).</summary>
        public static float deltaTime => s_InFixedUpdate ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// This is the sum of the frame deltas passed to BeginFrame, not wall-clock time as in
        /// Unity, so it only moves when a frame is stepped.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        /// <summary>
        /// This mirrors time and is never reset by a scene load, while Unity restarts it at each
        /// level load.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// This mirrors time, while Unity gives the start time of the latest FixedUpdate step.
        /// </summary>
        public static float fixedTime => time;
        /// <summary>
        /// This is the plain scaled delta with no smoothing, unlike Unity's smoothed value.
        /// </summary>
        public static float smoothDeltaTime => s_DeltaTime;

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            dt = Math.Max(0f, dt);
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            s_DeltaTime = Math.Min(dt, maximumDeltaTime) * timeScale;
            time += s_DeltaTime;
        }

        internal static void Reset()
        {
            s_DeltaTime = 0f;
            unscaledDeltaTime = 0f;
            time = 0f;
            unscaledTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            maximumDeltaTime = 1f / 3f;
            fixedDeltaTime = 0.02f;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift = 304,
        LeftControl = 306,
        Mouse0 = 323, Mouse1, Mouse2
    }

    /// <summary>
    /// Input driven by the host: set mousePosition, tap a key for one frame
    /// (<see cref="PressKeyForOneFrame"/>: GetKeyDown, GetKey and GetKeyUp are all true during the
    /// next Step) or hold/release it (<see cref="SetKey"/>).
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_PendingDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_PendingUp = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_PendingTap = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        /// <summary>
        /// This is fixed at zero, so no touches are ever reported, unlike Unity on a touch device.
        /// </summary>
        public static int touchCount => 0;
        public static bool anyKey => s_Held.Count > 0 || s_Down.Count > 0;

        public static void SetMousePosition(float x, float y)
        {
            mousePosition = new Vector3(x, y, 0f);
        }

        public static void PressKeyForOneFrame(KeyCode key)
        {
            s_PendingTap.Add(key);
        }

        public static void SetKey(KeyCode key, bool held)
        {
            if (held)
            {
                s_PendingDown.Add(key);
            }
            else
            {
                s_PendingUp.Add(key);
            }
        }

        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetKey(KeyCode key) => s_Held.Contains(key) || s_Down.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        internal static void BeginFrame()
        {
            foreach (KeyCode k in s_PendingDown)
            {
                if (s_Held.Add(k))
                {
                    s_Down.Add(k);
                }
            }
            foreach (KeyCode k in s_PendingUp)
            {
                if (s_Held.Remove(k))
                {
                    s_Up.Add(k);
                }
            }
            foreach (KeyCode k in s_PendingTap)
            {
                s_Down.Add(k);
                s_Up.Add(k);
            }
            s_PendingDown.Clear();
            s_PendingUp.Clear();
            s_PendingTap.Clear();
        }

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            s_Held.Clear();
            s_PendingDown.Clear();
            s_PendingUp.Clear();
            s_PendingTap.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed, settable defaults, while Unity reports the real screen, and its width
        /// and height have no setter.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 160f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    /// <summary>Player settings the start sets (paths, platform, reachability); OpenURL/Quit are recorded.</summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string s_PersistentDataPath;

        /// <summary>Raised by every Debug.Log*.</summary>
        public static event LogCallback logMessageReceived;

        /// <summary>Settable; default env TOA_DATA_PATH, else a "toa-data" folder in the temp directory. Created on read.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("TOA_DATA_PATH");
                    s_PersistentDataPath = string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "toa-data") : env;
                }
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            // Unity's persistentDataPath is read-only and chosen by the platform, while here it
            // can be assigned or taken from an environment variable.
            set { s_PersistentDataPath = value; }
        }

        public static string dataPath { get; set; } = AppContext.BaseDirectory;
        public static string temporaryCachePath { get; set; } = Path.GetTempPath();
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>
        /// These are fixed answers, while Unity reports the real play and editor state.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isWebPlayer => false;
        public static string bundleIdentifier { get; set; } = "com.example.toa";
        public static string identifier => bundleIdentifier;
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "toa";
        public static string companyName { get; set; } = "";
        public static string unityVersion => "stand-in";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>URLs passed to OpenURL, oldest first.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>True once Application.Quit (or HostLoop.Quit) was called.</summary>
        public static bool isQuitting { get; internal set; }

        public static void OpenURL(string url)
        {
            // The URL is only recorded in OpenedUrls and nothing is opened, unlike Unity, which
            // hands it to the system.
            OpenedUrls.Add(url);
        }

        public static void Quit()
        {
            // This only sets a flag and the program keeps running, unlike a Unity player, which
            // shuts down.
            isQuitting = true;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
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
                Console.Error.WriteLine("logMessageReceived handler threw: " + e);
            }
        }

        internal static void ResetState()
        {
            OpenedUrls.Clear();
            isQuitting = false;
        }
    }

    /// <summary>Logs to <see cref="Output"/> (stderr by default) and raises Application.logMessageReceived.</summary>
    public static class Debug
    {
        private static TextWriter s_Output;
        private static bool s_OutputSet;

        /// <summary>Where log lines go: the current Console.Error unless set; null silences them (the event still fires).</summary>
        public static TextWriter Output
        {
            get { return s_OutputSet ? s_Output : Console.Error; }
            set
            {
                s_Output = value;
                s_OutputSet = true;
            }
        }

        /// <summary>Lowest type written to Output (Log writes everything).</summary>
        public static LogType MinimumOutput { get; set; } = LogType.Log;

        /// <summary>
        /// This is always true here, while Unity gives true only in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(LogType.Log, message, null);
        /// <summary>
        /// The context object is dropped in this stub, while in Unity it links the console message
        /// to that object.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message, null);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, null);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "");
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        /// <summary>
        /// These draw calls have empty bodies, so nothing is drawn, while Unity draws the lines in
        /// the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        /// <summary>
        /// This has an empty body, while Unity pauses the editor.
        /// </summary>
        public static void Break()
        {
        }

        private static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            TextWriter output = Output;
            // Log (3) is the most verbose; Error (0)/Exception (4) the least.
            if (output != null && Rank(type) >= Rank(MinimumOutput))
            {
                lock (output)
                {
                    output.WriteLine("[" + type + "] " + text + (string.IsNullOrEmpty(stackTrace) ? "" : Environment.NewLine + stackTrace));
                }
            }
            Application.RaiseLog(text, stackTrace ?? Environment.StackTrace, type);
        }

        private static int Rank(LogType type)
        {
            switch (type)
            {
                case LogType.Log: return 0;
                case LogType.Warning: return 1;
                default: return 2;
            }
        }
    }

    /// <summary>
    /// Key/value preferences kept in a JSON file (default: persistentDataPath/playerprefs.json,
    /// settable with <see cref="FilePath"/>); written on Save() and on every Set*/Delete*.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> s_Values;
        private static string s_FilePath;

        public static string FilePath
        {
            get { return s_FilePath ?? Path.Combine(Application.persistentDataPath, "playerprefs.json"); }
            set
            {
                s_FilePath = value;
                s_Values = null;
            }
        }

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = new Dictionary<string, JsonElement>();
                    string file = FilePath;
                    if (File.Exists(file))
                    {
                        try
                        {
                            s_Values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file))
                                       ?? new Dictionary<string, JsonElement>();
                        }
                        catch (JsonException e)
                        {
                            Debug.LogWarning("PlayerPrefs: unreadable file " + file + ": " + e.Message);
                        }
                    }
                }
                return s_Values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : defaultValue;
        }

        public static void SetString(string key, string value) => Set(key, JsonSerializer.SerializeToElement(value ?? ""));
        public static void SetInt(string key, int value) => Set(key, JsonSerializer.SerializeToElement(value));
        public static void SetFloat(string key, float value) => Set(key, JsonSerializer.SerializeToElement((double)value));

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
            {
                Save();
            }
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            string file = FilePath;
            string dir = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(file, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
        }

        private static void Set(string key, JsonElement value)
        {
            // Every Set rewrites the whole file at once, while Unity keeps changes in memory until
            // Save or a normal quit.
            Values[key] = value;
            Save();
        }
    }
}
