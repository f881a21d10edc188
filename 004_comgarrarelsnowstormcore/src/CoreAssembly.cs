using System;
using System.Reflection;
using com.garrarel.entitysystem;
using allalor.common;
using allalor.common.atomic;
using allalor.common.log;
using allalor.common.typeregistry;

namespace com.garrarel.snowstorm.core
{
	/// <summary>
	/// Core assembly.
	/// </summary>
	public static class CoreAssembly
	{
		/// <summary>
		/// Assembly reference.
		/// </summary>
		public static readonly Assembly AssemblyReference = typeof(CoreAssembly).Assembly;

		/// <summary>
		/// Assembly name.
		/// </summary>
		public static readonly AssemblyName AssemblyName = AssemblyReference.GetNameSafe();

		/// <summary>
		/// Assembly version.
		/// </summary>
		public static readonly Version AssemblyVersion = AssemblyName.Version;

		/// <summary>
		/// Initialization flag.
		/// </summary>
		private static readonly AtomicBoolean IsInitialized = new AtomicBoolean(false);

		/// <summary>
		/// Initialize all the stuff in the assembly.
		/// </summary>
		public static void Initialize()
		{
			// The atomic compare-and-set makes the body run once even when several threads call
			// this at the same time; later calls return at once.
			if (!IsInitialized.CompareAndSet(false, true))
				return;

			// The entity system is initialized before this assembly's types are registered, so its
			// setup is already done when the registry sees them.
			EntitySystemAssembly.Initialize();
			TypeRegistry.RegisterAssembly(AssemblyReference);
			Log.Info("'{0}' initialized at version {1}.", AssemblyName.Name, AssemblyVersion);
		}
	} //CoreAssembly
} //namespace
