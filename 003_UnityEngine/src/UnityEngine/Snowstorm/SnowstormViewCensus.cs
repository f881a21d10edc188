using System;
using System.Collections.Generic;

using UnityEngine;

using Snowstorm.IglooUtils.Resources;

namespace UnityEngine.Snowstorm
{
	[Serializable]
	public class SnowstormViewCensus : ScriptableObject
	{
		#region Constants

		// cls-init-only: This is a static constant whose value equates to the file path of the Census asset because a specific string is required, as this mechanism is used within Editor extension classes.
		public const string CENSUS_RESOURCE_PATH = "SnowstormViewCensus";

		#endregion

		#region Instance fields

		// cls-init-only: This is a static reference to the only Snowstorm Census asset as read in its file location whenever the the Instance read-only property getter is invoked.
		[NonSerialized]
		private static SnowstormViewCensus instance = null;

		// iobj-init-only: This field is a reference to an optimised lookup Dictionary that translates {key,value} pairs of the serialized keys and values lists into prefab name and resource path, and is created in the constructor.
		[NonSerialized]
		internal Dictionary<string, string> dictionary = null;

		// iobj-mut: This is a flag maintained and flipped by the Init() method to signify whether the dictionary is currently (re-)created.
		[NonSerialized]
		private bool isInit = false;

		// iobj-init-only: This is a list of prefab names and the resource path that they refer to, representing each column (the row being the list index).
		[SerializeField]
		internal List<string> keys = null;
		// iobj-init-only: This is a list of resource paths that correspond to the prefab names in the keys list, representing each column (the row being the list index).
		[SerializeField]
		internal List<string> values = null;
		#endregion

		public SnowstormViewCensus ()
		{
			// The first instance created becomes the shared one, even if it is not the census
			// asset later loaded from resources.
			if (instance == null)
			{
				instance = this;
			}
			this.keys = new List<string>();
			this.values = new List<string>();
			this.dictionary = new Dictionary<string, string>();
		}

		#region Static properties

		public static SnowstormViewCensus Instance
		{
			get
			{
				// cls-get-only: Read from the Census asset in its file location upon first retrieval.
				if (instance == null)
				{
					// Loaded lazily on first use; if the asset is missing this stays null and the
					// next access retries the load.
					instance = IglooResourceLoadingWrapper.Load<SnowstormViewCensus>(CENSUS_RESOURCE_PATH);
				}
				// Else do nothing.
				return instance;
			}
		}

		#endregion

		#region Class Lifecycle Events.

		/// <summary>
		/// After destruction the dictionary is null, so GetResourcePath on this instance throws
		/// NullReferenceException.
		/// </summary>
		private void OnDestroy ()
		{
			dictionary.Clear();
			dictionary = null;
		}

		/// <summary>
		/// Unity calls this after deserialization, so the serialized keys and values are in place
		/// before Init builds the lookup.
		/// </summary>
		private void OnEnable ()
		{
			this.hideFlags = HideFlags.None;
			this.Init();
		}

		#endregion

		/// <summary>
		/// Transforms the serialized keys and values List&lt;string&gt; objects into a dictionary of prefab name and resource path, once.
		/// </summary>
		public void Init ()
		{
			// Runs once per instance; entries added to keys or values after the first call are not
			// picked up.
			if (isInit == true)
			{
				return;
			}
			else
			{
				this.dictionary.Clear();
				for (int i = 0; i < this.keys.Count; i++)
				{
					// Duplicate prefab names keep the first path listed; later rows for the same
					// name are skipped without error.
					if (!this.dictionary.ContainsKey(this.keys[i]))
					{
						// Assumes values is at least as long as keys; a shorter values list throws
						// ArgumentOutOfRangeException here.
						this.dictionary.Add (this.keys[i], this.values[i]);
					}
				}

				isInit = true;
			}
		}

		/// <summary>
		/// Queries the dictionary with the player-typed prefab name to retrieve the corresponding resource path which represents a location within the asset (file) hierarchy, not an actual file path.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">prefabName cannot be null or an empty string. -prefabName</exception>
		/// <param name="prefabName">The player-typed name of the prefab for which to retrieve the corresponding resource path.</param>
		/// <returns>Resource file path including sub-directories inside the game's data folder, or null if the prefab name is unknown.</returns>
		public string GetResourcePath (string prefabName)
		{
			// Throws ArgumentNullException even for an empty string, not only for null.
			if (string.IsNullOrEmpty(prefabName)) throw new System.ArgumentNullException("prefabName");
			string resourcePath = string.Empty;
			if (!this.dictionary.TryGetValue(prefabName, out resourcePath))
			{
				// TryGetValue leaves the out value null on a miss; this makes the unknown-name
				// result explicit.
				resourcePath = null;
			}
			return resourcePath;
		}
	}
}
