/*
 * Holds counters, flags and actor lists that describe both sides: enemy and friendly counts,
 * influence totals, danger-zone and confident-zone counts, hand and essence state. The fields are
 * public, so callers fill them in directly. Reset returns each value to zero or false and empties
 * both lists.
 */
using UnityEngine;
using System.Collections.Generic;

namespace toa
{
    public class WorldStats
    {
        public int mEnemiesInDangerZone;
        public int mEnemyCount;
        public float mEnemyTotalInfluence;
        public float mFriendlyTotalInfluence;
        public int mFriendlyInConfidentZone;
        public bool mHasGoodCounter;
        public bool mHasGoodCombo;
        public int mFriendlyCount;
        public bool mIsStarting;

        public bool mIsHandFull;
        public bool mIsHandEmpty;

        public int mOverCostCardCount;
        public bool mEssenceIsCap;

        public List<Actor> mEnemies;
        public List<Actor> mFriendly;

        public int mEssenceLevel;
        public int mCardInHand;

        /// <summary>
        /// True only when friendly influence is strictly greater than enemy influence. Equal
        /// totals, such as 0 and 0 after Reset, give false.
        /// </summary>
        public bool LeadInfluence
        {
            get
            {
                return mFriendlyTotalInfluence > mEnemyTotalInfluence;
            }
        }

        /// <summary>
        /// The two lists are created only here. Reset clears them in place instead of replacing
        /// them, so any reference taken from mEnemies or mFriendly still points to the live list.
        /// </summary>
        public WorldStats()
        {
            mEnemies = new List<Actor>();
            mFriendly = new List<Actor>();
        }
        

        public void Reset()
        {
            mEnemiesInDangerZone = 0;
            mEnemyCount = 0;
            mFriendlyCount = 0;
            mEnemyTotalInfluence = 0;
            mFriendlyTotalInfluence = 0;
            mHasGoodCounter = false;
            mHasGoodCombo = false;
            mIsStarting = false;
            mIsHandFull = false;
            mIsHandEmpty = false;
            mOverCostCardCount = 0;
            mEssenceIsCap = false;
            mEssenceLevel = 0;
            mCardInHand = 0;           
            

            mEnemies.Clear();
            mFriendly.Clear();
        }
        
    }
}
