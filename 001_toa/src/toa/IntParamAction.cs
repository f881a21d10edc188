/*
 * Action that stores a delegate and one integer, and calls the delegate with that integer when
 * processed.
 */
using System;

namespace toa
{
	class IntParamAction : BaseToaAction
	{
		Action<int> mAction;
		int mIntParam;

		public IntParamAction(Action<int> aAction, int aIntParam)
		{
			mAction 	= aAction;
			mIntParam 	= aIntParam;
		}

		public override void ProcessAction()
		{
			mAction( mIntParam );
		}
	}

} // end namespace toa 
