using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.prefab.adaptor;
using com.garrarel.snowstorm.unity.component;

using allalor.common.log;
using allalor.common.patterns;
using UnityEngine.Snowstorm.resources;

namespace UnityEngine.Snowstorm
{
	public class UnityPrefabAdaptor : IPrefabAdaptor, IDisposable 
	{
		#region Constants

		private const string CENSUS_RESOURCE_PATH = "SnowstormViewCensus";
		private const string DEFAULT_PARENT_GAMEOBJECT_NAME = "SnowstormData";
		/// <summary>
		/// Matches the text after the last dot; for "A.B.Prop" it yields "Prop", and a name without
		/// dots yields an empty match.
		/// </summary>
		private static readonly Regex matchClassName = new Regex(@"(?<=\.)[^\.]*$");

		#endregion

		#region Instance fields

		// iobj-init-only: Hashtable of 'SnowstormViewCollection-xxxx' Transform references mapped to the snowstormView.collectionCName of the SnowstormView encapsulating the Entity.
		private Dictionary<string,Transform> collectionTransforms;
		// iobj-init-only: Coordinator Transform reference to which all Snowstorm collections object hierarchies will be placed.
		private Transform parentTransform;

		// iobj-init-only: This is the singleton platform abstraction that encapsulates the retrieval of the prefab GameObject from the local resource folder.
		private IResourceFacade resourceFacade;

		/// <summary>
		/// Static, so the value is shared across all adaptor instances.
		/// </summary>
		private static EntityId currentEntityIdValue;
		private string parentGameObjectName;

		#endregion

		public UnityPrefabAdaptor ()
		{
			this.ParentGameObjectName = DEFAULT_PARENT_GAMEOBJECT_NAME;
			this.collectionTransforms = new Dictionary<string, Transform>();
			this.resourceFacade = ResourceFacadeFactory.GetResourceFacade();
		}

		#region Class properties

		internal static EntityId currentEntityId {
			get { return currentEntityIdValue; }
			private set { currentEntityIdValue = value; }
		}

		public string ParentGameObjectName {
			get { return parentGameObjectName; }
			set { parentGameObjectName = value; }
		}

		#endregion

		#region Add, Get, Has, Instantiate, Reconstruct, Remove Methods

		[Obsolete("AddPrefab is deliberately not implemented with Unity. Prefabs should be created/edited inside the Unity3D IDE.", true)]
		public void AddPrefab (IEntity prefab)
		{
			// http://answers.unity3d.com/questions/516204/use-prefabs-instead-of-assetbundles-as-variable-ty.html
			throw new NotImplementedException ("AddPrefab is deliberately not implemented with Unity. Prefabs should be created/edited inside the Unity3D IDE.");
		}

		public IEntity GetPrefab (string prefabName)
		{
			GameObject gameObject = this.resourceFacade.GetPrefab<GameObject>(prefabName);
			SnowstormView snowstormView = null;
			if (gameObject != null)
			{
				// Returns null when the asset is missing or is not a GameObject.
				snowstormView = gameObject.snowstormView();
			}
			return snowstormView;
		}

		public bool HasPrefab (string prefabName)
		{
			return this.resourceFacade.HasPrefab(prefabName);
		}

		[Obsolete("HasPrefab(IEntity prefab) is deliberately not implemented with Unity. Use HasPrefab(string prefabName) instead.", true)]
		public bool HasPrefab (IEntity prefab)
		{
			// http://answers.unity3d.com/questions/516204/use-prefabs-instead-of-assetbundles-as-variable-ty.html
			throw new NotImplementedException ("HasPrefab(IEntity prefab) is deliberately not implemented with Unity. Use HasPrefab(string prefabName) instead.");
		}

