using System.Collections.Generic;
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.entitysystem.entity.messaging
{
	/// <summary>
	/// A call of a component method on the server side of an entity; answered by an
	/// InvokeComponentResponse.
	/// </summary>
	public class InvokeComponentRequest : AbstractRequest
	{
		/// <summary>
		/// The component's class, by its type registry name.
		/// </summary>
		public string componentCanonicalName;
		public EntityId entityId;
		public string methodName;
		public List<object> parameters;

		public override bool IsValid()
		{
			return entityId != null && !string.IsNullOrEmpty(methodName);
		}
	}
}
