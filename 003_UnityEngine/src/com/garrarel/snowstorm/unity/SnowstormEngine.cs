namespace com.garrarel.snowstorm.unity
{
    using com.garrarel.entitysystem.entity;
    using com.garrarel.entitysystem.entity.caching;
    using com.garrarel.entitysystem.entity.messaging;
    using com.garrarel.entitysystem.prefab;
    using com.garrarel.snowstorm.unity.exceptions;
    using component;
    using communication;
    using allalor.common.atomic;
    using allalor.common.log;
    using allalor.common.patterns;
    using allalor.common.typeregistry;
    using UnityEngine;
    using UnityEngine.Snowstorm;

    /// <summary>
	/// Facade class to get access to all public components of the plateform
	/// </summary>
	/// <description>
	/// This should be a hermetic Assembly.
	/// Unity && AMF3 should not be exposed in publics functions
	/// It should be portable !!
	/// </description>
	public static class SnowstormEngine
	{

        /// <summary>
        /// Ensures the setup in Start runs at most once per application domain.
        /// </summary>
        private static readonly AtomicBoolean IsInitialized = new AtomicBoolean(false);

        public static void Start()
	    {
	        // CompareAndSet lets exactly one caller, even across threads, flip the flag and run
	        // the setup. Later calls only warn.
	        if( !IsInitialized.CompareAndSet(false, true) )
	        {
	            Log.Warning("SnowstormEngine was already started!");
	            return;
	        }

	        // Registers the UnityEngine assembly, the one holding Resources, before the component
	        // assembly and the prefab adaptor are set up.
	        TypeRegistry.RegisterAssembly(typeof(Resources).Assembly);
	        UnityComponentsAssembly.Initialize();

	        // Lets the prefab manager rebuild entities as Unity objects.
	        PrefabManager.Instance.AddAdaptor(new UnityPrefabAdaptor());

	        Log.Info("Snowstorm client (version {0}) is up and running!", UnityComponentsAssembly.AssemblyVersion);
	    }
		
		#region Service Exposition
		/// <summary>
		/// Creates a prefab.
		/// </summary>
		/// <returns>A GameObject representation of the requested prefab. Null if no such prefab exists.</returns>
		/// <param name="transportEntity">Requested prefab.</param>
		[System.Obsolete("Use PrefabManager.Instance.Reconstruct(transportEntity) instead.")]
		public static GameObject Instantiate(TransportEntity transportEntity)
		{
		    if (transportEntity == null)
		        throw new System.ArgumentNullException("transportEntity");

            // Delegate to the prefab manager.
            IEntity entity = PrefabManager.Instance.Reconstruct(transportEntity);
            // Throws InvalidCastException if the rebuilt entity is not a SnowstormView.
            SnowstormView snowstormView = (SnowstormView)entity;

            return snowstormView.gameObject;
        }
		
		/// <summary>
		/// Creates a prefab with a specified position and rotation.
		/// </summary>
		/// <returns>A GameObject representation of the requested prefab. Null if no such prefab exists.</returns>
		/// <param name="transportEntity">Requested prefab.</param>
		/// <param name="position">Start position.</param>
		/// <param name="rotation">Start rotation.</param>
		[System.Obsolete("Use PrefabManager.Instance.Reconstruct(transportEntity) instead.")]
		public static GameObject Instantiate(TransportEntity transportEntity, Vector3 position, Quaternion rotation)
		{
            if (transportEntity == null)
                throw new System.ArgumentNullException("transportEntity");

            // Delegate to the prefab manager.
            IEntity entity = PrefabManager.Instance.Reconstruct(transportEntity);
            SnowstormView snowstormView = (SnowstormView)entity;

            snowstormView.gameObject.transform.position = position;
            snowstormView.gameObject.transform.rotation = rotation;

            return snowstormView.gameObject;
		}
		#endregion

        #region RPC Invocation

        /// <summary>
        /// Both checks run before sending, so a request is never handed to a missing driver or
        /// channel.
        /// </summary>
        internal static void SendInvokeComponentRequest(InvokeComponentRequest request)
        {
            if (Communication.MainDriver == null)
                throw new System.InvalidOperationException("com.garrarel.snowstorm.communication.Communication.MainDriver is null");
            
            if (Communication.MainChannel == null)
                throw new System.InvalidOperationException("com.garrarel.snowstorm.communication.Communication.MainChannel is null");

            var requestTask = Communication.MainDriver.SendMessage<InvokeComponentRequest, InvokeComponentResponse>(request, Communication.MainChannel);
            requestTask.AddResponseHandler( OnInvokeComponentResponse );
        }

        /// <summary>
        /// The order matters: an unknown entity is handled first, then a server exception, then a
        /// missing handling component.
        /// </summary>
        private static void OnInvokeComponentResponse(InvokeComponentResponse response)
        {
            if (response == null)
            {
                throw new System.ArgumentNullException("response");
            }

            IEntity entity = null;
            if (response.entityId != null)
            {
                entity = Singleton<EntityCache>.Instance.Get(response.entityId);
            }

            // The entity may have left the cache since the call, or the response may carry no
            // entityId.
            if (entity == null)
            {
                // There is nothing to deliver and no error to report.
                if (response.exception == null)
                {
                    // If we didn't have a callback and the server didn't return any exception we can safely ignore the response.
                    return;
                }

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendLine("Server returned an exception, but the original message caller does not exist anymore...");
                sb.Append(response.exception.name);
                sb.Append(" : ");
                sb.AppendLine(response.exception.message);
                sb.AppendLine(response.exception.stackMessage);

                throw new RPCInvocationException(sb.ToString());
            }

            // Checked before the component test, so server errors surface even for an entity
            // without a SnowstormView.
            if (response.exception != null)
            {
                throw new RPCInvocationServerException(response.exception);
            }

            if (!entity.HasComponent(typeof(SnowstormView), false))
            {
                throw new RPCInvocationException(string.Format("IEntity with id '{0}' received an RPC invocation response but doesn't have a '{1}' component to handle it.", response.entityId, typeof(SnowstormView)));
            }

            SnowstormView snowstormView = entity.GetComponentByType<SnowstormView>();

            snowstormView.OnInvokeComponentResponse(response);
        }
        #endregion
	}
}
