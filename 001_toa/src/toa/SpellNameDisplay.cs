using System.Collections;
using FrimaEngine;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace toa
{
    /// <summary>
    /// Popup with a cast spell's name and level over the spot it was cast on: it rises one local
    /// unit over its display time, then destroys itself.
    /// </summary>
    public class SpellNameDisplay : UnityBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_SpellName;

        [SerializeField]
        private TextMeshProUGUI m_SpellLevel;

        /// <summary>
        /// Seconds the popup stays up.
        /// </summary>
        [SerializeField]
        private float m_DisplayTime = 1.5f;

        /// <summary>
        /// Shows the name and the level ("&lt;level label&gt; 3"). Player_02's camera looks at the
        /// battleground from the other side, so for that view the popup is turned 180 degrees
        /// around y to read the right way.
        /// </summary>
        public void DisplaySpellName(string aSpellName, int aLevel, bool aIsPlayer02View)
        {
            if (m_SpellName)
            {
                m_SpellName.text = aSpellName;
            }
            if (m_SpellLevel)
            {
                m_SpellLevel.text = string.Format("{0} {1}", ScriptLocalization.Get("UI/CARD/LEVEL"), aLevel);
            }

            transform.rotation = aIsPlayer02View ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity;

            StartCoroutine(Rise());
        }

        private IEnumerator Rise()
        {
            float tElapsedTime = 0f;
            Vector3 tStart = transform.localPosition;
            // With a zero or negative time the loop never runs (no division by zero) and the
            // popup goes at once.
            float tDuration = m_DisplayTime;

            while (tElapsedTime < tDuration)
            {
                tElapsedTime += Time.deltaTime;
                float tTime = Mathf.Clamp01(tElapsedTime / tDuration);
                transform.localPosition = new Vector3(tStart.x, tStart.y + tTime, tStart.z);
                yield return null;
            }

            Destroy(gameObject);
        }
    }
}
