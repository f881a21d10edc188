/*
 * Maps a prefab name to a resource path through the census asset and loads it with Resources.Load;
 * the typed lookup and the existence check both reuse that single untyped load.
 */
using System;

namespace UnityEngine.Snowstorm.resources
{
    internal class UnityResourceFacade : IResourceFacade
    {
        public UnityResourceFacade ()
        {

        }

        public Object GetPrefab (string prefabName)
        {
            // A null or empty name raises ArgumentNullException from the census lookup.
            string resourcePath = SnowstormViewCensus.Instance.GetResourcePath(prefabName);
            return Resources.Load (resourcePath);
        }

        public T GetPrefab<T> (string prefabName) where T : class
        {
            return GetPrefab(prefabName) as T;
        }

        public bool HasPrefab (string prefabName)
        {
            return GetPrefab(prefabName) != null;
        }

        public void UnloadUnusedAssets ()
        {
            UnityEngine.Resources.UnloadUnusedAssets ();
        }
    }
}
