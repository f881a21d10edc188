// Stand-in for Unity's UnityEngine API (not Unity's code): Instantiate's deep copy, serialized-field rules, blank filling.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Serialized fields follow Unity's rules: instance fields that are public or [SerializeField],
    /// not [NonSerialized]/readonly/const, of a serializable type (primitives, string, enums,
    /// UnityEngine.Object references, [Serializable] classes/structs, arrays and List&lt;T&gt; of those).
    /// Copies behave like a serialize/deserialize round trip: null strings become "", null arrays,
    /// lists and [Serializable] class values become empty/new ones; Object references pointing
    /// inside the copied hierarchy are remapped to the copies, others kept.
    /// </summary>
    internal static class Cloner
    {
        /// <summary>
        /// Nesting of plain serialized classes is cut off after 8 levels here, while Unity's
        /// serializer stops at a depth of 10.
        /// </summary>
        private const int MaxDepth = 8;
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Assembly s_Own = typeof(Object).Assembly;

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is GameObject go)
            {
                return CloneHierarchy(go, null, parent, worldSpace, position, rotation);
            }
            if (original is Component component)
            {
                var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                CloneHierarchy(component.gameObject, map, parent, worldSpace, position, rotation);
                return map[component];
            }
            Object copy;
            if (original is ScriptableObject)
            {
                copy = ScriptableObject.CreateUnawoken(original.GetType());
            }
            else
            {
                copy = (Object)Activator.CreateInstance(original.GetType(), true);
            }
            CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject so)
            {
                HostLoop.AwakeAsset(so);
            }
            return copy;
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map, Transform parent,
            bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            map = map ?? new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneNode(source, map);
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component src)
                {
                    CopyFields(src, pair.Value, map);
                }
            }
            root.name = source.name + "(Clone)";
            Transform rt = root.m_Transform;
            Transform st = source.m_Transform;
            if (st.parent != null && (parent == null || worldSpace))
            {
                // Placed where the original is in the world.
                rt.localPosition = st.position;
                rt.localRotation = st.rotation;
                rt.localScale = st.lossyScale;
            }
            if (parent != null)
            {
                rt.SetParent(parent, worldSpace && !position.HasValue);
            }
            if (position.HasValue)
            {
                rt.position = position.Value;
                rt.rotation = rotation ?? Quaternion.identity;
            }
            HostLoop.Materialize(root);
            return root;
        }

        private static GameObject CloneNode(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, true);
            copy.m_ActiveSelf = source.m_ActiveSelf;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.hideFlags = source.hideFlags;
            if (source.m_Transform is RectTransform)
            {
                HostLoop.MakeRectTransform(copy);
            }
            map[source] = copy;
            map[source.m_Transform] = copy.m_Transform;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component cc = HostLoop.CreateComponentInstance(c.GetType(), copy);
                copy.m_Components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.m_Transform.m_Children)
            {
                if (child.m_Destroyed)
                {
                    continue;
                }
                GameObject cc = CloneNode(child.gameObject, map);
                cc.m_Transform.m_Parent = copy.m_Transform;
                copy.m_Transform.m_Children.Add(cc.m_Transform);
            }
            return copy;
        }

        // ---- field rules ---------------------------------------------------------------------

        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] cached))
                {
                    return cached;
                }
            }
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
#pragma warning disable SYSLIB0050 // [NonSerialized]/[Serializable] metadata flags are what Unity reads.
                    if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0)
#pragma warning restore SYSLIB0050
                    {
                        continue;
                    }
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                    {
                        continue;
                    }
                    if (IsSerializableType(f.FieldType, 0))
                    {
                        list.Add(f);
                    }
                }
            }
            FieldInfo[] result = list.ToArray();
            lock (s_Fields)
            {
                s_Fields[type] = result;
            }
            return result;
        }

        internal static bool IsSerializableType(Type t, int depth)
        {
            if (depth > 2)
            {
                return false;
            }
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsElementType(t.GetElementType(), depth);
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsElementType(t.GetGenericArguments()[0], depth);
            }
            if (t.IsGenericTypeDefinition || t.IsInterface || t.IsAbstract || t.IsPointer || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal))
            {
                return false;
            }
#pragma warning disable SYSLIB0050
            return (t.Attributes & TypeAttributes.Serializable) != 0 || (t.IsValueType && t.Assembly == s_Own);
