/*
 * Captures the start-matchmaking method, its result callback and the deck id. ProcessAction calls
 * the method with them, so a queued StartMatchmaking runs again with its original deck and
 * callback.
 */
using com.garrarel.entitysystem.entity;
using com.garrarel.snowstorm.toa.module.matchmaking;
using System;

namespace toa
{
	internal class StartMachmakingAction : BaseToaAction
	{
		private Action<Action<MatchmakingModule.MatchInfo>, EntityId> mAction;

		private Action<MatchmakingModule.MatchInfo> mCallback;

		private EntityId mDeckId;

		public StartMachmakingAction(Action<Action<MatchmakingModule.MatchInfo>, EntityId> aAction, Action<MatchmakingModule.MatchInfo> aCallback, EntityId aDeckId)
		{
			this.mDeckId = aDeckId;
			this.mAction = aAction;
			this.mCallback = aCallback;
		}

		public override void ProcessAction()
		{
			this.mAction(this.mCallback, this.mDeckId);
		}
	}
}
