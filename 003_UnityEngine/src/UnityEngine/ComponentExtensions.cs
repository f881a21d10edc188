/*
 * Extension methods that let any Component read and write the entity data held by the
 * SnowstormView on its own GameObject, and work on its object hierarchy. Each data accessor
 * fetches the view through ToSnowstormView, a GetComponent lookup. When there is no view, getters
 * return null and setters do nothing. Hierarchy methods check their arguments eagerly, throwing
 * ArgumentNullException, then forward to the matching GameObjectExtensions method on
 * component.gameObject; RemoveChildren instead detaches directly. Each Obsolete accessor returns
 * the same value as its Get-prefixed replacement.
 */
using System;
using Repackaged.JetBrains.Annotations;
using com.garrarel.entitysystem.entity;

namespace UnityEngine
{
	public static class ComponentExtensions
	{
		/// <summary>
		/// Returns exactly what GetId returns; the Obsolete attribute makes the compiler warn at
		/// each call site.
		/// </summary>
		[Obsolete("You should use GetId() instead.")]
		[CanBeNull]
		public static EntityId Id([NotNull] this Component monoBehaviour)
		{
			if (monoBehaviour == null)
				throw new ArgumentNullException("monoBehaviour");

			var view = monoBehaviour.ToSnowstormView();
			return view != null
				? view.Id
				: null;

		}

		[CanBeNull]
		public static EntityId GetId([NotNull] this Component monoBehaviour)
		{
			// The check here makes a null receiver report the parameter name monoBehaviour; the
			// check inside ToSnowstormView would report component instead.
			if (monoBehaviour == null)
				throw new ArgumentNullException("monoBehaviour");

			var view = monoBehaviour.ToSnowstormView();
			// Null means either that no SnowstormView is attached or that the view's Id is null;
			// callers cannot tell the two apart from this result.
			return view != null
				? view.Id
				: null;

		}

		public static void SetId([NotNull] this Component monoBehaviour, [NotNull] EntityId entityId)
		{
			if (monoBehaviour == null)
				throw new ArgumentNullException("monoBehaviour");
			if (entityId == null)
				throw new ArgumentNullException("entityId");

			var view = monoBehaviour.ToSnowstormView();
			// Without a view the call returns with no effect and no error, so the id is stored
			// nowhere; test IsSnowstormGameObject first when the write must land.
			if (view != null)
			{
				view.Id = entityId;
			}
		}

		[CanBeNull]
		[Obsolete("You should use GetParentId() instead.")]
		public static EntityId ParentId([NotNull] this Component monoBehaviour)
		{
			if (monoBehaviour == null)
				throw new ArgumentNullException("monoBehaviour");

			var view = monoBehaviour.ToSnowstormView();
			return view != null
				? view.ParentId
				: null;
		}
		
		/// <summary>
		/// This accessor has no check of its own, yet a null component still throws
		/// ArgumentNullException, raised by ToSnowstormView under the parameter name component.
		/// </summary>
		[CanBeNull]
		public static EntityId GetParentId([NotNull] this Component monoBehaviour)
		{
			var view = monoBehaviour.ToSnowstormView();
			return view != null
				? view.ParentId
				: null;
		}

		public static void SetParentId([NotNull] this Component monoBehaviour, [NotNull] EntityId parentId)
		{
			if (monoBehaviour == null)
				throw new ArgumentNullException("monoBehaviour");
			if (parentId == null)
				throw new ArgumentNullException("parentId");

			var view = monoBehaviour.ToSnowstormView();
			// Same silent no-op as SetId when the component carries no view.
			if (view != null)
			{
				view.ParentId = parentId;
			}
		}

		[CanBeNull]
		[Obsolete("You should use GetOwnerId() instead.")]
		public static EntityId OwnerId([NotNull] this Component monoBehaviour)
		{
			if (monoBehaviour == null)
				throw new ArgumentNullException("monoBehaviour");

			var view = monoBehaviour.ToSnowstormView();
			return view != null
				? view.OwnerId
				: null;
		}
		
		[CanBeNull]
		public static EntityId GetOwnerId([NotNull] this Component monoBehaviour)
		{
			if (monoBehaviour == null)
				throw new ArgumentNullException("monoBehaviour");

			var view = monoBehaviour.ToSnowstormView();
			return view != null
				? view.OwnerId
				: null;
		}

		public static void SetOwnerId([NotNull] this Component monoBehaviour, [NotNull] EntityId ownerId)
		{
			if (monoBehaviour == null)
				throw new ArgumentNullException("monoBehaviour");
			if (ownerId == null)
				throw new ArgumentNullException("ownerId");

			var view = monoBehaviour.ToSnowstormView();
			if (view != null)
			{
				view.OwnerId = ownerId;
			}
		}

		[CanBeNull]
		[Obsolete("You should use GetName() instead.")]
		public static string Name([NotNull] this Component monoBehaviour)
		{
			if (monoBehaviour == null)
				throw new ArgumentNullException("monoBehaviour");

			var view = monoBehaviour.ToSnowstormView();
			return view != null
				? view.Name
				: null;
		}
		
