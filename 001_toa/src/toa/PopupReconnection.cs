/*
 * Counts down five seconds while showing the whole seconds left, then dispatches
 * OnDisconnectionConfirmed through the EventManager.
 */
using FrimaEngine;

using TMPro;

using UnityEngine;

namespace toa
{
    public class PopupReconnection : UIScreen
    {
        [SerializeField]
        private TextMeshProUGUI m_ReconnectionTimer;

        private float mReconnectionTimer;

        public void Awake()
        {
            mReconnectionTimer = 5f;
            m_ReconnectionTimer.text = ((int)mReconnectionTimer).ToString();
        }

        public void Update()
        {
            mReconnectionTimer -= Time.deltaTime;

            // Nothing resets the timer here, so the event is dispatched on every frame this popup
            // updates after expiry.
            if (mReconnectionTimer < 0f)
            {
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnDisconnectionConfirmed);
            }
            else
            {
                // The cast truncates, so the label shows 4 from the first Update and 0 during the
                // last second.
                m_ReconnectionTimer.text = ((int)mReconnectionTimer).ToString();
            }
        }
    }
}
