/*
 * Runs one-time setup for this library: the first call to Initialize initializes AMF
 * serialization, registers this assembly with the type registry and logs the assembly name and
 * version, while every later call returns without doing anything.
 */
using System;
using System.Reflection;
using allalor.common;
using allalor.common.atomic;
using allalor.common.log;
using allalor.common.typeregistry;
using Snowstorm.Serialization.Amf;

namespace com.garrarel.snowstorm.communication
{
    public static class CommunicationAssembly
    {
        #region Constants

        #endregion

        #region State

        public static readonly Assembly AssemblyReference = typeof(CommunicationAssembly).Assembly;
        public static readonly AssemblyName AssemblyName = AssemblyReference.GetNameSafe();
        public static readonly Version AssemblyVersion = AssemblyName.Version;

        private static readonly AtomicBoolean IsInitialized = new AtomicBoolean(false);

        #endregion

        #region Methods

        public static void Initialize()
        {
            // CompareAndSet lets exactly one caller switch the flag from false to true; since the
            // flag is set before the work runs, a throw below still leaves it set and later calls
            // do nothing.
            if(!IsInitialized.CompareAndSet(false, true))
            {
                return;
            }
            AmfSerializationAssembly.Initialize();

            TypeRegistry.RegisterAssembly(AssemblyReference);

            Log.Info("'{0}' initialized at version {1}.", AssemblyName.Name, AssemblyVersion);
        }

        #endregion
    }
}
