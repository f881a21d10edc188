using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.garrarel.snowstorm.rpc;
using allalor.common;
using allalor.common.log;
using allalor.common.patterns;

namespace com.garrarel.snowstorm.core.module
{
	/// <summary>
	/// Module manager.
	/// </summary>
	public class ModuleManager : Singleton<ModuleManager>, IUpdatable
	{
		#region Private members
		/// <summary>
		/// List of modules to update. Kept separate from the "modules" for now
		/// since a list is faster for iteration.
		/// </summary>
		private List<BaseModule> moduleToUpdate;
		
		/// <summary>
		/// Active modules.
		/// </summary>
		private Dictionary<Type, BaseModule> modules;

		/// <summary>
		/// Determines whether there is a need to resync the module lists
		/// due to a change in the "modules".
		/// </summary>
		private bool syncModuleToUpdate;
		#endregion //Private members

		/// <summary>
		/// Constructor.
		/// </summary>
		private ModuleManager()
		{
			modules = new Dictionary<Type, BaseModule>();
			moduleToUpdate = new List<BaseModule>();
		}
		
		#region IUpdatable
		/// <summary>
		/// Call the Update method of all the registered modules.
		/// </summary>
		public void Update()
		{
			// Modules are updated from the snapshot list before it is resynced, so a module added
			// during this pass first updates on the next frame.
			moduleToUpdate.ForEach(m => m.Update());
			
			if (syncModuleToUpdate) {
				// A fresh list is built instead of editing the old one, so changes made while
				// updating never alter the list being walked.
				moduleToUpdate = modules.Values.ToList();
				syncModuleToUpdate = false;
			}
		}
		#endregion //IUpdatable
		
		/// <summary>
		/// Attempts to determines all existing module types.
		/// </summary>
		/// <returns>Types of modules implemented.</returns>
		[Obsolete("Do not use this method in your project, only call it once to figure out which modules need to be loaded and then hardcode the values.")]
		public static IEnumerable<Type> GetAllModuleTypes()
		{
			List<Assembly> assemblies;

			try {
				var entryAssembly = Assembly.GetEntryAssembly();
				// The entry assembly can be null in some hosts, so the method falls back to every
				// assembly loaded in the domain.
				if (entryAssembly != null) {
					var referencedAssemblies = entryAssembly.GetReferencedAssemblies();
					var assemblyNames = new List<AssemblyName>(referencedAssemblies.Length + 1);
					assemblyNames.Add(entryAssembly.GetNameSafe());
					assemblyNames.AddRange(referencedAssemblies);
					var loadedAssemblies = new List<Assembly>(assemblyNames.Count);
					foreach (var assemblyName in assemblyNames) {
						if (assemblyName == null)
							continue;

						// Only direct references of the entry assembly are loaded; modules in
						// assemblies reached further down are missed.
						loadedAssemblies.Add(Assembly.Load(assemblyName));
					}
					assemblies = loadedAssemblies;
				}
				else {
					assemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
				}

			}
			catch (MethodAccessException) {
				assemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
			}

			var moduleTypes = new List<Type>();

			foreach (var assembly in assemblies) {

				IEnumerable<Type> allTypes;
				try {
					allTypes = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException rtlEx) { //this can happen if the domain contains assemblies which use newer CLR than the CLR of the first assembly dispatching this call.
					// Types that failed to load come back as null entries and are dropped, so only
					// some modules of that assembly may be found.
					allTypes = rtlEx.Types.Where(t => t != null); //so we instead grab the assembly's types without propertly loading it and don't worry about not getting inherited things.
				}

				moduleTypes.AddRange(allTypes.Where(t => t.IsSubclassOf(typeof(BaseModule))));
			}

			// Only leaf types are kept: a type is dropped when any other found type derives from
			// it, so intermediate bases are not returned.
			var moduleTypeTopLevelClasses = moduleTypes.Where(type => !moduleTypes.Any(otherType => otherType.IsSubclassOf(type)));
			return moduleTypeTopLevelClasses;
		}

		/// <summary>
		/// Preloads the modules by calling their ctor.
		/// </summary>
		/// <param name="types">Types to instantiate.</param>
		public void PreloadModules(params Type[] types)
		{
			PreloadModules((IEnumerable<Type>)types);
		}

		/// <summary>
		/// Preloads the modules by calling their ctor.
		/// </summary>
		/// <param name="types">Types to instantiate.</param>
		public void PreloadModules(IEnumerable<Type> types)
		{
			foreach (var type in types) {
				// Types that do not derive from BaseModule are skipped silently rather than
				// reported.
				if (type.IsSubclassOf(typeof(BaseModule))) {
					GetModule(type);
				}
			}
		}

		#region IDisposable Support
		/// <summary>
		/// Free all modules.
		/// </summary>
		public void Dispose()
		{
			//Dispose all existing modules and resources owned
			foreach (var module in modules) {
				// After disposal both collections are set to null, so any later call on this
				// manager throws a NullReferenceException.
				module.Value.Dispose();
			}

			//Clear the modules in case the ctors of an existing module uses the manager
			modules.Clear();
			modules = null;

			//Cleanup the small lookup lists
			moduleToUpdate.Clear();
			moduleToUpdate = null;
		}
		#endregion

		/// <summary>
		/// Gets a module of type T.
		/// </summary>
		/// <typeparam name="T">Module type.</typeparam>
		public T GetModule<T>() where T : BaseModule
		{
			return (T)GetModule(typeof(T));
		}
		