#pragma warning restore SYSLIB0050
        }

        private static bool IsElementType(Type e, int depth)
        {
            if (e.IsArray || (e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)))
            {
                return false;
            }
            return IsSerializableType(e, depth + 1);
        }

        private static bool IsPlainClass(Type t)
        {
            return !t.IsValueType && t != typeof(string) && !t.IsArray && !typeof(Object).IsAssignableFrom(t)
                   && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, 0));
            }
        }

        private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(declared))
            {
                if (value is Object o && map.TryGetValue(o, out Object mapped))
                {
                    return mapped;
                }
                return value;
            }
            if (declared == typeof(string))
            {
                return value ?? "";
            }
            if (declared.IsPrimitive || declared.IsEnum)
            {
                return value;
            }
            if (declared.IsArray)
            {
                Type e = declared.GetElementType();
                var src = value as Array;
                Array dst = Array.CreateInstance(e, src == null ? 0 : src.Length);
                for (int i = 0; src != null && i < src.Length; i++)
                {
                    dst.SetValue(CopyValue(src.GetValue(i), e, map, depth + 1), i);
                }
                return dst;
            }
            if (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type e = declared.GetGenericArguments()[0];
                var dst = (IList)Activator.CreateInstance(declared);
                if (value is IList src)
                {
                    foreach (object item in src)
                    {
                        dst.Add(CopyValue(item, e, map, depth + 1));
                    }
                }
                return dst;
            }
            // At the limit the original reference itself is returned, so the copy shares that
            // object with its original; Unity's serializer never leaves a copy sharing a
            // plain-class instance with the original.
            if (depth >= MaxDepth)
            {
                return value;
            }
            if (declared.IsValueType)
            {
                if (declared.Assembly == s_Own || value == null)
                {
                    return value;
                }
                object boxed = Activator.CreateInstance(declared);
                CopyFields(value, boxed, map);
                return boxed;
            }
            // The copy keeps the value's runtime type and that type's fields. Without
            // [SerializeReference], Unity rebuilds such a field as its declared type, so a derived
            // instance comes back as the base class.
            Type actual = value != null ? value.GetType() : declared;
            object copy = NewPlain(actual);
            if (copy != null && value != null)
            {
                foreach (FieldInfo f in SerializedFields(actual))
                {
                    f.SetValue(copy, CopyValue(f.GetValue(value), f.FieldType, map, depth + 1));
                }
            }
            else if (copy != null)
            {
                Normalize(copy, depth + 1);
            }
            return copy ?? value;
        }

        private static object NewPlain(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// What deserialization leaves in fields nobody set: "" for null strings, empty arrays/lists,
        /// new instances of [Serializable] classes (Object references stay null).
        /// </summary>
        internal static void Normalize(object target, int depth = 0)
        {
            if (depth >= MaxDepth)
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null || typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType.IsValueType)
                {
                    continue;
                }
                if (f.FieldType == typeof(string))
                {
                    f.SetValue(target, "");
                }
                else if (f.FieldType.IsArray)
                {
                    f.SetValue(target, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                }
                else if (!IsPlainClass(f.FieldType))
                {
                    f.SetValue(target, Activator.CreateInstance(f.FieldType));
                }
                else
                {
                    object value = NewPlain(f.FieldType);
                    if (value != null)
                    {
                        Normalize(value, depth + 1);
                        f.SetValue(target, value);
                    }
                }
            }
        }

        // ---- blank filling (AddComponent) -------------------------------------------------------

        [ThreadStatic] private static List<Type> s_FillChain;

        /// <summary>
        /// Gives the new behaviour's null serialized Object fields blank values, as scene loading
        /// would: GameObject/Transform/component fields get a new child GameObject named like the
        /// field (carrying the component), ScriptableObjects a fresh instance, other assets a blank
        /// placeholder. Then <see cref="Normalize"/>. Stand-in types of this assembly are skipped.
        /// </summary>
        internal static void FillBlanks(MonoBehaviour mb)
        {
            // Unity's AddComponent leaves unassigned Object fields null. The child GameObjects,
            // ScriptableObjects and placeholder assets made below exist only in this stub.
            Type type = mb.GetType();
            if (type.Assembly == s_Own)
            {
                return;
            }
            s_FillChain = s_FillChain ?? new List<Type>();
            if (s_FillChain.Count >= MaxDepth)
            {
                return;
            }
            s_FillChain.Add(type);
            try
            {
                foreach (FieldInfo f in SerializedFields(type))
                {
                    Type ft = f.FieldType;
                    if (!typeof(Object).IsAssignableFrom(ft) || !ReferenceEquals(f.GetValue(mb), null))
                    {
                        continue;
                    }
                    Object blank = MakeBlank(mb.gameObject, f.Name, ft);
                    if (!ReferenceEquals(blank, null))
                    {
                        f.SetValue(mb, blank);
                    }
                }
                Normalize(mb);
            }
            finally
            {
                s_FillChain.RemoveAt(s_FillChain.Count - 1);
            }
        }

        private static Object MakeBlank(GameObject owner, string fieldName, Type ft)
        {
            if (ft == typeof(GameObject) || ft == typeof(Transform) || ft == typeof(RectTransform))
            {
                GameObject child = NewChild(owner, fieldName);
                if (ft == typeof(RectTransform))
                {
                    return HostLoop.MakeRectTransform(child);
                }
                return ft == typeof(GameObject) ? (Object)child : child.transform;
            }
            if (typeof(Component).IsAssignableFrom(ft))
            {
                Type concrete = ft.IsAbstract ? null : ft;
                if (concrete == null || s_FillChain.Contains(concrete))
                {
                    return null;
                }
                GameObject child = NewChild(owner, fieldName);
                return HostLoop.AddComponent(child, concrete, true);
            }
            if (ft.IsAbstract || ft == typeof(Object))
            {
                return null;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(ft))
            {
                ScriptableObject so = ScriptableObject.CreateUnawoken(ft);
                so.name = fieldName;
                HostLoop.AwakeAsset(so);
                return so;
            }
            var asset = (Object)NewPlain(ft);
            if (asset != null)
            {
                asset.name = fieldName;
            }
            return asset;
        }

        private static GameObject NewChild(GameObject owner, string name)
        {
            var child = new GameObject(name, owner.m_IsTemplate);
            child.m_Transform.SetParent(owner.m_Transform, false);
            return child;
        }
    }
}
