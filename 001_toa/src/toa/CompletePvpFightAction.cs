/*
 * Queued action holding a fight-completion method, its reward callback and the match result;
 * ProcessAction replays the call with both. PvpModule queues it when offline, so the same callback
 * is still there later.
 */
using System;
using com.garrarel.snowstorm.toa.module.pvp.messaging;

namespace toa {

internal class CompletePvpFightAction : BaseToaAction {

   
    readonly Action<Action<GameReward>, EMatchResult> mAction;
    readonly Action<GameReward> mCallback;
    readonly EMatchResult mVictoryStatus;
    
    public CompletePvpFightAction(Action<Action<GameReward>, EMatchResult> aAction, Action<GameReward> aCallback, EMatchResult aVictoryStatus) {
            mAction = aAction;
            mCallback = aCallback;
            mVictoryStatus = aVictoryStatus;
    }
    public override void ProcessAction() {
        mAction(mCallback, mVictoryStatus);
    }
}

}
