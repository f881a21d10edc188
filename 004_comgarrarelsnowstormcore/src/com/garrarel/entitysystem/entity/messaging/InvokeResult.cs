namespace com.garrarel.entitysystem.entity.messaging
{
	/// <summary>
	/// What a component method returned.
	/// </summary>
	public class InvokeResult
	{
		/// <summary>
		/// The arguments for the client's [Response] method: a List&lt;object&gt;, or null for none.
		/// </summary>
		public object result;
	}
}
