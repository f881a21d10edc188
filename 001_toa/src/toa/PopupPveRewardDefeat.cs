/*
 * Runs the popup shown after a lost PvE fight. It plays the defeat animation and fills the XP bar,
 * pausing for a level-up popup at each level crossed. If loot dropped, it then lays out reward
 * cards that the player can spin for with hard currency. Each spin moves a marker to a random
 * card, which is zoomed in, bought, faded out, and the remaining cards are laid out again. A
 * StateMachine whose handlers are registered in Awake and ticked in Update drives the flow.
 * InitInfos must run before Start, because the XP and level data come from the stored config.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using System;
using FrimaCommon;
using FrimaEngine;
using com.garrarel.snowstorm.toa.module.pvp.messaging;
using com.garrarel.snowstorm.toa.module.pve.component.data;

namespace toa
{
	public class PopupPveRewardDefeat : UIScreen
	{
		/// <summary>
		/// States run roughly in declaration order. After ReplaceCard the flow returns to WaitSpin,
		/// and Close can be entered from several states through the close, back and tap handlers.
		/// </summary>
		private enum EState
		{
			ShowDefeat,
			ShowXpProgress,
			WaitInput,
			ShowReward,
			ShowCard,
			WaitSpin,
			Spin,
			SpinEnd,
			Zoom,
			GiveReward,
			FadeOut,
			ReplaceCard,
			Close
		}

		/// <summary>
		/// This is a struct, so changing one read from mLootList only changes a copy.
		/// GenerateCardSlot writes each modified copy back into the list, while changes made
		/// through mCardReward reach the shared component.
		/// </summary>
		private struct SLoot
		{
			public CardReward mCardReward;
			public Loot mLoot;
			public Vector3 mSlotPosition;
		}

		/// <summary>
		/// Boxed and passed to InitInfos. mCallbackResultClosed is invoked on Close if set.
		/// </summary>
		public struct SPopupConfig
		{
			public GameReward mReward;
			public System.Action mCallbackResultClosed;
			public PveCombatLoot mLoot;
		}

		/// <summary>
		/// Seconds for one full bar fill. StateShowXpProgressEnter turns it into a rate per second
		/// in place, so 2.0 becomes 0.5.
		/// </summary>
		[SerializeField] private float m_FillTime = 2.0f;
		[SerializeField] private GameObject m_LevelMaxedToken;
		[SerializeField] private Animator m_LevelUpAnimator;
		[SerializeField] private GameObject m_XpBarMaxed;
		[SerializeField] private Canvas m_Canvas;
		[SerializeField] private GameObject m_CardRoot;
		[SerializeField] private float m_CardSize;
		[SerializeField] private TextMeshProUGUI m_CostText;
		[SerializeField] private GameObject m_Marker;
		[SerializeField] private Animator m_MasterAnimator;
        [SerializeField] private ImageIgloo m_PlayerXpBar;
		[SerializeField] private Animator m_SkipAnimator;
		[SerializeField] private ButtonIgloo m_SpinButton;
		[SerializeField] private float m_SpinRecoverTime;
		[SerializeField] private float m_SpinSpeed;
		[SerializeField] private int m_SpinTurn;
		[SerializeField] private TextMeshProUGUI m_TextPlayerLevel;
		[SerializeField] private TextMeshProUGUI m_TextPlayerXp;
		[SerializeField] private float m_TimeToReplace;
		[SerializeField] private float m_TimeToZoom;
		[SerializeField] private float m_ZoomInPercent;

		[SerializeField] private CustomBlocker m_CustomBlocker;

		[SerializeField] private ButtonIgloo m_BtnClose;

		/// <summary>
		/// -1 means the marker is over no card. MoveMarker uses this to dim the previous card only
		/// once when the marker leaves it.
		/// </summary>
		private int mCardIndexUnderMarker = -1;
		private int mCardVisibilityIndex;
		/// <summary>
		/// Stays -1 until StateSpinEnter picks a card. Zoom, GiveReward and FadeOut all index
		/// mLootList with it.
		/// </summary>
		private int mCardSelectedIndex = -1;
		/// <summary>
		/// Only a starting value. UpdateCost replaces it from ParameterManager before the spin
		/// button can be used.
		/// </summary>
		private int mCost = 15;
		private const float CARD_SCALE = 1.2f;
		private const string DEFEAT_SCREEN = "ResultVisible";
		private float mElapsedTime;
		private bool mIsInCardFlipAnim;
		private bool mIsLevelingUp;
		private bool mIsShowCardReady;
		private List<SLoot> mLootList;
		private bool mNeedUserInput;
		private SPopupConfig mPopupConfig;


		private float mSpinCurrentDistance;
		private float mSpinTotalDistance;
		private float mSpinVelocity;
		private StateMachine mStateMachine;
		private float mUsedCardSize;

		private int mNumberOfReplacedCard;

		private UnityEngine.Events.UnityEvent mCloseEvent;

		private const string SKIP_TEXT_VISIBLE = "isVisible";
		/// <summary>
		/// Fraction of a card width the marker overshoots during Spin. StateSpinEndEnter subtracts
		/// it again so the marker settles back onto the card.
		/// </summary>
		private const float SPIN_REBOUND = 0.25f;
		private List<InGameLoot> mDroppedLootList;

		/// <summary>
		/// Fill values are measured in levels, so a value above 1 means at least one level-up is
		/// still to be shown.
		/// </summary>
		private float mXpCurrentFill;
		private float mXpRefillTime;
		private float mXpStartFill;
		private float mXpTargetFill = 1.0f;

		private int mNbSpin;

		/// <summary>
		/// mXpCounter is the XP number shown in the text. It counts toward mXpTargetMax at a speed
		/// set by mXpTarget.
		/// </summary>
		private float mXpCounter = 0.0f;
		private float mXpTarget = 0.0f;
		private float mXpTargetMax = 0.0f;
		private long mXpToNextLevel;

		/// <summary>
		/// WaitInput, WaitSpin, GiveReward and Close have only enter handlers. They stay put until
		/// a button, tap or back press changes state.
		/// </summary>
		public void Awake()
		{
			mStateMachine = new StateMachine();

			mStateMachine.Register(EState.ShowDefeat, EStateAction.OnEnter, StateShowDefeatEnter);
			mStateMachine.Register(EState.ShowDefeat, EStateAction.Update, StateShowDefeatUpdate);

			mStateMachine.Register(EState.ShowXpProgress, EStateAction.OnEnter, StateShowXpProgressEnter);
			mStateMachine.Register(EState.ShowXpProgress, EStateAction.Update, StateShowXpProgressUpdate);

			mStateMachine.Register(EState.WaitInput, EStateAction.OnEnter, StateWaitInputEnter);

			mStateMachine.Register(EState.ShowReward, EStateAction.OnEnter, StateShowRewardEnter);
			mStateMachine.Register(EState.ShowReward, EStateAction.Update, StateShowRewardUpdate);

			mStateMachine.Register(EState.ShowCard, EStateAction.OnEnter, StateShowCardEnter);
			mStateMachine.Register(EState.ShowCard, EStateAction.Update, StateShowCardUpdate);

			mStateMachine.Register(EState.WaitSpin, EStateAction.OnEnter, StateWaitSpinEnter);

			mStateMachine.Register(EState.Spin, EStateAction.OnEnter, StateSpinEnter);
			mStateMachine.Register(EState.Spin, EStateAction.Update, StateSpinUpdate);

			mStateMachine.Register(EState.SpinEnd, EStateAction.OnEnter, StateSpinEndEnter);
			mStateMachine.Register(EState.SpinEnd, EStateAction.Update, StateSpinEndUpdate);

			mStateMachine.Register(EState.Zoom, EStateAction.OnEnter, StateZoomEnter);
			mStateMachine.Register(EState.Zoom, EStateAction.Update, StateZoomUpdate);

			mStateMachine.Register(EState.GiveReward, EStateAction.OnEnter, StateGiveRewardEnter);

			mStateMachine.Register(EState.FadeOut, EStateAction.OnEnter, StateFadeOutEnter);
			mStateMachine.Register(EState.FadeOut, EStateAction.Update, StateFadeOutUpdate);

			mStateMachine.Register(EState.ReplaceCard, EStateAction.OnEnter, StateReplaceCardEnter);
			mStateMachine.Register(EState.ReplaceCard, EStateAction.Update, StateReplaceCardUpdate);

			mStateMachine.Register(EState.Close, EStateAction.OnEnter, StateCloseEnter);
		}

		/// <summary>
		/// Also sets the bar's starting fill, so the config has to be valid at this point.
		/// </summary>
		public override void InitInfos(object aInfos)
		{
			mPopupConfig = (SPopupConfig)aInfos;
			InitializeLevelData();
		}

		/// <summary>
		/// Also hooked to the custom blocker in StateShowCardEnter. Pressing during Zoom fades the
		/// selected card out instead of closing the popup.
		/// </summary>
		public void OnClosePressed()
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());

			var tState = (EState)mStateMachine.GetTopCurrentState();

			if (tState == EState.Zoom)
			{
				mStateMachine.ChangeState(EState.FadeOut);
			}
			else
			{
				mStateMachine.ChangeState(EState.Close);
			}
		}

		/// <summary>
		/// Ignored during tutorials and once already closing. During WaitInput it moves on to the
		/// rewards if any loot dropped. Otherwise it closes only after the cards have appeared and
		/// the close button is enabled.
		/// </summary>
		public void OnBackPressed()
		{
			if (MonoSingleton<TutorialManager>.Instance.IsInTutorial)
				return;

			EState tState = (EState)mStateMachine.GetTopCurrentState();

			if (tState == EState.Close)
				return;

			if (tState == EState.WaitInput)
			{
				if (mDroppedLootList != null && mDroppedLootList.Count > 0)
				{
					mStateMachine.ChangeState(EState.ShowReward);
				}
				else
				{
					mStateMachine.ChangeState(EState.Close);
				}

				return;
			}

			if (mIsShowCardReady && m_BtnClose.interactable)
			{
				mStateMachine.ChangeState(EState.Close);
			}
		}

		/// <summary>
		/// Only checks the hard currency balance here. The actual charge of mCost happens later in
		/// StateGiveRewardEnter through BuyLoot.
		/// </summary>
		public void OnSpinPressed()
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());

			long tAmount = MonoSingleton<DataManager>.Instance.GetCurrencyAmount(ECurrency.HARD);
			if (tAmount >= mCost)
			{
				mStateMachine.ChangeState(EState.Spin);
			}
			else{
				MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.POPUP_NotEnoughHC);
			}
		}

		/// <summary>
		/// Only takes effect while in ShowReward. StateShowRewardUpdate waits for this flag before
		/// showing the cards.
		/// </summary>
		public void ShowCardReady()
		{
			if (mStateMachine.GetTopCurrentState() == (int)EState.ShowReward)
			{
				mIsShowCardReady = true;
			}
		}

		/// <summary>
		/// A player already at maximum level sees the maxed token and bar. InitializeLevelData
		/// keeps the fill at zero in that case.
		/// </summary>
		public void Start()
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_Defeat.ToString());
			mNeedUserInput = false;
			mStateMachine.ChangeState(EState.ShowDefeat);

			if (MonoSingleton<DataManager>.Instance.GetPlayerLevel().dLevel.level == MonoSingleton<ParameterManager>.Instance.GetMaximumPlayerLevel())
			{
				m_LevelMaxedToken.SetActive(true);
				m_XpBarMaxed.SetActive(true);
			}
		}

		public void Update()
		{
			mStateMachine.Update();
		}

		private void AllDisable()
		{
			for (var i = 0; i < mLootList.Count; i++)
			{
				mLootList[i].mCardReward.SetDisable();
			}
		}

		private void AllNormal()
		{
			for (var i = 0; i < mLootList.Count; i++)
			{
				mLootList[i].mCardReward.SetNormal();
			}
		}

		/// <summary>
		/// The SLoot copy still points at the same CardReward component, so moving it to the canvas
		/// and placing it affects the real card.
		/// </summary>
		private void AssignCardPosition()
		{
			for (var i = 0; i < mLootList.Count; i++)
			{
				SLoot tLoot = mLootList[i];
				tLoot.mCardReward.gameObject.SetActive(true);
				tLoot.mCardReward.transform.SetParent(m_Canvas.transform);
				tLoot.mCardReward.transform.localPosition = mLootList[i].mSlotPosition;
				mLootList[i].mCardReward.transform.localScale = new Vector3(CARD_SCALE, CARD_SCALE, CARD_SCALE);
			}
		}

		/// <summary>
		/// Creates one CardReward per dropped loot, linking each card to its loot id and rarity.
		/// Each card is hidden by InitializeCard until ShowCard reveals it.
		/// </summary>
		private void CreateCards()
		{
			if (MonoSingleton<Battleground>.Instance.LootSystem != null && mDroppedLootList.Count > 0)
			{
				mLootList = new List<SLoot>();
				GameObject tPrefabCardReward = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.CardReward));

				for (var i = 0; i < mDroppedLootList.Count; i++)
				{
					GameObject tCardRewardObj = UnityEngine.Object.Instantiate(tPrefabCardReward);
					CardReward tCardReward = tCardRewardObj.GetComponent<CardReward>();
					InitializeCard(mDroppedLootList[i].Reward, tCardReward);

					SLoot tLoot = new SLoot();
					tLoot.mCardReward = tCardReward;
					tLoot.mLoot = mDroppedLootList[i].DroppedLoot;
					tLoot.mSlotPosition = Vector3.zero;

					mLootList.Add(tLoot);
				}
			}
		}

		/// <summary>
		/// Lays slots in a row, then centres the row on x = 0. Cards shrink when they would not
		/// fit: 8 cards of size 200 on a 1080-wide canvas become 135 wide.
		/// </summary>
		private void GenerateCardSlot()
		{
			float tWidth = ((RectTransform)m_Canvas.transform).rect.width;
			float tXWidth = mLootList.Count * m_CardSize;
			mUsedCardSize = m_CardSize;
			if (tXWidth > tWidth) mUsedCardSize = tWidth / mLootList.Count;

			float tStartPosition = 0;

			for (var i = 0; i < mLootList.Count; i++)
			{
				SLoot tLoot = mLootList[i];
				tLoot.mSlotPosition.Set(tStartPosition, 0, 0);
				mLootList[i] = tLoot;

				tStartPosition += mUsedCardSize;
			}

			// Centring example: 3 cards of size 200 sit at 0, 200 and 400. That gives
			// tStartPosition 600 and an offset of (600 - 200) / 2 = 200, so the slots end at -200,
			// 0 and 200. A single card gives offset 0 and stays centred.
			float tOffset = (tStartPosition - mUsedCardSize) * 0.5f;

			if (tOffset > 0)
			{
				for (var i = 0; i < mLootList.Count; i++)
				{
					Vector3 tPos = mLootList[i].mSlotPosition;
					tPos.x -= tOffset;
					SLoot tLoot = mLootList[i];
					tLoot.mSlotPosition = tPos;
					mLootList[i] = tLoot;
				}
			}
		}

		/// <summary>
		/// Cost is looked up by the number of spins done so far, so each spin can price the next
		/// one differently.
		/// </summary>
		private void UpdateCost()
		{
			mCost = MonoSingleton<ParameterManager>.Instance.GetSpinCost(mNbSpin);
			m_CostText.text = mCost.ToString();
		}

		/// <summary>
		/// Runs when the level-up animation reports it is done. It removes itself so each level-up
		/// is handled once, resets the XP text to zero of the new level's requirement, and opens
		/// the level-up popup.
		/// </summary>
		public void IncreaseLevel()
		{
			MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnLevelUpAnimationDone, IncreaseLevel);

			m_TextPlayerLevel.text = mPopupConfig.mReward.levelAfter.ToString();
			mXpToNextLevel = MonoSingleton<ParameterManager>.Instance.GetXpToReachNextLevel(mPopupConfig.mReward.levelAfter);
			m_TextPlayerXp.text = "0/" + mXpToNextLevel;
			m_PlayerXpBar.fillAmount = mXpCurrentFill;

			PopupLevelUp.SPopupLevelUpConfig tConfig = new PopupLevelUp.SPopupLevelUpConfig();
			tConfig.mCallback = OnLevelUpPopupCLosed;
			tConfig.mPlayerLevel = m_TextPlayerLevel.text;
			StartCoroutine(ShowLevelUpPopup(tConfig));
		}

		/// <summary>
		/// Delays the level-up popup by one second before showing it.
		/// </summary>
		private IEnumerator ShowLevelUpPopup(PopupLevelUp.SPopupLevelUpConfig aConfig)
		{
			yield return new WaitForSeconds(1.0f);
			MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_LevelUp, aConfig);
		}

		/// <summary>
		/// Reward types other than card, hard currency and soft currency leave the card
		/// uninitialised. Every card is deactivated until the reveal.
		/// </summary>
		private void InitializeCard(SReward aReward, CardReward aCard)
		{
			switch (aReward.mType)
			{
				case ERewardType.CARD:
					{
						aCard.InitializeCardReward(aReward.mCard);
						break;
					}
				case ERewardType.CURRENCY_HARD:
					{
						aCard.InitializeCurrencyReward(aReward.mCurrencyQuantity.ToString(), true);
						break;
					}
				case ERewardType.CURRENCY_SOFT:
					{
						aCard.InitializeCurrencyReward(aReward.mCurrencyQuantity.ToString(), false);
						break;
					}
			}

			aCard.gameObject.SetActive(false);
		}

		/// <summary>
		/// Example: level 3 with 50 of 100 XP, ending at level 4 with 20 of 200 XP. This gives a
		/// start fill of 0.5 and a target of 1 + 0.1 = 1.1. At maximum level both fills are 0, so
		/// the XP stage finishes at once.
		/// </summary>
		private void InitializeLevelData()
		{
			m_TextPlayerLevel.text = mPopupConfig.mReward.levelBefore.ToString();

			if (mPopupConfig.mReward.levelBefore < MonoSingleton<ParameterManager>.Instance.GetMaximumPlayerLevel())
			{
				mXpStartFill = (float)mPopupConfig.mReward.xpBefore / (float)MonoSingleton<ParameterManager>.Instance.GetXpToReachNextLevel(mPopupConfig.mReward.levelBefore);
				mXpCurrentFill = mXpStartFill;

				if (mPopupConfig.mReward.levelAfter < MonoSingleton<ParameterManager>.Instance.GetMaximumPlayerLevel())
				{
					mXpTargetFill = mPopupConfig.mReward.levelAfter - mPopupConfig.mReward.levelBefore;
					mXpTargetFill += (float)mPopupConfig.mReward.xpAfter / (float)MonoSingleton<ParameterManager>.Instance.GetXpToReachNextLevel(mPopupConfig.mReward.levelAfter);
				}
				else
				{
					// Reaching the maximum level fills exactly one bar, which triggers a single
					// level-up and then stops at 0.
					mXpTargetFill = 1;
				}
			}
			else
			{
				mXpCurrentFill = 0;
				mXpTargetFill = 0;
			}

			m_PlayerXpBar.fillAmount = mXpStartFill;
			mXpRefillTime = 0.0f;
		}

		public void OnStoreSoftCurrencyPressed()
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
			MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_CurrencyStore, ECurrency.SOFT);
		}

		public void OnStoreHardCurrencyPressed()
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
			MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_CurrencyStore, ECurrency.HARD);
		}

		/// <summary>
		/// Bounds are strict, so a marker exactly on the edge between two cards belongs to neither.
		/// </summary>
		private bool IsMarkerInsideCard(Vector3 aCardPos)
		{
			float halfLength = mUsedCardSize * 0.5f;
			float tX = m_Marker.transform.localPosition.x;

			return tX > aCardPos.x - halfLength && tX < aCardPos.x + halfLength;
		}

		/// <summary>
		/// Wraps the travelled distance onto the canvas width, centred on 0. With width 1000,
		/// distance 2300 gives 300 - 500 = -200. The card under the marker glows and plays a sound,
		/// and the previous one is dimmed.
		/// </summary>
		private void MoveMarker(float aCurrentDistance)
		{
			Vector3 tPos = ((RectTransform)m_Marker.transform).anchoredPosition3D;

			float tWidth = ((RectTransform)m_Canvas.transform).rect.width;
			tPos.x = aCurrentDistance % tWidth - tWidth * 0.5f;
			((RectTransform)m_Marker.transform).anchoredPosition3D = tPos;

			bool tIsFound = false;

			for (var i = 0; i < mLootList.Count; i++)
			{
				if (IsMarkerInsideCard(mLootList[i].mSlotPosition))
				{
					if (mCardIndexUnderMarker != i)
					{
						if (mCardIndexUnderMarker != -1)
						{
							mLootList[mCardIndexUnderMarker].mCardReward.Glow(false, false);
							mLootList[mCardIndexUnderMarker].mCardReward.SetDisable();
						}

						mLootList[i].mCardReward.SetNormal();
						mLootList[i].mCardReward.Glow(true, true);

						MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ArrowOnCard.ToString());
						mCardIndexUnderMarker = i;
					}

					tIsFound = true;
					break;
				}
			}

			if (!tIsFound && mCardIndexUnderMarker != -1)
			{
				mLootList[mCardIndexUnderMarker].mCardReward.Glow(false, false);
				mLootList[mCardIndexUnderMarker].mCardReward.SetDisable();
				mCardIndexUnderMarker = -1;
			}
		}

		/// <summary>
		/// Placing the marker last among the canvas children draws it above the cards. x = 0
		/// matches the spin start distance of half the width.
		/// </summary>
		private void ResetMarker()
		{
			m_Marker.SetActive(true);
			m_Marker.transform.SetParent(m_Canvas.transform);
			m_Marker.transform.SetAsLastSibling();
			Vector3 tPos = m_Marker.transform.localPosition;
			tPos.x = 0;
			m_Marker.transform.localPosition = tPos;
			m_Marker.transform.localScale = Vector3.one;
		}

		/// <summary>
		/// Reveals one card and advances mCardVisibilityIndex only once the display completes.
		/// mIsInCardFlipAnim stops StateShowCardUpdate from starting another reveal at the same
		/// time.
		/// </summary>
		private IEnumerator ShowCard()
		{
			mIsInCardFlipAnim = true;

			mLootList[mCardVisibilityIndex].mCardReward.DisplayRewardNoFlip();

			while (!mLootList[mCardVisibilityIndex].mCardReward.IsDisplayCompleted())
			{
				yield return null;
			}

			mLootList[mCardVisibilityIndex++].mCardReward.SetMode(ECardMode.Card);
			mIsInCardFlipAnim = false;
		}

		/// <summary>
		/// The result callback runs before the popup hides.
		/// </summary>
		private void StateCloseEnter()
		{
			if (mPopupConfig.mCallbackResultClosed != null)
			{
				mPopupConfig.mCallbackResultClosed();
			}

			MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_PveDefeat);
		}

		private void StateFadeOutEnter()
		{
			mLootList[mCardSelectedIndex].mCardReward.StartFadeOut();
		}

		/// <summary>
		/// Waits for the fade to finish, then removes and destroys the selected card. Any remaining
		/// cards are laid out again; otherwise the popup closes.
		/// </summary>
		private void StateFadeOutUpdate()
		{
			if (mLootList[mCardSelectedIndex].mCardReward.IsHidden())
			{
				CardReward tTempCard = mLootList[mCardSelectedIndex].mCardReward;
				mLootList.Remove(mLootList[mCardSelectedIndex]);
				tTempCard.gameObject.Destroy();

				if (mLootList.Count > 0)
				{
					mStateMachine.ChangeState(EState.ReplaceCard);
				}
				else
				{
					mStateMachine.ChangeState(EState.Close);
				}
			}
		}

		/// <summary>
		/// BuyLoot is charged with the current mCost before UpdateCost changes it for the next
		/// spin, so this order matters. Setting mNeedUserInput lets a tap move on to FadeOut.
		/// </summary>
		private void StateGiveRewardEnter()
		{
			string tLootId = mLootList[mCardSelectedIndex].mLoot.Id;

			MonoSingleton<DataManager>.Instance.BuyLoot(tLootId, mCost, ECurrency.HARD);

			if (!mLootList[mCardSelectedIndex].mCardReward.IsCurrencyReward())
			{
				PlayCardRewardSound((ERarity)mLootList[mCardSelectedIndex].mLoot.rarity);
			}

			UpdateCost();
			mNeedUserInput = true;
		}

		/// <summary>
		/// Only legendary, epic and rare rarities play a sound; other rarities are silent.
		/// </summary>
		internal static void PlayCardRewardSound(ERarity tRarity)
		{
			switch (tRarity)
			{
				case ERarity.LEGENDARY:
					MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_Gacha_Card_Legendary.ToString());
					break;
				case ERarity.EPIC:
					MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_Gacha_Card_Epic.ToString());
					break;
				case ERarity.RARE:
					MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_Gacha_Card_Rare.ToString());
					break;
			}
		}

		/// <summary>
		/// Recomputes the slots for the shorter list and starts one slide coroutine per card. The
		/// counter is reset first because each coroutine increments it when it finishes.
		/// </summary>
		private void StateReplaceCardEnter()
		{
			AllNormal();
			GenerateCardSlot();
			mNumberOfReplacedCard = 0;
			for (var i = 0; i < mLootList.Count; i++)
			{
				StartCoroutine(ReplaceCard(i));
			}
		}

		/// <summary>
		/// Moves on only when every slide coroutine has reported completion.
		/// </summary>
		private void StateReplaceCardUpdate()
		{
			if (mNumberOfReplacedCard == mLootList.Count)
			{
				mStateMachine.ChangeState(EState.WaitSpin);
			}
		}

		/// <summary>
		/// Only x is animated. Clamping the elapsed time puts the card exactly on its slot at the
		/// end. If m_TimeToReplace is 0 or less, the card is not moved but still counts as done.
		/// </summary>
		private IEnumerator ReplaceCard(int aIndex)
		{
			float tElapsedTime = 0;
			Vector3 tStartPosition = mLootList[aIndex].mCardReward.transform.localPosition;
			Vector3 tEndPosition = mLootList[aIndex].mSlotPosition;

			while (tElapsedTime < m_TimeToReplace)
			{
				tElapsedTime += Time.deltaTime;
				if (tElapsedTime > m_TimeToReplace) tElapsedTime = m_TimeToReplace;

				float tTime = tElapsedTime / m_TimeToReplace;

				Vector3 tCardPos = mLootList[aIndex].mCardReward.transform.localPosition;
				tCardPos.x = Mathf.Lerp(tStartPosition.x, tEndPosition.x, tTime);
				mLootList[aIndex].mCardReward.transform.localPosition = tCardPos;

				yield return null;
			}

			mNumberOfReplacedCard++;
		}

		/// <summary>
		/// Order matters: cards must exist before slots are computed, and slots before positions
		/// are assigned. A tap on the blocker then goes to OnClosePressed.
		/// </summary>
		private void StateShowCardEnter()
		{
			CreateCards();
			GenerateCardSlot();
			AssignCardPosition();
			UpdateCost();
			mCardVisibilityIndex = 0;

			mCloseEvent = new UnityEngine.Events.UnityEvent();
			mCloseEvent.AddListener(OnClosePressed);

			m_CustomBlocker.ChangeUnityEvent(mCloseEvent);
		}

		/// <summary>
		/// Reveals cards one at a time, left to right, then allows spinning.
		/// </summary>
		private void StateShowCardUpdate()
		{
			if (mCardVisibilityIndex < mLootList.Count)
			{
				if (!mIsInCardFlipAnim)
				{
					StartCoroutine(ShowCard());
				}
			}
			else
			{
				mStateMachine.ChangeState(EState.WaitSpin);
			}
		}

		/// <summary>
		/// Dropped loot is read here, which decides later whether taps and back presses lead to the
		/// rewards or straight to Close.
		/// </summary>
		private void StateShowDefeatEnter()
		{
			m_MasterAnimator.SetBool(DEFEAT_SCREEN, true);

			if (MonoSingleton<Battleground>.Instance.LootSystem != null)
			{
                mDroppedLootList = MonoSingleton<Battleground>.Instance.LootSystem.GetDroppedLoot();
			}
		}

		/// <summary>
		/// The XP stage starts only once the master animator reaches its TokenIdle state.
		/// </summary>
		private void StateShowDefeatUpdate()
		{
			AnimatorStateInfo tStateInfo = m_MasterAnimator.GetCurrentAnimatorStateInfo(0);

			if (tStateInfo.IsName("TokenIdle"))
			{
				mStateMachine.ChangeState(EState.ShowXpProgress);
			}
		}

		/// <summary>
		/// With no level change, the text counts up by the XP gained toward xpAfter. Otherwise it
		/// counts up to the full requirement of the starting level.
		/// </summary>
		private void StateShowXpProgressEnter()
		{
			mElapsedTime = 0;
			m_LevelUpAnimator.SetBool("isVisible", true);
			m_LevelUpAnimator.SetBool("Fill", true);
			m_FillTime = 1.0f / m_FillTime;

			mXpCounter = mPopupConfig.mReward.xpBefore;

			if (mPopupConfig.mReward.levelBefore == mPopupConfig.mReward.levelAfter)
			{
				mXpTarget = mPopupConfig.mReward.xpAfter - mPopupConfig.mReward.xpBefore;
				mXpTargetMax = mPopupConfig.mReward.xpAfter;
			}
			else
			{
				mXpTarget = MonoSingleton<ParameterManager>.Instance.GetXpToReachNextLevel(mPopupConfig.mReward.levelBefore);
				mXpTargetMax = mXpTarget;
			}
			mXpToNextLevel = MonoSingleton<ParameterManager>.Instance.GetXpToReachNextLevel(mPopupConfig.mReward.levelBefore);
		}

		/// <summary>
		/// The fill advances only while the level-up animator is Idle and no level-up popup is
		/// pending. The lerp parameter grows by m_FillTime per second, so one segment takes the
		/// configured seconds.
		/// </summary>
		private void StateShowXpProgressUpdate()
		{
			AnimatorStateInfo tStateInfo = m_LevelUpAnimator.GetCurrentAnimatorStateInfo(0);
			

			if (tStateInfo.IsName("Idle"))
			{
				if (!mIsLevelingUp)
				{
					if (UnityUtils.CompareFloat(mXpCurrentFill, mXpTargetFill) == 0)
					{
						
						m_SkipAnimator.SetBool(SKIP_TEXT_VISIBLE, true);
						m_LevelUpAnimator.SetBool("Fill", false);
						mStateMachine.ChangeState(EState.WaitInput);
					}
					else
					{
						mXpRefillTime += Time.deltaTime * m_FillTime; // calibrate time for animation
						mXpCurrentFill = Mathf.Lerp(mXpStartFill, mXpTargetFill, mXpRefillTime);

                        // Crossing a full bar subtracts one level from the current and target
                        // fills and restarts the lerp from the remainder. Continuing the example:
                        // 1.1 becomes 0.1, and the counter then aims at xpAfter.
                        if (UnityUtils.CompareFloat(mXpCurrentFill, 1f) >= 0)
						{
							MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnLevelUpAnimationDone, IncreaseLevel);
							MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_RankingUp.ToString());
							MonoSingleton<LocalNotification>.Instance.CancelEnergyNotification();
							m_LevelUpAnimator.SetBool("LevelUp", true);
							mIsLevelingUp = true;
							mXpCurrentFill--;
							mXpTargetFill--;
							mXpStartFill = mXpCurrentFill;
							mXpRefillTime = 0;
							mXpCounter = 0.0f;
							mXpTarget = mPopupConfig.mReward.xpAfter;
						}
						else
						{
							// Counts at the same rate as the bar and is capped at mXpTargetMax so
							// the text never overshoots.
							mXpCounter += Time.deltaTime * mXpTarget * m_FillTime;
							if (mXpCounter > mXpTargetMax) mXpCounter = mXpTargetMax;

							m_TextPlayerXp.text = Mathf.RoundToInt(mXpCounter).ToString() + "/" + mXpToNextLevel.ToString();
							m_PlayerXpBar.fillAmount = mXpCurrentFill;
						}
					}
				}
			}
			else
			{
				mElapsedTime += Time.deltaTime;
			}
		}

		private void StateShowRewardEnter()
		{
			m_MasterAnimator.SetBool(DEFEAT_SCREEN, false);
			m_SkipAnimator.SetBool(SKIP_TEXT_VISIBLE, false);
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ResultsPanel.ToString());
		}

		private void StateShowRewardUpdate()
		{
			if (mIsShowCardReady)
			{
				mStateMachine.ChangeState(EState.ShowCard);
			}
		}

		/// <summary>
		/// Pulls the target back by the rebound overshoot added in StateSpinEnter, so the marker
		/// settles on the selected card's centre. A non-positive recover time falls back to one
		/// second.
		/// </summary>
		private void StateSpinEndEnter()
		{
			mElapsedTime = 0;

			if (m_SpinRecoverTime <= 0)
			{
				m_SpinRecoverTime = 1;
			}

			this.mSpinTotalDistance -= this.mUsedCardSize * SPIN_REBOUND;
		}

		/// <summary>
		/// t is computed before the time step and the lerp starts from the current distance, so the
		/// marker eases in. Zoom begins once the recover time has elapsed.
		/// </summary>
		private void StateSpinEndUpdate()
		{
			float t = mElapsedTime / m_SpinRecoverTime;
			if (mElapsedTime < m_SpinRecoverTime)
			{
				mElapsedTime += Time.deltaTime;
			}
			else
			{
				mElapsedTime = m_SpinRecoverTime;
				// force switch to zoom state
				mStateMachine.ChangeState(EState.Zoom);
			}
			mSpinCurrentDistance = Mathf.Lerp(this.mSpinCurrentDistance, this.mSpinTotalDistance, t);
			this.MoveMarker(mSpinCurrentDistance);
		}

		/// <summary>
		/// Example: width 1000, m_SpinTurn 3, selected card x 200, card size 200. The total is 3000
		/// + 500 + 200 + 50 = 3750. Starting at 500 puts the marker at 0, and 3750 puts it at 250,
		/// which SpinEnd pulls back to 200.
		/// </summary>
		private void StateSpinEnter()
		{
			mNbSpin++;
			m_SpinButton.interactable = false;
			m_BtnClose.interactable = false;

			this.ResetMarker();
			// Seeded from the current millisecond, so the pick depends only on that value.
			System.Random tRandomRange = new System.Random(System.DateTime.Now.Millisecond);
			mCardSelectedIndex = tRandomRange.Next(0, this.mLootList.Count);

			float tWidth = ((RectTransform)m_Canvas.transform).rect.width;
			float tCardStartPos = mLootList[mCardSelectedIndex].mSlotPosition.x;
			float tHalfWidth = 0.5f * tWidth;

			this.mSpinTotalDistance = this.m_SpinTurn * tWidth + tHalfWidth + tCardStartPos + this.mUsedCardSize * SPIN_REBOUND;
			this.mSpinCurrentDistance = tHalfWidth;
			this.mSpinVelocity = 0;
			this.mCardIndexUnderMarker = -1;
			AllDisable();

			string tRewardName;
			if (mLootList[mCardSelectedIndex].mCardReward.IsCurrencyReward())
			{
				tRewardName = "Currency";
			}
			else
			{
				tRewardName = mLootList[mCardSelectedIndex].mCardReward.GetCardRewardTemplate().Name;
			}

			// Reports the spin with the card's template name, or "Currency" for currency rewards.
			MonoSingleton<DeltaDNAManager>.Instance.SendRouletteSpinBoughtTransaction(tRewardName, mCost);
		}

		/// <summary>
		/// SmoothDamp aims two cards past the target so the marker is still moving when it crosses
		/// the total distance. That crossing then hands over to SpinEnd.
		/// </summary>
		private void StateSpinUpdate()
		{
			if (mSpinCurrentDistance < mSpinTotalDistance)
			{
				mSpinCurrentDistance = Mathf.SmoothDamp(mSpinCurrentDistance, mSpinTotalDistance + mUsedCardSize * 2.0f, ref mSpinVelocity, m_SpinSpeed);
			}
			else
			{
				mStateMachine.ChangeState(EState.SpinEnd);
			}
			MoveMarker(mSpinCurrentDistance);
		}

		/// <summary>
		/// Shows the skip hint and arms OnMouseDown for a single tap.
		/// </summary>
		private void StateWaitInputEnter()
		{
			m_SkipAnimator.SetBool(SKIP_TEXT_VISIBLE, true);
			mNeedUserInput = true;
		}

		/// <summary>
		/// With no cards left, both the spin and close buttons stay disabled.
		/// </summary>
		private void StateWaitSpinEnter()
		{
			m_SpinButton.interactable = mLootList.Count > 0;
			m_BtnClose.interactable = mLootList.Count > 0;
			ResetMarker();
		}

		/// <summary>
		/// Bringing the card to the front draws it over the others while it grows. A zoom time
		/// under 0.1 falls back to one second.
		/// </summary>
		private void StateZoomEnter()
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_CardZoom.ToString());
			if (m_TimeToZoom < 0.1f) m_TimeToZoom = 1;
			mLootList[mCardSelectedIndex].mCardReward.transform.SetAsLastSibling();
		}

		/// <summary>
		/// Scale and x are both lerped from their current values with a growing t, so the card
		/// reaches the zoom scale and x = 0 when the time is up.
		/// </summary>
		private void StateZoomUpdate()
		{
			Vector3 tScale = mLootList[mCardSelectedIndex].mCardReward.transform.localScale;

			mElapsedTime += Time.deltaTime;
			if (mElapsedTime >= m_TimeToZoom)
			{
				mElapsedTime = m_TimeToZoom;
				mStateMachine.ChangeState(EState.GiveReward);
			}
			float tTime = mElapsedTime / m_TimeToZoom;
			float tScalePercent = Mathf.Lerp(tScale.x, m_ZoomInPercent, tTime);

			Vector3 tCardPos = mLootList[mCardSelectedIndex].mCardReward.transform.localPosition;
			tCardPos.x = Mathf.Lerp(tCardPos.x, 0.0f, tTime);

			tScale.Set(tScalePercent, tScalePercent, tScalePercent);
			mLootList[mCardSelectedIndex].mCardReward.transform.localScale = tScale;
			mLootList[mCardSelectedIndex].mCardReward.transform.localPosition = tCardPos;
		}

		/// <summary>
		/// Clearing the flag lets StateShowXpProgressUpdate resume filling after the level-up popup
		/// closes.
		/// </summary>
		public void OnLevelUpPopupCLosed()
		{
			mIsLevelingUp = false;
		}

		/// <summary>
		/// Each tap is consumed by clearing mNeedUserInput. From GiveReward it fades the card out.
		/// Otherwise it shows the rewards if loot dropped and no tutorial is running, or closes.
		/// </summary>
		public void OnMouseDown()
		{
			if (!mNeedUserInput)
				return;

			if (mStateMachine.GetTopCurrentState() == (int)EState.GiveReward)
			{
				mStateMachine.ChangeState(EState.FadeOut);
			}
			else if (mDroppedLootList != null && mDroppedLootList.Count > 0 && !MonoSingleton<TutorialManager>.Instance.IsInTutorial)
			{
				mStateMachine.ChangeState(EState.ShowReward);
			}
			else
			{
				mStateMachine.ChangeState(EState.Close);
			}

			mNeedUserInput = false;
		}
	}
}
