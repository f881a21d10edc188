/*
 * Runs the pack-opening popup: it moves a reward box into place, requests the gacha through
 * GachaModule, then reveals rewards one at a time as the player taps. The GachaRewardBox's events
 * drive the flow. Start subscribes OnMoveToOpenCompleted, which makes the request;
 * OnGachaRewardReceived builds the reward sequence, spawns the card, currency card and fx objects,
 * and marks the box ready. Each tap in OnPressRewardBox advances the sequence and opens the box,
 * and then OnShowFx, OnShowCard, OnUpdateCardPosition and OnHideCard follow as box events. When
 * the sequence runs out the box closes and OnClose hides the popup. InitInfos must run before
 * Start, which reads mGachaConfig.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.toa.module.card.component;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.gacha;
using com.garrarel.snowstorm.toa.module.gacha.component.data;
using com.garrarel.snowstorm.toa.module.pvp.messaging;
using allalor.common.patterns;
using frima = allalor;
using FrimaEngine;
using UnityEngine;

namespace toa
{
    public class PopupGachaReward : UIScreen
    {
        /// <summary>
        /// One entry per pack, indexed by (int)EGachaPack, giving where the box sits and the
        /// animator it moves with.
        /// </summary>
        [System.Serializable]
        public struct SAnchorList
        {
            public RectTransform m_Anchor;
            public Animator m_Anim;
        }

        /// <summary>
        /// Boxed and passed in through InitInfos; it holds the pack kind, its template and the box
        /// object the popup drives.
        /// </summary>
        public struct SGachaInfo
        {
            public EGachaPack mGachaPack;

            public Gacha mGachaTemplate;

            public GachaRewardBox mRewardBox;
        }

        [SerializeField]
        private RectTransform m_AnchorCenter;

        [SerializeField]
        private List<SAnchorList> m_BoxAnchorList;


        private CardDisplayData mCardData;

        private CurrencyCard mCurrencyCard;

        private SGachaInfo mGachaConfig;

        private GachaFx mGachaFx;

        private GachaReward mGachaReward;

        /// <summary>
        /// Owned cards keyed by template id, filled once the reward arrives. OnShowCard reads each
        /// revealed card's level from it.
        /// </summary>
        private Dictionary<string, CCard> mCardsOwned;

        public void Awake()
        {
        }

        public override void InitInfos(object aInfos)
        {
            // An unboxing cast: any other type throws InvalidCastException, and null throws
            // NullReferenceException.
            this.mGachaConfig = (SGachaInfo)aInfos;
        }

        public void OnClose()
        {
            // Unsubscribes first so the box no longer calls into this popup once it is hidden.
            this.mGachaConfig.mRewardBox.OnClose -= new GachaRewardBox.RewardBoxDelegate(this.OnClose);
            // OnShowFx moved the fx under the box, so it is parented back to the center anchor
            // before being turned off.
            this.mGachaFx.gameObject.transform.SetParent(this.m_AnchorCenter.transform);
            this.mGachaFx.gameObject.SetActive(false);
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnRewardBoxClosed, new object[]
            {
                mGachaConfig.mGachaPack
            });
            MonoSingleton<FrimaEngine.AudioManager>.Instance.PlayMusic(ESounds.MUSIC_MainMenu.ToString(), 1f, 0f, 0f);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_GachaReward);
        }

        public void OnHideCard()
        {
            // These two handlers are added again in OnShowCard for every reveal, so removing them
            // here keeps one subscription per card.
            this.mGachaConfig.mRewardBox.OnHideCard -= new GachaRewardBox.RewardBoxDelegate(this.OnHideCard);
            this.mGachaConfig.mRewardBox.OnUpdateCard -= new GachaRewardBox.RewardBoxUpdateDelegate(this.OnUpdateCardPosition);
            this.mGachaFx.PlayEndFx();
            this.mCardData.gameObject.SetActive(false);
            this.mCurrencyCard.gameObject.SetActive(false);
        }

        public void OnPressRewardBox()
        {
            // Taps are ignored until the box reports IsReady; OnGachaRewardReceived calls
            // ReadyToOpen.
            if (this.mGachaConfig.mRewardBox.IsReady)
            {
                // When there is no reward sequence or it has no more items, the tap closes the box
                // instead.
                if (this.mGachaReward != null && this.mGachaReward.MoveNext())
                {
                    SReward current = this.mGachaReward.GetCurrent();
                    switch (current.mType)
                    {
                        case ERewardType.CARD:
                        {
                            // The card's rarity name picks how the box opens; currency rewards
                            // always open as "common".
                            string rarity = this.mGachaReward.GetCurrent().mCard.rarity;
                            CardRarity cardRarity = MonoSingleton<DataManager>.Instance.GetCardRarity(rarity);
                            this.mGachaConfig.mRewardBox.Open(cardRarity.Name);
                            break;
                        }
                        case ERewardType.CURRENCY_SOFT:
                        case ERewardType.CURRENCY_HARD:
                            this.mGachaConfig.mRewardBox.Open("common");
                            break;
                    }
                    // Added on every reveal; OnShowCard and OnShowFx each remove themselves when
                    // they run.
                    this.mGachaConfig.mRewardBox.OnShowCard += new GachaRewardBox.RewardBoxDelegate(this.OnShowCard);
                    this.mGachaConfig.mRewardBox.OnShowFx += new GachaRewardBox.RewardBoxFxDelegate(this.OnShowFx);
                }
                else
                {
                    this.mGachaConfig.mRewardBox.Close();
                    this.mGachaConfig.mRewardBox.OnClose += new GachaRewardBox.RewardBoxDelegate(this.OnClose);
                    // In the tutorial, closing the last pack finishes it: analytics for the pack,
                    // next step, save STEP_DONE, then analytics for tutorial completion.
                    if (MonoSingleton<TutorialManager>.Instance.IsInTutorial)
                    {
                        MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.packCompleted, "None");
                        MonoSingleton<TutorialManager>.Instance.NextStep();
                        MonoSingleton<DataManager>.Instance.SaveStep((int)TutorialManager.ETutorialStep.STEP_DONE);
                        MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.tutorialCompleted, "None");
                    }
                }
            }
        }

        public void OnShowCard()
        {
            this.mGachaConfig.mRewardBox.OnShowCard -= new GachaRewardBox.RewardBoxDelegate(this.OnShowCard);
            this.mGachaConfig.mRewardBox.OnUpdateCard += new GachaRewardBox.RewardBoxUpdateDelegate(this.OnUpdateCardPosition);
            this.mGachaConfig.mRewardBox.OnHideCard += new GachaRewardBox.RewardBoxDelegate(this.OnHideCard);
            SReward current = this.mGachaReward.GetCurrent();
            switch (current.mType)
            {
                case ERewardType.CARD:
                    List<string> cardTemplateListSeen = MonoSingleton<DataManager>.Instance.GetCardTemplateListSeen();
                    // Looks up the owned level by card id, which throws if the card is missing
                    // from mCardsOwned. The fourth argument is true when the template id is not in
                    // the seen list.
                    this.mCardData.InitializeDisplay(current.mCard, false, this.mCardsOwned[current.mCard.Id].Level, !cardTemplateListSeen.Contains(current.mCard.Id), false);
                    this.mCardData.gameObject.SetActive(true);
                    this.mCardData.EnableShadow(false);
                    break;

                case ERewardType.CURRENCY_SOFT:
                    // The second argument is false for soft currency and true for hard currency.
                    this.mCurrencyCard.Initialize(current.mCurrencyQuantity.ToString(), false);
                    this.mCurrencyCard.gameObject.SetActive(true);
                    this.mCurrencyCard.EnableShadow(false);
                    break;

                case ERewardType.CURRENCY_HARD:
                    this.mCurrencyCard.Initialize(current.mCurrencyQuantity.ToString(), true);
                    this.mCurrencyCard.gameObject.SetActive(true);
                    this.mCurrencyCard.EnableShadow(false);
                    break;
            }
        }

        /// <summary>
        /// Common plays one sound; rare, epic and legendary each play two. Any other rarity plays
        /// nothing.
        /// </summary>
        private void PlaySfx(ERarity aRarity)
        {
            switch (aRarity)
            {
                case ERarity.COMMON:
                    MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_Gacha_CardOut_Common.ToString(), 1f, 0f, 0f);
                    break;

                case ERarity.RARE:
                    MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_Gacha_Card_Rare.ToString(), 1f, 0f, 0f);
                    MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_Gacha_CardOut_Rare.ToString(), 1f, 0f, 0f);
                    break;

                case ERarity.EPIC:
                    MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_Gacha_Card_Epic.ToString(), 1f, 0f, 0f);
                    MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_Gacha_CardOut_Epic.ToString(), 1f, 0f, 0f);
                    break;

                case ERarity.LEGENDARY:
                    MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_Gacha_Card_Legendary.ToString(), 1f, 0f, 0f);
                    MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_Gacha_CardOut_Legendary.ToString(), 1f, 0f, 0f);
                    break;
            }
        }

        public void OnShowFx(ERarity aRarity, bool aFirstTime)
        {
            this.mGachaConfig.mRewardBox.OnShowFx -= new GachaRewardBox.RewardBoxFxDelegate(this.OnShowFx);
            // Puts the fx under the box at unit scale and a local z of -10 so it follows the box
            // while playing.
            this.mGachaFx.gameObject.transform.SetParent(this.mGachaConfig.mRewardBox.transform);
            this.mGachaFx.transform.localScale = Vector3.one;
            this.mGachaFx.transform.localPosition = new Vector3(0f, 0f, -10f);
            this.mGachaFx.PlayStartFx(aRarity, aFirstTime);
            this.PlaySfx(aRarity);
        }

        public void OnUpdateCardPosition(Vector3 aPosition)
        {
            // Adds the offset before placing the display. The card is checked first, so only one
            // of the two active displays ever moves.
            aPosition.y += 0.983f;
            if (this.mCardData.gameObject.activeSelf)
            {
                this.mCardData.transform.position = aPosition;
            }
            else if (this.mCurrencyCard.gameObject.activeSelf)
            {
                this.mCurrencyCard.transform.position = aPosition;
            }
        }

        public void Start()
        {
            // The pack value indexes m_BoxAnchorList, so the list order must follow EGachaPack; an
            // index past the end throws.
            this.mGachaConfig.mRewardBox.SetAnchorPoint(this.m_BoxAnchorList[(int)this.mGachaConfig.mGachaPack].m_Anchor);
            this.mGachaConfig.mRewardBox.ResetScale();
            this.mGachaConfig.mRewardBox.MoveToOpen(this.m_BoxAnchorList[(int)this.mGachaConfig.mGachaPack].m_Anim);
            // The request to the server waits until the box has finished moving into place.
            this.mGachaConfig.mRewardBox.OnMoveToOpenCompleted += new GachaRewardBox.RewardBoxDelegate(this.OnMoveToOpenCompleted);
            MonoSingleton<FrimaEngine.AudioManager>.Instance.PlayMusic(ESounds.MUSIC_Gacha.ToString(), 1f, 0f, 0f);
        }

        
        private void OnGachaRewardReceived(GameReward aReward)
        {
            // A reply with a null or empty card list does nothing, so the box is never marked
            // ready here.
            if (aReward.cardListCreated != null && aReward.cardListCreated.Count > 0)
            {
                mGachaReward = new GachaReward(aReward);
                mGachaReward.Randomize();

                GameObject lCardPrefab = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.Card));
                GameObject lCardObject = Object.Instantiate(lCardPrefab);

                mCardData = lCardObject.GetComponent<CardDisplayData>();
                mCardData.transform.SetParent(base.gameObject.transform);
                // The card and currency displays get different fixed scales and stay hidden until
                // OnShowCard.
                mCardData.transform.localScale = new Vector3(0.37f, 0.37f, 0.37f);
                mCardData.gameObject.SetActive(false);
                GameObject lCurrencyCardPrefab = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.CurrencyCard));
                GameObject lCurrencyCardObject = Object.Instantiate(lCurrencyCardPrefab);

                mCurrencyCard = lCurrencyCardObject.GetComponent<CurrencyCard>();
                mCurrencyCard.transform.SetParent(base.gameObject.transform);
                mCurrencyCard.gameObject.transform.localScale = new Vector3(0.0135f, 0.0135f, 0.0135f);
                mCurrencyCard.gameObject.SetActive(false);
                GameObject lGachaFxPrefab = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.GachaFx));
                GameObject lGachaFxObject = Object.Instantiate(lGachaFxPrefab);

                mGachaFx = lGachaFxObject.GetComponent<GachaFx>();
                this.mGachaFx.gameObject.transform.SetParent(m_AnchorCenter.transform);
                this.mGachaConfig.mRewardBox.ReadyToOpen();
                List<string> lCardNames = new List<string>();
                List<string> lCardTemplateIds = new List<string>();
                // Card names go to the gacha analytics call and template ids to the owned-card
                // lookup.
                for (int i = 0; i < mGachaReward.CardList.Count; i++)
                {
                    lCardNames.Add(mGachaReward.CardList[i].Name);
                    lCardTemplateIds.Add(mGachaReward.CardList[i].Id);
                }
                mCardsOwned = MonoSingleton<DataManager>.Instance.GetCardsByTemplateId(lCardTemplateIds);
                MonoSingleton<DeltaDNAManager>.Instance.SendGachaTransaction(this.mGachaConfig.mGachaPack, this.mGachaConfig.mGachaTemplate.hardCurrencyCost, lCardNames);
            }
        }

        private void OnMoveToOpenCompleted()
        {
            // The arena pack goes through the PvP gacha call; every other pack uses the regular
            // one.
            if (this.mGachaConfig.mGachaPack == EGachaPack.ARENA)
            {
                frima.common.patterns.Singleton<ModuleManager>.Instance.GetModule<GachaModule>().UsePvpGacha(this.mGachaConfig.mGachaTemplate.Id, new System.Action<GameReward>(this.OnGachaRewardReceived));
            }
            else
            {
                frima.common.patterns.Singleton<ModuleManager>.Instance.GetModule<GachaModule>().UseGacha(this.mGachaConfig.mGachaTemplate.Id, new System.Action<GameReward>(this.OnGachaRewardReceived));
            }
            // Unsubscribes after making the request so it is made only once per popup.
            this.mGachaConfig.mRewardBox.OnMoveToOpenCompleted -= new GachaRewardBox.RewardBoxDelegate(this.OnMoveToOpenCompleted);
        }
    }
}
