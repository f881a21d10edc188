using System;

namespace com.garrarel.snowstorm.versioning.loaders
{
	/// <summary>
	/// Fetches JSON files by path relative to a base path (the CDN's).
	/// </summary>
	public abstract class JSONLoader
	{
		protected JSONLoader(string basePath)
		{
			SetBasepath(basePath);
		}

		public string BasePath { get; private set; }

		public void SetBasepath(string basePath)
		{
			BasePath = basePath ?? string.Empty;
		}

		/// <summary>The location of a relative path under the base path.</summary>
		protected string Resolve(string relativePath)
		{
			return BasePath.Length == 0 ? relativePath : BasePath.TrimEnd('/') + "/" + relativePath.TrimStart('/');
		}

		/// <summary>Calls back with the file's text, or with null when it could not be fetched.</summary>
		public abstract void Load(string relativePath, Action<string> onLoaded);
	}
}
