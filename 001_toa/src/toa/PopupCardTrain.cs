/*
 * Shows a popup where the player spends soft currency to raise a card's level. It displays the
 * stat gain the next level would bring, or an explanatory text when no gain is shown. OnStart
 * computes the price, fills the panels and creates the upgrade animation; the train button stays
 * disabled until the animation's Init callback enables it. A purchase plays the animation, whose
 * "fe_update" frame event refreshes stats, card visuals and price and marks the popup dirty, so
 * OnDestroy can broadcast OnCardTrained. During the STEP_UPGRADE_TRAIN tutorial step the popup
 * shows a guide bubble, blocks other input, advances the tutorial when the animation ends and
 * closes itself.
 */
using UnityEngine;
using System.Collections;
using FrimaEngine;

using com.garrarel.snowstorm.toa.module.card.component.data;
using System.Collections.Generic;
using I2.Loc;
using System;
using TMPro;

namespace toa
{
    public class PopupCardTrain : PopupBaseCardManage
    {
        /// <summary>
        /// Seconds to wait after the upgrade animation finishes in the tutorial before the popup
        /// hides itself.
        /// </summary>
        private readonly float TUTORIAL_AUTO_CLOSE_DELAY = 1.0f;

        [SerializeField]
        private GameObject m_AnimCardDisplay;
        [SerializeField]
        private TextMeshProUGUI m_CreatureAttackText;
        [SerializeField]
        private TextMeshProUGUI m_CreatureHealthText;
        [SerializeField]
        private UMCAnimation m_FxCardUpgrade;
        [SerializeField]
        private TextMeshProUGUI m_InstructionText;
        [SerializeField]
        private TextMeshProUGUI m_SpellInfoText;
        [SerializeField]
        private GameObject m_StatPanelCreature;
        [SerializeField]
        private GameObject m_StatPanelSpell;
        [SerializeField]
        private GameObject m_TrainButton;
        [SerializeField]
        private GameObject m_TrainPanelNoStat;
        [SerializeField]
        private GameObject m_TrainPanelStat;

        [SerializeField]
        private TutorialBlockerParenting m_TutorialTrainButtonBlocker;

        /// <summary>
        /// Set by Init once the upgrade animation exists; until then Update does not read bone
        /// transforms from it.
        /// </summary>
        private bool mFxReady;

        /// <summary>
        /// Becomes true once a level-up has reached the display; OnStart resets it, and OnDestroy
        /// dispatches OnCardTrained only when it is set.
        /// </summary>
        private bool mIsDirty;

        /// <summary>
        /// Price of the next level cached by RefreshPrice; it is 0 when there is no card or no
        /// matching cost entry.
        /// </summary>
        private int mUpgradeCost;

        /// <summary>
        /// Keeps the closing coroutine from starting twice and makes OnBtnTrain ignore taps once
        /// closing has begun.
        /// </summary>
        private bool mIsClosing = false;

        public override void Awake()
        {
            base.Awake();

            mIsDirty = false;
        }

        /// <summary>
        /// Back is ignored while any tutorial runs, so a guided step can't be left this way; the
        /// 0.25 second delay goes through the same coroutine as the tutorial auto-close.
        /// </summary>
        public void OnBackButtonPress()
        {
            if (!MonoSingleton<TutorialManager>.Instance.IsInTutorial && !mIsClosing)
                StartCoroutine(CoRoutinePopupClosing(0.25f));
        }

        /// <summary>
        /// mIsClosing is set before the wait so that input arriving during the delay is already
        /// ignored.
        /// </summary>
        private IEnumerator CoRoutinePopupClosing(float aDelay)
        {
            mIsClosing = true;

            yield return new WaitForSeconds(aDelay);

            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_CardTrain);
        }

