/*
 * Deferred call used by CurrencyModule.BuyCurrency while offline. It stores the method and its
 * four ints and replays them in the same order when ProcessAction runs.
 */
using System;

namespace toa
{
	class BuyCurrencyAction : BaseToaAction
	{
		private Action<int, int, int, int> mAction;
		private int mCurrencyUsed;
		private int mCurrencyAdded;
		private int mQuantityUsed;
		private int mQuantityAdded;

		public BuyCurrencyAction(Action<int, int, int, int> aAction, int aCurrencyUsed, int aCurrencyAdded, int aQuantityUsed, int aQuantityAdded)
		{
			mAction = aAction;
			mCurrencyUsed = aCurrencyUsed;
			mCurrencyAdded = aCurrencyAdded;
			mQuantityUsed = aQuantityUsed;
			mQuantityAdded = aQuantityAdded;
		}

		/// <summary>
		/// The argument order must match the delegate: currency used, currency added, quantity
		/// used, quantity added.
		/// </summary>
		public override void ProcessAction()
		{
			mAction(mCurrencyUsed, mCurrencyAdded, mQuantityUsed, mQuantityAdded);
		}
	}
}
