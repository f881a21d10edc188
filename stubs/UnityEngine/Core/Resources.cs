// Stand-in for Unity's UnityEngine API (not Unity's code): Resources over a folder of plain description files.
//
// Files under Resources.RootPath (default: env TOA_RESOURCES_PATH, else <app dir>/Resources):
//
//   <path>.json for a GameObject (prefab or scene object description):
//     { "name": "Card", "active": true, "tag": "Untagged", "layer": 0,
//       "localPosition": {"x":0,"y":0,"z":0}, "localEulerAngles": {"x":0,"y":0,"z":0}, "localScale": {"x":1,"y":1,"z":1},
//       "components": [ { "type": "Full.Type.Name", "enabled": true, "fields": { "fieldName": value, ... } } ],
//       "children": [ <same shape> ] }
//     - "type" is a full type name (Namespace.Type, nested Outer+Inner) or a short name, searched in
//       every loaded assembly. Type "Transform"/"RectTransform" configures the object's own transform.
//     - "fields" names fields (any visibility) or, failing that, settable properties. Values: JSON
//       numbers/strings/bools; enums by name or number; structs/[Serializable] classes as objects
//       of their fields (Vector2/3/4, Color, Quaternion as {"x":..} / {"r":..} or arrays [x, y, z];
//       a Quaternion without "w" is Euler angles; a Color without "a" is opaque); arrays and List<T>
//       as JSON arrays; Dictionary<K,V> as objects.
//     - A string starting with "@" is a reference inside the same description: "@" = the root,
//       "@Child/GrandChild" = a descendant; it resolves to the GameObject, its Transform, or the
//       component of the field's type on it. Any other string for a UnityEngine.Object field is a
//       Resources path loaded with Load (a prefab for GameObject/component fields).
//   A loaded prefab is a template outside the scene (no Awake, not found by Find); Instantiate copies it.
//   With no <path>.json, Load<GameObject> makes a one-component prefab when a MonoBehaviour type is
//   named like the path's last segment, else a blank GameObject.
//
//   TextAsset: <path>.txt / .json / .bytes / .xml / .csv / <path> (first found); null when none.
//   ScriptableObject (and other asset types): <path>.json as {"type": "...", "fields": {...}} or just
//   the fields object; a fresh instance when absent. Sprites, textures, clips, materials and other art
//   are blank placeholders named like the path's last segment.
//   Scenes: <root>/Scenes/<name>.json = { "objects": [ GameObject descriptions ] } (HostLoop.LoadScene).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        private static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", "" };
        private static string s_RootPath;

        /// <summary>The Resources folder. Default: env TOA_RESOURCES_PATH, else &lt;app dir&gt;/Resources.</summary>
        public static string RootPath
        {
            get
            {
                if (s_RootPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("TOA_RESOURCES_PATH");
                    s_RootPath = string.IsNullOrEmpty(env) ? Path.Combine(AppContext.BaseDirectory, "Resources") : env;
                }
                return s_RootPath;
            }
            set
            {
                s_RootPath = value;
                ClearCache();
            }
        }

        /// <summary>Makes Load(path) return this asset (host/test convenience; wins over files).</summary>
        public static void Register(string path, Object asset)
        {
            path = Normalize(path);
            s_Cache[path + "|*"] = asset;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
            {
                return null;
            }
            path = Normalize(path);
            Type type = systemTypeInstance ?? typeof(Object);
            if (s_Cache.TryGetValue(path + "|*", out Object registered) && Object.IsAlive(registered))
            {
                return ResultFor(registered, type);
            }
            if (type == typeof(Object))
            {
                return LoadUntyped(path);
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                return ResultFor(LoadPrefab(path), type);
            }
            if (type == typeof(TextAsset))
            {
                return LoadText(path);
            }
            return LoadAsset(path, type);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            T one = Load<T>(path);
            // Only the single asset at path itself is looked up, so the result has zero or one
            // element, while Unity loads every matching asset in the folder at path.
            return one == null ? new T[0] : new[] { one };
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded here; a new AsyncOperation is simply returned, while Unity frees
            // assets that are no longer referenced.
            return new AsyncOperation();
        }

        /// <summary>
        /// This has an empty body, so the asset stays loaded and cached, while Unity unloads it
        /// from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        internal static void ClearCache()
        {
            s_Cache.Clear();
        }

        internal static string FilePath(string path, string extension)
        {
            return Path.Combine(RootPath, path + extension);
        }

        private static string Normalize(string path)
        {
            return path.Trim().Replace('\\', '/').TrimStart('/');
        }

        private static string LastSegment(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash < 0 ? path : path.Substring(slash + 1);
        }

        private static Object ResultFor(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset))
            {
                return asset;
            }
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }
            return null;
        }

        private static Object Cached(string key, Func<Object> create)
        {
            if (s_Cache.TryGetValue(key, out Object o) && Object.IsAlive(o))
            {
                return o;
            }
            o = create();
            if (o != null)
            {
                s_Cache[key] = o;
            }
            return o;
        }

        private static Object LoadUntyped(string path)
        {
            string json = FilePath(path, ".json");
            if (File.Exists(json))
            {
                using (JsonDocument doc = PrefabLoader.Parse(File.ReadAllText(json), json))
                {
                    JsonElement root = doc.RootElement;
                    if (root.ValueKind == JsonValueKind.Object)
                    {
                        if (root.TryGetProperty("components", out _) || root.TryGetProperty("children", out _))
                        {
                            return LoadPrefab(path);
                        }
                        if (root.TryGetProperty("type", out JsonElement t) && t.ValueKind == JsonValueKind.String)
                        {
                            Type assetType = TypeFinder.Find(t.GetString(), typeof(Object));
                            if (assetType != null && !typeof(Component).IsAssignableFrom(assetType) && assetType != typeof(GameObject))
                            {
                                return LoadAsset(path, assetType);
                            }
                        }
                    }
                }
                return LoadText(path);
            }
            Object text = LoadText(path);
            // When no text file exists, this falls back to LoadPrefab, which always builds a
            // GameObject, so an untyped Load of a missing path does not return null as it would in
            // Unity.
            return text ?? LoadPrefab(path);
        }

        private static GameObject LoadPrefab(string path)
        {
            return (GameObject)Cached(path + "|prefab", () =>
            {
                string json = FilePath(path, ".json");
                if (File.Exists(json))
                {
                    return PrefabLoader.BuildPrefab(File.ReadAllText(json), json, LastSegment(path));
                }
                // A missing description still yields a prefab here, blank or holding one behaviour
                // named like the path, while Unity's Resources.Load returns null when nothing is
                // at the path.
                var go = new GameObject(LastSegment(path), true);
                Type behaviour = TypeFinder.Find(LastSegment(path), typeof(MonoBehaviour));
                if (behaviour != null && !behaviour.IsAbstract)
                {
                    HostLoop.AddComponent(go, behaviour, HostLoop.FillBlankReferences);
                }
                return go;
            });
        }

        private static TextAsset LoadText(string path)
        {
            return (TextAsset)Cached(path + "|text", () =>
            {
                foreach (string ext in s_TextExtensions)
                {
                    string file = FilePath(path, ext);
                    if (File.Exists(file))
                    {
                        return new TextAsset(File.ReadAllBytes(file)) { name = LastSegment(path) };
                    }
                }
                return null;
            });
        }

        private static Object LoadAsset(string path, Type type)
        {
            if (type == typeof(Texture))
            {
                type = typeof(Texture2D);
            }
            if (type.IsAbstract || type.IsInterface)
            {
                return null;
            }
            return Cached(path + "|" + type.FullName, () =>
            {
                string json = FilePath(path, ".json");
                // The asset is created even when no JSON file exists, so a missing path gives a
                // fresh, default-filled instance rather than Unity's null.
                Object asset = typeof(ScriptableObject).IsAssignableFrom(type)
                    ? ScriptableObject.CreateUnawoken(type)
                    : (Object)Activator.CreateInstance(type, true);
                asset.name = LastSegment(path);
                if (File.Exists(json))
                {
                    PrefabLoader.FillAsset(asset, File.ReadAllText(json), json);
                }
                if (asset is ScriptableObject so)
                {
                    HostLoop.AwakeAsset(so);
                }
                return asset;
            });
        }
    }

    /// <summary>Builds GameObjects and assets from the description files described at the top of this file.</summary>
    internal static class PrefabLoader
    {
        private sealed class Pending
        {
            public object Target;
            public JsonElement Fields;
            public GameObject Root;
            public bool FillBlanks;
        }

        internal static JsonDocument Parse(string json, string source)
        {
            try
            {
                return JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            }
            catch (JsonException e)
            {
                throw new UnityException("Invalid JSON in " + source + ": " + e.Message, e);
            }
        }

        internal static GameObject BuildPrefab(string json, string source, string defaultName)
        {
            using (JsonDocument doc = Parse(json, source))
            {
                var pending = new List<Pending>();
                GameObject root = BuildNode(doc.RootElement, null, null, pending, defaultName);
                ApplyPending(pending);
                return root;
            }
        }

        /// <summary>Builds the scene's root objects as templates (the caller materializes them).</summary>
        internal static List<GameObject> BuildScene(string json)
        {
            using (JsonDocument doc = Parse(json, "scene"))
            {
                JsonElement objects = doc.RootElement;
                if (objects.ValueKind == JsonValueKind.Object && objects.TryGetProperty("objects", out JsonElement list))
                {
                    objects = list;
                }
                var pending = new List<Pending>();
                var roots = new List<GameObject>();
                foreach (JsonElement e in objects.EnumerateArray())
                {
                    roots.Add(BuildNode(e, null, null, pending, "GameObject"));
                }
                ApplyPending(pending);
                return roots;
            }
        }

        internal static void FillAsset(Object asset, string json, string source)
        {
            using (JsonDocument doc = Parse(json, source))
            {
                JsonElement fields = doc.RootElement;
                if (fields.ValueKind == JsonValueKind.Object && fields.TryGetProperty("fields", out JsonElement f))
                {
                    fields = f;
                }
                ApplyFields(asset, fields, null);
                Cloner.Normalize(asset);
            }
        }

        private static GameObject BuildNode(JsonElement desc, GameObject parent, GameObject root, List<Pending> pending, string defaultName)
        {
            string name = desc.TryGetProperty("name", out JsonElement n) ? n.GetString() : defaultName;
            var go = new GameObject(name, true);
            root = root ?? go;
            if (parent != null)
            {
                go.m_Transform.m_Parent = parent.m_Transform;
                parent.m_Transform.m_Children.Add(go.m_Transform);
            }
            if (desc.TryGetProperty("active", out JsonElement active))
            {
                go.m_ActiveSelf = active.GetBoolean();
            }
            if (desc.TryGetProperty("tag", out JsonElement tag))
            {
                go.tag = tag.GetString();
            }
            if (desc.TryGetProperty("layer", out JsonElement layer))
            {
                go.layer = layer.GetInt32();
            }
            if (desc.TryGetProperty("components", out JsonElement components))
            {
                foreach (JsonElement c in components.EnumerateArray())
                {
                    string typeName = c.GetProperty("type").GetString();
                    Type type = TypeFinder.Find(typeName, typeof(Component));
                    if (type == null)
                    {
                        // As Unity does with a missing script: reported, and the object loads without it.
                        Debug.LogError("Description '" + name + "': unknown component type '" + typeName + "' (skipped).");
                        continue;
                    }
                    Component component = type == typeof(Transform) ? go.m_Transform
                        : type == typeof(RectTransform) ? HostLoop.MakeRectTransform(go)
                        : HostLoop.AddComponent(go, type, false);
                    if (component is Behaviour b && c.TryGetProperty("enabled", out JsonElement enabled))
                    {
                        b.enabled = enabled.GetBoolean();
                    }
                    bool fill = c.TryGetProperty("fillBlanks", out JsonElement fillBlanks) && fillBlanks.GetBoolean();
                    if (c.TryGetProperty("fields", out JsonElement fields))
                    {
                        pending.Add(new Pending { Target = component, Fields = fields.Clone(), Root = root, FillBlanks = fill });
                    }
                    else if (!(component is Transform))
                    {
                        pending.Add(new Pending { Target = component, Root = root, FillBlanks = fill });
                    }
                }
            }
            Transform t = go.m_Transform;
            if (desc.TryGetProperty("localPosition", out JsonElement lp) || desc.TryGetProperty("position", out lp))
            {
                t.localPosition = (Vector3)Convert(lp, typeof(Vector3), root);
            }
            if (desc.TryGetProperty("localEulerAngles", out JsonElement le) || desc.TryGetProperty("localRotation", out le))
            {
                t.localRotation = Quaternion.Euler((Vector3)Convert(le, typeof(Vector3), root));
            }
            if (desc.TryGetProperty("localScale", out JsonElement ls))
            {
                t.localScale = (Vector3)Convert(ls, typeof(Vector3), root);
            }
            if (desc.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement child in children.EnumerateArray())
                {
                    BuildNode(child, go, root, pending, "GameObject");
                }
            }
            return go;
        }

        private static void ApplyPending(List<Pending> pending)
        {
            foreach (Pending p in pending)
            {
                if (p.Fields.ValueKind == JsonValueKind.Object)
                {
                    ApplyFields(p.Target, p.Fields, p.Root);
                }
                if (p.FillBlanks && p.Target is MonoBehaviour mb)
                {
                    Cloner.FillBlanks(mb);
                }
                Cloner.Normalize(p.Target);
            }
        }

        /// <summary>Sets each named field (any visibility) or settable property from its JSON value.</summary>
        internal static void ApplyFields(object target, JsonElement fields, GameObject root)
        {
            Type type = target.GetType();
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                try
                {
                    FieldInfo field = FindField(type, p.Name);
                    if (field != null)
                    {
                        field.SetValue(target, Convert(p.Value, field.FieldType, root));
                        continue;
                    }
                    PropertyInfo prop = FindProperty(type, p.Name);
                    if (prop != null)
                    {
                        prop.SetValue(target, Convert(p.Value, prop.PropertyType, root));
                        continue;
                    }
                }
                catch (Exception e) when (!(e is UnityException))
                {
                    throw new UnityException("Description: cannot set " + type.FullName + "." + p.Name + " from " + p.Value.GetRawText() + ": " + e.Message, e);
                }
                Debug.LogWarning("Description: " + type.FullName + " has no field or property '" + p.Name + "'.");
            }
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            // Most derived first (a property can be hidden with "new" in a subclass).
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase) && x.CanWrite && x.GetIndexParameters().Length == 0);
                if (p != null)
                {
                    return p;
                }
            }
            return null;
        }

        private static FieldInfo FindField(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, flags);
                if (f != null && !f.IsInitOnly)
                {
                    return f;
                }
            }
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetFields(flags).FirstOrDefault(x => !x.IsInitOnly && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (f != null)
                {
                    return f;
                }
            }
            return null;
        }

        internal static object Convert(JsonElement e, Type type, GameObject root)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (e.ValueKind == JsonValueKind.Null || e.ValueKind == JsonValueKind.Undefined)
            {
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            }
            type = underlying ?? type;
            if (type == typeof(string))
            {
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            }
            if (type == typeof(bool))
            {
                return e.ValueKind == JsonValueKind.String ? bool.Parse(e.GetString()) : e.GetBoolean();
            }
            if (type.IsEnum)
            {
                return e.ValueKind == JsonValueKind.String
                    ? Enum.Parse(type, e.GetString(), true)
                    : Enum.ToObject(type, e.GetInt64());
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                string raw = e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
                if (type == typeof(char))
                {
                    return raw.Length > 0 ? raw[0] : '\0';
                }
                return System.Convert.ChangeType(decimal.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(object))
            {
                return e.ValueKind == JsonValueKind.String ? e.GetString()
                    : e.ValueKind == JsonValueKind.Number ? e.GetDouble()
                    : e.ValueKind == JsonValueKind.True ? true
                    : e.ValueKind == JsonValueKind.False ? (object)false
                    : e.GetRawText();
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return ConvertObjectReference(e, type, root);
            }
            if (type.IsArray)
            {
                Type et = type.GetElementType();
                JsonElement[] items = e.EnumerateArray().ToArray();
                Array array = Array.CreateInstance(et, items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    array.SetValue(Convert(items[i], et, root), i);
                }
                return array;
            }
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(HashSet<>)))
            {
                Type et = type.GetGenericArguments()[0];
                object list = Activator.CreateInstance(type);
                MethodInfo add = type.GetMethod("Add");
                foreach (JsonElement item in e.EnumerateArray())
                {
                    add.Invoke(list, new[] { Convert(item, et, root) });
                }
                return list;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                Type[] args = type.GetGenericArguments();
                var dict = (IDictionary)Activator.CreateInstance(type);
                foreach (JsonProperty p in e.EnumerateObject())
                {
                    object key = args[0] == typeof(string) ? p.Name
                        : args[0].IsEnum ? Enum.Parse(args[0], p.Name, true)
                        : System.Convert.ChangeType(p.Name, args[0], CultureInfo.InvariantCulture);
                    dict[key] = Convert(p.Value, args[1], root);
                }
                return dict;
            }
            return ConvertComposite(e, type, root);
        }

        private static object ConvertComposite(JsonElement e, Type type, GameObject root)
        {
            if (type == typeof(Quaternion) && e.ValueKind == JsonValueKind.Object && !e.TryGetProperty("w", out _))
            {
                return Quaternion.Euler((Vector3)ConvertComposite(e, typeof(Vector3), root));
            }
            object value = Activator.CreateInstance(type, true);
            if (value is Color)
            {
                value = new Color(0f, 0f, 0f, 1f);
            }
            if (e.ValueKind == JsonValueKind.Array)
            {
                // Positional: [x, y, z] / [r, g, b, a] fill the public float fields in order.
                FieldInfo[] floats = type.GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => f.FieldType == typeof(float)).ToArray();
                JsonElement[] items = e.EnumerateArray().ToArray();
                for (int i = 0; i < items.Length && i < floats.Length; i++)
                {
                    floats[i].SetValue(value, (float)items[i].GetDouble());
                }
                return value;
            }
            if (e.ValueKind == JsonValueKind.Object)
            {
                ApplyFields(value, e, root);
                if (!type.IsValueType)
                {
                    Cloner.Normalize(value);
                }
                return value;
            }
            throw new UnityException("Cannot convert JSON " + e.ValueKind + " to " + type.FullName);
        }

        private static object ConvertObjectReference(JsonElement e, Type type, GameObject root)
        {
            if (e.ValueKind == JsonValueKind.String)
            {
                string s = e.GetString();
                if (s.StartsWith("@", StringComparison.Ordinal))
                {
                    if (root == null)
                    {
                        throw new UnityException("Reference '" + s + "' used outside a GameObject description.");
                    }
                    string path = s.Substring(1).Trim('/');
                    Transform t = path.Length == 0 ? root.m_Transform : root.m_Transform.Find(path);
                    if (t == null)
                    {
                        throw new UnityException("Reference '" + s + "' not found under '" + root.name + "'.");
                    }
                    if (type == typeof(GameObject) || type == typeof(Object))
                    {
                        return t.gameObject;
                    }
                    if (type.IsInstanceOfType(t))
                    {
                        return t;
                    }
                    Component c = t.gameObject.GetComponent(type);
                    if (c == null)
                    {
                        throw new UnityException("Reference '" + s + "' has no " + type.Name + ".");
                    }
                    return c;
                }
                return Resources.Load(s, type);
            }
            if (e.ValueKind == JsonValueKind.Object && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
            {
                // Inline asset: {"type": "...", "fields": {...}} or the fields themselves.
                Type assetType = type;
                JsonElement fields = e;
                if (e.TryGetProperty("type", out JsonElement t) && t.ValueKind == JsonValueKind.String)
                {
                    assetType = TypeFinder.Find(t.GetString(), type) ?? type;
                }
                if (e.TryGetProperty("fields", out JsonElement f))
                {
                    fields = f;
                }
                Object asset = typeof(ScriptableObject).IsAssignableFrom(assetType)
                    ? ScriptableObject.CreateUnawoken(assetType)
                    : (Object)Activator.CreateInstance(assetType, true);
                ApplyFields(asset, fields, root);
                Cloner.Normalize(asset);
                if (asset is ScriptableObject so)
                {
                    HostLoop.AwakeAsset(so);
                }
                return asset;
            }
            throw new UnityException("Cannot convert JSON " + e.ValueKind + " to a " + type.FullName + " reference.");
        }
    }

    /// <summary>Finds types by full or short name across the loaded assemblies (and those they reference).</summary>
    internal static class TypeFinder
    {
        private static readonly Dictionary<string, Type> s_Cache = new Dictionary<string, Type>();
        private static bool s_ReferencesLoaded;

        internal static Type Find(string name, Type baseType)
        {
            string key = name + "|" + baseType.FullName;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out Type cached))
                {
                    return cached;
                }
            }
            Type found = Search(name, baseType);
            if (found == null && !s_ReferencesLoaded)
            {
                LoadReferencedAssemblies();
                found = Search(name, baseType);
            }
            if (found != null)
            {
                lock (s_Cache)
                {
                    s_Cache[key] = found;
                }
            }
            return found;
        }

        private static Type Search(string name, Type baseType)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in assemblies)
            {
                Type t = a.GetType(name, false);
                if (t != null && baseType.IsAssignableFrom(t))
                {
                    return t;
                }
            }
            var matches = new List<Type>();
            foreach (Assembly a in assemblies)
            {
                string an = a.GetName().Name ?? "";
                if (a.IsDynamic || an.StartsWith("System", StringComparison.Ordinal) || an.StartsWith("Microsoft", StringComparison.Ordinal)
                    || an == "mscorlib" || an == "netstandard")
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(x => x != null).ToArray();
                }
                foreach (Type t in types)
                {
                    if ((t.Name == name || (t.FullName != null && t.FullName.EndsWith("." + name, StringComparison.Ordinal)))
                        && baseType.IsAssignableFrom(t))
                    {
                        matches.Add(t);
                    }
                }
            }
            if (matches.Count > 1)
            {
                // Game types win over this stand-in's own types of the same short name.
                List<Type> game = matches.Where(t => t.Assembly != typeof(Object).Assembly).ToList();
                if (game.Count > 0)
                {
                    matches = game;
                }
                if (matches.Count > 1)
                {
                    Debug.LogWarning("Type name '" + name + "' is ambiguous (" + string.Join(", ", matches.Select(t => t.FullName)) + "); using " + matches[0].FullName);
                }
            }
            return matches.FirstOrDefault();
        }

        private static void LoadReferencedAssemblies()
        {
            s_ReferencesLoaded = true;
            var seen = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.FullName));
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (queue.Count > 0)
            {
                foreach (AssemblyName name in queue.Dequeue().GetReferencedAssemblies())
                {
                    if (!seen.Add(name.FullName))
                    {
                        continue;
                    }
                    try
                    {
                        queue.Enqueue(Assembly.Load(name));
                    }
                    catch (Exception)
                    {
                        // Not loadable here: its types cannot be named in descriptions.
                    }
                }
            }
            // Assemblies copied beside the program but not referenced by it.
            foreach (string dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    AssemblyName name = AssemblyName.GetAssemblyName(dll);
                    if (seen.Add(name.FullName))
                    {
                        Assembly.Load(name);
                    }
                }
                catch (Exception)
                {
                    // Native or unloadable file.
                }
            }
        }
    }
}
