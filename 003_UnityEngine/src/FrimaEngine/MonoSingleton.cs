using UnityEngine;

namespace FrimaEngine
{
    /// <summary>
    /// Scene singleton: Instance is the component already in the scene, else a new GameObject
    /// (kept across scene loads) carrying it. Init runs once per instance, when it registers.
    /// A second instance waking while the first is alive removes its own component.
    /// </summary>
    public class MonoSingleton<T> : UnityBehaviour where T : MonoBehaviour
    {
        private static T s_Instance;
        private static int s_CheckedFrame = -1;

        private bool mIsSingletonInitialized;

        /// <summary>The instance, found or created on first use.</summary>
        public static T Instance
        {
            get
            {
                if (IsAlive())
                {
                    return s_Instance;
                }
                T found = Object.FindObjectOfType<T>();
                if (found != null)
                {
                    Register(found);
                    return s_Instance;
                }
                var go = new GameObject(typeof(T).Name);
                Object.DontDestroyOnLoad(go);
                T created = go.AddComponent<T>();
                if (s_Instance == null)
                {
                    Register(created);
                }
                return s_Instance;
            }
        }

        /// <summary>True when an instance exists (never creates one).</summary>
        public static bool IsInstantiated
        {
            get
            {
                if (IsAlive())
                {
                    return true;
                }
                T found = Object.FindObjectOfType<T>();
                if (found != null)
                {
                    Register(found);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The registered instance is alive and, checked once a frame, still in the scene (an
        /// object made while HostLoop.Reset tears the scene down is left out of it).
        /// </summary>
        private static bool IsAlive()
        {
            if (s_Instance == null)
            {
                return false;
            }
            if (s_CheckedFrame != Time.frameCount)
            {
                s_CheckedFrame = Time.frameCount;
                GameObject go = s_Instance.gameObject;
                foreach (GameObject sceneObject in HostLoop.SceneObjects)
                {
                    if (ReferenceEquals(sceneObject, go))
                    {
                        return true;
                    }
                }
                s_Instance = null;
                return false;
            }
            return true;
        }

        private static void Register(T instance)
        {
            s_Instance = instance;
            var singleton = instance as MonoSingleton<T>;
            if (singleton != null)
            {
                singleton.EnsureInit();
            }
        }

        private void EnsureInit()
        {
            if (!mIsSingletonInitialized)
            {
                mIsSingletonInitialized = true;
                Init();
            }
        }

        /// <summary>Registers this component as the instance, or removes it when one already lives.</summary>
        protected void Awake()
        {
            var self = this as T;
            if (IsAlive() && s_Instance != self)
            {
                Debug.LogWarning("MonoSingleton<" + typeof(T).Name + ">: a second instance on '" + name + "' is removed.");
                Destroy(this);
                return;
            }
            Register(self);
        }

        /// <summary>One-time setup of the singleton.</summary>
        protected virtual void Init()
        {
        }

        protected override void OnDestroy()
        {
            if (ReferenceEquals(s_Instance, this))
            {
                s_Instance = null;
            }
            base.OnDestroy();
        }
    }

    /// <summary>Plain (non-component) lazily created singleton.</summary>
    public class SmartSingleton<T> where T : class, new()
    {
        private static T s_Instance;

        /// <summary>The instance, created on first use.</summary>
        public static T instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new T();
                }
                return s_Instance;
            }
        }
    }
}
