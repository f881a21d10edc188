using System;

namespace com.garrarel.snowstorm.template
{
	/// <summary>
	/// Static game data loaded from the CDN; subclasses hold public fields only.
	/// </summary>
	[Serializable]
	public class Template
	{
		public string Id;
		public string Name;
	}
}
