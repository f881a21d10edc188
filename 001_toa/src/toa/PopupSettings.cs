/*
 * Drives the settings popup: audio and camera toggles, version text, a privacy link, credits, and
 * Google Play Games sign-in. The toggle handlers change the shared UserSavedInfo.mCurrent and
 * apply the effect at once, but only set a dirty flag; the save happens once, when the popup is
 * closed. Sign-in runs as a chain of callbacks: OnSignInPressed authenticates,
 * OnSocialAccountConnected compares the returned id with the saved one, OnSocialAccountFound asks
 * the server for an account with that id, and OnSocialAccountPopupClosed lets the player switch to
 * it. The sign-in button is disabled while this chain runs and re-enabled at each of its ends.
 */
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.prefab;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.toa.module.authentication;
using com.garrarel.snowstorm.toa.module.authentication.component;
using com.garrarel.snowstorm.toa.module.player;
using allalor.common.patterns;
using FrimaEngine;
using FrimaTools;
using I2.Loc;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
    public class PopupSettings : ToaUIScreen
    {
        #region Static / Const

        #endregion

        #region Inspector Fields
        [SerializeField]
        private ToggleButton m_MusicToggle;

        [SerializeField]
        private ToggleButton m_SFXToggle;

        [SerializeField]
        private ToggleButton m_CameraToggle;

        [SerializeField]
        private ButtonIgloo m_SignInButton;

        [SerializeField]
        private TextMeshProUGUI m_SignInButtonText;

        [SerializeField]
        private ImageIgloo m_SignInButtonIcon;

        [SerializeField]
        private TextMeshProUGUI m_VersionText;

        /// <summary>
        /// Passed unchecked to Application.OpenURL by OnPrivacyButtonPressed.
        /// </summary>
        [SerializeField]
        private string m_TermOfServiceLink;
        #endregion

        #region Fields
        /// <summary>
        /// Set once any toggle changes a saved option. OnClosePressed saves only when it is set,
        /// then clears it.
        /// </summary>
        private bool mOptionDirty;

        /// <summary>
        /// User name of the server account found by OnSocialAccountFound, held until the player
        /// answers the switch-account popup.
        /// </summary>
        private string mTemporaryPlayerLoginFound = string.Empty;
        #endregion


        #region Unity Methods

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Called when the user click the Close button
        /// </summary>
        public void OnClosePressed()
        {
            AudioManager.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1, 0, 0);
            // Options are written to storage once here rather than on every toggle, and closing
            // with no change skips the save.
            if (mOptionDirty)
            {
                mOptionDirty = false;
                UserSavedInfo.Save();
            }
            SceneManager.Instance.HideScreen(EScreen.POPUP_Settings);
        }

        public void OnAutoCameraToggle(bool aValue)
        {
            AudioManager.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1, 0, 0);
            // The stored value is compared with the toggle's current state, not with aValue. When
            // InitToggleBtn copies saved values into the toggles, the two already match, so even
            // if this handler runs then, no event is dispatched and nothing is marked dirty.
            if (UserSavedInfo.mCurrent.AutoCamEnabled != m_CameraToggle.IsOn)
            {
                UserSavedInfo.mCurrent.AutoCamEnabled = m_CameraToggle.IsOn;
                if (UserSavedInfo.mCurrent.AutoCamEnabled)
                {
                    EventManager.Instance.Dispatch(EGlobalEvent.OnEnableAutoCameraMode, true);
                }
                else
                {
                    EventManager.Instance.Dispatch(EGlobalEvent.OnEnableAutoCameraMode, false);
                }
                mOptionDirty = true;
            }
        }

        public void OnFXToggle(bool aValue)
        {
            AudioManager.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1, 0, 0);
            // Same pattern as the camera toggle: only a real change updates the saved flag, marks
            // the options dirty and sets the volume.
            if (UserSavedInfo.mCurrent.SFXEnabled != m_SFXToggle.IsOn)
            {
                UserSavedInfo.mCurrent.SFXEnabled = m_SFXToggle.IsOn;
                mOptionDirty = true;

                if (UserSavedInfo.mCurrent.SFXEnabled)
                {
                    // Effects are muted by setting the whole Sfx category volume to 0; a volume of
                    // 1 restores them.
                    AudioManager.Instance.SetCategoryVolume(SoundCategory.Sfx.ToString(), 1f);
                }
                else
                {
                    AudioManager.Instance.SetCategoryVolume(SoundCategory.Sfx.ToString(), 0f);
                }
            }
        }

        public void OnMusicToggle(bool aValue)
        {
            AudioManager.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1, 0, 0);
            if (UserSavedInfo.mCurrent.MusicEnabled != m_MusicToggle.IsOn)
            {
                UserSavedInfo.mCurrent.MusicEnabled = m_MusicToggle.IsOn;
                mOptionDirty = true;

                if (UserSavedInfo.mCurrent.MusicEnabled)
                {
                    AudioManager.Instance.SetCategoryVolume(SoundCategory.Music.ToString(), 1f);
                }
                else
                {
                    AudioManager.Instance.SetCategoryVolume(SoundCategory.Music.ToString(), 0f);
                }
            }
        }
        #endregion

        #region Private Methods
        public void OnPrivacyButtonPressed()
        {
            Application.OpenURL( m_TermOfServiceLink );
        }
        #endregion

        #region Start

        protected override void Start()
        {
            base.Start();

            mOptionDirty = false;

            // The toggles are set from saved data inside a coroutine because it must wait until
            // all three are active and enabled.
            StartCoroutine(InitToggleBtn());

            // Version Text
            m_VersionText.text = "v" + ToaConfiguration.Instance.AppVersion;

            // Social Button

            m_SignInButtonIcon.ChangeSprite("UI_ICO_GooglePlayGames");

            // The label follows the current state: a signed-in user is offered Sign Out, and
            // anyone else is offered Sign In.
            if (Social.localUser.authenticated)
            {
                m_SignInButtonText.text = ScriptLocalization.Get("UI/BUTTON/BTN_SignOut");
            }
            else
            {
                m_SignInButtonText.text = ScriptLocalization.Get("UI/BUTTON/BTN_SignIn");
            }
        }

        private IEnumerator InitToggleBtn()
        {
            // Polls once per frame. If any toggle never becomes active and enabled, the coroutine
            // keeps waiting and the toggles keep their default state.
            while (!m_MusicToggle.isActiveAndEnabled || !m_SFXToggle.isActiveAndEnabled || !m_CameraToggle.isActiveAndEnabled)
            {
                yield return null;
            }

            m_MusicToggle.IsOn = UserSavedInfo.mCurrent.MusicEnabled;
            m_SFXToggle.IsOn = UserSavedInfo.mCurrent.SFXEnabled;
            m_CameraToggle.IsOn = UserSavedInfo.mCurrent.AutoCamEnabled;
        }
        #endregion

        #region UI Buttons
        public void OnCreditsPressed()
        {
            SceneManager.Instance.ShowScreen(EScreen.POPUP_Credits, true);
        }

        public void OnSignInPressed()
        {
            // Google
            if (Social.localUser.authenticated)
            {
                ((GooglePlayGames.PlayGamesPlatform)Social.Active).SignOut();
                m_SignInButtonText.text = ScriptLocalization.Get("UI/BUTTON/BTN_SignIn");      // "Sign In";

                // Signing out records that the user declined social sign-in, and saves only if
                // that flag actually changes.
                if (!UserSavedInfo.mCurrent.UserDeniedSocialSignIn)
                {
                    UserSavedInfo.mCurrent.UserDeniedSocialSignIn = true;
                    UserSavedInfo.Save();
                }
            }
            else
            {
                // Disabled so that repeated presses cannot start a second authentication. Every
                // result path through OnSocialAccountConnected and its follow-up callbacks turns
                // it back on.
                m_SignInButton.interactable = false;

                // The Play Games platform is configured with default settings and made the active
                // Social platform before authenticating. The casts of Social.Active to
                // PlayGamesPlatform elsewhere in this class rely on this.
                GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder pBuilder = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder();
                GooglePlayGames.BasicApi.PlayGamesClientConfiguration pConfig = pBuilder.Build();
                GooglePlayGames.PlayGamesPlatform.InitializeInstance(pConfig);
                GooglePlayGames.PlayGamesPlatform.Activate();

                Social.localUser.Authenticate(OnSocialAccountConnected);

                if (UserSavedInfo.mCurrent.UserDeniedSocialSignIn)
                {
                    UserSavedInfo.mCurrent.UserDeniedSocialSignIn = false;
                    UserSavedInfo.Save();
                }
            }
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Handles the authentication result in three ways. If the saved SocialId matches the
        /// returned id, the local name is synced from the social profile. If the saved SocialId
        /// differs, the user is signed back out. If no SocialId is saved, the server is asked
        /// whether an account already uses this id.
        /// </summary>
        private void OnSocialAccountConnected(bool aSuccess)
        {
            if (aSuccess)
            {
                if (!string.IsNullOrEmpty(UserSavedInfo.mCurrent.SocialId))
                {
                    // Example: a saved SocialId "A" and a returned id "A" take this branch, while
                    // a saved "A" and a returned "B" sign out in the else branch.
                    if (string.Compare(UserSavedInfo.mCurrent.SocialId, Social.localUser.id) == 0)
                    {
                        // Local Account ID same as google account ID
                        if (string.Compare( Social.localUser.userName, UserSavedInfo.mCurrent.PlayerName) != 0)
                        {
                            // Username different then save local account & notify anything game related.
                            UserSavedInfo.mCurrent.PlayerName = Social.localUser.userName;
                            // A changed name is saved locally and also pushed to DataManager.
                            UserSavedInfo.Save();
                            DataManager.Instance.UpdatePlayerName(UserSavedInfo.mCurrent.PlayerName);
                        }
                        ToaConfiguration.LocalUserName = Social.localUser.userName;
                        m_SignInButtonText.text = ScriptLocalization.Get("UI/BUTTON/BTN_SignOut");      // "Sign Out";

                        m_SignInButton.interactable = true;
                    }
                    else
                    {
                        // inconsistent data, social id exist but local account have different id
                        ((GooglePlayGames.PlayGamesPlatform)Social.Active).SignOut();
                        // The saved SocialId is left unchanged and the button returns to its Sign
                        // In state.
                        m_SignInButton.interactable = true;
                        m_SignInButtonText.text = ScriptLocalization.Get("UI/BUTTON/BTN_SignIn");      // "Sign In";
                    }
                }
                else
                {
                    // Check if there's a existing saved data exist using this SID
                    Singleton<ModuleManager>.Instance.GetModule<AuthenticationModule>().CheckSocialAccount(Social.localUser.id, OnSocialAccountFound);
                }
            }
            else
            {
                m_SignInButtonText.text = ScriptLocalization.Get("UI/BUTTON/BTN_SignIn");      // "Sign In";

                m_SignInButton.interactable = true;

                // Failed Social Sign in
                if (!string.IsNullOrEmpty(UserSavedInfo.mCurrent.PlayerName))
                {
                    // On failure the display name falls back to the saved player name, or to a
                    // localized guest name when no name is saved.
                    ToaConfiguration.LocalUserName = UserSavedInfo.mCurrent.PlayerName;
                }
                else
                {
                    ToaConfiguration.LocalUserName = ScriptLocalization.Get("UI/GENERIC/GuessPlayerName");
                }
            }
        }

        private void OnSocialAccountFound(TransportEntity aFoundAccount)
        {
            // A non-null entity means the server holds an account for this social id. Null means
            // no such account exists, and the current account is linked instead.
            if (aFoundAccount != null)
            {
                // Social Account exist on server!
                // containing userData
                IEntity pFoundEntity = Singleton<PrefabManager>.Instance.Reconstruct(aFoundAccount);
                // The reconstructed entity is expected to carry both CPlayer and CLevel
                // components, which supply the popup text and the account to switch to.
                CPlayer pPlayer = pFoundEntity.GetComponentByType<CPlayer>();
                CLevel pLevel = pFoundEntity.GetComponentByType<CLevel>();

                // Kept for OnSocialAccountPopupClosed, which receives only the dialog answer.
                mTemporaryPlayerLoginFound = pPlayer.UserName;

                // Found existing Account
                string aPopupTitleLoc = ScriptLocalization.Get("UI/POPUP/POPUP_SavegameGoogle_Title");
                string aPopupDescFormat = ScriptLocalization.Get("UI/POPUP/POPUP_SavegameGoogle_Desc");

                // The description format takes the player name as {0} and the level as {1}.
                string pPopupMessage = string.Format(aPopupDescFormat, pPlayer.PlayerName, pLevel.Level);

                string pYesLocKey = ScriptLocalization.Get("UI/BUTTON/BTN_Yes");
                string pNoLocKey = ScriptLocalization.Get("UI/BUTTON/BTN_No");
                // The answer arrives later in OnSocialAccountPopupClosed, and the sign-in button
                // stays disabled until then.
                SceneManager.Instance.ShowPopupText(EPopupStyle.Yes_No, aPopupTitleLoc, pPopupMessage, OnSocialAccountPopupClosed, pYesLocKey, pNoLocKey, false, true);
            }
            else
            {
                // No Existing Account
                Singleton<ModuleManager>.Instance.GetModule<PlayerModule>().UpdatePlayerSocialData(Social.localUser.userName, Social.localUser.id);
                // The server record is first updated with the social name and id; the same values
                // are then stored and saved locally, making the social name the player name.
                UserSavedInfo.mCurrent.SocialId = Social.localUser.id;
                ToaConfiguration.LocalUserName = Social.localUser.userName;
                UserSavedInfo.mCurrent.PlayerName = Social.localUser.userName;
                UserSavedInfo.Save();

                m_SignInButtonText.text = ScriptLocalization.Get("UI/BUTTON/BTN_SignOut");      // "Sign Out";
                m_SignInButton.interactable = true;
            }
        }

        private void OnSocialAccountPopupClosed(EDialogResult aPopupAnswer)
        {
            // Yes replaces the local identity: UserId becomes the found account's user name, and
            // the social id and name are saved. The settings popup is then hidden and the
            // connection switches account.
            if (aPopupAnswer == EDialogResult.Yes)
            {
                // Switch Account!
                UserSavedInfo.mCurrent.UserId = mTemporaryPlayerLoginFound;

                UserSavedInfo.mCurrent.SocialId = Social.localUser.id;
                ToaConfiguration.LocalUserName = Social.localUser.userName;
                UserSavedInfo.mCurrent.PlayerName = Social.localUser.userName;
                UserSavedInfo.Save();

                m_SignInButtonText.text = ScriptLocalization.Get("UI/BUTTON/BTN_SignOut");      // "Sign Out";
                m_SignInButton.interactable = true;

                SceneManager.Instance.HideScreen(EScreen.POPUP_Settings);

                // Login to server with anonymous + saved account
                ConnectionManager.Instance.SwitchAccount();
            }
            else
            {
                // Do nothing
                ((GooglePlayGames.PlayGamesPlatform)Social.Active).SignOut();
                // No keeps the current account and signs out. SocialId is still empty, so the next
                // sign-in repeats the server check.
                m_SignInButtonText.text = ScriptLocalization.Get("UI/BUTTON/BTN_SignIn");      // "Sign In";
                m_SignInButton.interactable = true;
            }
        }
        #endregion
    }
}
