using System;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.messaging;

namespace com.garrarel.entitysystem.prefab.adaptor
{
	/// <summary>
	/// Makes entities from the prefabs of one platform (UnityEngine's UnityPrefabAdaptor).
	/// </summary>
	public interface IPrefabAdaptor
	{
		/// <summary>
		/// The type of this platform's prefabs.
		/// </summary>
		Type PrefabType { get; }

		void AddPrefab(IEntity prefab);

		IEntity GetPrefab(string prefabName);

		bool HasPrefab(string prefabName);

		bool HasPrefab(IEntity prefab);

		/// <summary>
		/// A new entity from the prefab, with a fresh id.
		/// </summary>
		IEntity Instantiate(string prefabName);

		/// <summary>
		/// A new entity from the TransportEntity's prefab, synchronised with it and cached.
		/// </summary>
		IEntity Reconstruct(TransportEntity transportEntity);

		void RemovePrefab(string prefabName);

		void RemovePrefab(IEntity prefab);
	}
}
