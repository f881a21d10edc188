namespace toa
{
	/// <summary>
	/// Resources path of each EPrefab.
	/// Resources paths: every prefab is "Prefabs/&lt;EPrefab name&gt;" (for example
	/// "Prefabs/Player", "Prefabs/TrainerButton").
	/// </summary>
	public static class PrefabMap
	{
		private const string PATH = "Prefabs/";

		public static string GetValue(EPrefab aPrefab)
		{
			return PATH + aPrefab.ToString();
		}
	}
}
