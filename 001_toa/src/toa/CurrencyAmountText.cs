using FrimaEngine;
using TMPro;
using UnityEngine;

namespace toa
{
    /// <summary>
    /// The balance of one currency on the menu's currency buttons, read from DataManager each frame (the game code
    /// has no display of the balances; the menu's currency buttons show them).
    /// </summary>
    public class CurrencyAmountText : MonoBehaviour
    {
        [SerializeField] private ECurrency m_Currency;
        [SerializeField] private TextMeshProUGUI m_Text;

        private void Update()
        {
            m_Text.text = MonoSingleton<DataManager>.Instance.GetCurrencyAmount(m_Currency).ToString();
        }
    }
}
