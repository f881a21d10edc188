/*
 * Drives the pack-opening store screen, which has three reward boxes (arena, trainer and premium).
 * A startup coroutine reads the gacha templates to pick each pack and fill in its cost and
 * description, then places the boxes one frame apart and sets up the tutorial state. Pressing a
 * pack checks the hard-currency balance and opens the reward popup with that pack's box. When the
 * popup's box-closed event comes back, OnReplaceBox puts the box back in place. For the arena pack
 * it restarts the timer, which Update then counts down each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FrimaEngine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using allalor.common.patterns;
using com.garrarel.snowstorm.template;

using com.garrarel.snowstorm.toa.module.gacha.component.data;
using com.garrarel.snowstorm.toa.module.pvp.component.data;

namespace toa
{
	public class ScreenGacha : ToaUIScreen
	{
		/// <summary>
		/// Level at which ValidateArenaPackLockState marks the arena pack as unlocked.
		/// </summary>
		private const int ARENA_GACHA_PACK_UNLOCK_LEVEL = 0;
		[SerializeField] private ButtonIgloo m_BtnTrainerPackBuy;
		[SerializeField] private ButtonIgloo m_BtnTrainerPackFree;

		/// <summary>
		/// Buttons passed to the scene change when leaving for the menu.
		/// </summary>
		[SerializeField] private ButtonIgloo[] m_ButtonList;
		[SerializeField] private Animator m_GachaArenaAnimation;
		[SerializeField] private TutorialBlockerParenting m_GachaTutorialBlocker;

		[SerializeField] private TextMeshProUGUI m_PremiumGachaCost;
		[SerializeField] private TextMeshProUGUI m_PremiumPackDescription;
		[SerializeField] private ButtonIgloo m_PvpGachaButton;
		[SerializeField] private TextMeshProUGUI m_PvpGachaTimer;
		/// <summary>
		/// Index 0 is the arena box, 1 the trainer box and 2 the premium box. OnReplaceBox casts
		/// EGachaPack to an index, so this order must match the enum's integer values.
		/// </summary>
		[SerializeField] private List<SRewardBoxInfo> m_RewardBoxList;
		/// <summary>
		/// Grey tint for packs the player can't use yet, such as the arena and premium boxes during
		/// the gacha tutorial step.
		/// </summary>
		private readonly Color PACK_COLOR_DISABLED = new Color(.5f, .5f, .5f, 1f);
		/// <summary>
		/// The empty string means the localized timer text has not been loaded yet.
		/// UpdateTimerDisplay fills it on first use.
		/// </summary>
		private string mArenaTimerDefaultText = string.Empty;

		[SerializeField] private TextMeshProUGUI m_TrainerGachaCost;
		[SerializeField] private TextMeshProUGUI m_TrainerPackDescription;
		[SerializeField] private GameObject m_TutorialAnchorHand;
		
		/// <summary>
		/// Templates whose names are not in this table go to UpdateFreePack as arena pack
		/// candidates.
		/// </summary>
		private readonly static Dictionary<string, int> TEMPLATE_NAME_TO_IDX_DICT = new Dictionary<string, int>(2) {
			{ TRAINER_GACHA_TEMPLATE_NAME, 0 }, { PREMIUM_GACHA_TEMPLATE_NAME, 1 }
		};
		private const string PREMIUM_GACHA_TEMPLATE_NAME = "Gacha_Premium";
		private const string TRAINER_GACHA_TEMPLATE_NAME = "Gacha_Trainer";

		/// <summary>
		/// Rank requirement of the arena pack chosen so far. It starts at -1 so that a requirement
		/// of 0 can still win.
		/// </summary>
		private int mHighestPvpRank;
		private Gacha mPremiumGacha;
		private Gacha mPvpGacha;
		private Gacha mTrainerGacha;

		public void Awake()
		{
			// Registered in Awake rather than in the startup coroutine, so a box-closed event can
			// be handled before initialization finishes. It is removed in OnDestroy.
			MonoSingleton<EventManager>.Instance.AddListener<EGachaPack>(EGlobalEvent.OnRewardBoxClosed, OnReplaceBox);
		}

		public void OnPremiumGachaPressed()
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
			ResetGachaBoxColor();
			long amount = MonoSingleton<DataManager>.Instance.GetCurrencyAmount(ECurrency.HARD);
			// The premium popup only opens when the balance covers the template's cost. Otherwise
			// the not-enough-currency popup opens instead.
			if (amount >= mPremiumGacha.hardCurrencyCost)
			{
				PopupGachaReward.SGachaInfo aInfo;
				aInfo.mGachaTemplate = mPremiumGacha;
				aInfo.mGachaPack = EGachaPack.PREMIUM;
				aInfo.mRewardBox = m_RewardBoxList[2].m_RewardBox;
				MonoSingleton<SceneManager>.Instance.ShowPopup(EScreen.POPUP_GachaReward, aInfo);
			}
			else
			{
				MonoSingleton<SceneManager>.Instance.ShowPopup(EScreen.POPUP_NotEnoughHC);
			}
		}

		public void OnPvpGachaPressed()
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
			ResetGachaBoxColor();
			PopupGachaReward.SGachaInfo aInfo;
			aInfo.mGachaTemplate = mPvpGacha;
			aInfo.mGachaPack = EGachaPack.ARENA;
			// Unlike the other packs, no currency check is made here. Whether the player may open
			// this pack depends on the button's interactable state, which SetPvpRankGacha and the
			// timer set.
			aInfo.mRewardBox = m_RewardBoxList[0].m_RewardBox;
			MonoSingleton<SceneManager>.Instance.ShowPopup(EScreen.POPUP_GachaReward, aInfo);
		}

		public void OnStoreHardCurrencyPressed()
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
			MonoSingleton<SceneManager>.Instance.ShowPopup(EScreen.POPUP_CurrencyStore, ECurrency.HARD);
		}

		public void OnTrainerGachaPressed(bool aIsFree)
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
			ResetGachaBoxColor();

			// The free path, used during the tutorial, skips the currency check.
			if (aIsFree) {
				PopupGachaReward.SGachaInfo aInfo;
				aInfo.mGachaTemplate = mTrainerGacha;
				aInfo.mGachaPack = EGachaPack.TRAINER;
				aInfo.mRewardBox = m_RewardBoxList[1].m_RewardBox;
				MonoSingleton<SceneManager>.Instance.ShowPopup(EScreen.POPUP_GachaReward, aInfo);
			} else {
				long amount = MonoSingleton<DataManager>.Instance.GetCurrencyAmount(ECurrency.HARD);
				if (amount >= mTrainerGacha.hardCurrencyCost) {
					PopupGachaReward.SGachaInfo aInfo;
					aInfo.mGachaTemplate = mTrainerGacha;
					aInfo.mGachaPack = EGachaPack.TRAINER;
					aInfo.mRewardBox = m_RewardBoxList[1].m_RewardBox;
					MonoSingleton<SceneManager>.Instance.ShowPopup(EScreen.POPUP_GachaReward, aInfo);
				} else {
					MonoSingleton<SceneManager>.Instance.ShowPopup(EScreen.POPUP_NotEnoughHC);
				}
			}

			// Runs after either branch, even when the not-enough-currency popup was shown. It
			// reports the tutorial step and removes the hand pointer and the input blocker.
			if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_GACHA_DRAW)
			{
				MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.packOpened, "None");
				MonoSingleton<TutorialManager>.Instance.HideTapFinger();
				m_GachaTutorialBlocker.DisableTutorial();
			}
		}

		protected override void OnBackPressed()
		{
			// Leaving is blocked while any popup is open, during the tutorial, or while the reward
			// popup is showing.
			if (!MonoSingleton<PopupManager>.Instance.HavePopupOpen() &&
			    !MonoSingleton<TutorialManager>.Instance.IsInTutorial &&
			    !MonoSingleton<SceneManager>.Instance.IsScreenOpened(EScreen.POPUP_GachaReward))
			{
				BackPressed = true;
				MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
				MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.Menu, m_ButtonList, true);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnFreeGachaTimerDone, OnGachaTimerDone);
			MonoSingleton<EventManager>.Instance.RemoveListener<EGachaPack>(EGlobalEvent.OnRewardBoxClosed, OnReplaceBox);
		}

		protected override void Start()
		{
			base.Start();
			StartCoroutine(InitializeScreenGacha());
		}

		private IEnumerator InitializeScreenGacha()
		{
			// Added here rather than in Awake. OnDestroy removes it either way.
			MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnFreeGachaTimerDone, OnGachaTimerDone);

			// Pack Initialization
			InitializeGachaPack();
			// Each yield spreads the setup across frames. Boxes are activated and anchored one
			// frame apart.
			yield return null;

			for (int i = 0; i < m_RewardBoxList.Count; i++)
			{
				yield return null;
				m_RewardBoxList[i].m_RewardBox.gameObject.SetActive(true);
				m_RewardBoxList[i].m_RewardBox.SetAnchorPoint(m_RewardBoxList[i].m_AnchorPoint);
			}

			// In the gacha tutorial step, only the trainer pack looks usable. Its free button
			// replaces the buy button, and a tap finger points at it.
			if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_GACHA_DRAW)
			{
				m_RewardBoxList[0].m_RewardBox.SetColor(PACK_COLOR_DISABLED);
				m_RewardBoxList[2].m_RewardBox.SetColor(PACK_COLOR_DISABLED);
				ActivateTrainerPackBuyButton(false);
				m_GachaTutorialBlocker.EnableTutorial();
				MonoSingleton<TutorialManager>.Instance.PlayTapFinger(m_TutorialAnchorHand, Vector3.one, Vector3.zero, 0f);
				MonoSingleton<SceneManager>.Instance.ShowPopup(EScreen.POPUP_TutorialBattle, ETutorialBubble.GACHA);
			}
			else {
				ActivateTrainerPackBuyButton(true);
			}
			yield return null;
			// A negative remaining time means the arena wait has already run out, so the button is
			// enabled right away.
			if (GachaTimeUtils.GachaTime < 0f)
			{
				OnGachaTimerDone();
			}

			// The transition-completed event is sent one second after setup ends.
			yield return new WaitForSeconds(1f);
			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnTransitionCompleted);
		}

		protected override void Update()
		{
			base.Update();

			// The countdown text is only refreshed while time remains. Once the time runs out, the
			// text is cleared through OnGachaTimerDone.
			if (GachaTimeUtils.GachaTime > 0f)
			{
				UpdateTimerDisplay();
			}
		}

		private void ActivateTrainerPackBuyButton(bool aIsEnable)
		{
			// Exactly one of the two trainer buttons is visible at a time.
			m_BtnTrainerPackBuy.gameObject.SetActive(aIsEnable);
			m_BtnTrainerPackFree.gameObject.SetActive(!aIsEnable);
		}

		private string GetDescriptionFromGacha(string aLocId, Gacha aGacha)
		{
			string _locString = I2.Loc.ScriptLocalization.Get(aLocId);

			// Placeholders are filled only when the text has "{0}". That placeholder becomes the
			// card count, and each nonzero guarantee, in order from legendary to common, fills
			// {1}, {2} and so on. For example, with legendary 0, epic 1, rare 3 and common 0, {1}
			// becomes 1 and {2} becomes 3.
			if (_locString.Contains("{0}"))
			{
				int _cardQuantity = MonoSingleton<DataManager>.Instance.GetGachaCardQuantityFromLootPickId(aGacha.lootPickId);
				List<int> _rarityList = GetRarityListFromGacha(aGacha);
				_locString = _locString.Replace("{0}", _cardQuantity.ToString());
				int _count = 0;
				for (int i = 0; i < _rarityList.Count; i++)
				{
					if (_rarityList[i] > 0)
					{
						_count++;
						string _tag = "{" + _count + "}";
						_locString = _locString.Replace(_tag, _rarityList[i].ToString());
					}
				}
			}

			return _locString;
		}

		private List<int> GetRarityListFromGacha(Gacha aGacha)
		{
			// The order here, legendary, epic, rare, common, decides which placeholder number each
			// rarity gets.
			List<int> result = new List<int>();
			result.Add(aGacha.guaranteeLegendary);
			result.Add(aGacha.guaranteeEpic);
			result.Add(aGacha.guaranteeRare);
			result.Add(aGacha.guaranteeCommon);
			return result;
		}

		private void InitializeGachaPack()
		{
			// The reset lets UpdateFreePack pick the arena pack again from the full template list.
			mHighestPvpRank = -1;
			List<Gacha> _gachaList = Singleton<TemplateManager>.Instance.TemplateCache.GetByType<Gacha>();
			for (int i = 0; i < _gachaList.Count; i++)
			{
				Gacha _gacha = _gachaList[i];
				int _idx;
				// Templates with a null name skip the lookup and are treated as arena pack
				// candidates.
				if (_gacha.Name != null && TEMPLATE_NAME_TO_IDX_DICT.TryGetValue(_gacha.Name, out _idx)) {
					switch (_idx) {
						case 0:UpdateTrainerPack(_gacha); break;
						case 1: UpdatePremiumPack(_gacha); break;
						default: UpdateFreePack(_gacha); break;
					}
				}
				else {
					UpdateFreePack(_gacha);
				}
			}

			// Runs after the loop so that mPvpGacha and the button state match the full template
			// set.
			SetPvpRankGacha();
			m_GachaArenaAnimation.SetTrigger("Normal");
		}

		private void OnGachaTimerDone()
		{
			m_PvpGachaButton.interactable = true;
			m_PvpGachaTimer.text = string.Empty;
		}

		private void OnReplaceBox(EGachaPack aGachaPack)
		{
			// The box comes back to its anchor, visible and at normal scale, after the reward
			// popup closes.
			m_RewardBoxList[(int)aGachaPack].m_RewardBox.SetAnchorPoint(m_RewardBoxList[(int)aGachaPack].m_AnchorPoint);
			m_RewardBoxList[(int)aGachaPack].m_RewardBox.Show();
			m_RewardBoxList[(int)aGachaPack].m_RewardBox.ResetScale();
			// Opening the arena pack restarts its wait. Closing the trainer box switches from the
			// free button to the buy button.
			if (aGachaPack == EGachaPack.ARENA)
			{
				GachaTimeUtils.StartGachaTimer();
				SetPvpRankGacha();
			}
			else if (aGachaPack == EGachaPack.TRAINER) {
				ActivateTrainerPackBuyButton(true);
			}
		}

		private void ResetGachaBoxColor()
		{
			m_RewardBoxList[1].m_RewardBox.SetColor(Color.white);
			m_RewardBoxList[2].m_RewardBox.SetColor(Color.white);
			// The arena box stays grey while the pack is locked.
			if (UserSavedInfo.mCurrent.ArenaPackUnlocked)
			{
				m_RewardBoxList[0].m_RewardBox.SetColor(Color.white);
			}
		}

		private void SetPvpRankGacha()
		{
			DPvpStats _pvpStats = MonoSingleton<DataManager>.Instance.GetPVPStats();

			// The last-opening value is divided by 1000, and the wait in minutes is multiplied by
			// 60. For example, a last opening of 1,000,000,000 plus a 240-minute wait gives
			// 1,000,000 + 14,400 = 1,014,400. The button becomes available once ServerTime passes
			// that value.
			long _lastTimeGachaOpened = _pvpStats.pvpGachaLastOpening / 1000;
			long _timeGachaShouldBeAvailableAt = _lastTimeGachaOpened + MonoSingleton<ParameterManager>.Instance.GetPvpGachaOpeningMinutesTimer() * 60;
			if (_timeGachaShouldBeAvailableAt < GachaTimeUtils.ServerTime)
			{
				m_PvpGachaButton.interactable = true;
				m_PvpGachaTimer.text = string.Empty;
			}
			else {
				// The timer text is left as it is here. Update keeps rewriting it while GachaTime
				// is positive.
				m_PvpGachaButton.interactable = false;
			}
		}

		private void UpdateFreePack(Gacha aGacha)
		{
			DPvpStats _pvpStats = MonoSingleton<DataManager>.Instance.GetPVPStats();
			// Picks the template with the highest rank requirement that the player's rank meets.
			// With rank 3 and requirements 0, 2 and 5, the template needing 2 is picked. Negative
			// requirements are ignored. On a tie, the first template found stays, because the
			// comparison is strict.
			if (aGacha.rankRequirement >= 0 && aGacha.rankRequirement <= _pvpStats.rank && aGacha.rankRequirement > mHighestPvpRank)
			{
				mPvpGacha = aGacha;
				mHighestPvpRank = aGacha.rankRequirement;
			}
		}

		private void UpdatePremiumPack(Gacha aGacha)
		{
			mPremiumGacha = aGacha;
			LocUtils.FormatDigitSeparation(m_PremiumGachaCost, mPremiumGacha.hardCurrencyCost);
			m_PremiumPackDescription.text = GetDescriptionFromGacha("UI/SCREEN/SCREEN_Gacha_Premium_Desc", aGacha);
		}

		private void UpdateTimerDisplay()
		{
			if (mArenaTimerDefaultText == string.Empty)
			{
				mArenaTimerDefaultText = I2.Loc.ScriptLocalization.Get("UI/SCREEN/SCREEN_Gacha_ArenaTimer");
			}

			float _timeRemaining = GachaTimeUtils.GachaTime;

			// For 3725 seconds remaining: hours = 1, the remainder is 125, seconds = 125 % 60 = 5,
			// and minutes = floor(125 / 60) = 2, so the text shows "1h 2m".
			var _gTHours = Mathf.Floor(_timeRemaining / 3600);
			var _gTMinutes = Mathf.Floor(_timeRemaining % 3600);
			var _gTSeconds = Mathf.Floor(_gTMinutes % 60);
			_gTMinutes = Mathf.Floor(_gTMinutes / 60);

			// Only the two largest units are shown: hours and minutes, or minutes and seconds. The
			// smaller unit is dropped when it is zero.
			if (_gTHours > 0) {
				if (_gTMinutes > 0)
					m_PvpGachaTimer.text = mArenaTimerDefaultText.Replace("{0}", string.Format("{0}h {1}m", _gTHours.ToString("0"), _gTMinutes.ToString("0")));
				else
					m_PvpGachaTimer.text = mArenaTimerDefaultText.Replace("{0}", string.Format("{0}h", _gTHours.ToString("0")));
			} else if (_gTMinutes > 0)
				m_PvpGachaTimer.text = mArenaTimerDefaultText.Replace("{0}", string.Format("{0}m {1}s", _gTMinutes.ToString("0"), _gTSeconds.ToString("0")));
			else
				m_PvpGachaTimer.text = mArenaTimerDefaultText.Replace("{0}", string.Format("{0}s", _gTSeconds.ToString("0")));
		}

		private void UpdateTrainerPack(Gacha aGacha)
		{
			mTrainerGacha = aGacha;
			LocUtils.FormatDigitSeparation(m_TrainerGachaCost, mTrainerGacha.hardCurrencyCost);
			m_TrainerPackDescription.text = GetDescriptionFromGacha("UI/SCREEN/SCREEN_Gacha_Trainer_Desc", aGacha);
		}

		private void ValidateArenaPackLockState()
		{
			if (UserSavedInfo.mCurrent.ArenaPackUnlocked)
			{
				if (m_GachaArenaAnimation)
				{
					m_GachaArenaAnimation.SetTrigger("Normal");
				}
			}
			else if (MonoSingleton<DataManager>.Instance.GetPlayerLevel().Level >= ARENA_GACHA_PACK_UNLOCK_LEVEL)
			{
				if (m_GachaArenaAnimation)
				{
					m_GachaArenaAnimation.SetTrigger("Normal");
				}

				m_PvpGachaButton.interactable = true;
				// The unlock is saved, so later visits take the first branch.
				UserSavedInfo.mCurrent.ArenaPackUnlocked = true;
				UserSavedInfo.Save();
			}
			else
			{
				if (m_GachaArenaAnimation)
				{
					m_GachaArenaAnimation.SetTrigger("Locked");
					m_RewardBoxList[0].m_RewardBox.SetColor(PACK_COLOR_DISABLED);
				}

				m_PvpGachaButton.interactable = false;
			}
		}

		/// <summary>
		/// Pairs each reward box with the anchor that OnReplaceBox and the startup coroutine move
		/// it back to.
		/// </summary>
		[Serializable]
		private struct SRewardBoxInfo
		{
			public RectTransform m_AnchorPoint;
			public GachaRewardBox m_RewardBox;
		}
	}
}
