/*
 * Keeps a two-string method together with a player name and a social id. ProcessAction calls the
 * method with them in that order, which matches the parameters of UpdatePlayerSocialData.
 */
using com.garrarel.snowstorm.toa.module.player;
using System;

namespace toa
{
	internal class UpdateSocialDataAction : BaseToaAction
	{
		private Action<string, string> mAction;

		private string mPlayerName;

		private string mSocialId;

		public UpdateSocialDataAction(Action<string, string> aAction, string aPlayerName, string aSocialId)
		{
			this.mAction = aAction;
			this.mPlayerName = aPlayerName;
			this.mSocialId = aSocialId;
		}

		public override void ProcessAction()
		{
			this.mAction(this.mPlayerName, this.mSocialId);
		}
	}
}
