/*
 * Extension methods on GameObject that read and write entity data on its SnowstormView and manage
 * the transform hierarchy. The data accessors check no arguments, unlike the Component versions.
 * They go through snowstormView, which returns null for a null GameObject, so getters then return
 * null and setters do nothing, and setters store null or empty values as given. Hierarchy edits
 * change only transform.parent, and AddChild first walks the ancestor chain so no object becomes
 * its own ancestor. GetChildrenRecursive builds the breadth-first subtree list that Contains
 * searches.
 */
using System;
using System.Collections.Generic;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.messaging;

namespace UnityEngine
{
	public static class GameObjectExtensions
	{
		public static bool IsSnowstormGameObject(this GameObject gameObject)
		{
			return gameObject.HasComponent<SnowstormView>();
		}

		public static SnowstormView snowstormView(this GameObject gameObject)
		{
			// A null GameObject gives null instead of throwing, which is what lets GetId and the
			// other accessors accept null.
			return gameObject != null
				? gameObject.GetComponent<SnowstormView>()
				: null;
		}

		[Obsolete("You should use GetId() instead.")]
		public static EntityId Id(this GameObject gameObject)
		{
			var snowstormView = gameObject.snowstormView();
			return snowstormView != null
				? snowstormView.Id
				: null;
		}

		public static EntityId GetId(this GameObject gameObject)
		{
			var snowstormView = gameObject.snowstormView();
			return snowstormView != null
				? snowstormView.Id
				: null;
		}

		/// <summary>
		/// Writes whatever value is passed, null included.
		/// </summary>
		public static void SetId(this GameObject gameObject, EntityId entityId)
		{
			var snowstormView = gameObject.snowstormView();
			if (snowstormView != null)
			{
				snowstormView.Id = entityId;
			}
		}

		[Obsolete("You should use GetParentId() instead.")]
		public static EntityId ParentId(this GameObject gameObject)
		{
			var snowstormView = gameObject.snowstormView();
			return snowstormView != null
				? snowstormView.ParentId
				: null;
		}

		public static EntityId GetParentId(this GameObject gameObject)
		{
			var snowstormView = gameObject.snowstormView();
			return snowstormView != null
				? snowstormView.ParentId
				: null;
		}

		public static void SetParentId(this GameObject gameObject, EntityId parentId)
		{
			var snowstormView = gameObject.snowstormView();
			if (snowstormView != null)
			{
				snowstormView.ParentId = parentId;
			}
		}

		[Obsolete("You should use GetOwnerId() instead.")]
		public static EntityId OwnerId(this GameObject gameObject)
		{
			var snowstormView = gameObject.snowstormView();
			return snowstormView != null
				? snowstormView.OwnerId
				: null;
		}

		public static EntityId GetOwnerId(this GameObject gameObject)
		{
			var snowstormView = gameObject.snowstormView();
			return snowstormView != null
				? snowstormView.OwnerId
				: null;
		}

		public static void SetOwnerId(this GameObject gameObject, EntityId ownerId)
		{
			var snowstormView = gameObject.snowstormView();
			if (snowstormView != null)
			{
				snowstormView.OwnerId = ownerId;
			}
		}

		[Obsolete("You should use GetName() instead.")]
		public static string Name(this GameObject gameObject)
		{
			var snowstormView = gameObject.snowstormView();
			return snowstormView != null
				? snowstormView.Name
				: null;
		}

		public static string GetName(this GameObject gameObject)
		{
			var snowstormView = gameObject.snowstormView();
			return snowstormView != null
				? snowstormView.Name
				: null;
		}

		/// <summary>
		/// Has no emptiness check, unlike ComponentExtensions.SetName, so null or an empty string
		/// is stored as given.
		/// </summary>
		public static void SetName(this GameObject gameObject, string name)
		{
			var snowstormView = gameObject.snowstormView();
			if (snowstormView != null)
			{
				snowstormView.Name = name;
			}
		}

		[Obsolete("You should use GetPrefabName() instead.")]
		public static string PrefabName(this GameObject gameObject)
		{
			var snowstormView = gameObject.snowstormView();
			return snowstormView != null
				? snowstormView.PrefabName
				: null;
		}

		public static string GetPrefabName(this GameObject gameObject)
		{
			var snowstormView = gameObject.snowstormView();
			return snowstormView != null
				? snowstormView.PrefabName
				: null;
		}

		public static void SetPrefabName(this GameObject gameObject, string prefabName)
		{
			var snowstormView = gameObject.snowstormView();
			if (snowstormView != null)
			{
				snowstormView.PrefabName = prefabName;
			}
		}

		public static List<IEntity> ToIEntityList(this System.Collections.Generic.List<GameObject> gameObjects)
		{
			// The result keeps one entry per input object, in input order, and is sized up front
			// to the input count; a null input list throws NullReferenceException here.
			var result = new System.Collections.Generic.List<IEntity>(gameObjects.Count);
			gameObjects.ForEach(go => result.Add(go.GetComponent<SnowstormView>()));
			return result;
		}

