/*
 * Scores the combo action from the template's combo values. It boosts the score when friendly
 * influence is not in the lead, and again when the friendly count is zero.
 */
using com.garrarel.snowstorm.toa.module.ai.component.data;
using FrimaEngine;
using UnityEngine;

namespace toa {
    public class ComboAction : ActionInfo {
        public ComboAction(AiTemplate aInfo) : base() {
            ActionType = EActionType.COMBO;
            mAiTemplate = aInfo;
        }

        protected override int GetStartBaseBalue() {
            return mAiTemplate.start.combo;
        }

        protected override int GetPanickedBaseBalue() {
            return mAiTemplate.panicked.combo;
        }

        protected override int GetConfidentBaseBalue() {
            return mAiTemplate.confident.combo;
        }

        protected override int GetInformedBaseBalue() {
            return mAiTemplate.informed.combo;
        }

        public override int Refresh(WorldStats aWorld) {
            mScore = GetBaseValue(aWorld);
            // Both boosts can stack: base 10, mid 5 and low 3, with no lead and zero friendlies,
            // gives 18.
            if (!aWorld.LeadInfluence)
                mScore = mScore + mAiTemplate.mid;
            if (0 == aWorld.mFriendlyCount)
                mScore = mScore + mAiTemplate.low;
            return mScore;
        }
    }
}
