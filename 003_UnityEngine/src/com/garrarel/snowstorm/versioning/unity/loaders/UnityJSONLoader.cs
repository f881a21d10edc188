using System;
using com.garrarel.snowstorm.versioning.loaders;
using com.garrarel.snowstorm.versioning.unity.loaders.scripts;
using UnityEngine;

namespace com.garrarel.snowstorm.versioning.unity.loaders
{
	/// <summary>
	/// Fetches JSON files over the engine's WWW, through a <typeparamref name="TScript" /> on the host object.
	/// </summary>
	public class UnityJSONLoader<TScript> : JSONLoader where TScript : JSONLoadingScript
	{
		private readonly GameObject host;
		private readonly int retries;
		private readonly float retryDelay;
		private readonly bool addScript;

		/// <param name="addScript">Adds the script to the host when it has none.</param>
		public UnityJSONLoader(string basePath, GameObject host, int retries, float retryDelay, bool addScript) : base(basePath)
		{
			this.host = host;
			this.retries = retries;
			this.retryDelay = retryDelay;
			this.addScript = addScript;
		}

		public override void Load(string relativePath, Action<string> onLoaded)
		{
			var script = host.GetComponent<TScript>();
			if (script == null && addScript)
				script = host.AddComponent<TScript>();
			script.Download(Resolve(relativePath), retries, retryDelay, onLoaded);
		}
	}
}
