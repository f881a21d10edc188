using System;

namespace allalor.common.patterns
{
    /// <summary>
    /// One lazily made instance of T, made through its parameterless constructor, public or not.
    /// </summary>
    public class Singleton<T> where T : class
    {
        private static readonly Lazy<T> LazyInstance =
            new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));

        public static T Instance
        {
            get { return LazyInstance.Value; }
        }
    }
}