        /// <summary>
        /// Pays at once when soft currency covers mUpgradeCost; otherwise it opens the not-enough
        /// popup with the shortfall and BuyUpgrade as its callback, e.g. cost 500 and balance 320
        /// gives 180. In the train tutorial step the blocker and bubble are removed in either case.
        /// </summary>
        public void OnBtnTrain()
        {
            MonoSingleton<AudioManager>.Instance.
                PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0.0f, 0.0f);
            if (!mIsClosing)
            {
                if (CardInfo.mCCard != null)
                {
                    long currencyAmount = MonoSingleton<DataManager>.Instance
                        .GetCurrencyAmount(ECurrency.SOFT);
                    if (currencyAmount >= (long)this.mUpgradeCost)
                        this.BuyUpgrade();
                    else
                        MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(
                            EScreen.POPUP_NotEnoughSC, new PopupNotEnoughSC.SPopupConfig()
                            {
                                mSoftCurrency = this.mUpgradeCost - (int)currencyAmount,
                                mCallback = new Action(this.BuyUpgrade)
                            }, true);
                }

                if (MonoSingleton<TutorialManager>.Instance.Step
                    == TutorialManager.ETutorialStep.STEP_UPGRADE_TRAIN)
                {
                    m_TutorialTrainButtonBlocker.DisableTutorial();
                    MonoSingleton<SceneManager>.Instance
                        .HideScreen(EScreen.POPUP_TutorialBattle);
                }
            }
        }

        /// <summary>
        /// Listeners hear about the new level only if an upgrade reached the display while this
        /// popup was open.
        /// </summary>
        protected override void OnDestroy()
        {
            if (CardInfo.mCCard != null
                && this.mIsDirty)
                MonoSingleton<EventManager>.Instance.Dispatch(
                    EGlobalEvent.OnCardTrained, CardInfo.mCCard);
            base.OnDestroy();
        }

        /// <summary>
        /// mIsDirty is cleared after the refresh calls, and the button stays disabled until the
        /// animation is created and Init runs.
        /// </summary>
        protected override void OnStart()
        {
            RefreshPrice();
            RefreshStatPanel();
            mIsDirty = false;

            EnableButton(false);
            m_FxCardUpgrade.Create(m_FxCardUpgrade.GetComponent<RuntimeMovieClip>(),
                new MovieClipSkeleton.EventHandler(Init));
        }

        /// <summary>
        /// In the train tutorial step, shows the guide bubble, points a tap finger at the train
        /// button and enables the blocker that OnBtnTrain later disables.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_UPGRADE_TRAIN)
            {
                MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_TutorialBattle,
                    ETutorialBubble.UPGRADE_TRAIN_CARD, true);
                MonoSingleton<TutorialManager>.Instance.PlayTapFinger(m_TrainButton, Vector3.one, Vector3.zero, 0);

                m_TutorialTrainButtonBlocker.EnableTutorial();
            }
        }

        /// <summary>
        /// While the upgrade animation plays, the card display follows the "card" bone's position
        /// and scale; OnFxCompleted puts it back at its local origin.
        /// </summary>
        protected override void Update()
        {
            if (mFxReady && m_FxCardUpgrade.IsPlaying)
            {
                BoneTransform3D cBoneTransform = m_FxCardUpgrade.GetBoneTransform("card");
                m_AnimCardDisplay.transform.position = cBoneTransform.m_Position;
                m_AnimCardDisplay.transform.localScale = cBoneTransform.m_Scale;
            }
        }

        /// <summary>
        /// Saves the new level and cost first, then disables the button until OnFxCompleted. Panels
        /// are refreshed later by the animation's frame event, not here. In the train tutorial step
        /// the saved step becomes STEP_GACHA.
        /// </summary>
        private void BuyUpgrade()
        {
            MonoSingleton<AudioManager>.Instance.
                PlaySound(ESfx.SFX_CardLevelUp.ToString(), 1f, 0.0f, 0.0f);
            MonoSingleton<DataManager>.Instance.UpdateCardLevel(CardInfo.mCCard,
                this.mUpgradeCost);
            MonoSingleton<DeltaDNAManager>.Instance.SendCardUpgradeTransaction(
                CardInfo.mCardTemplate.Name, this.mUpgradeCost);
            this.EnableButton(false);
            this.m_FxCardUpgrade.PlayFromStart("in");

            if (MonoSingleton<TutorialManager>.Instance.IsInTutorial
                && MonoSingleton<TutorialManager>.Instance.Step
                == TutorialManager.ETutorialStep.STEP_UPGRADE_TRAIN)
            {
                MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(
                    EAnalyticTutorialStep.upgradeUpgradeCard, "None");
                MonoSingleton<DataManager>.Instance.SaveStep((int)TutorialManager.ETutorialStep.STEP_GACHA);
            }
        }

        /// <summary>
        /// Quadratic in level: statA*L*L + statB*L + statC. For example, statA 0.5, statB 2 and
        /// statC 10 at level 3 give 4.5 + 6 + 10 = 20.5.
        /// </summary>
        private float GetSpellValue(SpellTemplate aSpellTemplate, int aLevel)
        {
            return aSpellTemplate.statA * aLevel * aLevel +
                aSpellTemplate.statB * aLevel + aSpellTemplate.statC;
        }

        /// <summary>
        /// Sorts the rarity's cost list ascending and indexes it by level minus one, so a level 2
        /// card with costs [300, 100, 200] pays 200. A level below 1 or past the list's end, or no
        /// card, gives 0.
        /// </summary>
        private int GetUpgradeCost()
        {
            if (CardInfo.mCCard != null)
            {
                List<int> intList =
                    MonoSingleton<DataManager>.Instance.GetCardRarity(CardInfo.mCardTemplate.rarity).upgradeCost;
                intList.Sort();
                if (CardInfo.mCCard.Level - 1 < intList.Count && CardInfo.mCCard.Level >= 1)
                    return intList[CardInfo.mCCard.Level - 1];
            }
            return 0;
        }

        /// <summary>
        /// Animation creation callback: enables the train button and hooks the completion and frame
        /// handlers before marking the animation ready for Update.
        /// </summary>
        private void Init(MovieClipSkeleton aSender)
        {
            EnableButton(true);
            m_FxCardUpgrade.AddCompletedEventHandler(new MovieClipSkeleton.EventHandler(OnFxCompleted));
            m_FxCardUpgrade.AddFrameEventHandler(new MovieClipSkeleton.FrameEventHandler(OnFxFrameEvent));
            mFxReady = true;
        }

        /// <summary>
        /// Re-enables the button and resets the card display that Update moved. In the train
        /// tutorial step, dispatches the tutorial event, advances the step and schedules the
        /// auto-close unless closing has already begun.
        /// </summary>
        private void OnFxCompleted(MovieClipSkeleton aSender)
        {
            EnableButton(true);

            m_AnimCardDisplay.transform.localPosition = Vector3.zero;

            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_UPGRADE_TRAIN)
            {
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCardTrainedTutorial);
                MonoSingleton<TutorialManager>.Instance.NextStep();

                if (!mIsClosing)
                    StartCoroutine(CoRoutinePopupClosing(TUTORIAL_AUTO_CLOSE_DELAY));
            }
        }

        /// <summary>
        /// Only the "fe_update" frame triggers the refresh, so panels, card visuals and price
        /// change partway through the animation; this is also the only place mIsDirty is set.
        /// </summary>
        private void OnFxFrameEvent(MovieClipSkeleton aSender, string aEventName)
        {
            if (aEventName.Equals("fe_update"))
            {
                RefreshStatPanel();
                UpdateCardVisual();
                UpdateCardLevel();
                RefreshPrice();
                mIsDirty = true;
            }
        }

        /// <summary>
        /// SetAmountText is given empty strings for its two text arguments.
        /// </summary>
        private void RefreshPrice()
        {
            mUpgradeCost = GetUpgradeCost();
            SetAmountText(mUpgradeCost, string.Empty, string.Empty);
        }

        /// <summary>
        /// The text is only filled when the localized string has a {0} placeholder. The gain is the
        /// value at the next level minus the value at the current one. For INTEGER stat types, both
        /// values and the gain are rounded to the template's decimals; for other types the gain is
        /// shown times 100, e.g. 0.126 becomes "13".
        /// </summary>
        private void RefreshSpellText()
        {
            SpellTemplate cSpellTemplate =
                MonoSingleton<DataManager>.Instance.GetSpellTemplate(CardInfo.mCardTemplate.targetTemplateId);
            string localizedText = ScriptLocalization.Get(cSpellTemplate.upgradeLocId);

            if (localizedText.Contains("{0}"))
            {
                float spellValue1 = GetSpellValue(cSpellTemplate, CardInfo.mCCard.Level);
                float spellValue2 = GetSpellValue(cSpellTemplate, CardInfo.mCCard.Level + 1);
                if (cSpellTemplate.statType == (int)EStatType.INTEGER)
                {
                    spellValue1 = (float)Math.Round(spellValue1, cSpellTemplate.round);
                    spellValue2 = (float)Math.Round(spellValue2, cSpellTemplate.round);
                }
                float gain = spellValue2 - spellValue1;
                string gainText = (!(cSpellTemplate.statType == (int)EStatType.INTEGER) ? Mathf.Round(100f * gain).ToString()
                    : ((float)Math.Round(gain, cSpellTemplate.round)).ToString());
                m_SpellInfoText.text = string.Format(localizedText, gainText);
            }
        }

        /// <summary>
        /// The stat panel appears only for an existing card that is below both level caps, is not a
        /// starter card and is not in flavor-text mode; every other case falls to
        /// ShowInstructionPanel. Unknown card types keep the stat panel but hide both of its
        /// sub-panels.
        /// </summary>
        private void RefreshStatPanel()
        {
            if (CardInfo.mCCard != null && !IsCardPlayerLevelMaxed() && !IsCardLevelMaxed()
                && !IsCardStarter() && !CardInfo.mIsShowOnlyFlavorText)
            {
                m_TrainPanelNoStat.SetActive(false);
                m_TrainPanelStat.SetActive(true);
                switch ((ECardType)CardInfo.mCardTemplate.cardType)
                {
                    case ECardType.Creature:
                        this.ShowCreatureStatPanel();
                        break;
                    case ECardType.Spell:
                        this.ShowSpellStatPanel();
                        break;
                    default:
                        this.m_StatPanelCreature.SetActive(false);
                        this.m_StatPanelSpell.SetActive(false);
                        break;
                }
                return;
            }
            ShowInstructionPanel();
        }

        /// <summary>
        /// Shows the difference in base attack and health between the current and the next level,
        /// truncated to int and prefixed with "+"; e.g. attack 12.7 to 15.2 shows "+2". At max
        /// level both gains stay 0.
        /// </summary>
        private void ShowCreatureStatPanel()
        {
            m_StatPanelCreature.SetActive(true);
            m_StatPanelSpell.SetActive(false);
            ActorTemplate cActorTemplate = MonoSingleton<DataManager>
                .Instance.GetActorTemplate(CardInfo.mCardTemplate.targetTemplateId);
            float attackGain = 0.0f;
            float healthGain = 0.0f;
            float outAttack;
            float outHealth;
            Actor.GetBasedStats(this.CardInfo.mCCard.Level, cActorTemplate,
                out outAttack, out outHealth);
            if (!IsCardLevelMaxed())
            {
                float cAttack = 0.0f;
                float cHealth = 0.0f;
                Actor.GetBasedStats(this.CardInfo.mCCard.Level + 1,
                    cActorTemplate, out cAttack, out cHealth);
                attackGain = cAttack - outAttack;
                healthGain = cHealth - outHealth;
            }
            m_CreatureAttackText.text = "+" + ((int)attackGain).ToString();
            m_CreatureHealthText.text = "+" + ((int)healthGain).ToString();
        }

        /// <summary>
        /// Picks the message in priority order: flavor text, starter card, card max level, player
        /// level cap, and lore text in any remaining case.
        /// </summary>
        private void ShowInstructionPanel()
        {
            m_TrainPanelNoStat.SetActive(true);
            m_TrainPanelStat.SetActive(false);

            if (CardInfo.mIsShowOnlyFlavorText)
            {
                m_InstructionText.text = ScriptLocalization.Get(CardInfo.mCardTemplate.loreLocId);
            } else if (IsCardStarter()) { 
                m_InstructionText.text = ScriptLocalization.Get("UI/POPUP/POPUP_CardTrain_StarterCard");
            } else if (IsCardLevelMaxed()) { 
                m_InstructionText.text = ScriptLocalization.Get("UI/POPUP/POPUP_CardTrain_MaxLevelReached");
            } else if (IsCardPlayerLevelMaxed()) { 
                m_InstructionText.text = ScriptLocalization.Get("UI/POPUP/POPUP_CardTrain_PlayerLevelCap");
            } else { 
                m_InstructionText.text = ScriptLocalization.Get(CardInfo.mCardTemplate.loreLocId);
            }
        }

        /// <summary>
        /// Shows only the spell panel and fills its gain text from the current and next level.
        /// </summary>
        private void ShowSpellStatPanel()
        {
            m_StatPanelCreature.SetActive(false);
            m_StatPanelSpell.SetActive(true);
            RefreshSpellText();
        }
    }
}
