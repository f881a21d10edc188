/*
 * Queued action storing a combat-start method, the callback for the combat template and info, and
 * a combat pool id. ProcessAction calls the method with the callback and id, so StartPveCombat
 * runs again and stores the callback anew.
 */
using System;
using com.garrarel.snowstorm.toa.module.pve.component.data;
using com.garrarel.snowstorm.toa.module.pve.messaging;

namespace toa {

    public class StartPveCombatAction : BaseToaAction {
        readonly Action<Action<PveCombat, CombatInfo>, string> mAction;
        readonly Action<PveCombat, CombatInfo> mCallback;
        readonly string mPoolId;
    
        public StartPveCombatAction(Action<Action<PveCombat, CombatInfo>, string> aAction, Action<PveCombat, CombatInfo> aCallback, string aPoolId) {
                mAction = aAction;
                mCallback = aCallback;
                mPoolId = aPoolId;
        }
        public override void ProcessAction() {
            mAction(mCallback, mPoolId);
        }
    }
}
