/*
 * Scores the counter action from the template's counter values, scaling it up with each enemy in
 * the danger zone.
 */
using com.garrarel.snowstorm.toa.module.ai.component.data;
using FrimaEngine;
using UnityEngine;

namespace toa {
    public class CounterAction : ActionInfo {
        public CounterAction(AiTemplate aInfo) : base() {
            ActionType = EActionType.COUNTER;
            mAiTemplate = aInfo;    
        }

        protected override int GetStartBaseBalue() {
            return mAiTemplate.start.counter;
        }

        protected override int GetPanickedBaseBalue() {
            return mAiTemplate.panicked.counter;
        }

        protected override int GetConfidentBaseBalue() {
            return mAiTemplate.confident.counter;
        }

        protected override int GetInformedBaseBalue() {
            return mAiTemplate.informed.counter;
        }

        public override int Refresh(WorldStats aWorld) {
            mScore = GetBaseValue(aWorld);
            // Multiplies the base by one plus the enemy count, so base 10 with 2 enemies gives 30.
            // A negative base grows more negative, and zero stays zero.
            if (0 < aWorld.mEnemiesInDangerZone)
                mScore = mScore + ((aWorld.mEnemiesInDangerZone) * mScore);

            return mScore;
        }
    }
}
