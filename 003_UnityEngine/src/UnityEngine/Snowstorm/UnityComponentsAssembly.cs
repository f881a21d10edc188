/*
 * Initializes this assembly at most once per process: the first call to Initialize wins the
 * compare-and-set, initializes the core assembly, passes this assembly to
 * TypeRegistry.RegisterAssembly and logs its name and version.
 */
using System.Reflection;

using allalor.common.atomic;
using allalor.common.log;
using allalor.common.patterns;
using allalor.common.typeregistry;

using com.garrarel.snowstorm.core;

namespace UnityEngine.Snowstorm
{
    public static class UnityComponentsAssembly
    {
        public static readonly Assembly AssemblyReference = typeof(UnityComponentsAssembly).Assembly;
        public static readonly AssemblyName AssemblyName = AssemblyReference.GetNameSafe();
        public static readonly System.Version AssemblyVersion = AssemblyName.Version;

        private static readonly AtomicBoolean IsInitialized = new AtomicBoolean(false);

        public static void Initialize()
        {
			// The flag is set before the steps below run, so if one of them throws, later calls
			// still return early.
			if (!IsInitialized.CompareAndSet(false, true))
				return;

			CoreAssembly.Initialize();
			
			TypeRegistry.RegisterAssembly(AssemblyReference);

			Log.Info("'{0}' initialized at version {1}.", AssemblyName.Name, AssemblyVersion);
        }
    }
}
