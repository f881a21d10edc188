using System;
using System.Collections;
using System.Collections.Generic;
using com.garrarel.snowstorm.toa.module.card.component;
using com.garrarel.snowstorm.toa.module.card.component.data;
using FrimaEngine;
using UnityEngine;

namespace toa
{
    /// <summary>
    /// A reward tile of the PvE result popups: a won card, or an amount of currency shown by the
    /// child CurrencyCard. It is revealed (DisplayReward), turned face up (FlipCard), shown at
    /// rest (DisplayRewardNoFlip) and faded out when taken (StartFadeOut). A card the player had
    /// never seen is "new": it stays face down after its reveal until flipped.
    /// </summary>
    public class CardReward : CardDisplayData
    {
        [SerializeField]
        private CurrencyCard m_CurrencyCard;
        /// <summary>
        /// Drives the tile's own animations through the bools "Display", "FaceUp" and "NewCard"
        /// and the trigger "FadeOut".
        /// </summary>
        [SerializeField]
        private Animator m_RewardAnimator;
        [SerializeField]
        private float m_DisplayDuration = 0.5f;
        [SerializeField]
        private float m_FlipDuration = 0.3f;
        [SerializeField]
        private float m_FadeOutDuration = 0.3f;

        private TCard mCardTemplate;
        private bool mIsCurrency;
        private bool mIsHardCurrency;
        private bool mIsNewCard;
        private bool mIsFaceUp;
        private bool mIsDisplayCompleted;
        private bool mIsHidden;
        private ECardDisplay mCardVisualState = ECardDisplay.Normal;
        private ECardMode mCardMode = ECardMode.None;

        /// <summary>
        /// Shows a won card at its owned level. It is new when its template is not in the
        /// player's seen list.
        /// </summary>
        public void InitializeCardReward(TCard aCardTemplate)
        {
            mCardTemplate = aCardTemplate;
            mIsCurrency = false;
            mIsNewCard = !MonoSingleton<DataManager>.Instance.GetCardTemplateListSeen().Contains(aCardTemplate.Id);
            ResetDisplay();

            int lLevel = 1;
            Dictionary<string, CCard> lOwned = MonoSingleton<DataManager>.Instance.GetCardsByTemplateId(new List<string> { aCardTemplate.Id });
            CCard lCard;
            if (lOwned != null && lOwned.TryGetValue(aCardTemplate.Id, out lCard) && lCard != null)
            {
                lLevel = lCard.Level;
            }

            InitializeDisplay(aCardTemplate, false, lLevel, mIsNewCard);
            if (Canva)
            {
                Canva.SetActive(true);
            }
            if (m_CurrencyCard)
            {
                m_CurrencyCard.gameObject.SetActive(false);
            }
        }

        public void InitializeCurrencyReward(string aAmount, bool aIsHardCurrency)
        {
            mCardTemplate = null;
            mIsCurrency = true;
            mIsHardCurrency = aIsHardCurrency;
            mIsNewCard = false;
            ResetDisplay();

            if (Canva)
            {
                Canva.SetActive(false);
            }
            if (m_CurrencyCard)
            {
                m_CurrencyCard.gameObject.SetActive(true);
                m_CurrencyCard.Initialize(aAmount, aIsHardCurrency);
            }
        }

        public bool IsANewCard()
        {
            return mIsNewCard;
        }

        public bool IsCurrencyReward()
        {
            return mIsCurrency;
        }

        public TCard GetCardRewardTemplate()
        {
            return mCardTemplate;
        }

        public bool IsDisplayCompleted()
        {
            return mIsDisplayCompleted;
        }

        public bool IsHidden()
        {
            return mIsHidden;
        }

        /// <summary>
        /// Reveals the tile. A new card not yet flipped stays face down, waiting for FlipCard;
        /// anything else ends face up. aOnCompleted (may be null) runs once the reveal is over
        /// face up; a new card left face down never runs it (the caller moves on from the
        /// new-card popup's close).
        /// </summary>
        public void DisplayReward(Action aOnCompleted)
        {
            gameObject.SetActive(true);
            mIsDisplayCompleted = false;
            mIsHidden = false;
            StartCoroutine(DisplayRoutine(aOnCompleted));
        }

        /// <summary>
        /// Shows the tile face up at once, with no reveal.
        /// </summary>
        public void DisplayRewardNoFlip()
        {
            gameObject.SetActive(true);
            mIsHidden = false;
            SetRewardBool("Display", true);
            SetRewardBool("NewCard", false);
            SetFaceUp();
            mIsDisplayCompleted = true;
        }

