using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using allalor.common.typeregistry;
using UnityEngine;
using Object = UnityEngine.Object;

namespace FrimaEngine
{
    /// <summary>
    /// A reference to an asset under Resources, by path (e.g. "Screens/ScreenMainMenu"). Two
    /// references with the same path are equal, so copies made by Instantiate still match as keys.
    /// Serialized as <c>{"m_Path": "..."}</c>.
    /// </summary>
    [Serializable]
    public class RData
    {
        private static readonly HashSet<string> s_LoadedPaths = new HashSet<string>(StringComparer.Ordinal);

        [SerializeField]
        private string m_Path;

        public RData()
        {
        }

        public RData(string aPath)
        {
            m_Path = aPath;
        }

        /// <summary>Resources path of the asset, without extension.</summary>
        public string Path
        {
            get { return m_Path ?? string.Empty; }
        }

        /// <summary>The path as Resources.Load takes it.</summary>
        public string ResourcesName
        {
            get { return Path; }
        }

        /// <summary>Last segment of the path.</summary>
        public string Name
        {
            get
            {
                string path = Path;
                int slash = path.LastIndexOf('/');
                return slash >= 0 ? path.Substring(slash + 1) : path;
            }
        }

        /// <summary>True once the asset has been loaded through an RData of this path.</summary>
        public bool IsLoaded
        {
            get { return s_LoadedPaths.Contains(Path); }
        }

        /// <summary>The asset (Resources.Load, which caches); null when the path is empty or nothing loads.</summary>
        public T Load<T>() where T : Object
        {
            if (string.IsNullOrEmpty(m_Path))
            {
                return null;
            }
            T loaded = Resources.Load<T>(m_Path);
            if (loaded != null)
            {
                s_LoadedPaths.Add(m_Path);
            }
            return loaded;
        }

        public override bool Equals(object obj)
        {
            var other = obj as RData;
            return other != null && string.Equals(Path, other.Path, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(Path);
        }

        public override string ToString()
        {
            return "RData(" + Path + ")";
        }
    }

    /// <summary>An asset reference tagged with an enum value (e.g. a sound bank and its category).</summary>
    [Serializable]
    public class RDataAndEnum<TEnum> : RData
    {
        [SerializeField]
        private TEnum m_Enum;

        public RDataAndEnum()
        {
        }

        public RDataAndEnum(string aPath, TEnum aEnum)
            : base(aPath)
        {
            m_Enum = aEnum;
        }

        public TEnum Enum
        {
            get { return m_Enum; }
        }
    }

    /// <summary>Enum value to RData through the game's static &lt;Name&gt;Map.GetValue(enum).</summary>
    public static class ERDataUtil
    {
        private static readonly Dictionary<Type, Func<object, RData>> s_Resolvers = new Dictionary<Type, Func<object, RData>>();

        /// <summary>
        /// The RData of an enum value: the map class named after the enum (EScreen: ScreenMap) is
        /// asked through its static GetValue; an RData result, or the first RData field of the
        /// result, is returned. Null when nothing maps the value.
        /// </summary>
        public static RData ToRData<TEnum>(TEnum aValue) where TEnum : struct, Enum
        {
            Func<object, RData> resolver;
            if (!s_Resolvers.TryGetValue(typeof(TEnum), out resolver))
            {
                resolver = FindMapResolver(typeof(TEnum));
                s_Resolvers[typeof(TEnum)] = resolver;
            }
            return resolver(aValue);
        }

        private static Func<object, RData> FindMapResolver(Type aEnumType)
        {
            string baseName = aEnumType.Name.Length > 1 && aEnumType.Name[0] == 'E' && char.IsUpper(aEnumType.Name[1])
                ? aEnumType.Name.Substring(1)
                : aEnumType.Name;
            var names = new[] { baseName + "Map", aEnumType.Name + "Map" };
            var assemblies = new List<Assembly> { aEnumType.Assembly };
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            foreach (Assembly assembly in assemblies)
            {
                foreach (Type type in TypeRegistry.GetLoadableTypes(assembly))
                {
                    if (Array.IndexOf(names, type.Name) < 0)
                    {
                        continue;
                    }
                    MethodInfo getValue = type.GetMethod("GetValue", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new[] { aEnumType }, null);
                    if (getValue != null)
                    {
                        return value => FromMapValue(getValue.Invoke(null, new[] { value }));
                    }
                }
            }
            return value =>
            {
                Debug.LogWarning("ERDataUtil: no map gives an RData for " + aEnumType.Name + "." + value);
                return null;
            };
        }

        private static RData FromMapValue(object aMapValue)
        {
            if (aMapValue == null)
            {
                return null;
            }
            var direct = aMapValue as RData;
            if (direct != null)
            {
                return direct;
            }
            foreach (FieldInfo field in aMapValue.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (typeof(RData).IsAssignableFrom(field.FieldType))
                {
                    return (RData)field.GetValue(aMapValue);
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Boot component: instantiates its target prefabs, then starts every manager class marked
    /// [FrimaManagerLauncher] or [AllalorManager] that has no live instance (a new object carrying
    /// it), keeps them across scene loads, then, one frame later, raises OnTargetsLaunched with itself.
    /// </summary>
    public class RDataLauncher : UnityBehaviour
    {
        [SerializeField]
        private List<RData> m_Targets = new List<RData>();

        /// <summary>Raised once every target is instantiated; the argument is the launcher.</summary>
        public event Action<object> OnTargetsLaunched;

        private void Start()
        {
            StartCoroutine(Launch());
        }

        private IEnumerator Launch()
        {
            foreach (RData target in m_Targets)
            {
                GameObject prefab = target != null ? target.Load<GameObject>() : null;
                if (prefab == null)
                {
                    Debug.LogWarning("RDataLauncher: nothing to launch at " + target);
                    continue;
                }
                GameObject instance = Instantiate(prefab);
                instance.name = prefab.name;
                DontDestroyOnLoad(instance);
            }
            foreach (Type manager in MarkedManagers())
            {
                if (FindObjectsOfType(manager).Length > 0)
                {
                    continue;
                }
                var holder = new GameObject(manager.Name);
                DontDestroyOnLoad(holder);
                holder.AddComponent(manager);
            }
            yield return null;
            if (OnTargetsLaunched != null)
            {
                OnTargetsLaunched(this);
            }
        }

        /// <summary>The component classes of the loaded assemblies marked as managers to launch.</summary>
        private static List<Type> MarkedManagers()
        {
            var result = new List<Type>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in TypeRegistry.GetLoadableTypes(assembly))
                {
                    if (type.IsAbstract || type.ContainsGenericParameters || !typeof(Component).IsAssignableFrom(type))
                    {
                        continue;
                    }
                    if (type.IsDefined(typeof(FrimaManagerLauncherAttribute), false) || type.IsDefined(typeof(AllalorManagerAttribute), false))
                    {
                        result.Add(type);
                    }
                }
            }
            return result;
        }
    }
}
