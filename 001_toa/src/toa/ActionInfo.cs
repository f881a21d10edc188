/*
 * Base for AI actions scored against a WorldStats snapshot. A subclass's Refresh calls
 * GetBaseValue for a template value chosen by game phase and influence balance, then reshapes
 * mScore. Adjust adds to that score until the next Refresh overwrites it.
 */
using com.garrarel.snowstorm.toa.module.ai.component.data;

namespace toa {
    public abstract class ActionInfo {
        private int mBaseValue;
        protected int mScore;
        /// <summary>
        /// Influence gap that separates panicked from confident scoring; it is also exposed as
        /// Tolerance.
        /// </summary>
        protected const int mInfluenceThreshold = 40;
        protected AiTemplate mAiTemplate;
        protected bool mCanDo;

        public EActionType ActionType { get; protected set; }

        public int BaseValue {
            get { return mBaseValue; }
        }

        public bool CanExecute {
            get { return mCanDo;}
        }

        public int Score {
            get { return mScore; }
        }

        public abstract int Refresh(WorldStats aWorld);
        protected abstract int GetConfidentBaseBalue();
        protected abstract int GetInformedBaseBalue();
        protected abstract int GetPanickedBaseBalue();
        protected abstract int GetStartBaseBalue();

        public void Adjust(int aScore) {
            mScore += aScore;
        }

        /// <summary>
        /// The checks run in order, so the starting phase overrides everything. The gap is enemy
        /// minus friendly influence. Enemy 100 and friendly 50 give 50, which is above 40, so the
        /// value is panicked if any enemy is in the danger zone. A gap of exactly 40 is neither
        /// panicked nor confident and falls through to informed.
        /// </summary>
        protected int GetBaseValue(WorldStats aWorld) {
            if (aWorld.mIsStarting) {
                mBaseValue = GetStartBaseBalue();
                return mBaseValue;
            }

            float influenceGap = (aWorld.mEnemyTotalInfluence - aWorld.mFriendlyTotalInfluence);
            if (aWorld.mEnemiesInDangerZone > 0 && influenceGap > mInfluenceThreshold) {
                mBaseValue = GetPanickedBaseBalue();
                return mBaseValue;
            }

            if (aWorld.mFriendlyInConfidentZone > 0 && influenceGap < mInfluenceThreshold) {
                mBaseValue = GetConfidentBaseBalue();
                return mBaseValue;
            }

            mBaseValue = GetInformedBaseBalue();
            return mBaseValue;
        }

        public int Tolerance {
            get { return mInfluenceThreshold; }
        }
    }
}
