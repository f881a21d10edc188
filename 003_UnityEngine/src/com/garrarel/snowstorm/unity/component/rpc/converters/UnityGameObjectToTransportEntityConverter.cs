/*
 * Converts a GameObject that passes the Snowstorm check into a TransportEntity built from its
 * SnowstormView, so RPCParameterConverter can send it as a parameter.
 */
namespace com.garrarel.snowstorm.unity.component.rpc.converters
{
	using System;
	using com.garrarel.entitysystem.entity.messaging;
	using allalor.common.patterns;
	using UnityEngine;

	public class UnityGameObjectToTransportEntityConverter : IConverter<GameObject, TransportEntity>
	{

		public TransportEntity Convert(GameObject toConvert)
		{
            if (!toConvert.IsSnowstormGameObject())
            {
                throw new InvalidOperationException("Only Snowstorm GameObject (containing a 'SnowstormView' component) can be converted");
            }

            SnowstormView snowstormView = toConvert.GetComponent<SnowstormView>();

            return TransportEntity.Instantiate(snowstormView);
		}

	    public object Convert(object toConvert)
	    {
	        // Untyped entry used through IConverter; a non-GameObject argument fails the cast with
	        // InvalidCastException before the typed check runs.
	        return ((IConverter<GameObject, TransportEntity>)this).Convert((GameObject)toConvert);
	    }
	}
}
