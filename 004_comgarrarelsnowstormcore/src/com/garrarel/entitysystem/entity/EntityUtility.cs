using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.entitysystem.entity.messaging;
using allalor.common.log;

namespace com.garrarel.entitysystem.entity
{
	/// <summary>
	/// Moves data between entities and TransportEntities, and keeps the entity hierarchy in line.
	/// </summary>
	public static class EntityUtility
	{
		/// <summary>
		/// The [DataComponentPart] fields of each type, inherited ones included.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, FieldInfo[]> PartFieldsByType =
			new ConcurrentDictionary<Type, FieldInfo[]>();

		/// <summary>
		/// One [DataComponentPart] field of one object.
		/// </summary>
		private struct Part
		{
			public object Owner;
			public FieldInfo Field;
		}

		/// <summary>
		/// Sets the entity's ids, template and prefab name from the TransportEntity and puts each of
		/// its data components in the [DataComponentPart] field of that type on the entity or its
		/// components (the n-th data component of a type in the n-th field of that type).
		/// </summary>
		public static void SynchroniseEntity(TransportEntity transportEntity, IEntity entity)
		{
			if (transportEntity == null)
				throw new ArgumentNullException("transportEntity");
			if (entity == null)
				throw new ArgumentNullException("entity");

			entity.Id = transportEntity.id;
			entity.OwnerId = transportEntity.ownerId;
			entity.TemplateId = transportEntity.templateId;
			entity.PrefabName = transportEntity.prefabName;
			SetParentId(entity, transportEntity.parentId);

			if (transportEntity.dataComponents == null)
				return;

			List<Part> free = GetParts(entity);
			foreach (object data in transportEntity.dataComponents)
			{
				if (data == null)
					continue;
				// The field of exactly that type first, else one the data fits in.
				int index = free.FindIndex(part => part.Field.FieldType == data.GetType());
				if (index < 0)
					index = free.FindIndex(part => part.Field.FieldType.IsInstanceOfType(data));
				if (index < 0)
				{
					Log.Warning("Entity {0} ({1}) has no [DataComponentPart] field for a {2}; it is dropped.",
						entity.Id, entity.PrefabName, data.GetType().FullName);
					continue;
				}
				free[index].Field.SetValue(free[index].Owner, data);
				free.RemoveAt(index);
			}
		}

		/// <summary>
		/// Aligns the child's ParentId on the parent (null for none) once the child was put under it.
		/// </summary>
		public static void AjustHierarchy(IEntity child, IEntity parent)
		{
			if (child == null)
				throw new ArgumentNullException("child");

			EntityId parentId = parent != null ? parent.Id : null;
			// An entity whose ParentId follows its hierarchy (SnowstormView) is already aligned.
			if (child.ParentId != parentId)
				child.ParentId = parentId;
		}

		/// <summary>
		/// The values of the entity's [DataComponentPart] fields that are set, in component order.
		/// </summary>
		internal static List<object> GetDataComponents(IEntity entity)
		{
			List<object> dataComponents = new List<object>();
			foreach (Part part in GetParts(entity))
			{
				object data = part.Field.GetValue(part.Owner);
				if (data != null)
					dataComponents.Add(data);
			}
			return dataComponents;
		}

		/// <summary>
		/// Sets a ParentId from the wire: none (null or empty) detaches; a parent that is not cached
		/// is left out, as the entity cannot be put under it.
		/// </summary>
		private static void SetParentId(IEntity entity, EntityId parentId)
		{
			if (parentId == null || parentId == EntityId.EMPTY)
			{
				if (entity.ParentId != null)
					entity.ParentId = null;
				return;
			}
			if (parentId == entity.ParentId)
				return;
			if (EntityCache.Instance.Get(parentId) == null)
			{
				Log.Warning("Parent {0} of entity {1} is not in the entity cache; the parent is not set.", parentId, entity.Id);
				return;
			}
			entity.ParentId = parentId;
		}

		/// <summary>
		/// The [DataComponentPart] fields of the entity's components, then of the entity itself if it
		/// is not one of them.
		/// </summary>
		private static List<Part> GetParts(IEntity entity)
		{
			List<object> components = entity.Components;
			List<object> owners = components != null ? new List<object>(components) : new List<object>();
			if (!owners.Exists(owner => ReferenceEquals(owner, entity)))
				owners.Add(entity);

			List<Part> parts = new List<Part>();
			foreach (object owner in owners)
			{
				if (owner == null)
					continue;
				foreach (FieldInfo field in PartFieldsByType.GetOrAdd(owner.GetType(), FindPartFields))
				{
					parts.Add(new Part { Owner = owner, Field = field });
				}
			}
			return parts;
		}

		private static FieldInfo[] FindPartFields(Type type)
		{
			List<FieldInfo> fields = new List<FieldInfo>();
			for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
			{
				foreach (FieldInfo field in current.GetFields(BindingFlags.Instance | BindingFlags.Public |
					BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsDefined(typeof(DataComponentPartAttribute), true))
						fields.Add(field);
				}
			}
			return fields.ToArray();
		}
	}
}
