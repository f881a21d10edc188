// In System.Reflection, which every caller imports (one of them does not import allalor.common).
namespace System.Reflection
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// The assembly's name, or null where the host refuses to give it.
        /// </summary>
        public static AssemblyName GetNameSafe(this Assembly assembly)
        {
            try
            {
                return assembly.GetName();
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
