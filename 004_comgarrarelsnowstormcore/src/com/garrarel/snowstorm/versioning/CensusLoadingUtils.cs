using System;
using System.Collections.Generic;
using System.Text.Json;
using com.garrarel.snowstorm.versioning.census;
using com.garrarel.snowstorm.versioning.loaders;
using allalor.common.log;

namespace com.garrarel.snowstorm.versioning
{
	public static class CensusLoadingUtils
	{
		private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

		private class CensusFile
		{
			public int Version { get; set; }
			public List<CensusItem> Items { get; set; }
		}

		/// <summary>
		/// Reads the census at that path and puts its items in the <see cref="CensusCache" />, replacing those
		/// of the same id; calls back whether it succeeded.
		/// </summary>
		public static void Load(string path, int version, JSONLoader loader, Action<bool> done)
		{
			loader.Load(path, json =>
			{
				CensusFile census;
				try
				{
					census = json == null ? null : JsonSerializer.Deserialize<CensusFile>(json, Options);
				}
				catch (JsonException e)
				{
					Log.Error("Census '{0}' is not valid: {1}", path, e.Message);
					census = null;
				}
				if (census == null || census.Items == null)
				{
					Log.Error("Failed to load census '{0}' at version {1}.", path, version);
					done(false);
					return;
				}
				var cache = CensusCache.Instance.Cache;
				lock (cache)
				{
					foreach (var item in census.Items)
						cache[item.Id] = item;
				}
				done(true);
			});
		}
	}
}
