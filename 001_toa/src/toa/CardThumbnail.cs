/*
 * Fills a card thumbnail with a localized level label, the essence cost, an icon, and a thumbnail
 * sprite loaded from Resources. The sprite reference is released on destroy.
 */
using System;
using com.garrarel.snowstorm.toa.module.card.component.data;
using FrimaEngine;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
    public class CardThumbnail : UnityBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_EssenceCost;

        [SerializeField]
        private ImageIgloo m_Icon;

        [SerializeField]
        private TextMeshProUGUI m_Level;

        [SerializeField]
        private Image m_Thumb;

        public void InitializeDisplay(TCard aCard, int aLevel)
        {
            // The level is appended after the localized label, for example the label followed by "
            // 3".
            m_Level.text = string.Format("{0} {1}", ScriptLocalization.Get("UI/CARD/LEVEL"), aLevel);
            m_EssenceCost.text = aCard.cost.ToString();

            this.m_Icon.ChangeSprite(aCard.iconResourceName);
            String lThumbnailAssetName = "Sprites/CardThumbnail/" + aCard.thumbnailResourceName;
            // At BestResolutionIndex 1 or higher, the "_SD" asset variant is loaded, so a name X
            // becomes "Sprites/CardThumbnail/X_SD".
            if ( ResolutionManager.BestResolutionIndex >= 1 )
            {
                lThumbnailAssetName += "_SD";
            }
            this.m_Thumb.sprite = Resources.Load<Sprite>( lThumbnailAssetName );
        }

        protected void OnDestroy()
        {
            base.OnDestroy();

            this.m_Thumb.sprite = null;
        }
    }
}
