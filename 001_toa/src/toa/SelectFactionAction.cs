/*
 * Replays DeckModule.SelectFaction with the saved faction and callback when ProcessAction is
 * called.
 */
using System;

namespace toa
{
	class SelectFactionAction : BaseToaAction
	{
		private Action<int, Action> mAction;
		private int mFaction;
		private Action mCallback;

		public SelectFactionAction(Action<int, Action> aAction, int aFaction, Action aCallback)
		{
			mAction = aAction;
			mFaction = aFaction;
			mCallback = aCallback;
		}

		public override void ProcessAction()
		{
			mAction(mFaction, mCallback);
		}
	}
}