		public IEntity Instantiate (string prefabName)
		{
			if (string.IsNullOrEmpty(prefabName)) throw new ArgumentNullException("prefabName");

			GameObject gameObject;
			try
			{
				GameObject prefab = this.resourceFacade.GetPrefab<GameObject>(prefabName);
				// Built inside the try so this error is also wrapped by the catch below as the
				// inner exception.
				if (prefab == null) throw new UnityException(string.Format("Prefab resource not found for prefabName='{0}', resourcePath='{1}'.", prefabName, GetResourcePath(prefabName)));
				gameObject = (GameObject) UnityEngine.Object.Instantiate(prefab);
			}
			catch (Exception exception)
			{
				string message = string.Format("Instantiation of prefab='{0}' failed. Check innerException for details.", prefabName);
				throw new UnityException(message, exception);
			}
			// Assumes the prefab carries a SnowstormView; without one, component is null and
			// SetDefaultParent throws.
			SnowstormView component = gameObject.GetComponent<SnowstormView>();
			SetDefaultParent(component);
			return component;
		}

		public IEntity Reconstruct (TransportEntity transportEntity)
		{
			if (transportEntity == null) throw new ArgumentNullException("transportEntity");

			GameObject gameObject;
			try
			{
				GameObject prefab = this.resourceFacade.GetPrefab<GameObject>(transportEntity.prefabName);
				if (prefab == null) throw new UnityException(string.Format("Prefab resource not found for prefabName='{0}', resourcePath='{1}'.", transportEntity.prefabName, GetResourcePath(transportEntity.prefabName)));
				// The transform data is optional; without it the instance keeps the prefab's own
				// position, rotation and scale.
				DTransform transform = (DTransform)transportEntity.dataComponents.Find(component => component is DTransform);
				if (transform == null)
				{
					gameObject = (GameObject) UnityEngine.Object.Instantiate(prefab);
				}
				else
				{
					// Position and rotation are applied in world space at creation because the
					// object has no parent yet; it is reparented only afterwards.
					gameObject = (GameObject) UnityEngine.Object.Instantiate(prefab, transform.localPosition, transform.localRotation);
					gameObject.transform.localScale = transform.localScale;
				}
			}
			catch (Exception exception)
			{
				string message = string.Format("Reconstruction of prefab='{0}' failed. Check innerException for details.", transportEntity.prefabName);
				throw new UnityException(message, exception);
			}
			SnowstormView component = gameObject.GetComponent<SnowstormView>();
			// The freshly instantiated entity is evicted before synchronisation, presumably since
			// syncing may change its Id, then cached again under the resulting Id.
			Singleton<EntityCache>.Instance.Remove(component.Id);
			EntityUtility.SynchroniseEntity(transportEntity, component);
			Singleton<EntityCache>.Instance.Put (component);
			// Parented last, so a ParentId taken from the transported data decides whether the
			// default container is used.
			SetDefaultParent(component);
			return component;
		}

		public Type PrefabType
		{
			get
			{
				return typeof(GameObject);
			}
		}

		[Obsolete("RemovePrefab is deliberately not implemented with Unity. Prefabs should be created/edited inside the Unity3D IDE.", true)]
		public void RemovePrefab (string prefabName)
		{
			// http://answers.unity3d.com/questions/516204/use-prefabs-instead-of-assetbundles-as-variable-ty.html
			throw new NotImplementedException ("RemovePrefab is deliberately not implemented with Unity. Prefabs should be created/edited inside the Unity3D IDE.");
		}

		[Obsolete("RemovePrefab is deliberately not implemented with Unity. Prefabs should be created/edited inside the Unity3D IDE.", true)]
		public void RemovePrefab (IEntity prefab)
		{
			// http://answers.unity3d.com/questions/516204/use-prefabs-instead-of-assetbundles-as-variable-ty.html
			throw new NotImplementedException ("RemovePrefab is deliberately not implemented with Unity. Prefabs should be created/edited inside the Unity3D IDE.");
		}

		#endregion

		/// <summary>
		/// Destroying the coordinator also destroys every collection container beneath it and the
		/// entities parented to them.
		/// </summary>
		public void Dispose ()
		{
			// Free up memory. Allow Unity to unload any asset that we aren't using.
			resourceFacade.UnloadUnusedAssets ();

			if (this.parentTransform != null)
			{
				UnityEngine.Object.Destroy (this.parentTransform.gameObject);
				this.parentTransform = null;
			}
			
			if (this.collectionTransforms != null)
			{
				this.collectionTransforms.Clear ();
				// After disposal the dictionary is null, so a later Instantiate or Reconstruct
				// that needs a default parent throws NullReferenceException.
				this.collectionTransforms = null;
			}
		}

