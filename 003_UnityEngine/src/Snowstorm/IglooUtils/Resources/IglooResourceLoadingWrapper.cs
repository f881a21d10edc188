using System;

namespace Snowstorm.IglooUtils.Resources
{
    /// <summary>
    /// Loads an asset of the engine's resources by path, as the type asked for.
    /// </summary>
    public static class IglooResourceLoadingWrapper
    {
        public static T Load<T>(string path) where T : class
        {
            return UnityEngine.Resources.Load(path, typeof(T)) as T;
        }
    }
}
