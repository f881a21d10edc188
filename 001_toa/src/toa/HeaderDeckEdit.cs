/*
 * Extends the faction header with deck statistics for the deck editor: a count per card role, the
 * average card cost and the current trainer's portrait. IncreaseAmount and DecreaseAmount add or
 * remove one card at a time and only mark the data dirty. Update then rewrites the labels at most
 * once per frame. SetStatisticFromDeck rebuilds all counts from a deck's card list. SetTrainer
 * must run before the trainer switch button is used, since that button reads the stored trainer.
 */
using FrimaEngine;
using AllalorEngine = FrimaEngine;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
    public class HeaderDeckEdit : Header
    {
        #region ===========================================  INNER TYPES

        [Serializable]
        private class SAmountInfo
        {
            #region ======================================== FIELDS

            public int m_Amount;
            public TextMeshProUGUI m_AmountText;

            #endregion ===================================== FIELDS
        }

        /// <summary>
        /// These values index m_CardAmount, so the inspector list must hold its entries in this
        /// order, one per role.
        /// </summary>
        private enum EAmountSlot { TANK = 0, MELEE = 1, RANGED = 2, FLYING = 3, SPELL = 4 }

        #endregion ========================================  INNER TYPES

        #region ===========================================  INSPECTOR FIELDS

        [SerializeField]
        private TextMeshProUGUI m_AverageCostUI = null;

        [SerializeField]
        private ButtonIgloo m_ButtonSwitchTrainer = null;

        [SerializeField]
        private List<SAmountInfo> m_CardAmount;

        [SerializeField]
        private Image m_TrainerImage = null;

        #endregion ========================================  INSPECTOR FIELDS

        #region ===========================================  FIELDS

        /// <summary>
        /// Sum of the costs of the counted cards; it is divided by mNumberOfCard to get the
        /// average.
        /// </summary>
        private float mCardCost;

        /// <summary>
        /// Set by each counted change; Update refreshes the labels and clears it.
        /// </summary>
        bool mIsDirty;

        int mNumberOfCard;

        com.garrarel.snowstorm.toa.module.trainer.component.CTrainer mTrainer;

        #endregion ========================================  FIELDS

        #region ===========================================  METHODS

        public new void Awake()
        {
            mIsDirty = false;
            mNumberOfCard = 0;
            mCardCost = 0f;
            // base.Awake selects the Nature background.
            base.Awake();
        }

        new protected void OnDestroy()
        {
            base.OnDestroy();
        }

        public void OnDisable()
        {
            // The portrait is dropped on disable and loaded again by SetTrainer.
            m_TrainerImage.sprite = null;
        }

        public void ClearStatistic()
        {
            for (int i = 0; i < m_CardAmount.Count; ++i)
            {
                m_CardAmount[i].m_Amount = 0;
            }
            mNumberOfCard = 0;
            mCardCost = 0f;
        }

        public void DecreaseAmount(com.garrarel.snowstorm.toa.module.card.component.CCard aCard)
        {
            // Infantry cards count in the melee slot; the card's cost is removed whatever its
            // icon.
            switch ((EIcon)aCard.TCard.icon)
            {
                case EIcon.TANK: Decrease((int)EAmountSlot.TANK); break;
                case EIcon.INFANTRY: Decrease((int)EAmountSlot.MELEE); break;
                case EIcon.RANGED: Decrease((int)EAmountSlot.RANGED); break;
                case EIcon.FLYING: Decrease((int)EAmountSlot.FLYING); break;
                case EIcon.SPELL: Decrease((int)EAmountSlot.SPELL); break;
            }
            DecreaseCost(aCard.TCard.cost);
            mIsDirty = true;
        }

        public void IncreaseAmount(com.garrarel.snowstorm.toa.module.card.component.CCard aCard)
        {
            // Cards with any other icon are neither counted nor costed and do not mark the labels
            // dirty.
            switch ((EIcon)aCard.TCard.icon)
            {
                case EIcon.TANK: Increase((int)EAmountSlot.TANK); break;
                case EIcon.INFANTRY: Increase((int)EAmountSlot.MELEE); break;
                case EIcon.RANGED: Increase((int)EAmountSlot.RANGED); break;
                case EIcon.FLYING: Increase((int)EAmountSlot.FLYING); break;
                case EIcon.SPELL: Increase((int)EAmountSlot.SPELL); break;
                default: return;
            }
            IncreaseCost(aCard.TCard.cost);
            mIsDirty = true;
        }

        public void OnButtonSwitchTrainer()
        {
            MonoSingleton<AllalorEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
            PopupTrainerSelection.SPopupTrainerConfig lPopupTrainerConfig;
            lPopupTrainerConfig.mIsNewDeck = false;
            // Reopens the trainer popup for the existing deck, preselecting the current trainer
            // and its faction.
            lPopupTrainerConfig.mFaction = (EFaction)mTrainer.Faction;
            lPopupTrainerConfig.mSelectedTrainerTemplateId = mTrainer.TTrainer.Id;
            MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_TrainerSelection, lPopupTrainerConfig);
        }

        public void SetStatisticFromDeck(DeckUI aDeck)
        {
            ClearStatistic();
            // An empty deck never reaches IncreaseAmount, so nothing marks it dirty; the labels
            // are refreshed directly instead.
            if (aDeck.CardList.Count > 0)
            {
                for (int i = 0; i < aDeck.CardList.Count; ++i)
                {
                    IncreaseAmount(aDeck.CardList[i]);
                }
            }
            else
            {
                UpdateStatistic();
            }
        }

        public void SetTrainer(com.garrarel.entitysystem.entity.EntityId aTrainerId)
        {
            mTrainer = MonoSingleton<DataManager>.Instance.GetTrainerByEntityId(aTrainerId);
            // The portrait is loaded by name from Resources under UI/Textures.
            m_TrainerImage.sprite = Resources.Load<Sprite>("UI/Textures/" + mTrainer.DeckImg);
        }

        public void Update()
        {
            if (mIsDirty)
            {
                UpdateStatistic();
                mIsDirty = false;
            }
        }

        public void UpdateStatistic()
        {
            for (int i = 0; i < m_CardAmount.Count; ++i)
            {
                m_CardAmount[i].m_AmountText.text = m_CardAmount[i].m_Amount.ToString();
            }

            if (mNumberOfCard > 0)
            {
                // Example: a total cost of 10 over 4 cards gives 2.5, shown with one decimal.
                float tAverageCost = mCardCost / mNumberOfCard;
                m_AverageCostUI.text = tAverageCost.ToString("0.0");
            }
            else
            {
                // With no cards the average is shown as 0, which avoids dividing by zero.
                m_AverageCostUI.text = "0";
            }
        }

        private void Decrease(int tIndex)
        {
            // Counts and the cost total are clamped at zero, so removing more cards than were
            // added leaves them at 0 rather than negative.
            --m_CardAmount[tIndex].m_Amount;
            if (m_CardAmount[tIndex].m_Amount < 0)
            {
                m_CardAmount[tIndex].m_Amount = 0;
            }
            --mNumberOfCard;
            if (mNumberOfCard < 0)
            {
                mNumberOfCard = 0;
            }
        }

        private void DecreaseCost(int aCost)
        {
            mCardCost -= aCost;
            if (mCardCost < 0)
            {
                mCardCost = 0f;
            }
        }

        private void Increase(int tIndex)
        {
            ++m_CardAmount[tIndex].m_Amount;
            ++mNumberOfCard;
        }

        private void IncreaseCost(int aCost)
        {
            mCardCost += aCost;
        }

        #endregion ========================================  METHODS
    }
}
