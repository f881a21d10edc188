/*
 * Passes the token-out animation's call on to the defeat reward popup's ShowCardReady.
 */
using FrimaEngine;
using UnityEngine;

namespace toa {
    public class ResultDefeatPveTokenOutAnimator : UnityBehaviour {

        [SerializeField] PopupPveRewardDefeat m_PveRewardPopup;

        public void ShowCardReady() {
            m_PveRewardPopup.ShowCardReady();
        }
    }
}
