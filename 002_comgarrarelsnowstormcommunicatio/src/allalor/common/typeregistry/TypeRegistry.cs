using System;
using System.Collections.Generic;
using System.Reflection;

namespace allalor.common.typeregistry
{
    /// <summary>
    /// The map between class names, as they travel on the wire, and the types of the registered
    /// assemblies. A class is named by its full CLR name.
    /// </summary>
    public static class TypeRegistry
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<string, Type> TypesByName = new Dictionary<string, Type>();
        private static readonly HashSet<Assembly> Assemblies = new HashSet<Assembly>();

        public static void RegisterAssembly(Assembly assembly)
        {
            lock (Sync)
            {
                if (!Assemblies.Add(assembly))
                    return;
                foreach (var type in GetLoadableTypes(assembly))
                {
                    if (type.FullName != null && !type.IsGenericTypeDefinition)
                        TypesByName[type.FullName] = type;
                }
            }
        }

        /// <summary>The assembly's types; when some fail to load, those that did.</summary>
        public static Type[] GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return Array.FindAll(e.Types, t => t != null);
            }
        }

        /// <summary>The name the type travels under, or null if its assembly is not registered.</summary>
        public static string GetRegisteredClassName(Type type)
        {
            lock (Sync)
            {
                return type != null && type.FullName != null && TypesByName.ContainsKey(type.FullName)
                    ? type.FullName
                    : null;
            }
        }

        /// <summary>The registered type of that name, or typeof(object) when none is.</summary>
        public static Type GetTypeFromClassName(string className)
        {
            lock (Sync)
            {
                Type type;
                return className != null && TypesByName.TryGetValue(className, out type) ? type : typeof(object);
            }
        }
    }
}
