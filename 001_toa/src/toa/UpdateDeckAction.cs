/*
 * Holds a delegate and the deck entity reference, and serves both CreateDeck and UpdateDeck. The
 * deck's state at replay time is what gets sent.
 */
using System;

namespace toa
{
	class UpdateDeckAction : BaseToaAction
	{
		private Action<com.garrarel.entitysystem.entity.IEntity> mAction;
		private com.garrarel.entitysystem.entity.IEntity mDeck;

		public UpdateDeckAction(Action<com.garrarel.entitysystem.entity.IEntity> aAction, com.garrarel.entitysystem.entity.IEntity aDeck)
		{
			mAction = aAction;
			mDeck = aDeck;
		}

		public override void ProcessAction()
		{
			mAction(mDeck);
		}
	}
}
