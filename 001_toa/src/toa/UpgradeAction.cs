/*
 * Scores the upgrade action from the template's upgrade values. The score shrinks as essence level
 * rises and grows for over-cost cards and for leading influence.
 */
using com.garrarel.snowstorm.toa.module.ai.component.data;
using UnityEngine;

namespace toa {
    public class UpgradeAction : ActionInfo {

        public UpgradeAction(AiTemplate aInfo) : base() {
            ActionType = EActionType.UPGRADE;
            mAiTemplate = aInfo;
        }

        protected override int GetStartBaseBalue() {
            return mAiTemplate.start.upgrade;
        }

        protected override int GetPanickedBaseBalue() {
            return mAiTemplate.panicked.upgrade;
        }

        protected override int GetConfidentBaseBalue() {
            return mAiTemplate.confident.upgrade;
        }

        protected override int GetInformedBaseBalue() {
            return mAiTemplate.informed.upgrade;
        }

        public override int Refresh(WorldStats aWorld) {
            mScore = GetBaseValue(aWorld);
            // Integer division truncates and needs a nonzero mEssenceLevel. Base 25, essence 2 and
            // essenceBalance 5 give 17. Two over-cost cards with low 3 add 6, and a lead with mid
            // 4 makes 27.
            mScore = ((mScore / aWorld.mEssenceLevel)) +
                     mAiTemplate.essenceBalance;
         
            int overCostCount = aWorld.mOverCostCardCount;
            if (overCostCount > 0)
                mScore = mScore + (overCostCount * mAiTemplate.low);
            if (aWorld.LeadInfluence)
                mScore = mScore + mAiTemplate.mid;
            return mScore;
        }
    }
}
