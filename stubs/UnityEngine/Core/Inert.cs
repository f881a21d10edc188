// Stand-in for Unity's UnityEngine API (not Unity's code): rendering, physics (collider bounds; HostLoop sends the trigger messages), particles, cameras, animator, GUI (inert).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_Material;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private int m_SortingOrder;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>Always true: nothing is culled headless.</summary>
        public bool isVisible => true;

        public string sortingLayerName
        {
            get { return m_SortingLayerName; }
            set { m_SortingLayerName = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        public Material material
        {
            // The first read makes a fresh material named after the object, not a copy of a shared
            // material as Unity does, so its property values start at defaults.
            get { return m_Material ?? (m_Material = new Material { name = name + " (Instance)" }); }
            set { m_Material = value; }
        }

        public Material sharedMaterial
        {
            // Reading sharedMaterial goes through material and so creates that instance. In Unity,
            // reading sharedMaterial never instantiates a material.
            get { return material; }
            set { m_Material = value; }
        }

        public Material[] materials
        {
            // This always returns exactly one material, and setting it keeps only the first
            // element. Unity keeps every material slot.
            get { return new[] { material }; }
            set { m_Material = value != null && value.Length > 0 ? value[0] : null; }
        }

        /// <summary>
        /// Unlike Unity, which takes bounds from the mesh or sprite, this stub always gives a 1×1×1
        /// box centred on the transform's position.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one);

        /// <summary>
        /// Property blocks are ignored, and GetPropertyBlock leaves dest as it was.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_FlipX;
        [SerializeField] private bool m_FlipY;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }
        public bool flipY { get => m_FlipY; set => m_FlipY = value; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.one);

        /// <summary>No physics: nothing is hit.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Size = Vector3.one;
        [SerializeField] private Vector3 m_Center;

        public Vector3 size { get => m_Size; set => m_Size = value; }
        public Vector3 center { get => m_Center; set => m_Center = value; }

        /// <summary>The box in world space from its transform's position and scale (rotation is not applied).</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                Vector3 size = Vector3.Scale(m_Size, scale);
                return new Bounds(transform.position + Vector3.Scale(m_Center, scale), new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)));
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;

        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
    }

    public class Collider2D : Behaviour
    {
        [SerializeField] private bool m_IsTrigger;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        /// <summary>
        /// A fixed unit box at the transform's position, whatever the size or offset. Unity derives
        /// 2D collider bounds from the shape.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one);
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = Vector2.one;
        [SerializeField] private Vector2 m_Offset;

        public Vector2 size { get => m_Size; set => m_Size = value; }
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }
    }

    /// <summary>
    /// Values are only stored and no simulation runs: velocity never moves the transform, and
    /// gravity is never applied.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
    }

    public struct LayerMask
    {
        private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        private static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };

        /// <summary>Known layers keep fixed numbers; any other name gets the next free one (8 and up).</summary>
        public static int NameToLayer(string layerName)
        {
            if (layerName == null)
            {
                return -1;
            }
            lock (s_Layers)
            {
                if (!s_Layers.TryGetValue(layerName, out int layer))
                {
                    // Unity returns -1 for any name not set up as a layer, but here an unknown
                    // name is registered. The first unknown name gets max(7, 5) + 1 = 8, the next
                    // 9, and so on. Once 31 is used, further names give -1 and are not stored.
                    layer = Math.Max(7, MaxLayer()) + 1;
                    if (layer > 31)
                    {
                        return -1;
                    }
                    s_Layers[layerName] = layer;
                }
                return layer;
            }
        }

        public static string LayerToName(int layer)
        {
            lock (s_Layers)
            {
                foreach (var pair in s_Layers)
                {
                    if (pair.Value == layer)
                    {
                        return pair.Key;
                    }
                }
            }
            return "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        private static int MaxLayer()
        {
            int max = 0;
            foreach (int v in s_Layers.Values)
            {
                max = Math.Max(max, v);
            }
            return max;
        }
    }

    /// <summary>Camera with an identity-like projection: screen point = world x/y (z kept).</summary>
    public class Camera : Behaviour
    {
        private static Camera s_Main;

        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private bool m_Orthographic = true;
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private Color m_BackgroundColor = Color.black;

        /// <summary>The first enabled camera tagged "MainCamera", else any live camera, else a blank one.</summary>
        public static Camera main
        {
            get
            {
                Camera found = null;
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    // An active camera tagged MainCamera replaces any earlier pick. If none is
                    // tagged, the first active camera found is kept, whereas Unity's Camera.main
                    // gives null.
                    if (c.isActiveAndEnabled && (found == null || c.CompareTag("MainCamera")))
                    {
                        found = c;
                    }
                }
                if (found != null)
                {
                    return found;
                }
                if (s_Main == null)
                {
                    // Where Unity gives null when no camera exists, this stub builds a tagged
                    // GameObject with a Camera and reuses it on later calls.
                    var go = new GameObject("Main Camera") { tag = "MainCamera" };
                    s_Main = go.AddComponent<Camera>();
                }
                return s_Main;
            }
        }

        public static Camera current => main;

        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }
        public float aspect => (float)Screen.width / Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }

        /// <summary>
        /// Screen and world coordinates are the same here, whatever the camera's size, position or
        /// projection.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 WorldToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        public Vector3 ViewportToWorldPoint(Vector3 position) => new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
        /// <summary>
        /// The ray always starts at z = -1000 and points along +z, ignoring the camera's transform
        /// and projection.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position) => new Ray(new Vector3(position.x, position.y, -1000f), Vector3.forward);
    }

    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    /// <summary>Never plays: isPlaying is false and duration 0, so "wait for the effect" loops end.</summary>
    public sealed class ParticleSystem : Component
    {
        public bool isPlaying => false;
        public bool isStopped => true;
        public bool isPaused => false;
        public bool loop { get; set; }
        public float duration => 0f;
        public float time { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public int particleCount => 0;

        public void Play() { }
        public void Play(bool withChildren) { }
        public void Stop() { }
        public void Stop(bool withChildren) { }
        public void Pause() { }
        public void Pause(bool withChildren) { }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Simulate(float t) { }
        public bool IsAlive() => false;
        public bool IsAlive(bool withChildren) => false;
    }

    /// <summary>State reported by Animator.GetCurrentAnimatorStateInfo.</summary>
    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal bool m_MatchesAny;

        /// <summary>
        /// True for the animator's current state. After a parameter change (SetBool, SetTrigger...)
        /// with no explicit state, the animator counts as settled in whatever state is asked
        /// (when <see cref="Animator.SettleIntoAskedState"/> is on): animations finish at once.
        /// </summary>
        public bool IsName(string name) => m_MatchesAny || name == m_Name || (m_Name != null && m_Name.EndsWith("." + name, StringComparison.Ordinal));

        public int shortNameHash => m_Name == null ? 0 : Animator.StringToHash(m_Name);
        public int fullPathHash => shortNameHash;
        public float normalizedTime => 1f;
        public float length => 0f;
        public float speed => 1f;
        public bool loop => false;
        public bool IsTag(string tag) => false;
    }

    /// <summary>
    /// Stores parameters; isInitialized once it has been active and enabled. Play(state) sets the
    /// current state (reported by IsName until the next parameter change); the default state is
    /// "Idle". Animations take no time (normalizedTime is 1).
    /// </summary>
    public sealed class Animator : Behaviour
    {
        /// <summary>
        /// The events of the clips this animator plays, as a prefab describes them: setting
        /// <see cref="AnimatorEvent.parameter" /> (a trigger, or a parameter to <see cref="AnimatorEvent.value" />)
        /// calls <see cref="AnimatorEvent.function" /> on this object's behaviours <see cref="AnimatorEvent.delay" />
        /// seconds later, as the clip it starts would.
        /// </summary>
        public List<AnimatorEvent> events = new List<AnimatorEvent>();

        private readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
        private readonly HashSet<string> m_Triggers = new HashSet<string>();
        private bool m_Initialized;
        private string m_State = "Idle";
        private bool m_ExplicitState = true;

        /// <summary>When true (default), after a parameter change IsName matches any state asked for.</summary>
        public static bool SettleIntoAskedState { get; set; } = true;

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }

        public bool isInitialized
        {
            get
            {
                if (isActiveAndEnabled)
                {
                    m_Initialized = true;
                }
                return m_Initialized;
            }
        }

        public static int StringToHash(string name)
        {
            // FNV-1a over the UTF-16 code units: stable across runs.
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "")
                {
                    h = (h ^ c) * 16777619;
                }
                return h;
            }
        }

        public void SetBool(string name, bool value) => SetParameter(name, value);
        public void SetBool(int id, bool value) => SetParameter(id.ToString(), value);
        public bool GetBool(string name) => m_Parameters.TryGetValue(name, out object v) && v is bool b && b;
        public bool GetBool(int id) => GetBool(id.ToString());
        public void SetFloat(string name, float value) => SetParameter(name, value);
        /// <summary>
        /// The damping arguments are ignored and the value is set at once.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetParameter(name, value);
        public float GetFloat(string name) => m_Parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => SetParameter(name, value);
        public int GetInteger(string name) => m_Parameters.TryGetValue(name, out object v) && v is int i ? i : 0;

        public void SetTrigger(string name)
        {
            m_Triggers.Add(name);
            Changed();
            RaiseEvents(name, null);
        }

        public void SetTrigger(int id) => SetTrigger(id.ToString());

        public void ResetTrigger(string name)
        {
            m_Triggers.Remove(name);
        }

        /// <summary>Whether the trigger was set and not reset (host/test inspection).</summary>
        public bool IsTriggerSet(string name) => m_Triggers.Contains(name);

        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);

        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_State = stateName;
            m_ExplicitState = true;
        }

        /// <summary>
        /// A state given by hash is ignored: the current state and its explicit flag stay
        /// unchanged.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) { }

        /// <summary>
        /// The state switches at once with no blend, and IsInTransition is always false.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration) => Play(stateName);

        public void Rebind() { }

        public void Update(float deltaTime) { }

        /// <summary>Name of the current state (host/test inspection).</summary>
        public string currentStateName => m_State;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { m_Name = m_State, m_MatchesAny = !m_ExplicitState && SettleIntoAskedState };
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => GetCurrentAnimatorStateInfo(layerIndex);

        public bool IsInTransition(int layerIndex) => false;

        private void SetParameter(string name, object value)
        {
            m_Parameters[name] = value;
            Changed();
            RaiseEvents(name, value);
        }

        private void RaiseEvents(string name, object value)
        {
            foreach (var animationEvent in events)
            {
                if (animationEvent.parameter == name
                    && (value == null || string.Equals(animationEvent.value, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)))
                {
                    Raise(animationEvent.function, Time.time + animationEvent.delay);
                }
            }
        }

        private void Raise(string function, float due)
        {
            HostLoop.RunNextFrame(() =>
            {
                if (this == null)
                {
                    return;
                }
                if (Time.time < due)
                {
                    Raise(function, due);
                }
                else
                {
                    gameObject.SendMessage(function, null, SendMessageOptions.DontRequireReceiver);
                }
            });
        }

        private void Changed()
        {
            m_ExplicitState = false;
        }
    }

    /// <summary>An animation clip's event; see <see cref="Animator.events" />.</summary>
    [Serializable]
    public class AnimatorEvent
    {
        public string parameter;
        public string value = "true";
        public string function;
        public float delay;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public static class RectTransformUtility
    {
        /// <summary>Tests the point against the rect's world corners (screen = world here).</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null)
            {
                return false;
            }
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return screenPoint.x >= corners[0].x && screenPoint.x <= corners[2].x && screenPoint.y >= corners[0].y && screenPoint.y <= corners[2].y;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The camera is ignored and the screen point is treated as a world point. The result
            // is always true, even though Unity can return false when the point cannot be mapped
            // onto the rect's plane.
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }

    // ---- immediate-mode GUI (debug windows): draws nothing, buttons are never pressed ---------

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Nothing is copied from other, so the new style has default states, font size and
        /// wrapping, unlike Unity's copy constructor.
        /// </summary>
        public GUIStyle(GUIStyle other) { }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }

        public static void Label(Rect position, string text) { }
        public static bool Button(Rect position, string text) => false;
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DragWindow() { }
        public static void DragWindow(Rect position) { }
    }

    public static class GUILayout
    {
        /// <summary>
        /// The window function is never called, so nothing inside a window runs, and the rect comes
        /// back unchanged.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) => screenRect;
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, Texture image, GUIStyle style, params GUILayoutOption[] options) => screenRect;
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) => screenRect;
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => false;
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void Space(float pixels) { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption();
    }
}
