using System;
using System.Reflection;
using allalor.common;
using allalor.common.atomic;
using allalor.common.log;
using allalor.common.typeregistry;

namespace Snowstorm.Serialization.Amf
{
    /// <summary>
    /// Sets up AMF0 serialization: registers this assembly's classes with the type registry.
    /// </summary>
    public static class AmfSerializationAssembly
    {
        #region State

        public static readonly Assembly AssemblyReference = typeof(AmfSerializationAssembly).Assembly;
        public static readonly AssemblyName AssemblyName = AssemblyReference.GetNameSafe();
        public static readonly Version AssemblyVersion = AssemblyName != null ? AssemblyName.Version : null;

        private static readonly AtomicBoolean IsInitialized = new AtomicBoolean(false);

        #endregion

        #region Methods

        /// <summary>Initializes AMF serialization; later calls do nothing.</summary>
        public static void Initialize()
        {
            // Only the first call gets past this, even when made from several threads.
            if(!IsInitialized.CompareAndSet(false, true))
            {
                return;
            }

            TypeRegistry.RegisterAssembly(AssemblyReference);

            Log.Info("AMF0 serialization initialized ('{0}' at version {1}).",
                AssemblyName != null ? AssemblyName.Name : "?", AssemblyVersion);
        }

        #endregion
    }
}
