/*
 * Fills a reward tile with an amount text and switches the coin and gem icons; a separate call
 * toggles its shadow. Each serialized reference is tested before use, so any unassigned one is
 * skipped rather than dereferenced.
 */
using FrimaEngine;
using TMPro;
using UnityEngine;

namespace toa
{
    /// <summary>
    /// A reward tile for an amount of currency: the amount and the coin (soft) or gem (hard) icon.
    /// </summary>
    public class CurrencyCard : UnityBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_Amount;
        [SerializeField]
        private GameObject m_SoftCurrencyIcon;
        [SerializeField]
        private GameObject m_HardCurrencyIcon;
        [SerializeField]
        private GameObject m_Shadow;

        public void Initialize(string aAmount, bool aIsHardCurrency)
        {
            if (m_Amount)
            {
                m_Amount.text = aAmount;
            }
            // The soft and hard icons always take opposite states, so passing false shows the coin
            // and hides the gem.
            if (m_SoftCurrencyIcon)
            {
                m_SoftCurrencyIcon.SetActive(!aIsHardCurrency);
            }
            if (m_HardCurrencyIcon)
            {
                m_HardCurrencyIcon.SetActive(aIsHardCurrency);
            }
        }

        public void EnableShadow(bool aEnable)
        {
            if (m_Shadow)
            {
                m_Shadow.SetActive(aEnable);
            }
        }
    }
}
