using System;
using System.Collections.Generic;

namespace com.garrarel.entitysystem.entity
{
	/// <summary>
	/// An entity: ids, template, prefab and the components that hold its data (UnityEngine's
	/// SnowstormView is the implementation).
	/// </summary>
	public interface IEntity
	{
		/// <summary>
		/// The entity's id; EntityCache keys it by this.
		/// </summary>
		EntityId Id { get; set; }

		/// <summary>
		/// The id of the account entity that owns it.
		/// </summary>
		EntityId OwnerId { get; set; }

		/// <summary>
		/// The id of the parent entity, null for none; setting it moves the entity under that
		/// (cached) parent.
		/// </summary>
		EntityId ParentId { get; set; }

		string TemplateId { get; set; }

		string PrefabName { get; set; }

		/// <summary>
		/// The components, the entity itself possibly among them.
		/// </summary>
		List<object> Components { get; }

		/// <summary>
		/// Called before the entity is serialized, to bring its data components up to date.
		/// </summary>
		void OnSerialization();

		/// <summary>
		/// The first component of type T (or derived), or null.
		/// </summary>
		T GetComponentByType<T>() where T : class;

		/// <summary>
		/// Whether a component of that type is there; strictType asks for that exact type, which
		/// an implementation may not support.
		/// </summary>
		bool HasComponent(Type type, bool strictType);
	}
}
