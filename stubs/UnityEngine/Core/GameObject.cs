// Stand-in for Unity's UnityEngine API (not Unity's code): GameObject with components, activation and lookup.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        /// <summary>Prefab template: kept outside the scene, never active, no messages.</summary>
        internal bool m_IsTemplate;
        /// <summary>The activation state the lifecycle last acted on (Awake/OnEnable/OnDisable).</summary>
        internal bool m_LifecycleActive;
        internal bool m_DontDestroyOnLoad;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components)
            {
                if (t == typeof(RectTransform))
                {
                    HostLoop.MakeRectTransform(this);
                }
                else if (t != typeof(Transform))
                {
                    AddComponent(t);
                }
            }
        }

        internal GameObject(string name, bool template)
        {
            this.name = name;
            m_IsTemplate = template;
            // Always a RectTransform (a Transform too): blank objects stand for authored ones, and UI
            // code casts transform to RectTransform.
            m_Transform = (Transform)HostLoop.CreateComponentInstance(typeof(RectTransform), this);
            m_Components.Add(m_Transform);
            if (!template)
            {
                HostLoop.RegisterGameObject(this);
                m_LifecycleActive = true;
            }
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is kept here, while Unity allows only layers 0 to 31 and reports an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf || m_IsTemplate || m_Destroyed)
                {
                    return false;
                }
                Transform parent = m_Transform.parent;
                return ReferenceEquals(parent, null) || parent.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        /// <summary>Activates/deactivates; OnEnable/OnDisable (and a deferred Awake) run at once for the subtree.</summary>
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            m_ActiveSelf = value;
            HostLoop.RefreshActivation(this);
        }

        // ---- components -------------------------------------------------------------------

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return HostLoop.AddComponent(this, componentType, HostLoop.FillBlankReferences);
        }

        /// <summary>
        /// T is not checked here, so a class that is neither a Component nor an interface just
        /// gives null. Unity throws an ArgumentException for such a type.
        /// </summary>
        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c) && IsAlive(c))
                {
                    return c;
                }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
            {
                if ((c.GetType().Name == type || c.GetType().FullName == type) && IsAlive(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return GetComponents(typeof(T)).Cast<T>().ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            return m_Components.Where(c => type.IsInstanceOfType(c) && IsAlive(c)).ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        /// <summary>Depth-first from this object; inactive objects are skipped unless asked for.</summary>
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return CollectInChildren(type, includeInactive, true).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return CollectInChildren(typeof(T), includeInactive, false).Cast<T>().ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return CollectInChildren(type, includeInactive, false).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.parent)
            {
                if (t.gameObject.activeInHierarchy || m_IsTemplate)
                {
                    Component c = t.gameObject.GetComponent(typeof(T));
                    if (c != null)
                    {
                        return (T)(object)c;
                    }
                }
            }
            return default(T);
        }

        private List<Component> CollectInChildren(Type type, bool includeInactive, bool firstOnly)
        {
            var result = new List<Component>();
            var stack = new Stack<GameObject>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                // Templates (prefabs) are searched as if they were active.
                bool visible = includeInactive || go.activeInHierarchy || (go.m_IsTemplate && go.m_ActiveSelf);
                if (!visible)
                {
                    continue;
                }
                foreach (Component c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c) && IsAlive(c))
                    {
                        result.Add(c);
                        if (firstOnly)
                        {
                            return result;
                        }
                    }
                }
                List<Transform> children = go.m_Transform.m_Children;
                for (int i = children.Count - 1; i >= 0; i--)
                {
                    stack.Push(children[i].gameObject);
                }
            }
            return result;
        }

        // ---- messages ---------------------------------------------------------------------

        /// <summary>Calls the named method on every MonoBehaviour of this object and its active descendants.</summary>
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in CollectInChildren(typeof(MonoBehaviour), false, false))
            {
                received |= HostLoop.SendMessageTo((MonoBehaviour)c, methodName, parameter, true);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName)
        {
            BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in GetComponents(typeof(MonoBehaviour)))
            {
                received |= HostLoop.SendMessageTo((MonoBehaviour)c, methodName, value, true);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessage(string methodName, object value = null)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        // ---- lookup -----------------------------------------------------------------------

        /// <summary>First active scene object with this name; a "a/b/c" path walks from a root object.</summary>
        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (name.Contains("/"))
            {
                string[] parts = name.Trim('/').Split('/');
                foreach (GameObject root in HostLoop.SceneObjects.Where(g => g.m_Transform.parent == null && g.name == parts[0]))
                {
                    Transform t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
                return null;
            }
            return HostLoop.SceneObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag)
        {
            // A tag that is not defined matches nothing here and gives null, and
            // FindGameObjectsWithTag gives an empty array. Unity throws for a tag that is not
            // defined.
            return HostLoop.SceneObjects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindWithTag(tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return HostLoop.SceneObjects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }
    }
}
