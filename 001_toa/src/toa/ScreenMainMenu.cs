/*
 * Runs the main menu screen. A coroutine spread over several frames wires the level and free-gacha
 * events and shows level, XP and name. It then applies saved audio settings, starts the menu music
 * once, launches the store service and sets notification badges. Last, it dispatches the
 * transition-complete event and checks the app version. Button handlers play the press sound and,
 * when the matching tutorial step is active, report and advance it, then open a popup or change
 * scene. A static last-known level, kept across menu loads, lets the PVP button play its unlock
 * animation when the level crosses from below 3 to above 2.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

using FrimaEngine;


namespace toa
{

	public class ScreenMainMenu : ToaUIScreen
	{
		[SerializeField] private GameObject m_CheatButton;
		[SerializeField] private GameObject m_LevelMaxedToken;
		[SerializeField] private GameObject m_XpBarMaxed;


		/// <summary>
		/// Passed to SceneManager.ChangeScene together with the target scene.
		/// </summary>
		public ButtonIgloo[] m_ButtonList;
		[SerializeField] private Animator m_PvpButtonAnimator;
		[SerializeField] private TutorialBlockerParenting m_InventoryTutorialBlocker;
		[SerializeField] private TutorialBlockerParenting m_PveTutorialBlocker;
		[SerializeField] private TutorialBlockerParenting m_GachaTutorialBlocker;

		[SerializeField] private TextMeshProUGUI m_PlayerLevelText;
		[SerializeField] private TextMeshProUGUI m_PlayerName;
		[SerializeField] private ImageIgloo m_PlayerXpBar;
		[SerializeField] private GameObject m_InventoryNotification;
		[SerializeField] private GameObject m_SellCardsNotification;
		[SerializeField] private GameObject m_CardShopNotification;

		/// <summary>
		/// Static so it survives scene reloads; -1 marks that no level has been read yet, and Start
		/// fills it on the first menu load only.
		/// </summary>
		static int mLastPlayerLevel = -1;
		/// <summary>
		/// Static flag set once the menu music starts, so later menu loads do not call PlayMusic
		/// again; this class never sets it back to false.
		/// </summary>
		public static bool mIsPlaying = false;

		private void OnGachaTimerDone()
		{
			// Handler for the free-gacha timer event subscribed in LoadMainMenu.
			m_CardShopNotification.SetActive(true);
		}
	
		/// <summary>
		/// Only turns badges on, so a zero count leaves a badge in its existing state. The shop
		/// badge shows at once when GachaTimeUtils.GachaTime equals -1; otherwise OnGachaTimerDone
		/// shows it when the timer event arrives.
		/// </summary>
		private void InitButtonsNotifications()
		{
			int tUnseenCount = MonoSingleton<DataManager>.Instance.GetCardUnseenCount();

			if ( tUnseenCount > 0 )
			{
				m_InventoryNotification.SetActive(true);
				TextMeshProUGUI tText = m_InventoryNotification.GetComponentInChildren<TextMeshProUGUI>();
				tText.text = tUnseenCount.ToString();
			}
				
			int tExtraCardCount = MonoSingleton<DataManager>.Instance.GetExtraCardsCount();

			if( tExtraCardCount > 0 )
			{
				m_SellCardsNotification.SetActive(true);
				TextMeshProUGUI tText = m_SellCardsNotification.GetComponentInChildren<TextMeshProUGUI>();
				tText.text = tExtraCardCount.ToString();
			}

			if( GachaTimeUtils.GachaTime == -1 )
			{
				m_CardShopNotification.SetActive(true);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			MonoSingleton<EventManager>.Instance.RemoveListener( EGlobalEvent.OnFreeGachaTimerDone, OnGachaTimerDone );
			MonoSingleton<EventManager>.Instance.RemoveListener( EGlobalEvent.OnTransitionOutCompleted, OnTransitionOutCompleted );
		}


		protected override void OnBackPressed()
		{
			// The exit prompt is offered only when neither a popup nor the text prompt screen is
			// open, so back does not stack it over another dialog.
			if( !MonoSingleton< PopupManager >.Instance.HavePopupOpen() &&
			    !MonoSingleton<SceneManager>.Instance.IsScreenOpened( EScreen.POPUP_TextPrompt ) )
			{
				string title = I2.Loc.ScriptLocalization.Get("UI/POPUP/POPUP_ExitGame_Title");
				string desc = I2.Loc.ScriptLocalization.Get("UI/POPUP/POPUP_ExitGame_Desc");
				MonoSingleton<SceneManager>.Instance.ShowPopupText( EPopupStyle.Yes_No, title, desc, OnExitPopupCallback );
			}
		}

		public void OnCheatConsolePressed()
		{
			MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );
			MonoSingleton<SceneManager>.Instance.ShowScreen( EScreen.POPUP_Cheat );
		}
		
		public void OnSellCardsPressed()
		{
			MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );

			ChangeScene( EScene.SellCards );
		}

		public void OnGachaPressed()
		{
			MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );
			
			if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_GACHA)
			{
				MonoSingleton<TutorialManager>.Instance.NextStep();
			}

			ChangeScene( EScene.Gacha );
		}
		
		public void OnInventoryPressed()
		{
			MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );

			// Each tutorial branch reports the completed step to analytics, then advances it; the
			// scene change follows in either case.
			if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_INVENTORY)
			{
				MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.mainMenuSelectInventory, "None");

				MonoSingleton<TutorialManager>.Instance.NextStep();
			}
			else if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_UPGRADE_INVENTORY)
			{
				MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.mainMenuSelectInventoryUpgrade, "None");

				MonoSingleton<TutorialManager>.Instance.NextStep();
			}

			ChangeScene( EScene.Inventory );
		}

		public void OnMultiplayerModePressed()
		{
			MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );
			ChangeScene( EScene.GamePVP );
		}

		/// <summary>
		/// Most scene changes from the menu go through here, and it also drops the level listener
		/// so level updates stop reaching this screen once it is leaving.
		/// </summary>
		private void ChangeScene( EScene aScene )
		{
			MonoSingleton<SceneManager>.Instance.ChangeScene( aScene, m_ButtonList );
			MonoSingleton< EventManager >.Instance.RemoveListener( EGlobalEvent.OnPlayerLevelUpdated, UpdatePlayerLevel );

		}
		
		public void OnSettingPressed()
		{
			MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );
			MonoSingleton<SceneManager>.Instance.ShowScreen( EScreen.POPUP_Settings );
		}

		public void OnSoloModePressed()
		{
			MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );

			if(MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_PVE)
			{
				MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.mainMenuSelectPVE, "None");

				MonoSingleton<TutorialManager>.Instance.NextStep();
			}

			ChangeScene( EScene.GamePVE );

		}

		public void OnStoreSoftCurrencyPressed()
		{
			MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );
			MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo( EScreen.POPUP_CurrencyStore, ECurrency.SOFT );
		}


		public void OnStoreHardCurrencyPressed()
		{
			MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );
			MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo( EScreen.POPUP_CurrencyStore, ECurrency.HARD );
		}


		public void OnBtnEnergyPressed()
		{
			MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );
			MonoSingleton<SceneManager>.Instance.ShowScreen( EScreen.POPUP_Energy );
		}

		protected override void Start()
		{

			base.Start();

			// Only the first menu load reads the level here; later loads keep the value left by
			// OnTransitionOutCompleted.
			if( mLastPlayerLevel == -1)
			{
				mLastPlayerLevel = MonoSingleton<DataManager>.Instance.GetPlayerLevel().Level ;
			}

			StartCoroutine( LoadMainMenu() );
		}

		/// <summary>
		/// Each yield return null pushes the next step to a later frame, spreading the setup work
		/// across frames.
		/// </summary>
		private IEnumerator LoadMainMenu()
		{
			MonoSingleton<EventManager>.Instance.AddListener( EGlobalEvent.OnPlayerLevelUpdated, UpdatePlayerLevel );
			MonoSingleton<EventManager>.Instance.AddListener( EGlobalEvent.OnFreeGachaTimerDone, OnGachaTimerDone );
			// Called once now, so level and XP show before any level event arrives.
			UpdatePlayerLevel();
			
			m_PlayerName.text = UserSavedInfo.mCurrent.PlayerName;

			yield return null;

			// Below level 3 the PVP button is shown locked.
			if( mLastPlayerLevel < 3)
			{
				m_PvpButtonAnimator.SetTrigger("Locked");
			}
			
			yield return null;

			GachaTimeUtils.StartGachaTimer();

			yield return null;
			ApplicationManager.mIsAppLaunched = true;
			
			yield return null;

			m_CheatButton.SetActive(false);
			
			TutorialManager.ETutorialStep tTutoStep = MonoSingleton<TutorialManager>.Instance.Step;
			// Each tutorial step enables its own blocker and points the tap finger at that
			// blocker's first displayed element; the inventory and upgrade-inventory steps share
			// the inventory blocker.
			if (tTutoStep == TutorialManager.ETutorialStep.STEP_INVENTORY)
			{
				m_InventoryTutorialBlocker.EnableTutorial();
				MonoSingleton<TutorialManager>.Instance.PlayTapFinger(m_InventoryTutorialBlocker.GetDisplayedElement(0), Vector3.one, Vector3.zero, 0.0f);
			}
			else if (tTutoStep == TutorialManager.ETutorialStep.STEP_PVE)
			{
				m_PveTutorialBlocker.EnableTutorial();
				MonoSingleton<TutorialManager>.Instance.PlayTapFinger(m_PveTutorialBlocker.GetDisplayedElement(0), Vector3.one, Vector3.zero, 0.0f);
			
			}
			else if (tTutoStep == TutorialManager.ETutorialStep.STEP_UPGRADE_INVENTORY)
			{
				m_InventoryTutorialBlocker.EnableTutorial();
				MonoSingleton<TutorialManager>.Instance.PlayTapFinger(m_InventoryTutorialBlocker.GetDisplayedElement(0), Vector3.one, Vector3.zero, 0.0f);
			}
			else if (tTutoStep == TutorialManager.ETutorialStep.STEP_GACHA)
			{
				m_GachaTutorialBlocker.EnableTutorial();
				MonoSingleton<TutorialManager>.Instance.PlayTapFinger(m_GachaTutorialBlocker.GetDisplayedElement(0), Vector3.one, Vector3.zero, 0.0f);
			}

			yield return null;

			// Audio setup is skipped when no AudioManager exists yet; each category volume is set
			// to 1 or 0 from the saved toggles.
			if( FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.IsInstantiated )
			{
				if( UserSavedInfo.mCurrent.SFXEnabled )
				{
					FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.SetCategoryVolume(SoundCategory.Sfx.ToString(), 1.0f);
				}
				else
				{
					FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.SetCategoryVolume(SoundCategory.Sfx.ToString(), 0.0f);
				}

				if( UserSavedInfo.mCurrent.MusicEnabled )
				{
					FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.SetCategoryVolume(SoundCategory.Music.ToString(), 1.0f);
				}
				else
				{
					FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.SetCategoryVolume(SoundCategory.Music.ToString(), 0.0f);
				}


				if( !mIsPlaying )
				{
					FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.PlayMusic( ESounds.MUSIC_MainMenu.ToString() );
					mIsPlaying = true;
				}
			}
			
			yield return null;
			
			// Replaces the name written from UserSavedInfo at the start of the coroutine.
			m_PlayerName.text = ToaConfiguration.LocalUserName;

			yield return null;
			
			InAppPurchaseSetup();

			yield return null;

			InitButtonsNotifications();
			
			yield return null;

			// At the maximum player level the maxed token and the maxed XP bar are shown.
			if(MonoSingleton<DataManager>.Instance.GetPlayerLevel().dLevel.level == FrimaEngine.MonoSingleton<ParameterManager>.Instance.GetMaximumPlayerLevel())
			{
				m_LevelMaxedToken.SetActive(true);
				m_XpBarMaxed.SetActive(true);
			}

			// The one-second wait delays the transition-complete dispatch, and the transition-out
			// listener is registered only after it.
			yield return new WaitForSeconds(1);

			MonoSingleton<EventManager>.Instance.AddListener( EGlobalEvent.OnTransitionOutCompleted, OnTransitionOutCompleted );
			MonoSingleton<EventManager>.Instance.Dispatch( EGlobalEvent.OnTransitionCompleted );

			CheckUpdate();
		}

		private void CheckUpdate()
		{
			string tVersionPlayer = FrimaEngine.MonoSingleton<DataManager>.Instance.GetPlayerVersion();
			string tVersionToa = FrimaEngine.MonoSingleton<ToaConfiguration>.Instance.AppVersion;

			// Any mismatch, not only an older player version, opens the update popup in Reward
			// mode.
			if( tVersionPlayer != tVersionToa )
			{
				FrimaEngine.MonoSingleton<SceneManager>.Instance.ShowPopup( EScreen.POPUP_Update, PopupUpdate.EUpdateMode.Reward);
			}
			
		}

		/// <summary>
		/// Removes itself, so it handles only one transition-out. Example: if mLastPlayerLevel is 2
		/// and the current level is 3, the unlock sound and the "Unlocking" trigger play, then
		/// mLastPlayerLevel becomes 3, so the animation plays once per crossing.
		/// </summary>
		private void OnTransitionOutCompleted()
		{
			MonoSingleton<EventManager>.Instance.RemoveListener( EGlobalEvent.OnTransitionOutCompleted, OnTransitionOutCompleted );

			if( (mLastPlayerLevel < 3) && ( MonoSingleton<DataManager>.Instance.GetPlayerLevel().Level  > 2) )
			{
				MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound( ESfx.SFX_Unlock.ToString() );
				m_PvpButtonAnimator.SetTrigger("Unlocking");
			}

			mLastPlayerLevel = MonoSingleton<DataManager>.Instance.GetPlayerLevel().Level;
		}

		private void InAppPurchaseSetup()
		{
			// The store service is launched only when it is not yet ready, so reopening the menu
			// does not relaunch it.
			if( !MonoSingleton<InAppPurchase.InAppStore>.Instance.IsReady )
			{
				MonoSingleton<InAppPurchase.InAppStore>.Instance.LaunchService();
			}
		}

		public void UpdatePlayerLevel()
		{
			com.garrarel.snowstorm.toa.module.authentication.component.DLevel tDLevel = MonoSingleton<DataManager>.Instance.GetPlayerLevel().dLevel;

			m_PlayerLevelText.text = tDLevel.level.ToString();

			// Zero or negative XP gives an empty bar without calling GetXpToReachNextLevel.
			if( tDLevel.xp <= 0 )
			{
				m_PlayerXpBar.fillAmount = 0f;
			}
			else
			{
				// Example: 150 XP with 600 needed for the next level fills the bar to 0.25.
				m_PlayerXpBar.fillAmount = (float)tDLevel.xp / (float)MonoSingleton<ParameterManager>.Instance.GetXpToReachNextLevel( tDLevel.level );
			}
		}


		public void OnClashOfSelrofenPressed()
		{
			MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );
			// Bypasses the ChangeScene helper, so no button list is passed, but the level listener
			// is still removed the same way.
			MonoSingleton<SceneManager>.Instance.ChangeScene( EScene.ClashOfSelrofen );
			MonoSingleton< EventManager >.Instance.RemoveListener( EGlobalEvent.OnPlayerLevelUpdated, UpdatePlayerLevel );
		}

		private void OnExitPopupCallback( EDialogResult aResult )
		{
			switch (aResult)
			{
				// Only Yes quits the application; any other result closes the popup and stays.
				case EDialogResult.Yes:
					Application.Quit();
					break;
			}
		}
	}
}
