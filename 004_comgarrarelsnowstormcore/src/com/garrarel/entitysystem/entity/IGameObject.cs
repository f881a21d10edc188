namespace com.garrarel.entitysystem.entity
{
	/// <summary>
	/// The hierarchy side of an entity (UnityEngine's SnowstormView is the implementation).
	/// </summary>
	public interface IGameObject
	{
		/// <summary>
		/// Makes child a child of this object; returns child.
		/// </summary>
		IGameObject AddChild(IGameObject child);

		/// <summary>
		/// Detaches child from this object; returns child.
		/// </summary>
		IGameObject RemoveChild(IGameObject child);
	}
}
