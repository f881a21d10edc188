using System;
using System.Collections.Generic;
using allalor.common.log;
using allalor.common.patterns;

namespace com.garrarel.entitysystem.entity.caching
{
	/// <summary>
	/// The live entities by id. An entity is kept under the id it had when put; putting it again
	/// (after its id changed) moves it to its new id.
	/// </summary>
	public class EntityCache : Singleton<EntityCache>
	{
		private readonly object sync = new object();
		private readonly Dictionary<EntityId, IEntity> entitiesById = new Dictionary<EntityId, IEntity>();
		private readonly Dictionary<IEntity, EntityId> idsByEntity = new Dictionary<IEntity, EntityId>(ReferenceEqualityComparer.Instance);

		private EntityCache()
		{
		}

		/// <summary>
		/// The cache itself (callers write <c>EntityCache.Instance.Cache.Put(entity)</c>).
		/// </summary>
		public EntityCache Cache
		{
			get { return this; }
		}

		/// <summary>
		/// The entity of that id, or null.
		/// </summary>
		public IEntity Get(EntityId entityId)
		{
			if (entityId == null)
				return null;
			lock (sync)
			{
				IEntity entity;
				return entitiesById.TryGetValue(entityId, out entity) ? entity : null;
			}
		}

		/// <summary>
		/// Keeps the entity under its current id, leaving the id it was kept under before; another
		/// entity kept under that id is dropped.
		/// </summary>
		public void Put(IEntity entity)
		{
			if (entity == null)
				throw new ArgumentNullException("entity");
			EntityId entityId = entity.Id;
			if (entityId == null)
				throw new ArgumentException("The entity has no id.", "entity");

			lock (sync)
			{
				RemoveEntity(entity);
				IEntity other;
				if (entitiesById.TryGetValue(entityId, out other))
				{
					Log.Warning("EntityCache: entity {0} replaces another entity with the same id.", entityId);
					idsByEntity.Remove(other);
				}
				entitiesById[entityId] = entity;
				idsByEntity[entity] = entityId;
			}
		}

		/// <summary>
		/// Drops the entity, whatever id it is kept under; false if it was not kept.
		/// </summary>
		public bool Remove(IEntity entity)
		{
			if (entity == null)
				return false;
			lock (sync)
			{
				return RemoveEntity(entity);
			}
		}

		/// <summary>
		/// Drops the entity kept under that id; false if there is none.
		/// </summary>
		public bool Remove(EntityId entityId)
		{
			if (entityId == null)
				return false;
			lock (sync)
			{
				IEntity entity;
				if (!entitiesById.TryGetValue(entityId, out entity))
					return false;
				entitiesById.Remove(entityId);
				idsByEntity.Remove(entity);
				return true;
			}
		}

		/// <summary>
		/// Drops every entity.
		/// </summary>
		public void Clear()
		{
			lock (sync)
			{
				entitiesById.Clear();
				idsByEntity.Clear();
			}
		}

		private bool RemoveEntity(IEntity entity)
		{
			EntityId entityId;
			if (!idsByEntity.TryGetValue(entity, out entityId))
				return false;
			idsByEntity.Remove(entity);
			entitiesById.Remove(entityId);
			return true;
		}
	}
}
