/*
 * Popup for a lack of hard currency. Closing only hides it, while the shop button hides it and
 * then runs the callback from the SPopupConfig given to InitInfos, or, when no callback was set,
 * opens the currency store on the hard currency.
 */
using System;
using FrimaEngine;
using UnityEngine.UI;

namespace toa
{
	public class PopupNotEnoughHC : UIScreen
	{
		public struct SPopupConfig
		{
			public Action mCallback;
		}

		private SPopupConfig mConfig;


		public override void InitInfos(object aConfig)
		{
			mConfig = (SPopupConfig)aConfig;
		}

		public void OnGoToShopPressed()
		{
			MonoSingleton<AudioManager>.Instance.PlaySound (ESfx.SFX_ButtonPressed.ToString (), 1.0f, 0.0f, 0.0f);
			MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_NotEnoughHC);

			if (mConfig.mCallback != null)
			{
				mConfig.mCallback.Invoke();
			}
			else
			{
				MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_CurrencyStore, ECurrency.HARD, true);
			}
		}

		public void OnClosePressed()
		{
			MonoSingleton<AudioManager>.Instance.PlaySound (ESfx.SFX_ButtonPressed.ToString (), 1.0f, 0.0f, 0.0f);
			MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_NotEnoughHC);
		}
	}
}
