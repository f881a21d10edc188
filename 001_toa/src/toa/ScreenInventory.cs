/*
 * Handles the inventory screen's input and lifecycle. It mirrors the shared filter state on a
 * button, and it signals the end of the screen transition once the page stack is ready. Back
 * either leaves for the menu scene, or, while the sibling DeckBuilder is editing, saves a full
 * deck or asks before leaving an incomplete one. When leaving for the menu during one of two back
 * steps, it first reports and advances the tutorial step.
 */
using UnityEngine;

using FrimaEngine;


namespace toa
{
	public class ScreenInventory : ToaUIScreen
	{
		[SerializeField] private FilterButton m_FilterButton;
		[SerializeField] private StackPageUI m_Pages;
		
		protected override void Start()
		{
			MonoSingleton<EventManager>.Instance.AddListener( EGlobalEvent.OnUpdateFilter, OnFiltered );
			m_Pages.OnPageReady += OnPageReady;
		}

		/// <summary>
		/// Unsubscribes itself first, so the transition-complete event is dispatched only for the
		/// first page-ready notification.
		/// </summary>
		void OnPageReady()
		{
			m_Pages.OnPageReady -= OnPageReady;
			MonoSingleton<EventManager>.Instance.Dispatch( EGlobalEvent.OnTransitionCompleted );
		}

		void OnFiltered()
		{
			// Runs on each filter update, so the button's on state follows whether the shared
			// filter is currently filtering.
			m_FilterButton.IsOn = DefaultScreenController.Filter.IsFiltering();
		}

		protected override void OnDestroy()
		{
			// Resets the shared filter, so a filter chosen here does not carry past this screen.
			DefaultScreenController.Filter.Reset();
			MonoSingleton<EventManager>.Instance.RemoveListener( EGlobalEvent.OnUpdateFilter, OnFiltered );
		}

		public ButtonIgloo[] m_ButtonList;

		private DeckBuilder mDeckBuilder;

		public void Awake()
		{
			// DeckBuilder must sit on the same GameObject, since the back handling and the exit
			// popup dereference it.
			mDeckBuilder = this.GetComponent<DeckBuilder>();
		}

		protected override void OnBackPressed()
		{
			if( !MonoSingleton< PopupManager >.Instance.HavePopupOpen() )
			{
				MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );
				
				if( !mDeckBuilder.IsInEditingMode() )
				{					
					if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_INVENTORY_BACK)
					{
						MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.inventoryBackMainMenu, "None");

						MonoSingleton<TutorialManager>.Instance.NextStep();
					}
					else if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_UPGRADE_BACK)
					{
						MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.upgradeBackMainMenu, "None");

						MonoSingleton<TutorialManager>.Instance.NextStep();
					}
					
					// Runs after any tutorial step has been advanced, so the tutorial check inside
					// CloseInventory sees the new step.
					CloseInventory();
					BackPressed = true;
				}
				else
				{
					// In editing mode a full deck is saved straight away; otherwise the player
					// must confirm leaving.
					if( mDeckBuilder.IsDeckFull() )
					{
						mDeckBuilder.SaveDeck();
					}
					else
						ShowExitConfirmPopup();
				}
			}
		}

		private void ShowExitConfirmPopup()
		{
			string title = I2.Loc.ScriptLocalization.Get("UI/POPUP/POPUP_InvalidDeck_Title");
			string desc = I2.Loc.ScriptLocalization.Get("UI/POPUP/POPUP_InvalidDeck_Desc");
			// Example: with 3 cards missing, "{0}" in the localized description becomes "3".
			desc = desc.Replace("{0}", mDeckBuilder.GetMissingCardsInDeck().ToString());
			string btnAccept = I2.Loc.ScriptLocalization.Get("UI/BUTTON/BTN_QUIT");
			string btnClose = I2.Loc.ScriptLocalization.Get("UI/BUTTON/BTN_STAY");
			MonoSingleton<SceneManager>.Instance.ShowPopupText( EPopupStyle.Red_Confirm, title, desc, OnExitInventoryInEditingMode, btnAccept, btnClose );
		}

		public void OnFilterPressed()
		{
			MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );
			MonoSingleton<SceneManager>.Instance.ShowScreen( EScreen.POPUP_Filters );
		}

		private void CloseInventory()
		{	

			// While the tutorial is active, no scene change happens here.
			if (!MonoSingleton<TutorialManager>.Instance.IsInTutorial)
			{
				MonoSingleton<SceneManager>.Instance.ChangeScene( EScene.Menu, m_ButtonList );
			}
		}

		private void OnExitInventoryInEditingMode( EDialogResult aResult )
		{
			MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );

			// Only Yes (Quit) saves; any other result, including Stay, leaves the screen open in
			// editing mode.
			switch (aResult)
			{
				case EDialogResult.Yes:
					mDeckBuilder.SaveDeck();
					break;
			}
		}
	}
}
