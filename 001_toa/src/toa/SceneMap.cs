using System.Collections.Generic;
using FrimaEngine;
using toa.module.screen;

namespace toa
{
	/// <summary>
	/// Level of each EScene.
	/// Resources paths: every scene is "Scenes/&lt;EScene name&gt;" (for example "Scenes/Menu",
	/// "Scenes/GamePVE"); ScreenManager loads it as the scene named like the last segment. None has
	/// no scene (null).
	/// </summary>
	public static class SceneMap
	{
		private const string PATH = "Scenes/";

		private static readonly Dictionary<EScene, SceneData> sValues = new Dictionary<EScene, SceneData>();

		public static SceneData GetValue(EScene aScene)
		{
			SceneData lData;
			if (!sValues.TryGetValue(aScene, out lData))
			{
				lData = new SceneData(aScene == EScene.None ? null : new RData(PATH + aScene.ToString()));
				sValues.Add(aScene, lData);
			}
			return lData;
		}
	}
}
