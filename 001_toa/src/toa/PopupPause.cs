/*
 * Pause menu during a battle. Start blocks battlefield touch, shows the PvP or PvE text, syncs the
 * music, SFX and auto-camera toggles from UserSavedInfo and listens for game over. Each toggle
 * handler writes a changed option to UserSavedInfo.mCurrent, applies it at once and sets
 * mOptionDirty. The save is written only when the player resumes or concedes. Resuming or
 * conceding re-enables touch and hides the popup, and a game over hides it too.
 */
using FrimaEngine;
using System.Collections;
using UnityEngine;

namespace toa
{
	public class PopupPause : UIScreen
	{

        // Toggle Music
        [SerializeField]
        private ToggleButton    m_MusicToggle;

        // Toggle Auto Camera
        [SerializeField]
        private ToggleButton    m_AutoCameraToggle;

        // SFX Toggle
        [SerializeField]
        private ToggleButton    m_SFXToggle;

        // panel when we are in pvp
        [SerializeField]
        private GameObject      m_PvpTextPanel;

        // panel when we are in pve
        [SerializeField]
        private GameObject      m_PveTextPanel;

        // Prediction Panel
        [SerializeField]
        private GameObject      m_AiTextPanel;

        // Toggle Prediction
        [SerializeField]
        private ToggleButton    m_AiToggle;

        // Optional Save
        private bool            mOptionDirty;

        // Master Animator
        [SerializeField]
        private Animator  m_MasterAnimator;

		/// <summary>
		/// Saves pending option changes before the popup is hidden, then re-enables touch and
		/// dispatches OnGameConceded.
		/// </summary>
		public void OnConcedePressed()
		{
            MonoSingleton<AudioManager>.Instance.PlaySound (ESfx.SFX_ButtonPressed.ToString (), 1.0f, 0.0f, 0.0f);

            if (mOptionDirty)
            {
                mOptionDirty = false;
                UserSavedInfo.Save ();
            }

            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_Pause);
            MonoSingleton<Battleground>.Instance.ActivateTouch (true);
            MonoSingleton<EventManager>.Instance.Dispatch (EGlobalEvent.OnGameConceded);
		}

        public void OnFXToggle (bool aValue)
        {
            MonoSingleton<AudioManager>.Instance.PlaySound (ESfx.SFX_ButtonPressed.ToString (), 1.0f, 0.0f, 0.0f);

            // Reads m_SFXToggle.IsOn rather than aValue. Only a change from the saved value sets
            // the dirty flag and switches the Sfx category volume between 1 and 0.
            if (UserSavedInfo.mCurrent.SFXEnabled != m_SFXToggle.IsOn)
            {
                UserSavedInfo.mCurrent.SFXEnabled = m_SFXToggle.IsOn;
                mOptionDirty = true;
                if (UserSavedInfo.mCurrent.SFXEnabled)
                    MonoSingleton<AudioManager>.Instance.SetCategoryVolume (SoundCategory.Sfx.ToString (), 1.0f);
                else
                    MonoSingleton<AudioManager>.Instance.SetCategoryVolume (SoundCategory.Sfx.ToString (), 0.0f);
            }
        }

        public void OnMusicToggle(bool aValue)
        {
            MonoSingleton<AudioManager>.Instance.PlaySound (ESfx.SFX_ButtonPressed.ToString (), 1.0f, 0.0f, 0.0f);

            // Same pattern as OnFXToggle, applied to the Music category.
            if (UserSavedInfo.mCurrent.MusicEnabled != m_MusicToggle.IsOn)
            {
                UserSavedInfo.mCurrent.MusicEnabled = m_MusicToggle.IsOn;
                mOptionDirty = true;
				if (UserSavedInfo.mCurrent.MusicEnabled)
					MonoSingleton<AudioManager>.Instance.SetCategoryVolume (SoundCategory.Music.ToString (), 1.0f);
				else
					MonoSingleton<AudioManager>.Instance.SetCategoryVolume (SoundCategory.Music.ToString (), 0.0f);
            }
        }

