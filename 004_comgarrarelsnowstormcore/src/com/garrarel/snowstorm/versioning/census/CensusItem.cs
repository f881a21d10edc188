namespace com.garrarel.snowstorm.versioning.census
{
	/// <summary>
	/// One entry of the census: a versioned file of game data on the CDN.
	/// </summary>
	public class CensusItem
	{
		public string Id { get; set; }

		public int Version { get; set; }

		/// <summary>What the item is; "TEMPLATE" for a template.</summary>
		public string CensusItemType { get; set; }

		/// <summary>For a template, the full name of its class.</summary>
		public string ClassName { get; set; }

		/// <summary>The file's path under the CDN base path.</summary>
		public string Path { get; set; }

		/// <summary>Archived items are loaded only on request.</summary>
		public bool Archived { get; set; }
	}
}
