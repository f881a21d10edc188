/*
 * Deferred call carrying a method that takes a reward callback and a victory flag. ProcessAction
 * invokes it with the stored callback and flag, so the replayed call receives exactly what was
 * captured at construction.
 */
using com.garrarel.snowstorm.toa.module.pvp.messaging;
using FrimaEngine;
using System;

namespace toa
{
	public class CompletePveCombatAction : BaseToaAction
	{
		private Action<Action<GameReward>, bool> mAction;

		private Action<GameReward> mCallback;

		private bool mVictoryResult;

		public CompletePveCombatAction(Action<Action<GameReward>, bool> aAction, Action<GameReward> aCallback, bool aVictoryResult)
		{
			this.mAction = aAction;
			this.mCallback = aCallback;
			this.mVictoryResult = aVictoryResult;
		}

		public override void ProcessAction()
		{
			this.mAction(this.mCallback, this.mVictoryResult);
		}
	}
}
