using System.Collections.Generic;
using com.garrarel.snowstorm.toa.module.card.component.data;
using FrimaEngine;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace toa
{
    /// <summary>
    /// The face of a card outside battle (inventory, collection, rewards, popups): the card face of
    /// BaseCard plus the master animator (card or thumbnail shape), the "new" tag, the upgrade
    /// icon, the shadow and a predicted level.
    /// </summary>
    public class CardDisplayData : BaseCard
    {
        [SerializeField]
        private Animator m_MasterAnimator;
        [SerializeField]
        private GameObject m_NewTag;
        [SerializeField]
        private GameObject m_UpgradeIcon;
        [SerializeField]
        private GameObject m_Shadow;
        [SerializeField]
        private TextMeshProUGUI m_PredictedLevel;

        /// <summary>
        /// Draws the card, shows the "new" tag for a card never seen, and the upgrade icon when
        /// asked and the card can be trained now.
        /// </summary>
        public void InitializeDisplay(TCard aCardTemplate, bool aIsDragable, int aLevel, bool aNewCard, bool aShowUpgradeIcon = false)
        {
            InitializeDisplay(aCardTemplate, aIsDragable, aLevel);

            if (m_NewTag)
            {
                m_NewTag.SetActive(aNewCard);
            }

            CancelPrediction();

            if (aShowUpgradeIcon)
            {
                UpdateCardUpgrade();
            }
            else if (m_UpgradeIcon)
            {
                m_UpgradeIcon.SetActive(false);
            }
        }

        public Animator GetMasterAnimator()
        {
            return m_MasterAnimator;
        }

        public Animator GetCardAnimator()
        {
            return CardAnimator;
        }

        public Animator GetGlowAnimator()
        {
            return GlowAnimator;
        }

        public GameObject GetCanva()
        {
            return Canva;
        }

        public string GetDescription()
        {
            return Info != null ? ScriptLocalization.Get(Info.descLocId) : string.Empty;
        }

        /// <summary>
        /// The player has looked at the card: the "new" tag goes.
        /// </summary>
        public void CardSeen()
        {
            HideNewTag();
        }

        public void HideNewTag()
        {
            if (m_NewTag)
            {
                m_NewTag.SetActive(false);
            }
        }

        public void EnableShadow(bool aEnable)
        {
            if (m_Shadow)
            {
                m_Shadow.SetActive(aEnable);
            }
        }

        /// <summary>
        /// Shows the upgrade icon when the card is below its rarity's maximum level and the player
        /// has the soft currency the next level costs (the cost list sorted ascending, indexed by
        /// level - 1, as PopupCardTrain reads it).
        /// </summary>
        public void UpdateCardUpgrade()
        {
            if (m_UpgradeIcon)
            {
                m_UpgradeIcon.SetActive(CanBeTrained());
            }
        }

        /// <summary>
        /// Shows the level the card would reach with aLevelGain more levels.
        /// </summary>
        public void Predict(int aLevelGain)
        {
            if (m_PredictedLevel)
            {
                m_PredictedLevel.text = string.Format("{0} {1}", ScriptLocalization.Get("UI/CARD/LEVEL"), Level + aLevelGain);
                m_PredictedLevel.gameObject.SetActive(aLevelGain > 0);
            }
        }

        public void CancelPrediction()
        {
            if (m_PredictedLevel)
            {
                m_PredictedLevel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Gives the card's canvas its own sorting, so it draws above the list it is dragged over.
        /// </summary>
        public void AddCanvaSorting()
        {
            if (Canva)
            {
                Canvas lCanvas = Canva.GetComponent<Canvas>();
                if (lCanvas == null)
                {
                    lCanvas = Canva.AddComponent<Canvas>();
                }
                lCanvas.overrideSorting = true;
            }
        }

        private bool CanBeTrained()
        {
            if (Info == null || Level < 1)
            {
                return false;
            }

            CardRarity lRarity = MonoSingleton<DataManager>.Instance.GetCardRarity(Info.rarity);
            if (lRarity == null || Level >= lRarity.maxLevel || lRarity.upgradeCost == null || Level - 1 >= lRarity.upgradeCost.Count)
            {
                return false;
            }

            List<int> lCosts = new List<int>(lRarity.upgradeCost);
            lCosts.Sort();
            return MonoSingleton<DataManager>.Instance.GetCurrencyAmount(ECurrency.SOFT) >= lCosts[Level - 1];
        }
    }
}