		/// <summary>
		/// Gets a module of the given type.
		/// NOTE: "Type" can be a super class of the "instance" to register.
		/// For example, assume class RPC and class PieRPC : RPC. PieRPC may be registered using "regImplement = RPC".
		/// </summary>
		/// <param name='type'>Type of module to instantiate.</param>
		public BaseModule GetModule(Type type)
		{
			// The cache key is the class sitting just below BaseModule, so a subclass and its base
			// share one slot. For PieRPC : RPC : BaseModule, the key is RPC.
			Type moduleType = GetModuleTypeToRegister(type);

			//Returns the cached module instance if present
			BaseModule existingModule;
			if (modules.TryGetValue(moduleType, out existingModule)) {
				// A cached PieRPC can serve a request for RPC, but a cached RPC cannot serve a
				// request for PieRPC.
				if (IsModuleGettableWithType(existingModule, type)) {
					return existingModule;
				}
				else {
					string msg = string.Format(
						"Module was already instantiated with a class higher in the inheritance chain ('{0}').",
						existingModule.GetType());
					throw new InvalidOperationException(msg);
				}
			}

			//Instantiates the module if not
			BaseModule retModule;
			try {
				// Needs a public parameterless constructor. Any exception thrown by it is wrapped,
				// with the original as the inner exception.
				retModule = (BaseModule)Activator.CreateInstance(type);
			}
			catch (Exception ex) {
				string msg = string.Format("Module instantiation exception for module Type={0}. Check inner exception for details.", type);
				throw new InvalidOperationException(msg, ex);
			}
			
			//Caches the module so that cyclic instantiation don't get new instances. Indicate also that the sync process is stale
			if (modules.ContainsKey(moduleType)) {
				Log.Warning("Cyclic module instantiation for Type={0}. Watch out for static field assignment or ctor code which may invoke 'ModuleManager.Instance.GetModule()' down the line.", type);
				//In this situation, we have to return the reference of the module, which might not be the top-level copy we want.
				retModule = modules[moduleType];
			}
			else {
				modules.Add(moduleType, retModule);
				// The new module is registered for RPC dispatch only here, so it happens once per
				// key.
				RPCManager.Instance.Register(retModule);
				this.syncModuleToUpdate = true;
			}

			return retModule;
		}

		/// <summary>
		/// Unregister the current module type.
		/// </summary>
		public void UnregisterModule<T>() where T : BaseModule
		{
			var moduleType = GetModuleTypeToRegister<T>();

			BaseModule existingModule;
			if (modules.TryGetValue(moduleType, out existingModule))
			{
                RPCManager.Instance.Unregister(existingModule);
                existingModule.Dispose();
				// Removal triggers a resync, so the module is left out of updates from the next
				// Update call on.
				modules.Remove(moduleType);
				this.syncModuleToUpdate = true;
			}
		}

		/// <summary>
		/// Indicates whether the module passed as template parameter has been registered as one of the handled modules.
		/// </summary>
		/// <typeparam name="T">Module type.</typeparam>
		/// <returns><c>true</c> if the module type is currently registered; otherwise, <c>false</c>.</returns>
		public bool IsModuleRegistered<T>() where T : BaseModule
		{
			var moduleType = GetModuleTypeToRegister<T>();
			return modules.ContainsKey(moduleType);
		}


		/// <summary>
		/// Determines if the given module can be gotten using the requested type.
		/// </summary>
		/// <returns><c>true</c>, if module gettable with type was ised, <c>false</c> otherwise.</returns>
		/// <param name="module">The module instance.</param>
		/// <param name="requestedType">Type requested.</param>
		private static bool IsModuleGettableWithType(BaseModule module, Type requestedType)
		{
			var moduleType = module.GetType();
			return requestedType == moduleType || moduleType.IsSubclassOf(requestedType);
		}

		private static Type GetModuleTypeToRegister<T>() where T : BaseModule
		{
			return GetModuleTypeToRegister(typeof(T));
		}

		private static Type GetModuleTypeToRegister(Type moduleType)
		{
			var inheritanceList = GetInheritanceChainToBaseModule(moduleType);
			// The chain goes from the type up to BaseModule, so its last element is the class
			// derived directly from BaseModule.
			return inheritanceList.Last();
		}

		/// <summary>
		/// Determines the inheritance chain of the specified module type,
		/// not including the object type but including the BaseModule type.
		/// </summary>
		/// <returns>The inheritance chain.</returns>
		/// <typeparam name="T">Module type.</typeparam>
		private static IEnumerable<Type> GetInheritanceChainToBaseModule<T>() where T : BaseModule
		{
			return GetInheritanceChainToBaseModule(typeof(T));
		}

		/// <summary>
		/// Determines the inheritance chain of the specified module type,
		/// not including the object type but including the BaseModule type.
		/// </summary>
		/// <returns>The inheritance chain.</returns>
		private static IEnumerable<Type> GetInheritanceChainToBaseModule(Type moduleType)
		{
			if (moduleType == typeof(BaseModule)) {
				var msg = string.Format("'{0}' is an abstract class, specify a subclass!", moduleType);
				// The parameter name "T" is reported even when the type was passed to the
				// non-generic overload.
				throw new ArgumentException(msg, "T");
			}

			Type baseType = moduleType.BaseType;
			if (baseType == typeof(BaseModule)) {
				yield return moduleType;
				yield break;
			}

			Type currentType = moduleType;
			// The loop yields each type from the starting type up to the direct subclass of
			// BaseModule. A type that does not derive from BaseModule reaches null and then
			// throws.
			while (baseType != typeof(BaseModule)) {
				baseType = currentType.BaseType;
				yield return currentType;
				currentType = baseType;
			}
		}
	} //ModuleManager
} //namespace
