/*
 * Chooses and supplies the resource facade used to load prefabs by name. The factory's supplier
 * picks AllalorEngineResourceFacade when the type registry resolves "AllalorEngine.RData", and
 * UnityResourceFacade otherwise. The first facade maps a prefab name to a resource path through
 * SnowstormViewCensus, then loads through IglooResourceLoadingWrapper.
 */
using System;
using Snowstorm.IglooUtils.Resources;
using allalor.common.log;
using allalor.common.typeregistry;
using allalor.common.utils;

namespace UnityEngine.Snowstorm.resources
{
	internal class AllalorEngineResourceFacade : IResourceFacade
	{
		public AllalorEngineResourceFacade() { }

		public Object GetPrefab(string prefabName)
		{
			return GetPrefab<Object>(prefabName);
		}

		public T GetPrefab<T>(string prefabName) where T : class
		{
			if (string.IsNullOrEmpty(prefabName)) 
				throw new ArgumentNullException("prefabName");

			var path = SnowstormViewCensus.Instance.GetResourcePath( prefabName );
			// An unknown prefab name yields null rather than an exception.
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}

			return IglooResourceLoadingWrapper.Load<T>(path);
		}

		public bool HasPrefab(string prefabName)
		{
			// Tests existence by performing the full load.
			return GetPrefab(prefabName) != null;
		}

		public void UnloadUnusedAssets()
		{
			Resources.UnloadUnusedAssets();
		}
	}

	public static class ResourceFacadeFactory
	{
		private static readonly Supplier<IResourceFacade> FacadeSupplier = allalor.common.utils.Suppliers.Memoize( () =>
		{
			var registeredType = TypeRegistry.GetTypeFromClassName("AllalorEngine.RData");
			Type type = null;
			// A registry result of typeof(object) counts as not registered.
			if (registeredType != null && registeredType != typeof (object))
			{
				type = typeof (AllalorEngineResourceFacade);
			}
			else
			{
				type = typeof (UnityResourceFacade);
			}
			Log.Info("Selected resources facade type='{0}'", type.FullName);
			return (IResourceFacade) Activator.CreateInstance(type);
		});
		public static IResourceFacade GetResourceFacade()
		{
			return FacadeSupplier.Value;
		}
	}
}