        public void OnAutoCameraToggle(bool aValue)
        {
            MonoSingleton<AudioManager>.Instance.PlaySound (ESfx.SFX_ButtonPressed.ToString (), 1.0f, 0.0f, 0.0f);

            // Unlike the audio toggles, the change is broadcast through OnEnableAutoCameraMode
            // instead of being applied here.
            if (UserSavedInfo.mCurrent.AutoCamEnabled != m_AutoCameraToggle.IsOn)
            {
                UserSavedInfo.mCurrent.AutoCamEnabled = m_AutoCameraToggle.IsOn;
                if (UserSavedInfo.mCurrent.AutoCamEnabled)
                    MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnEnableAutoCameraMode, true);
                else
                    MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnEnableAutoCameraMode, false);
                mOptionDirty = true;
            }
        }
        
        /// <summary>
        /// aValue is passed straight to ToggleStats. Start hides this toggle and its panel, so this
        /// handler runs only if they are shown again.
        /// </summary>
        public void OnAiToggle(bool aValue)
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1.0f, 0.0f, 0.0f);

            // Finds the instantiated prefab by the name Unity gives a clone. Nothing happens if it
            // or its SelrofenPlayer is absent.
            GameObject lSelrofenObject = GameObject.Find("SelrofenPrefab(Clone)");

            if(lSelrofenObject != null)
            {
                SelrofenPlayer player = lSelrofenObject.GetComponent<SelrofenPlayer>();

                if(player != null)
                    player.ToggleStats(aValue);                
            }
        }

		public void OnResumePressed()
		{
            MonoSingleton<AudioManager>.Instance.PlaySound (ESfx.SFX_ButtonPressed.ToString (), 1.0f, 0.0f, 0.0f);

            if (mOptionDirty)
            {
                mOptionDirty = false;
                UserSavedInfo.Save ();
            }

            MonoSingleton<Battleground>.Instance.ActivateTouch (true);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_Pause);

            // Only PvE games are resumed through CommandFacade; in PvP, resuming only hides the
            // popup and restores touch.
            if (!GameController.IsPvp)
                MonoSingleton<CommandFacade>.Instance.ResumeGame();
		}

        public void Start()
        {
            MonoSingleton<Battleground>.Instance.ActivateTouch (false);

            if (GameController.IsPvp)
            {
                m_PvpTextPanel.SetActive (true);
            }
            else
            {
                m_PveTextPanel.SetActive (true);
            }

            // The toggles are set in a coroutine because it waits until all three are active and
            // enabled, which may be later than Start.
            mOptionDirty = false;
            StartCoroutine(InitToggleBtn());

            MonoSingleton<EventManager>.Instance.AddListener<bool>(EGlobalEvent.OnGameOver, OnGameOver);

            m_AiToggle.gameObject.SetActive(false);
            m_AiTextPanel.gameObject.SetActive(false);

            m_MasterAnimator.SetBool("isVisible", true);
        }

        private IEnumerator InitToggleBtn()
        {
            while (!m_MusicToggle.isActiveAndEnabled || !m_SFXToggle.isActiveAndEnabled || !m_AutoCameraToggle.isActiveAndEnabled)
            {
                yield return null;
            }

            // If these assignments trigger the toggle handlers, each handler finds IsOn equal to
            // the saved value and changes nothing.
            m_MusicToggle.IsOn = UserSavedInfo.mCurrent.MusicEnabled;
            m_SFXToggle.IsOn = UserSavedInfo.mCurrent.SFXEnabled;
            m_AutoCameraToggle.IsOn = UserSavedInfo.mCurrent.AutoCamEnabled;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Removing the game-over listener here covers the popup closing by resume or concede;
            // OnGameOver also removes it itself after hiding the popup.
            MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnGameOver, OnGameOver);
        }

        private void OnGameOver(bool aIsWin)
        {
            // On game over the popup is hidden without saving pending option changes.
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_Pause);            
            MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnGameOver, OnGameOver);
        }
	}
}
