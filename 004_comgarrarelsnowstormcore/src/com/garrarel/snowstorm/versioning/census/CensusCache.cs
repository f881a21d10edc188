using System.Collections.Generic;
using allalor.common.patterns;

namespace com.garrarel.snowstorm.versioning.census
{
	/// <summary>
	/// The census items loaded so far, by id.
	/// </summary>
	public class CensusCache : Singleton<CensusCache>
	{
		public readonly IDictionary<string, CensusItem> Cache = new Dictionary<string, CensusItem>();
	}
}
