/*
 * A toggle-style filter button built on AnimatedButton. Setting IsOn fires the On or Off Animator
 * trigger, and a click only invokes m_OnClicked.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace toa
{
    public class FilterButton : AnimatedButton
    {
        [SerializeField]
        private string m_OffTrigger = "Off";

        [SerializeField]
        private string m_OnTrigger = "On";

        [SerializeField]
        private UnityEvent m_OnClicked;

        private bool mIsOn;

        public bool IsOn
        {
            get { return mIsOn; }
            set
            {
                mIsOn = value;
                if (mIsOn)
                {
                    m_Animator.SetTrigger(m_OnTrigger);
                }
                else
                {
                    m_Animator.SetTrigger(m_OffTrigger);
                }
            }
        }

        /// <summary>
        /// A click does not flip IsOn, so a listener on m_OnClicked must set it for the visual
        /// state to change.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {
            if (m_OnClicked != null)
            {
                m_OnClicked.Invoke();
            }
        }
    }
}
