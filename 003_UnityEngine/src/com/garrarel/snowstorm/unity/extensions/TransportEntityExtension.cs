/*
 * Builds a TransportEntity from a GameObject's SnowstormView; the receiver instance is not used,
 * only the gameObject argument.
 */
namespace com.garrarel.snowstorm.unity.extensions 
{
	using System;
    using com.garrarel.entitysystem.entity.messaging;
	using UnityEngine;

	public static class TransportEntityExtension
	{
        public static TransportEntity Instantiate(this TransportEntity transportEntity, GameObject gameObject)
        {
            if (gameObject == null)
                throw new ArgumentNullException("gameObject");

            // A missing view makes GetComponent return null, which is passed on to
            // TransportEntity.Instantiate.
            SnowstormView snowstormView = gameObject.GetComponent<SnowstormView>();
            return TransportEntity.Instantiate(snowstormView);
        }
	}
}
