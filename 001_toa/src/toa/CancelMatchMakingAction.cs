/*
 * Holds a leave-matchmaking method and its callback, so that ProcessAction can later call that
 * method with the same callback once the action is taken from the reconnection queue.
 */
using com.garrarel.snowstorm.toa.module.matchmaking;
using System;

namespace toa
{
	internal class CancelMatchMakingAction : BaseToaAction
	{
		private Action<Action<bool>> mAction;

		private Action<bool> mCallback;

		public CancelMatchMakingAction(Action<Action<bool>> aAction, Action<bool> aCallback)
		{
			this.mAction = aAction;
			this.mCallback = aCallback;
		}

		public override void ProcessAction()
		{
			this.mAction(this.mCallback);
		}
	}
}
