using System;
using System.Collections.Generic;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.prefab.adaptor;
using allalor.common.patterns;

namespace com.garrarel.entitysystem.prefab
{
	/// <summary>
	/// Makes entities from prefab names and TransportEntities through the prefab adaptors.
	/// </summary>
	public class PrefabManager : Singleton<PrefabManager>
	{
		private readonly List<IPrefabAdaptor> adaptors = new List<IPrefabAdaptor>();

		private PrefabManager()
		{
		}

		/// <summary>
		/// Adds an adaptor (once).
		/// </summary>
		public void AddAdaptor(IPrefabAdaptor adaptor)
		{
			if (adaptor == null)
				throw new ArgumentNullException("adaptor");
			lock (adaptors)
			{
				if (!adaptors.Contains(adaptor))
					adaptors.Add(adaptor);
			}
		}

		/// <summary>
		/// A new entity from the prefab, with a fresh id, cached.
		/// </summary>
		public IEntity Instantiate(string prefabName)
		{
			return Cache(GetAdaptor(prefabName).Instantiate(prefabName));
		}

		/// <summary>
		/// The entity of the TransportEntity: the cached entity of that id updated in place, or a
		/// new one from its prefab.
		/// </summary>
		public IEntity Reconstruct(TransportEntity transportEntity)
		{
			if (transportEntity == null)
				throw new ArgumentNullException("transportEntity");

			IEntity entity = EntityCache.Instance.Get(transportEntity.id);
			if (entity != null)
			{
				EntityUtility.SynchroniseEntity(transportEntity, entity);
				return Cache(entity);
			}
			return Cache(GetAdaptor(transportEntity.prefabName).Reconstruct(transportEntity));
		}

		/// <summary>
		/// Reconstructs each TransportEntity (null ones skipped); a null list gives an empty list.
		/// </summary>
		public List<IEntity> Reconstruct(List<TransportEntity> transportEntities)
		{
			List<IEntity> entities = new List<IEntity>();
			if (transportEntities == null)
				return entities;
			foreach (TransportEntity transportEntity in transportEntities)
			{
				if (transportEntity != null)
					entities.Add(Reconstruct(transportEntity));
			}
			return entities;
		}

		/// <summary>
		/// The only adaptor, else the first that has the prefab, else the first (which reports it
		/// missing).
		/// </summary>
		private IPrefabAdaptor GetAdaptor(string prefabName)
		{
			IPrefabAdaptor[] candidates;
			lock (adaptors)
			{
				candidates = adaptors.ToArray();
			}
			if (candidates.Length == 0)
				throw new InvalidOperationException("No prefab adaptor was added to the PrefabManager (SnowstormEngine.Start adds Unity's).");
			if (candidates.Length > 1)
			{
				foreach (IPrefabAdaptor adaptor in candidates)
				{
					if (adaptor.HasPrefab(prefabName))
						return adaptor;
				}
			}
			return candidates[0];
		}

		/// <summary>
		/// Puts the entity in the entity cache under its current id (adaptors may have done so).
		/// </summary>
		private static IEntity Cache(IEntity entity)
		{
			if (entity != null && entity.Id != null)
				EntityCache.Instance.Put(entity);
			return entity;
		}
	}
}
