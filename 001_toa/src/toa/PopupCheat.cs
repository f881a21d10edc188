/*
 * Popup with five cheat buttons, each running one entry from a CheatPaging component on the same
 * GameObject. Start fetches and initializes that paging, so the button handlers rely on Start
 * having run. Each handler plays the click sound, then invokes the Value of the entry at a fixed
 * slot from 0 to 4.
 */
using FrimaEngine;

namespace toa
{
    internal class PopupCheat : UIScreen
    {
        /// <summary>
        /// Fetched in Start; the Value returned by GetCheat for a slot is called directly, so each
        /// of slots 0 to 4 must hold an invocable entry.
        /// </summary>
        private CheatPaging mCheatPaging;

        public void OnBackPressed()
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0.0f, 0.0f);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_Cheat);
        }

        public void OnCheat1Pressed()
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0.0f, 0.0f);
            mCheatPaging.GetCheat(0).Value();
        }

        public void OnCheat2Pressed()
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0.0f, 0.0f);
            mCheatPaging.GetCheat(1).Value();
        }

        public void OnCheat3Pressed()
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0.0f, 0.0f);
            mCheatPaging.GetCheat(2).Value();
        }

        public void OnCheat4Pressed()
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0.0f, 0.0f);
            mCheatPaging.GetCheat(3).Value();
        }

        public void OnCheat5Pressed()
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0.0f, 0.0f);
            mCheatPaging.GetCheat(4).Value();
        }

        public void Start()
        {
            mCheatPaging = gameObject.GetComponent<CheatPaging>();
            mCheatPaging.InitCheatPaging();
        }
    }
}
