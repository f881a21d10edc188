/*
 * Sizes a card's 2D collider to either the full-card or the thumbnail RectTransform, depending on
 * the card mode. The transitional modes ToCard and ToThumb use their target layout's rect.
 * Activate switches the collider on or off directly.
 */
using System;
using UnityEngine;

namespace toa
{
    public class CardCollider : MonoBehaviour
    {
        [SerializeField]
        private RectTransform m_CardTransform;

        [SerializeField]
        private RectTransform m_ThumbTransform;

        [SerializeField]
        private BoxCollider2D m_Collider;

        public RectTransform GetRectTransform(ECardMode aMode)
        {
            switch (aMode)
            {
                case ECardMode.Card:
                case ECardMode.ToCard:
                    return m_CardTransform;

                case ECardMode.Thumb:
                case ECardMode.ToThumb:
                    return m_ThumbTransform;

                // Any mode other than the four handled cases throws.
                default:
                    throw new Exception("CardCollider - Invalid card mode received in GetRectTransform method!");
            }
        }

        public void Resize(ECardMode aMode)
        {
            if (aMode == ECardMode.ToCard || aMode == ECardMode.Card)
            {
                m_Collider.size = new Vector2(m_CardTransform.rect.width, m_CardTransform.rect.height);
            }
            else
            {
                if (aMode == ECardMode.ToThumb || aMode == ECardMode.Thumb)
                {
                    m_Collider.size = new Vector2(m_ThumbTransform.rect.width, m_ThumbTransform.rect.height);
                }
                else
                {
                    // Other modes disable the collider, and the card and thumbnail branches do not
                    // re-enable it, so Activate(true) is needed afterwards.
                    m_Collider.enabled = false;
                }
            }
        }

        public void Activate(bool aValue)
        {
            m_Collider.enabled = aValue;
        }
    }
}
