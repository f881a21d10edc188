using UnityEngine;

namespace com.garrarel.snowstorm.rpc.request
{
	/// <summary>
	/// A procedure called on one component of an entity's view.
	/// </summary>
	public class ComponentRequestInfo : RequestInfo
	{
		public ComponentRequestInfo(Component component, string procedureName, params object[] serverParameters)
		{
			Component = component;
			ProcedureName = procedureName;
			ServerParameters = serverParameters;
		}

		public Component Component { get; private set; }
	}
}
