using System.Collections.Generic;
using FrimaEngine;
using toa.module.screen;

namespace toa
{
	/// <summary>
	/// Screen and popup of each EScreen.
	/// Resources paths: every screen's prefab is "UI/Screens/&lt;EScreen name&gt;" (for example
	/// "UI/Screens/SCREEN_MainMenu", "UI/Screens/POPUP_Settings"); NONE has no prefab (null).
	/// Layers: SCREEN_Battleground on Background; SCREEN_Loading, the scene transition, on
	/// Transition; POPUP_TextPromptLoading, the prompt shown above the transition, on Top; the
	/// other SCREEN_ values on Screen and the POPUP_ values on Popup.
	/// </summary>
	public static class ScreenMap
	{
		private const string PATH = "UI/Screens/";

		private static readonly Dictionary<EScreen, ScreenData> sValues = new Dictionary<EScreen, ScreenData>();

		public static ScreenData GetValue(EScreen aScreen)
		{
			ScreenData lData;
			if (!sValues.TryGetValue(aScreen, out lData))
			{
				RData lScreen = aScreen == EScreen.NONE ? null : new RData(PATH + aScreen.ToString());
				lData = new ScreenData(lScreen, GetLayer(aScreen));
				sValues.Add(aScreen, lData);
			}
			return lData;
		}

		private static ScreenManager.Layer GetLayer(EScreen aScreen)
		{
			switch (aScreen)
			{
				case EScreen.SCREEN_Battleground:
					return ScreenManager.Layer.Background;
				case EScreen.SCREEN_Loading:
					return ScreenManager.Layer.Transition;
				case EScreen.POPUP_TextPromptLoading:
					return ScreenManager.Layer.Top;
			}
			return aScreen.ToString().StartsWith("POPUP_") ? ScreenManager.Layer.Popup : ScreenManager.Layer.Screen;
		}
	}
}
