/*
 * Signals that the level-up animation is done through a global event, then clears the animator's
 * LevelUp flag.
 */
using FrimaEngine;
using UnityEngine;

namespace toa {
    public class LevelUpAnimator : UnityBehaviour {

        [SerializeField] Animator m_LevelUpAnimator;

        public void LevelUp() {

            EventManager.Instance.Dispatch(EGlobalEvent.OnLevelUpAnimationDone);
            m_LevelUpAnimator.SetBool("LevelUp", false);
        }
    }
}