		[CanBeNull]
		public static string GetName([NotNull] this Component monoBehaviour)
		{
			if (monoBehaviour == null)
				throw new ArgumentNullException("monoBehaviour");

			var view = monoBehaviour.ToSnowstormView();
			return view != null
				? view.Name
				: null;
		}

		public static void SetName([NotNull] this Component monoBehaviour, [NotNull] string name)
		{
			if (monoBehaviour == null)
				throw new ArgumentNullException("monoBehaviour");
			// Empty strings are rejected along with null, both as ArgumentNullException, so this
			// method cannot clear a name.
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			var view = monoBehaviour.ToSnowstormView();
			if (view != null)
			{
				view.Name = name;
			}
		}

		[Obsolete("You should use GetPrefabName() instead.")]
		[CanBeNull]
		public static string PrefabName([NotNull] this Component monoBehaviour)
		{
			if (monoBehaviour == null)
				throw new ArgumentNullException("monoBehaviour");

			var view = monoBehaviour.ToSnowstormView();
			return view != null
				? view.PrefabName
				: null;
		}

		[CanBeNull]
		public static string GetPrefabName([NotNull] this Component monoBehaviour)
		{
			if (monoBehaviour == null)
				throw new ArgumentNullException("monoBehaviour");

			var view = monoBehaviour.ToSnowstormView();
			return view != null
				? view.PrefabName
				: null;
		}

		public static void SetPrefabName([NotNull] this Component monoBehaviour, [NotNull] string prefabName)
		{
			if (monoBehaviour == null)
				throw new ArgumentNullException("monoBehaviour");
			// As in SetName, an empty prefab name throws, so PrefabName can only be replaced by a
			// non-empty value through this method.
			if (string.IsNullOrEmpty(prefabName))
				throw new ArgumentNullException("prefabName");

			var view = monoBehaviour.ToSnowstormView();
			if (view != null)
			{
				view.PrefabName = prefabName;
			}
		}

		/// <summary>
		/// The self-parenting and ancestor-loop checks happen in GameObjectExtensions.AddChild;
		/// this overload only adds the null checks.
		/// </summary>
		public static void AddChild([NotNull] this Component parent, [NotNull] GameObject child)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");

			if (child == null)
				throw new ArgumentNullException("child");

			parent.gameObject.AddChild(child);
		}

		/// <summary>
		/// The GameObject overload throws InvalidOperationException unless child's current parent
		/// is this component's GameObject.
		/// </summary>
		public static void RemoveChild([NotNull] this Component parent, [NotNull] GameObject child)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");

			if (child == null)
				throw new ArgumentNullException("child");

			parent.gameObject.RemoveChild(child);
		}

		public static void RemoveChildren([NotNull] this Component parent)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");

			// Calls DetachChildren directly instead of going through
			// GameObjectExtensions.RemoveChildren, which makes the same call without a null check.
			parent.gameObject.transform.DetachChildren();
		}

		public static bool Contains([NotNull] this Component parent, [NotNull] GameObject descendant)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");

			if (descendant == null)
				throw new ArgumentNullException("descendant");

			// The GameObject overload counts an object as containing itself.
			return parent.gameObject.Contains(descendant);
		}

		public static GameObject GetParent([NotNull] this Component obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			return obj.gameObject.GetParent();
		}

		/// <summary>
		/// An empty name throws before any lookup; a name with no match yields null.
		/// </summary>
		public static GameObject GetChild([NotNull] this Component parent, [NotNull] string name)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");

			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			return parent.gameObject.GetChild(name);
		}

		public static GameObject GetChild([NotNull] this Component parent, [NotNull] string name, bool recursive)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");

			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			return parent.gameObject.GetChild(name, recursive);
		}

		/// <summary>
		/// The index is handed to Transform.GetChild as is; a null transform comes back as null.
		/// </summary>
		public static GameObject GetChild([NotNull] this Component parent, int index)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");

			return parent.gameObject.GetChild(index);
		}

		public static System.Collections.Generic.List<GameObject> GetChildren([NotNull] this Component parent)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");

			// A new list is built on every call, so callers may modify it freely.
			return parent.gameObject.GetChildren();
		}

		public static System.Collections.Generic.List<GameObject> GetChildrenRecursive([NotNull] this Component parent)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");

			return parent.gameObject.GetChildrenRecursive();
		}

		/// <summary>
		/// True exactly when the Get methods can return stored values and the Set methods take
		/// effect.
		/// </summary>
		public static bool IsSnowstormGameObject([NotNull] this Component component)
		{
			if (component == null)
				throw new ArgumentNullException("component");

			return component.gameObject.HasComponent<SnowstormView>();
		}

		/// <summary>
		/// This is the single lookup behind the fifteen id and name accessors above, and each of
		/// them null-checks its result.
		/// </summary>
		public static SnowstormView ToSnowstormView([NotNull] this Component component)
		{
			if (component == null)
				throw new ArgumentNullException("component");

			return component.GetComponent<SnowstormView>();
		}

		/// <summary>
		/// Shares its lower-case name with GameObjectExtensions.snowstormView, but throws on a null
		/// receiver where that one returns null.
		/// </summary>
		[Obsolete("Use 'ToSnowstormView' instead.")]
		public static SnowstormView snowstormView([NotNull] this Component component)
		{
			return component.ToSnowstormView();
		}
	}
}
