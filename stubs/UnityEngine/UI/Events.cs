// Stand-in for Unity's UnityEngine API (not Unity's code): UnityEngine.Events callback lists and UnityEngine.EventSystems.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// A listener wired in an asset ("persistent call"): the method of that name on the target
    /// (or, for a GameObject target, on the first of its components that has it), called with no
    /// argument or with <see cref="argument"/> when the method takes one string.
    /// In a description: {"m_PersistentCalls": [{"target": "@Path", "methodName": "Close"}]}.
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public string argument;

        internal void Invoke(object[] args)
        {
            if (!target || string.IsNullOrEmpty(methodName))
            {
                return;
            }
            var candidates = new List<object>();
            // Unity binds a persistent call to the target object itself; this stub also searches a
            // GameObject's components, in GetComponents order.
            if (target is GameObject go)
            {
                candidates.AddRange(go.GetComponents<Component>());
            }
            else
            {
                candidates.Add(target);
            }
            foreach (object c in candidates)
            {
                foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name != methodName)
                    {
                        continue;
                    }
                    // Unity picks the overload by the call's stored argument mode; this stub takes
                    // the first method of that name, in the order GetMethods gives, whose
                    // parameters fit one of these cases.
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0)
                    {
                        HostLoop.Invoke(c, m, Array.Empty<object>());
                        return;
                    }
                    if (ps.Length == args.Length && args.Length > 0)
                    {
                        HostLoop.Invoke(c, m, args);
                        return;
                    }
                    if (ps.Length == 1 && ps[0].ParameterType == typeof(string) && argument != null)
                    {
                        HostLoop.Invoke(c, m, new object[] { argument });
                        return;
                    }
                    if (ps.Length == 1 && argument != null && (ps[0].ParameterType.IsPrimitive || ps[0].ParameterType.IsEnum))
                    {
                        // Unity's int, float and bool arguments of a persistent call.
                        Type t = ps[0].ParameterType;
                        HostLoop.Invoke(c, m, new object[] { t.IsEnum ? Enum.Parse(t, argument) : Convert.ChangeType(argument, t, System.Globalization.CultureInfo.InvariantCulture) });
                        return;
                    }
                }
            }
            Debug.LogWarning("UnityEvent: no method '" + methodName + "' on " + target.name);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private readonly List<Delegate> m_Listeners = new List<Delegate>();

        public int GetPersistentEventCount() => m_PersistentCalls.Count;

        public string GetPersistentMethodName(int index) => m_PersistentCalls[index].methodName;

        public void RemoveAllListeners()
        {
            m_Listeners.Clear();
        }

        /// <summary>Runtime listeners (AddListener) count, for host/test inspection.</summary>
        public int ListenerCount => m_Listeners.Count;

        protected void AddDelegate(Delegate d)
        {
            if (d != null)
            {
                m_Listeners.Add(d);
            }
        }

        protected void RemoveDelegate(Delegate d)
        {
            m_Listeners.Remove(d);
        }

        /// <summary>Persistent calls first, then runtime listeners in the order added.</summary>
        protected void InvokeAll(params object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                call?.Invoke(args);
            }
            foreach (Delegate d in m_Listeners.ToArray())
            {
                d.DynamicInvoke(args);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);
        public void Invoke() => InvokeAll();
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0) => InvokeAll(arg0);
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(arg0, arg1);
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Base of UI components (a MonoBehaviour; declares no Unity message).</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;

        public bool IsDestroyed() => this == null;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            // Always null in this stub; Unity's gives the event system's current input module.
            currentInputModule = null;
            selectedObject = eventSystem != null ? eventSystem.currentSelectedGameObject : null;
        }

        public object currentInputModule { get; }
        public GameObject selectedObject { get; set; }
        public bool used { get; private set; }

        public void Use()
        {
            used = true;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public int pointerId { get; set; } = -1;
        public int clickCount { get; set; } = 1;
        public InputButton button { get; set; }
        public bool dragging { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerEnter { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    /// <summary>The UI event system: EventSystem.current is the last one enabled, else a blank one.</summary>
    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_Current;

        public static EventSystem current
        {
            get
            {
                // With no event system enabled, this makes one on a new GameObject; Unity's
                // EventSystem.current is then null.
                if (s_Current == null)
                {
                    s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                }
                return s_Current;
            }
            set { s_Current = value; }
        }

        public int pixelDragThreshold { get; set; } = 10;
        public GameObject currentSelectedGameObject { get; private set; }
        public bool sendNavigationEvents { get; set; } = true;

        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }

        /// <summary>
        /// Both overloads always give false here; Unity reports whether the pointer is over a UI
        /// object.
        /// </summary>
        public bool IsPointerOverGameObject() => false;

        public bool IsPointerOverGameObject(int pointerId) => false;

        private void OnEnable()
        {
            s_Current = this;
        }
    }

    /// <summary>Sends a UI event to the handlers on a GameObject (what the start uses to "click").</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, e) => h.OnPointerExit((PointerEventData)e);

        /// <summary>Calls the function on every enabled component of the target implementing T; true if any.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            bool any = false;
            foreach (Component c in target.GetComponents<Component>())
            {
                if (c is T handler && (!(c is Behaviour b) || b.enabled))
                {
                    try
                    {
                        functor(handler, eventData);
                    }
                    catch (Exception e)
                    {
                        // Unity's ExecuteEvents logs a handler's exception and goes on to the next
                        // handler; here it goes on only when HostLoop.RethrowExceptions is false.
                        Debug.LogException(e);
                        if (HostLoop.RethrowExceptions)
                        {
                            throw;
                        }
                    }
                    any = true;
                }
            }
            return any;
        }
    }
}
