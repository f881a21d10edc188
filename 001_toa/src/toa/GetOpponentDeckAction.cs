/*
 * Stores a database id and the caller's callback so DeckModule.GetOpponentDeck can rerun later.
 * The callback is registered only when that rerun actually sends the request.
 */
using System;
using com.garrarel.snowstorm.toa.module.deck.messaging;

namespace toa
{
	class GetOpponentDeckAction : BaseToaAction
	{
		private Action<string, Action<OpponentData>> mAction;
		private string mDatabaseId;
		private Action<OpponentData> mCallback;

		public GetOpponentDeckAction(Action<string, Action<OpponentData>> aAction, string aDatabaseId, Action<OpponentData> aCallback)
		{
			mAction = aAction;
			mDatabaseId = aDatabaseId;
			mCallback = aCallback;
		}

		public override void ProcessAction()
		{
			mAction(mDatabaseId, mCallback);
		}
	}
}
