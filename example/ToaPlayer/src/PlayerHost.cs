// The start: what the Unity player does for the game (paths, first scene, frame loop), and what the screen shows.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using FrimaEngine;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ToaPlayer
{
    /// <summary>
    /// Boots the game as the Unity player would (Resources root, data paths, trusted certificate, first scene) and
    /// runs its frames; reads what the screen shows and acts on it as a player would (buttons, mouse, typing).
    /// The console program and the tests both go through this class.
    /// </summary>
    public class PlayerHost
    {
        private readonly Stopwatch mClock = new Stopwatch();
        private double mGameSeconds;
        private GameObject mMouseOver;

        public PlayerHost(PlayerSettings settings)
        {
            Settings = settings;
        }

        public PlayerSettings Settings { get; private set; }

        /// <summary>Clean slate, paths and settings, then the first scene (its Awake runs now, Start on the first frame).</summary>
        public void Boot()
        {
            Shutdown();
            Resources.RootPath = Settings.ResourcesPath;
            Directory.CreateDirectory(Settings.DataPath);
            Application.persistentDataPath = Settings.DataPath;
            PlayerPrefs.FilePath = Path.Combine(Settings.DataPath, "playerprefs.json");
            // The save file's path is read once per process from persistentDataPath (as the game does it).
            UserSavedInfo.mSavePath = Application.persistentDataPath + "/userinfo.sav";
            WWW.TrustedCertificatePath = Settings.TrustedCertificatePath;
            PhotonNetwork.RelayHost = Settings.PhotonHost;
            PhotonNetwork.RelayPort = Settings.PhotonPort;
            SetOffline(Settings.Offline);
            SetLog(Settings.Log);
            string scene = File.ReadAllText(Path.Combine(Settings.ResourcesPath, "Scenes", Settings.FirstScene + ".json"));
            HostLoop.LoadSceneFromJson(Settings.FirstScene, Expand(scene, Settings.SceneValues()));
            mClock.Restart();
            mGameSeconds = 0;
        }

        /// <summary>
        /// Ends a run: closes the connection, drops every object and the state the game keeps in statics (modules,
        /// entities, templates), so a next Boot starts as a new process would.
        /// </summary>
        public void Shutdown()
        {
            var channel = com.garrarel.snowstorm.communication.Communication.MainChannel;
            if (channel != null && (channel.Connected || channel.Connecting))
            {
                try
                {
                    channel.Disconnect(() => { });
                    channel.Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Shutdown: closing the channel failed: " + e.Message);
                }
            }
            HostLoop.Reset();
            GameState.Reset();
        }

        /// <summary>Marks the network unreachable (Application.internetReachability) or reachable.</summary>
        public void SetOffline(bool offline)
        {
            Application.internetReachability = offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        /// <summary>One frame; in real time, waits for the frame's time first (frames run fast keep no lead on the clock).</summary>
        public void Step()
        {
            if (Settings.RealTime)
            {
                double ahead = mGameSeconds - mClock.Elapsed.TotalSeconds;
                if (ahead > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(ahead));
                }
            }
            else
            {
                mGameSeconds = mClock.Elapsed.TotalSeconds;
            }
            mGameSeconds += Settings.FrameTime;
            HostLoop.Step(Settings.FrameTime);
        }

        /// <summary>Runs frames for that many seconds of game time.</summary>
        public void Wait(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / Settings.FrameTime));
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        /// <summary>Runs frames until the condition holds (checked before each frame); false after maxSeconds.</summary>
        public bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            int frames = (int)Math.Ceiling(maxSeconds / Settings.FrameTime);
            for (int i = 0; i < frames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Step();
            }
            return condition();
        }

        // ---- what the screen shows ---------------------------------------------------------

        /// <summary>
        /// The shown screens and popups, lowest layer first: the screens a scene holds itself (the inventory's, the
        /// sell screen's...), then those ScreenManager shows (none before it exists).
        /// </summary>
        public List<UIScreen> Screens
        {
            get
            {
                List<UIScreen> shown = ScreenManager.IsInstantiated ? ScreenManager.Instance.Screens.Where(s => s != null).ToList() : new List<UIScreen>();
                List<UIScreen> inScene = Object.FindObjectsOfType<UIScreen>().Where(s => s != null && s.transform.parent == null && !shown.Contains(s)).ToList();
                return inScene.Concat(shown).ToList();
            }
        }

        /// <summary>The shown, active screen or popup named so (e.g. "POPUP_FactionSelection"), or null.</summary>
        public UIScreen FindScreen(string name)
        {
            return Screens.LastOrDefault(s => s.isActiveAndEnabled && s.gameObject.name == name);
        }

        public bool IsShown(string name)
        {
            return FindScreen(name) != null;
        }

        /// <summary>Names of the shown, active screens and popups.</summary>
        public string ScreenNames()
        {
            return string.Join(", ", Screens.Where(s => s.isActiveAndEnabled).Select(s => s.gameObject.name));
        }

        /// <summary>The scene, then each shown screen or popup with its texts, buttons (and their handlers) and fields.</summary>
        public string Show()
        {
            var text = new StringBuilder();
            var named = new Dictionary<string, List<GameObject>>();
            text.AppendLine("scene: " + HostLoop.CurrentSceneName);
            foreach (UIScreen screen in Screens)
            {
                if (!screen.isActiveAndEnabled)
                {
                    continue;
                }
                text.AppendLine("  " + screen.gameObject.name + " (" + screen.GetType().Name + ")");
                Describe(screen.gameObject, "    ", text, named);
            }
            return text.ToString();
        }

        /// <param name="named">The active objects of each name met so far in this show (one search a name).</param>
        private void Describe(GameObject go, string indent, StringBuilder text, Dictionary<string, List<GameObject>> named)
        {
            string name = Label(go, named);
            foreach (Component component in go.GetComponents<Component>())
            {
                var label = component as TMP_Text;
                if (label != null && label.enabled)
                {
                    text.AppendLine(indent + "text " + name + ": \"" + label.text + "\"");
                }
                var uiText = component as Text;
                if (uiText != null && uiText.enabled)
                {
                    text.AppendLine(indent + "text " + name + ": \"" + uiText.text + "\"");
                }
                var field = component as InputField;
                if (field != null)
                {
                    text.AppendLine(indent + "field " + name + ": \"" + field.text + "\"");
                }
                var slider = component as Slider;
                if (slider != null)
                {
                    text.AppendLine(indent + "slider " + name + ": " + slider.value.ToString("0.##", CultureInfo.InvariantCulture));
                }
                var toggle = component as ToggleIgloo;
                if (toggle != null)
                {
                    text.AppendLine(indent + "toggle " + name + (toggle.isOn ? " (on)" : " (off)") + " -> " + Handlers(toggle.onValueChanged));
                }
                var button = component as Button;
                if (button != null)
                {
                    text.AppendLine(indent + "button " + name + (button.interactable ? "" : " (disabled)") + " -> " + Handlers(button.onClick));
                }
            }
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeSelf)
                {
                    Describe(child.gameObject, indent, text, named);
                }
            }
        }

        /// <summary>The object's name, with "#n" when it shares it: the n-th active object of that name that FindObject finds.</summary>
        private string Label(GameObject go, Dictionary<string, List<GameObject>> named)
        {
            List<GameObject> same;
            if (!named.TryGetValue(go.name, out same))
            {
                same = FindObjects(go.name).ToList();
                named[go.name] = same;
            }
            return same.Count > 1 ? go.name + "#" + (same.IndexOf(go) + 1) : go.name;
        }

        /// <summary>The button's wiring: Component.Method of each persistent call.</summary>
        private static string Handlers(UnityEventBase onClick)
        {
            var calls = typeof(UnityEventBase).GetField("m_PersistentCalls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(onClick) as List<PersistentCall>;
            var names = new List<string>();
            foreach (PersistentCall call in calls ?? new List<PersistentCall>())
            {
                if (call == null || !call.target)
                {
                    continue;
                }
                string owner = call.target.GetType().Name;
                var target = call.target as GameObject;
                if (target != null)
                {
                    Component holder = target.GetComponents<Component>().FirstOrDefault(c => c.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null);
                    owner = holder != null ? holder.GetType().Name : target.name;
                }
                names.Add(owner + "." + call.methodName + (string.IsNullOrEmpty(call.argument) ? "" : " " + call.argument));
            }
            return names.Count > 0 ? string.Join(", ", names) : "(none)";
        }

        // ---- acting on it -----------------------------------------------------------------------

        /// <summary>
        /// Calls Component.Method (arguments converted to its parameters) on the topmost shown screen holding that
        /// component, else on an active scene object holding it, as a button wired to it would.
        /// </summary>
        public object Press(string componentDotMethod, params string[] args)
        {
            int dot = componentDotMethod.LastIndexOf('.');
            if (dot <= 0)
            {
                throw new ArgumentException("Expected <Component>.<Method>, got '" + componentDotMethod + "'.");
            }
            string typeName = componentDotMethod.Substring(0, dot);
            string methodName = componentDotMethod.Substring(dot + 1);
            Component target = FindComponent(typeName);
            if (target == null)
            {
                throw new InvalidOperationException("No active " + typeName + " on screen.");
            }
            MethodInfo method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name == methodName && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length)
                .OrderBy(m => m.GetParameters().Length)
                .FirstOrDefault();
            if (method == null)
            {
                throw new InvalidOperationException(target.GetType().Name + " has no method " + methodName + " taking " + args.Length + " argument(s).");
            }
            ParameterInfo[] parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                values[i] = i < args.Length ? Convert(args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
            }
            try
            {
                return method.Invoke(target, values);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
        }

        private Component FindComponent(string typeName)
        {
            Func<Component, bool> matches = c => c != null && (c.GetType().Name == typeName || c.GetType().FullName == typeName)
                && (!(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled);
            foreach (UIScreen screen in Enumerable.Reverse(Screens))
            {
                if (!screen.isActiveAndEnabled)
                {
                    continue;
                }
                Component found = screen.GetComponentsInChildren<Component>(false).FirstOrDefault(matches);
                if (found != null)
                {
                    return found;
                }
            }
            foreach (GameObject go in HostLoop.SceneObjects.ToList())
            {
                if (go != null && go.activeInHierarchy)
                {
                    Component found = go.GetComponents<Component>().FirstOrDefault(matches);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        private static object Convert(string value, Type type)
        {
            if (type == typeof(string))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value, true);
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An active object by name or path, on the shown screens first, then in the scene; "name#n" is the n-th of
        /// them (objects sharing a name, e.g. "DeckButton(Clone)#2"; show numbers them so).
        /// </summary>
        public GameObject FindObject(string nameOrPath)
        {
            Match numbered = Regex.Match(nameOrPath, @"^(.+)#(\d+)$");
            int skip = numbered.Success ? int.Parse(numbered.Groups[2].Value) - 1 : 0;
            return FindObjects(numbered.Success ? numbered.Groups[1].Value : nameOrPath).Skip(skip).FirstOrDefault();
        }

        /// <summary>The active objects of that name or path, in the order FindObject takes them.</summary>
        private IEnumerable<GameObject> FindObjects(string nameOrPath)
        {
            return FindAll(nameOrPath).Where(go => go != null).Distinct();
        }

        private IEnumerable<GameObject> FindAll(string nameOrPath)
        {
            foreach (UIScreen screen in Enumerable.Reverse(Screens))
            {
                if (screen.isActiveAndEnabled)
                {
                    foreach (Transform found in FindChildren(screen.transform, nameOrPath))
                    {
                        yield return found.gameObject;
                    }
                }
            }
            yield return GameObject.Find(nameOrPath);
            foreach (GameObject root in HostLoop.GetRootGameObjects())
            {
                if (root.activeInHierarchy)
                {
                    foreach (Transform found in FindChildren(root.transform, nameOrPath))
                    {
                        yield return found.gameObject;
                    }
                }
            }
        }

        private static IEnumerable<Transform> FindChildren(Transform parent, string nameOrPath)
        {
            if (parent.name == nameOrPath)
            {
                yield return parent;
            }
            Transform direct = nameOrPath.Contains("/") ? parent.Find(nameOrPath) : null;
            if (direct != null && direct.gameObject.activeInHierarchy)
            {
                yield return direct;
            }
            foreach (Transform child in parent)
            {
                if (!child.gameObject.activeSelf)
                {
                    continue;
                }
                foreach (Transform found in FindChildren(child, nameOrPath))
                {
                    yield return found;
                }
            }
        }

        /// <summary>
        /// A click on the object: the mouse at (x, y) reaching it (OnMouseEnter), OnMouseDown, a frame, OnMouseUp and
        /// OnMouseUpAsButton, and the UI's pointer click (a button, a toggle) as the event system sends it.
        /// </summary>
        public void Click(GameObject target, float x, float y)
        {
            Input.SetMousePosition(x, y);
            Require(target);
            MoveMouseTo(target);
            HostLoop.SendMouseMessage(target, "OnMouseDown");
            Step();
            HostLoop.SendMouseMessage(target, "OnMouseUp");
            HostLoop.SendMouseMessage(target, "OnMouseUpAsButton");
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { position = new Vector2(x, y) }, ExecuteEvents.pointerClickHandler);
            Step();
        }

        /// <summary>
        /// A drag of the object from one point to another: the mouse reaching it (OnMouseEnter), OnMouseDown, OnMouseDrag
        /// over that many frames, OnMouseUp.
        /// </summary>
        public void Drag(GameObject target, float fromX, float fromY, float toX, float toY, int frames = 10)
        {
            Require(target);
            Input.SetMousePosition(fromX, fromY);
            MoveMouseTo(target);
            HostLoop.SendMouseMessage(target, "OnMouseDown");
            Step();
            for (int i = 1; i <= frames; i++)
            {
                float t = (float)i / frames;
                Input.SetMousePosition(fromX + (toX - fromX) * t, fromY + (toY - fromY) * t);
                HostLoop.SendMouseMessage(target, "OnMouseDrag");
                Step();
            }
            HostLoop.SendMouseMessage(target, "OnMouseUp");
            Step();
        }

        /// <summary>The mouse reaches the object: OnMouseExit on the one it leaves, OnMouseEnter on this one.</summary>
        private void MoveMouseTo(GameObject target)
        {
            if (target != mMouseOver)
            {
                HostLoop.SendMouseMessage(mMouseOver, "OnMouseExit");
                HostLoop.SendMouseMessage(target, "OnMouseEnter");
                mMouseOver = target;
            }
        }

        private static void Require(GameObject target)
        {
            if (target == null)
            {
                throw new InvalidOperationException("No such active object.");
            }
        }

        /// <summary>The back key (Escape, Android's back button): down and up in the next frame.</summary>
        public void Back()
        {
            Input.PressKeyForOneFrame(KeyCode.Escape);
            Step();
        }

        /// <summary>Types into the named input field as a player would (value changed, then end of edit).</summary>
        public void Type(string field, string text)
        {
            GameObject go = FindObject(field);
            InputField input = go != null ? go.GetComponent<InputField>() : null;
            if (input == null)
            {
                throw new InvalidOperationException("No active input field '" + field + "'.");
            }
            input.SimulateTyping(text);
        }

        // ---- settings -------------------------------------------------------------------

        private static string Expand(string text, Dictionary<string, string> values)
        {
            return Regex.Replace(text, @"\$\{([A-Z0-9_]+)\}", m =>
            {
                string value;
                return values.TryGetValue(m.Groups[1].Value, out value) ? value : m.Value;
            });
        }

        private static void SetLog(string level)
        {
            switch ((level ?? "").ToLowerInvariant())
            {
                case "all":
                    Debug.MinimumOutput = LogType.Log;
                    break;
                case "warnings":
                    Debug.MinimumOutput = LogType.Warning;
                    break;
                case "none":
                    Debug.Output = null;
                    break;
                default:
                    Debug.MinimumOutput = LogType.Error;
                    break;
            }
        }
    }
}
