/*
 * Methods to be called by the rank animation that raise or lower the rank on the reward popup,
 * then clear the matching animator flag.
 */
using FrimaEngine;
using UnityEngine;

namespace toa {
    public class RankAnimator : UnityBehaviour {

        [SerializeField] PopupPvpReward m_PvpRewardPopup;
        [SerializeField] Animator m_RankAnimator;

        public void RankDown() {
            m_PvpRewardPopup.DecreaseRank();
            m_RankAnimator.SetBool("RankDown", false);
        }

        public void RankUp() {
            m_PvpRewardPopup.IncreaseRank();
            m_RankAnimator.SetBool("RankUp", false);
        }
    }
}
