using System;
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

namespace toa
{
    /// <summary>
    /// Lives in the first scene and keeps what the screens reuse: the deck button prefab, and the
    /// actions held back until the next loading screen is idle (FlushActions), where the save file
    /// is written without a hitch on screen.
    /// </summary>
    public class CacheManager : MonoSingleton<CacheManager>
    {
        /// <summary>
        /// The deck button of the deck selection popup.
        /// </summary>
        public GameObject m_DeckPrefab;

        private readonly List<Action> mPendingActions = new List<Action>();
        private bool mIsSavePending;

        /// <summary>
        /// Remembers the PvE pool (its index in the level selection) about to be played; the PvE
        /// screen starts on it next time. Saved at the next flush.
        /// </summary>
        public void CacheCombatPoolSelected(int aCombatPoolIndex)
        {
            if (UserSavedInfo.mCurrent == null)
            {
                return;
            }

            UserSavedInfo.mCurrent.LastCombatPoolPlayed = aCombatPoolIndex;
            if (!mIsSavePending)
            {
                mIsSavePending = true;
                mPendingActions.Add(SaveUserInfo);
            }
        }

        /// <summary>
        /// Runs the held actions, in the order they were cached.
        /// </summary>
        public void FlushActions()
        {
            if (mPendingActions.Count == 0)
            {
                return;
            }

            List<Action> lActions = new List<Action>(mPendingActions);
            mPendingActions.Clear();
            for (int i = 0; i < lActions.Count; i++)
            {
                lActions[i]();
            }
        }

        private void SaveUserInfo()
        {
            mIsSavePending = false;
            UserSavedInfo.Save();
        }
    }
}
