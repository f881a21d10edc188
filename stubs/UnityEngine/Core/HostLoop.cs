// Stand-in for Unity's UnityEngine API (not Unity's code): the host frame loop, lifecycle messages and scenes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// What the Unity player does around the game code, driven by the host program:
    /// <list type="bullet">
    /// <item><see cref="Step"/> runs one frame: Start (components not yet started), FixedUpdate,
    /// trigger messages, Update, coroutines (yield null / WaitForSeconds / nested / custom), LateUpdate,
    /// pending Destroys, WaitForEndOfFrame coroutines, then the Destroys they asked for.</item>
    /// <item>Awake/OnEnable run when a component is added to (or instantiated on) an object active
    /// in the hierarchy; Awake is deferred until first activation otherwise.</item>
    /// <item>Messages are found by name through reflection on the class and its bases (any
    /// visibility); the most derived declaration is called once.</item>
    /// </list>
    /// Exceptions thrown by game messages are logged (Debug.LogException) and the frame goes on.
    /// </summary>
    public static class HostLoop
    {
        private static readonly List<GameObject> s_SceneObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, float>> s_PendingDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Messages = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly List<Action> s_NextFrame = new List<Action>();
        private static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();
        private static bool s_InStep;
        private static float s_FixedAccumulator;

        [ThreadStatic] private static GameObject s_ConstructingOwner;

        /// <summary>
        /// When true (default), AddComponent fills the new MonoBehaviour's null serialized fields of
        /// Object types with blank objects (a child GameObject carrying the component), as loading a
        /// scene would. Components built from prefab/scene descriptions are not filled.
        /// </summary>
        public static bool FillBlankReferences { get; set; } = true;

        /// <summary>When true, exceptions thrown by game messages and coroutines are rethrown after being logged.</summary>
        public static bool RethrowExceptions { get; set; }

        /// <summary>Name of the last scene loaded with <see cref="LoadScene"/> (null before).</summary>
        public static string CurrentSceneName { get; private set; }

        /// <summary>Live scene GameObjects (not prefab templates), roots and children, in creation order.</summary>
        public static IEnumerable<GameObject> SceneObjects
        {
            get { return s_SceneObjects.Where(g => !g.m_Destroyed).ToArray(); }
        }

        /// <summary>Live root GameObjects of the scene.</summary>
        public static GameObject[] GetRootGameObjects()
        {
            return s_SceneObjects.Where(g => !g.m_Destroyed && g.m_Transform.m_Parent == null).ToArray();
        }

        internal static GameObject ConstructingOwner
        {
            get { return s_ConstructingOwner; }
        }

        // ---- frame loop --------------------------------------------------------------------

        /// <summary>Runs one frame of <paramref name="deltaTime"/> seconds (unscaled).</summary>
        public static void Step(float deltaTime)
        {
            if (s_InStep)
            {
                throw new InvalidOperationException("HostLoop.Step called from inside a frame.");
            }
            s_InStep = true;
            try
            {
                Time.BeginFrame(deltaTime);
                Input.BeginFrame();
                RunQueued();
                RunStarts();

                s_FixedAccumulator += Time.deltaTime;
                int fixedSteps = 0;
                while (s_FixedAccumulator >= Time.fixedDeltaTime && fixedSteps < 10)
                {
                    s_FixedAccumulator -= Time.fixedDeltaTime;
                    fixedSteps++;
                    Time.s_InFixedUpdate = true;
                    try
                    {
                        CallOnStarted("FixedUpdate");
                    }
                    finally
                    {
                        Time.s_InFixedUpdate = false;
                    }
                }
                if (fixedSteps == 10)
                {
                    s_FixedAccumulator = 0f;
                }
                SendTriggerMessages();

                CallOnStarted("Update");
                Coroutines.ResumeAfterUpdate();
                CallOnStarted("LateUpdate");
                // Unity destroys before rendering; end-of-frame coroutines run after it.
                ProcessDestroys();
                Coroutines.ResumeEndOfFrame();
                ProcessDestroys();
                Input.EndFrame();
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                s_SceneObjects.RemoveAll(g => g.m_Destroyed);
            }
            finally
            {
                s_InStep = false;
            }
        }

        /// <summary>Queues an action for the start of the next Step (callable from any thread).</summary>
        public static void RunNextFrame(Action action)
        {
            lock (s_NextFrame)
            {
                s_NextFrame.Add(action);
            }
        }

        private static void RunQueued()
        {
            Action[] actions;
            lock (s_NextFrame)
            {
                actions = s_NextFrame.ToArray();
                s_NextFrame.Clear();
            }
            foreach (Action action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    if (RethrowExceptions)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>Steps frames of <paramref name="frameTime"/> until <paramref name="seconds"/> of unscaled time have passed.</summary>
        public static void RunFor(float seconds, float frameTime = 1f / 30f)
        {
            float end = Time.unscaledTime + seconds - frameTime * 0.001f;
            do
            {
                Step(frameTime);
            }
            while (Time.unscaledTime < end);
        }

        /// <summary>Steps frames until the condition holds; false when maxFrames ran out first.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000, float frameTime = 1f / 30f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Step(frameTime);
            }
            return condition();
        }

        /// <summary>Destroys every object (OnDisable/OnDestroy run), clears coroutines, caches, time and input.</summary>
        public static void Reset()
        {
            foreach (GameObject root in GetRootGameObjects())
            {
                DestroyNow(root);
            }
            s_SceneObjects.Clear();
            s_Behaviours.Clear();
            s_PendingDestroys.Clear();
            lock (s_NextFrame)
            {
                s_NextFrame.Clear();
            }
            s_FixedAccumulator = 0f;
            s_InStep = false;
            Coroutines.Clear();
            Resources.ClearCache();
            Time.Reset();
            Input.Reset();
            Application.ResetState();
            Purchasing.UnityPurchasing.Reset();
            CurrentSceneName = null;
        }

        /// <summary>Sends OnApplicationQuit to every behaviour and marks the application as quitting.</summary>
        public static void Quit()
        {
            Application.isQuitting = true;
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (Object.IsAlive(mb) && mb.m_Awoken)
                {
                    Call(mb, "OnApplicationQuit");
                }
            }
        }

        /// <summary>Sends OnApplicationPause(paused) to every awake behaviour.</summary>
        public static void Pause(bool paused)
        {
            SendToAll("OnApplicationPause", paused);
        }

        /// <summary>Sends OnApplicationFocus(focused) to every awake behaviour.</summary>
        public static void Focus(bool focused)
        {
            SendToAll("OnApplicationFocus", focused);
        }

        /// <summary>
        /// Calls a mouse message (OnMouseDown, OnMouseUp, OnMouseDrag, OnMouseEnter, OnMouseExit,
        /// OnMouseUpAsButton, OnMouseOver) on the enabled behaviours of the target. Returns whether
        /// any behaviour had it.
        /// </summary>
        public static bool SendMouseMessage(GameObject target, string message)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            bool received = false;
            foreach (Component c in target.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled && FindMessage(mb.GetType(), message, 0) != null)
                {
                    Call(mb, message);
                    received = true;
                }
            }
            return received;
        }

        /// <summary>
        /// The physics step's trigger messages: OnTriggerEnter/OnTriggerExit(Collider other) go to the behaviours of
        /// both objects of each pair of enabled colliders on active objects, one of them a trigger and one of the two
        /// objects with a Rigidbody, when their bounds begin or stop to overlap. A pair whose collider left (disabled,
        /// deactivated, destroyed) is dropped with no message.
        /// </summary>
        private static void SendTriggerMessages()
        {
            List<Collider> colliders = s_SceneObjects.SelectMany(g => g.m_Components).OfType<Collider>()
                .Where(c => !c.m_Destroyed && c.enabled && c.gameObject.activeInHierarchy).ToList();
            var touching = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject
                        && (a.GetComponent<Rigidbody>() != null || b.GetComponent<Rigidbody>() != null) && a.bounds.Intersects(b.bounds))
                    {
                        touching.Add((a, b));
                        if (!s_Touching.Contains((a, b)))
                        {
                            SendTrigger("OnTriggerEnter", a, b);
                        }
                    }
                }
            }
            var present = new HashSet<Collider>(colliders);
            foreach ((Collider a, Collider b) in s_Touching)
            {
                if (!touching.Contains((a, b)) && present.Contains(a) && present.Contains(b))
                {
                    SendTrigger("OnTriggerExit", a, b);
                }
            }
            s_Touching = touching;
        }

        /// <summary>Sends the message to the behaviours of each object with the other collider (disabled ones too, as Unity does).</summary>
        private static void SendTrigger(string message, Collider a, Collider b)
        {
            foreach ((Collider self, Collider other) in new[] { (a, b), (b, a) })
            {
                foreach (MonoBehaviour mb in self.gameObject.m_Components.OfType<MonoBehaviour>().ToArray())
                {
                    if (Object.IsAlive(mb) && mb.m_Awoken)
                    {
                        Call(mb, message, other);
                    }
                }
            }
        }

        // ---- scenes ------------------------------------------------------------------------

        /// <summary>
        /// Loads <c>&lt;Resources.RootPath&gt;/Scenes/&lt;name&gt;.json</c> = <c>{ "objects": [ GameObject descriptions ] }</c>:
        /// destroys the scene's objects except DontDestroyOnLoad ones, then builds the new ones
        /// (Awake/OnEnable now, Start on the next Step).
        /// </summary>
        public static void LoadScene(string name)
        {
            string file = Path.Combine(Resources.RootPath, "Scenes", name + ".json");
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("Scene description not found: " + file, file);
            }
            LoadSceneFromJson(name, File.ReadAllText(file));
        }

        /// <summary>Same as LoadScene with the description given as text.</summary>
        public static void LoadSceneFromJson(string name, string json)
        {
            foreach (GameObject root in GetRootGameObjects())
            {
                if (!root.m_DontDestroyOnLoad)
                {
                    DestroyNow(root);
                }
            }
            List<GameObject> built = PrefabLoader.BuildScene(json);
            CurrentSceneName = name;
            foreach (GameObject go in built)
            {
                Materialize(go);
            }
        }

        // ---- object model internals ----------------------------------------------------------

        internal static void RegisterGameObject(GameObject go)
        {
            s_SceneObjects.Add(go);
        }

        internal static Component CreateComponentInstance(Type type, GameObject owner)
        {
            GameObject previous = s_ConstructingOwner;
            s_ConstructingOwner = owner;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                c.m_GameObject = owner;
                return c;
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            finally
            {
                s_ConstructingOwner = previous;
            }
        }

        /// <summary>Replaces the object's Transform by a RectTransform, keeping hierarchy and local data.</summary>
        internal static RectTransform MakeRectTransform(GameObject go)
        {
            if (go.m_Transform is RectTransform existing)
            {
                return existing;
            }
            Transform old = go.m_Transform;
            var rt = (RectTransform)CreateComponentInstance(typeof(RectTransform), go);
            rt.localPosition = old.localPosition;
            rt.localRotation = old.localRotation;
            rt.localScale = old.localScale;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                int index = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[index] = rt;
            }
            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = rt;
                rt.m_Children.Add(child);
            }
            old.m_Children.Clear();
            old.m_Destroyed = true;
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
            return rt;
        }

        internal static Component AddComponent(GameObject go, Type type, bool fillBlanks)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type))
            {
                throw new ArgumentException("AddComponent: " + type + " is not a Component type.");
            }
            if (type == typeof(Transform))
            {
                return go.m_Transform;
            }
            if (type == typeof(RectTransform))
            {
                return MakeRectTransform(go);
            }
            if (type.IsAbstract)
            {
                Debug.LogError("AddComponent: cannot add abstract type " + type.FullName);
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && t != type && go.GetComponent(t) == null && !t.IsAbstract)
                    {
                        AddComponent(go, t, fillBlanks);
                    }
                }
            }
            Component c = CreateComponentInstance(type, go);
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb)
            {
                if (fillBlanks)
                {
                    Cloner.FillBlanks(mb);
                }
                if (!go.m_IsTemplate)
                {
                    s_Behaviours.Add(mb);
                    if (go.m_LifecycleActive)
                    {
                        RefreshBehaviour(mb);
                    }
                }
            }
            return c;
        }

        /// <summary>Turns a template hierarchy (prefab copy, scene description) into live scene objects.</summary>
        internal static void Materialize(GameObject root)
        {
            var stack = new Stack<GameObject>();
            stack.Push(root);
            var order = new List<GameObject>();
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                order.Add(go);
                for (int i = go.m_Transform.m_Children.Count - 1; i >= 0; i--)
                {
                    stack.Push(go.m_Transform.m_Children[i].gameObject);
                }
            }
            foreach (GameObject go in order)
            {
                go.m_IsTemplate = false;
                go.m_LifecycleActive = false;
                s_SceneObjects.Add(go);
                foreach (Component c in go.m_Components)
                {
                    if (c is MonoBehaviour mb)
                    {
                        s_Behaviours.Add(mb);
                    }
                }
            }
            RefreshActivation(root);
        }

        /// <summary>Applies activation changes under <paramref name="go"/>: Awake/OnEnable or OnDisable (+ coroutines stop).</summary>
        internal static void RefreshActivation(GameObject go)
        {
            if (go.m_IsTemplate || go.m_Destroyed)
            {
                return;
            }
            bool active = go.activeInHierarchy;
            if (active != go.m_LifecycleActive)
            {
                go.m_LifecycleActive = active;
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_Destroyed)
                    {
                        continue;
                    }
                    if (active)
                    {
                        RefreshBehaviour(mb);
                    }
                    else
                    {
                        Coroutines.StopAll(mb);
                        if (mb.m_EnableCalled)
                        {
                            mb.m_EnableCalled = false;
                            Call(mb, "OnDisable");
                        }
                    }
                    if (go.activeInHierarchy != active)
                    {
                        // A message changed the object's state again; that change did its own pass.
                        return;
                    }
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                RefreshActivation(child.gameObject);
            }
        }

        /// <summary>Brings one behaviour in line with its object's activation and its enabled flag.</summary>
        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            GameObject go = mb.m_GameObject;
            if (mb.m_Destroyed || go == null || go.m_IsTemplate || !go.m_LifecycleActive)
            {
                if (mb.m_EnableCalled && !mb.enabled)
                {
                    mb.m_EnableCalled = false;
                    Call(mb, "OnDisable");
                }
                return;
            }
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
                if (mb.m_Destroyed || !go.m_LifecycleActive)
                {
                    return;
                }
            }
            bool shouldEnable = mb.enabled;
            if (shouldEnable && !mb.m_EnableCalled)
            {
                mb.m_EnableCalled = true;
                Call(mb, "OnEnable");
            }
            else if (!shouldEnable && mb.m_EnableCalled)
            {
                mb.m_EnableCalled = false;
                Call(mb, "OnDisable");
            }
        }

        internal static void AwakeAsset(ScriptableObject asset)
        {
            if (asset.m_Awoken)
            {
                return;
            }
            asset.m_Awoken = true;
            Call(asset, "Awake");
            Call(asset, "OnEnable");
        }

        private static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (!mb.m_Started && mb.m_EnableCalled && !mb.m_Destroyed)
                    {
                        mb.m_Started = true;
                        any = true;
                        Call(mb, "Start");
                    }
                }
                if (!any)
                {
                    return;
                }
            }
        }

        private static void CallOnStarted(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Started && mb.m_EnableCalled && !mb.m_Destroyed)
                {
                    Call(mb, message);
                }
            }
        }

        private static void SendToAll(string message, bool value)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (Object.IsAlive(mb) && mb.m_Awoken)
                {
                    Call(mb, message, value);
                }
            }
        }

        // ---- destroy -----------------------------------------------------------------------

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj.m_DestroyPending && delay <= 0f)
            {
                return;
            }
            obj.m_DestroyPending = true;
            s_PendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
        }

        private static void ProcessDestroys()
        {
            for (int pass = 0; pass < 32 && s_PendingDestroys.Count > 0; pass++)
            {
                var ready = s_PendingDestroys.Where(p => p.Value <= Time.time).ToList();
                if (ready.Count == 0)
                {
                    return;
                }
                s_PendingDestroys.RemoveAll(p => p.Value <= Time.time);
                foreach (var p in ready)
                {
                    if (Object.IsAlive(p.Key))
                    {
                        DestroyNow(p.Key);
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform t)
            {
                Debug.LogError("Destroying the Transform component is not allowed (object '" + t.name + "'); destroy the GameObject.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                    if (mb.m_EnableCalled)
                    {
                        mb.m_EnableCalled = false;
                        Call(mb, "OnDisable");
                    }
                    if (mb.m_Awoken)
                    {
                        Call(mb, "OnDestroy");
                    }
                }
                c.m_Destroyed = true;
                c.m_GameObject?.m_Components.Remove(c);
            }
            else if (obj is ScriptableObject so)
            {
                if (so.m_Awoken)
                {
                    Call(so, "OnDisable");
                    Call(so, "OnDestroy");
                }
                so.m_Destroyed = true;
            }
            else if (obj != null)
            {
                obj.m_Destroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject root)
        {
            if (root.m_Destroyed)
            {
                return;
            }
            var all = new List<GameObject>();
            var stack = new Stack<GameObject>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                all.Add(go);
                foreach (Transform child in go.m_Transform.m_Children)
                {
                    stack.Push(child.gameObject);
                }
            }
            foreach (GameObject go in all)
            {
                go.m_LifecycleActive = false;
                foreach (MonoBehaviour mb in go.m_Components.OfType<MonoBehaviour>().ToArray())
                {
                    Coroutines.StopAll(mb);
                    if (mb.m_EnableCalled)
                    {
                        mb.m_EnableCalled = false;
                        Call(mb, "OnDisable");
                    }
                }
            }
            foreach (GameObject go in all)
            {
                foreach (MonoBehaviour mb in go.m_Components.OfType<MonoBehaviour>().ToArray())
                {
                    if (mb.m_Awoken && !mb.m_Destroyed)
                    {
                        Call(mb, "OnDestroy");
                    }
                    Coroutines.StopAll(mb);
                }
            }
            foreach (GameObject go in all)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                }
            }
            Transform parent = root.m_Transform.m_Parent;
            if (parent != null)
            {
                parent.m_Children.Remove(root.m_Transform);
                root.m_Transform.m_Parent = null;
            }
        }

        // ---- messages by name ----------------------------------------------------------------

        /// <summary>Most derived method of that name and parameter count, any visibility; null if none.</summary>
        internal static MethodInfo FindMessage(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            lock (s_Messages)
            {
                if (s_Messages.TryGetValue(key, out MethodInfo cached))
                {
                    return cached;
                }
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            lock (s_Messages)
            {
                s_Messages[key] = found;
            }
            return found;
        }

        /// <summary>Calls the message if the object's class has it; exceptions are logged.</summary>
        internal static void Call(Object target, string message, params object[] args)
        {
            MethodInfo m = FindMessage(target.GetType(), message, args.Length);
            if (m == null)
            {
                return;
            }
            Invoke(target, m, args);
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            object result;
            try
            {
                result = m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Exception inner = e.InnerException ?? e;
                Debug.LogException(inner);
                if (RethrowExceptions)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(inner).Throw();
                }
                return null;
            }
            // A message written as a coroutine (e.g. IEnumerator Start) runs as one, as in Unity.
            if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
            {
                Coroutines.Start(mb, routine);
            }
            return result;
        }

        /// <summary>SendMessage/BroadcastMessage: a method with one parameter (given the value) or none.</summary>
        internal static bool SendMessageTo(MonoBehaviour mb, string name, object value, bool _)
        {
            MethodInfo m = FindMessage(mb.GetType(), name, 1);
            if (m != null)
            {
                Invoke(mb, m, new[] { value });
                return true;
            }
            m = FindMessage(mb.GetType(), name, 0);
            if (m != null)
            {
                Invoke(mb, m, Array.Empty<object>());
                return true;
            }
            return false;
        }
    }
}
