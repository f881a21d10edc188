/*
 * Scores the draw action from the template's draw values. It lowers the score per card in hand and
 * raises it when the hand is empty.
 */
using com.garrarel.snowstorm.toa.module.ai.component.data;
using UnityEngine;

namespace toa {
    public class DrawAction : ActionInfo {
        public DrawAction(AiTemplate aInfo) : base() {
            ActionType = EActionType.DRAW;
            mAiTemplate = aInfo;
        }

        protected override int GetStartBaseBalue() {
            return mAiTemplate.start.draw;
        }

        protected override int GetPanickedBaseBalue() {
            return mAiTemplate.panicked.draw;
        }

        protected override int GetConfidentBaseBalue() {
            return mAiTemplate.confident.draw;
        }

        protected override int GetInformedBaseBalue() {
            return mAiTemplate.informed.draw;
        }

        public override int Refresh(WorldStats aWorld) {
            mScore = GetBaseValue(aWorld);
            // Each held card costs drawBalance, so base 20 with 3 cards and drawBalance 4 gives 8.
            // An empty hand then adds hi on top.
            mScore = mScore - (aWorld.mCardInHand * mAiTemplate.drawBalance);
            if (aWorld.mIsHandEmpty)
                mScore = (mScore + mAiTemplate.hi);
            return mScore;
        }
    }
}