		#region Non-public methods

		private string GetResourcePath (string prefabName)
		{
			return SnowstormViewCensus.Instance.GetResourcePath (prefabName);
		}

		/// <remarks>Only sets the parent if parent is the null UUID, so prefabs (only valid for instantiations) may have their own default parent by setting the parent to the UUID of the wanted EntityCollection.</remarks>
		private void SetDefaultParent (SnowstormView snowstormView)
		{
			// Only set the parent if parent is the null UUID, so prefabs (only valid for instantiations) may have their own default parent by setting the parent to the UUID of the wanted EntityCollection.
			if (snowstormView.ParentId != (EntityId)null)
			{
				// An entity that already names a parent keeps it; only parentless entities are
				// grouped under the coordinator.
				return;
			}

			// BEGIN: Set default parent:
			if (this.parentTransform == null)
			{
				// NOTE: Coordinator game object is instantiated in its own hierarchical object space - no parent - represented as a Transform component.
				this.parentTransform = new GameObject (ParentGameObjectName).transform;
				// NOTE: Coordinator game object should guarantee referential session object integrity at all times, so they're never destroyed when a new scene (level) is loaded:
				UnityEngine.Object.DontDestroyOnLoad (this.parentTransform);
			}
			// NOTE: If the matching SnowstormViewCollection-xxxx has been instantiated before, the game object hierarchy will already be there.
			Transform transform = GetCollectionTransform(snowstormView);
			// Assigning parent keeps the world position, so local values shift relative to the
			// container.
			snowstormView.transform.parent = transform;
			// END: Set default parent:
		}

		/// <summary>
		/// Returns the matching SnowstormViewCollection game object reference appropriate for the passed SnowstormView's collectionCName.
		/// </summary>
		/// <param name="snowstormView">Type of the SnowstormViewCollection-xxxx game object container to return.</param>
		/// <returns>Transform reference to the appropriate SnowstormViewCollection game object container.</returns>
		private Transform GetCollectionTransform (SnowstormView snowstormView)
		{
			// Containers are keyed on the full type name; two types with the same short name get
			// separate containers, e.g. "Prop {A.Prop}" and "Prop {B.Prop}".
			Transform transform;
			// Key dictionary on full CName (namespaces included) C# type name, to disambiguate identical class names in different namespaces, like Prop or CT_IGLOO.View.Something.Prop.
			string fullClassName = snowstormView.collectionCName;
			// Match only the last part of the fully qualified type name, after the last dot, if any, with the idea amplified above, and to inform the user of the type contained inside the SnowstormViewCollection-xxxx container.
			string className = matchClassName.Match(snowstormView.collectionCName).Value;
			// Full name alpha compilation must look like this: "Prop {CT_IGLOO.View.Something.Prop}".
			string collectionName = string.Format("{0} {{{1}}}", className, fullClassName);

			// NOTE: Find parent via passed snowstormView arg class name.
			if (!this.collectionTransforms.TryGetValue(fullClassName, out transform) || transform == null)
			{
				// BEGIN: Ensure SnowstormViewCollection-<className> container exists:
				transform = new GameObject (collectionName).transform;
				// NOTE: It is guaranteed that all SnowstormView collection game objects will only be destroyed when the coordinator game object is destroyed.
				UnityEngine.Object.DontDestroyOnLoad (transform);
				// A container created here is parented under the coordinator, so it is destroyed
				// along with it and never outlives it.
				transform.parent = this.parentTransform;

				// NOTE: Register first game object for this type of class in the collectionTransforms dictionary.
				this.collectionTransforms[fullClassName] = transform;
				// END: Ensure SnowstormViewCollection-<className> container exists.
			}

			return transform;
		}

		#endregion
    }
}
