using System;
using System.Collections.Generic;

namespace com.garrarel.entitysystem.entity.messaging
{
	/// <summary>
	/// An entity as it travels: ids, template, prefab name and its data components
	/// (the values of its [DataComponentPart] fields).
	/// </summary>
	[Serializable]
	public class TransportEntity
	{
		public EntityId id;
		public EntityId ownerId;
		public EntityId parentId;
		public string templateId;
		public string prefabName;
		public List<object> dataComponents;

		/// <summary>
		/// The TransportEntity of an entity (null for none), its data components brought up to date
		/// first.
		/// </summary>
		public static TransportEntity Instantiate(IEntity entity)
		{
			if (entity == null)
				return null;

			entity.OnSerialization();

			TransportEntity transportEntity = new TransportEntity();
			transportEntity.id = entity.Id;
			transportEntity.ownerId = entity.OwnerId;
			transportEntity.parentId = entity.ParentId;
			transportEntity.templateId = entity.TemplateId;
			transportEntity.prefabName = entity.PrefabName;
			transportEntity.dataComponents = EntityUtility.GetDataComponents(entity);
			return transportEntity;
		}

		public override string ToString()
		{
			return string.Format("[TransportEntity id='{0}', prefabName='{1}', templateId='{2}', dataComponents={3}]",
				id, prefabName, templateId, dataComponents != null ? dataComponents.Count : 0);
		}
	}
}
