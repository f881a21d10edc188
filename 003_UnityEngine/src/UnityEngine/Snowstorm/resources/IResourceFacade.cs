using System;

namespace UnityEngine.Snowstorm.resources
{
	/* Defines a generic resource manager with basic (synchronously)
	 * retrieval of prefabs.
	 */
	public interface IResourceFacade
	{
		/// <summary>
		/// Synchronous load; the returned Object is UnityEngine.Object because of the enclosing
		/// namespace.
		/// </summary>
		Object GetPrefab(string prefabName);

		T GetPrefab<T>(string prefabName) where T : class;

		bool HasPrefab(string prefabName);

		void UnloadUnusedAssets();
	}
}
