using FrimaEngine;

namespace toa.module.screen
{
	/// <summary>
	/// What ScreenMap gives for a screen: the screen's prefab and the ScreenManager layer it is
	/// shown on.
	/// </summary>
	public class ScreenData
	{
		public RData m_Screen;
		public ScreenManager.Layer m_Layer;

		public ScreenData(RData aScreen, ScreenManager.Layer aLayer)
		{
			m_Screen = aScreen;
			m_Layer = aLayer;
		}
	}

	/// <summary>
	/// What SceneMap gives for a scene: the level ScreenManager loads.
	/// </summary>
	public class SceneData
	{
		public RData m_Scene;

		public SceneData(RData aScene)
		{
			m_Scene = aScene;
		}
	}
}