        /// <summary>
        /// Turns the tile face up; aOnFlipped (may be null) runs once it is.
        /// </summary>
        public void FlipCard(Action aOnFlipped)
        {
            StartCoroutine(FlipRoutine(aOnFlipped));
        }

        /// <summary>
        /// Ends the "new card" showing and takes the tag away.
        /// </summary>
        public void HideNewCardAnimation(Action aOnHidden)
        {
            SetRewardBool("NewCard", false);
            HideNewTag();
            if (aOnHidden != null)
            {
                aOnHidden();
            }
        }

        public void StartFadeOut()
        {
            StartCoroutine(FadeOutRoutine());
        }

        /// <summary>
        /// Plays the sound of what the tile gives: the rarity sound of a rare, epic or legendary
        /// card, or a coin or gem.
        /// </summary>
        public void PlayRaritySfx()
        {
            if (mIsCurrency)
            {
                MonoSingleton<AudioManager>.Instance.PlaySound((mIsHardCurrency ? ESfx.SFX_SingleGem : ESfx.SFX_SingleCoin).ToString());
                return;
            }
            if (mCardTemplate == null)
            {
                return;
            }

            PopupPveRewardDefeat.PlayCardRewardSound(MonoSingleton<DataManager>.Instance.GetRarity(mCardTemplate));
        }

        public void SetNormal()
        {
            SetVisualState(ECardDisplay.Normal);
        }

        public void SetDisable()
        {
            SetVisualState(ECardDisplay.Disabled);
        }

        /// <summary>
        /// Shows or hides the glow; aIsImmediate skips the glow's fade in.
        /// </summary>
        public void Glow(bool aIsGlow, bool aIsImmediate)
        {
            Animator lGlow = GetGlowAnimator();
            if (lGlow && lGlow.GetBool("ShowGlow") != aIsGlow)
            {
                lGlow.SetBool("ShowGlow", aIsGlow);
                lGlow.SetBool("Immediate", aIsGlow ? aIsImmediate : false);
            }
        }

        /// <summary>
        /// Sets the card or thumbnail shape, one master animator bool per ECardMode name.
        /// </summary>
        public void SetMode(ECardMode aMode)
        {
            Animator lMaster = GetMasterAnimator();
            if (lMaster)
            {
                lMaster.SetBool(mCardMode.ToString(), false);
                lMaster.SetBool(aMode.ToString(), true);
            }
            mCardMode = aMode;
        }

        private IEnumerator DisplayRoutine(Action aOnCompleted)
        {
            SetRewardBool("Display", true);
            SetRewardBool("NewCard", mIsNewCard);

            yield return new WaitForSeconds(m_DisplayDuration);

            if (!mIsNewCard || mIsFaceUp)
            {
                SetFaceUp();
            }
            mIsDisplayCompleted = true;

            if (aOnCompleted != null && mIsFaceUp)
            {
                aOnCompleted();
            }
        }

        private IEnumerator FlipRoutine(Action aOnFlipped)
        {
            SetRewardBool("FaceUp", true);

            yield return new WaitForSeconds(m_FlipDuration);

            SetFaceUp();
            if (aOnFlipped != null)
            {
                aOnFlipped();
            }
        }

        private IEnumerator FadeOutRoutine()
        {
            if (m_RewardAnimator)
            {
                m_RewardAnimator.SetTrigger("FadeOut");
            }

            yield return new WaitForSeconds(m_FadeOutDuration);

            mIsHidden = true;
        }

        private void ResetDisplay()
        {
            mIsFaceUp = false;
            mIsDisplayCompleted = false;
            mIsHidden = false;
            SetRewardBool("Display", false);
            SetRewardBool("FaceUp", false);
            SetRewardBool("NewCard", false);
        }

        private void SetFaceUp()
        {
            mIsFaceUp = true;
            SetRewardBool("FaceUp", true);
        }

        private void SetRewardBool(string aName, bool aValue)
        {
            if (m_RewardAnimator)
            {
                m_RewardAnimator.SetBool(aName, aValue);
            }
        }

        private void SetVisualState(ECardDisplay aState)
        {
            Animator lCardAnimator = GetCardAnimator();
            if (lCardAnimator)
            {
                lCardAnimator.SetBool(mCardVisualState.ToString(), false);
                lCardAnimator.SetBool(aState.ToString(), true);
            }
            mCardVisualState = aState;
        }
    }
}
