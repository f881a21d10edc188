using System;
using System.Reflection;
using allalor.common;
using allalor.common.atomic;
using allalor.common.log;
using allalor.common.typeregistry;

namespace com.garrarel.entitysystem
{
	/// <summary>
	/// Entity system assembly.
	/// </summary>
	public static class EntitySystemAssembly
	{
		/// <summary>
		/// Assembly reference.
		/// </summary>
		public static readonly Assembly AssemblyReference = typeof(EntitySystemAssembly).Assembly;

		/// <summary>
		/// Assembly name.
		/// </summary>
		public static readonly AssemblyName AssemblyName = AssemblyReference.GetNameSafe();

		/// <summary>
		/// Assembly version.
		/// </summary>
		public static readonly Version AssemblyVersion = AssemblyName != null ? AssemblyName.Version : null;

		/// <summary>
		/// Initialization flag.
		/// </summary>
		private static readonly AtomicBoolean IsInitialized = new AtomicBoolean(false);

		/// <summary>
		/// Registers the entity system's types (collections, transport and invoke messages) with the
		/// type registry; later calls do nothing.
		/// </summary>
		public static void Initialize()
		{
			if (!IsInitialized.CompareAndSet(false, true))
				return;

			TypeRegistry.RegisterAssembly(AssemblyReference);
			Log.Info("Entity system ('{0}') initialized at version {1}.",
				AssemblyName != null ? AssemblyName.Name : "?", AssemblyVersion);
		}
	} //EntitySystemAssembly
} //namespace
