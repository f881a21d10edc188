using FrimaEngine;
using TMPro;
using UnityEngine;

namespace toa
{
    /// <summary>
    /// The balance of one currency on the menu's currency buttons: read from DataManager when shown and again on
    /// each OnCurrencyUpdated (the code dispatches it after every change of a balance; nothing else showed them).
    /// </summary>
    public class CurrencyAmountText : MonoBehaviour
    {
        [SerializeField] private ECurrency m_Currency;
        [SerializeField] private TextMeshProUGUI m_Text;

        private void OnEnable()
        {
            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnCurrencyUpdated, Refresh);
            Refresh();
        }

        private void OnDisable()
        {
            if (MonoSingleton<EventManager>.IsInstantiated)
            {
                MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnCurrencyUpdated, Refresh);
            }
        }

        public void Refresh()
        {
            m_Text.text = MonoSingleton<DataManager>.Instance.GetCurrencyAmount(m_Currency).ToString();
        }
    }
}