		public static void AddChild(this GameObject parent, GameObject child)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");

			if (child == null)
				throw new ArgumentNullException("child");

			if (ReferenceEquals(parent, child))
				throw new InvalidOperationException("A GameObject cannot be its own child.");

			// Check for existing hierarchy
			GameObject ancestor = parent.GetParent();
			// Walks from parent up to the root; finding child on that chain means the attach would
			// close a loop. Example: with root A over B over C, AddChild(C, A) visits B, then A,
			// finds A equals child and throws.
			while (ancestor != null)
			{
				if (ReferenceEquals(ancestor, child))
				{
					throw new InvalidOperationException("An entity cannot be it's own ancestor. (Cannot be a child on one of its own child.)");
				}

				ancestor = ancestor.GetParent();
			}

			// The SnowstormView's ParentId is left untouched, so the transform hierarchy and the
			// entity parent id can differ after this call.
			child.transform.parent = parent.transform;
		}

		public static void RemoveChild(this GameObject parent, GameObject child)
		{
			if (child == null)
				throw new ArgumentNullException("child");
			if (parent == null)
				throw new ArgumentNullException("parent");

			if (ReferenceEquals(parent, child))
				throw new InvalidOperationException("Cannot remove an entity from itself.");

			// ReferenceEquals compares identity, so only the exact current parent passes; a root
			// child or one under another object fails.
			if (!ReferenceEquals(parent, child.GetParent()))
				throw new InvalidOperationException("A child can only be removed from its own parent.");

			// A null parent makes the child a root object.
			child.transform.parent = null;
		}

		public static void RemoveChildren(this GameObject parent)
		{
			parent.transform.DetachChildren();
		}

		public static bool Contains(this GameObject parent, GameObject descendant)
		{
			// An object counts as containing itself, so this returns before building any list.
			if (ReferenceEquals(parent, descendant))
			{
				return true;
			}

			// Builds the whole descendant list and then searches it linearly, so the cost grows
			// with the size of the subtree.
			var children = parent.GetChildrenRecursive();
			return children.Contains(descendant);
		}

		/// <summary>
		/// Returns null both when the object has no transform and when its transform has no parent.
		/// </summary>
		public static GameObject GetParent(this GameObject obj)
		{
			var transform = obj.transform;
			if (transform != null)
			{
				var parent = transform.parent;
				if (parent != null)
				{
					return parent.gameObject;
				}
			}
			return null;
		}

		public static GameObject GetChild(this GameObject parent, string name)
		{
			// Both name overloads return null, rather than throwing, when Find matches nothing.
			var trans = parent.transform.Find(name);
			if (trans != null)
				return trans.gameObject;
			return null;
		}


		public static GameObject GetChild(this GameObject parent, string name, bool recursive)
		{
			var trans = parent.transform.Find(name, recursive);
			if (trans != null)
				return trans.gameObject;
			return null;
		}

		public static GameObject GetChild(this GameObject parent, int index)
		{
			var trans = parent.transform.GetChild(index);
			if (trans != null)
				return trans.gameObject;
			return null;
		}

		public static List<GameObject> GetChildren(this GameObject parent)
		{
			if (parent == null)
			{
				throw new ArgumentNullException("parent");
			}
			var result = new System.Collections.Generic.List<GameObject>();
			foreach (Transform obj in parent.transform)
			{
				// Drops the parent's own transform if the enumeration yields it, so only other
				// transforms are returned.
				if (obj != parent.transform)
				{
					result.Add(obj.gameObject);
				}
			}

			return result;
		}

		public static List<GameObject> GetChildrenRecursive(this GameObject parent)
		{
			if (parent == null)
			{
				throw new ArgumentNullException("parent");
			}

			var children = parent.GetChildren();
			// The bound is re-read on each pass while AddRange appends grandchildren, so the list
			// is walked breadth-first and ends up holding the whole subtree, without the parent.
			// Example: A has children B and C, and B has child D; [B, C] becomes [B, C, D] at i=0,
			// and i=1 and i=2 add nothing.
			for (int i = 0; i < children.Count; i++)
			{
				GameObject child = children[i];
				children.AddRange(child.GetChildren());
			}

			return children;
		}

		/// <summary>
		/// T is unconstrained, so any type can be asked for.
		/// </summary>
		public static bool HasComponent<T>(this GameObject obj)
		{
			return obj.HasComponent(typeof(T));
		}

		public static bool HasComponent(this GameObject obj, Type componentType)
		{
			return obj.GetComponent(componentType) != null;
		}

		public static TransportEntity ToTransportEntity(this GameObject gameObject)
		{
			// Instantiate receives null when the object has no SnowstormView.
			return TransportEntity.Instantiate(gameObject.snowstormView());
		}
	}
}
