namespace toa
{
	/// <summary>
	/// Resources path of each battleground ETheme.
	/// Resources paths: every theme is "Prefabs/Themes/&lt;ETheme name&gt;" (for example
	/// "Prefabs/Themes/PvE_Seedonia").
	/// </summary>
	public static class ThemeMap
	{
		private const string PATH = "Prefabs/Themes/";

		public static string GetValue(ETheme aTheme)
		{
			return PATH + aTheme.ToString();
		}
	}
}
