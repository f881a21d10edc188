/*
 * Captures a draw method, a gacha template id and a reward callback. ProcessAction calls the
 * method with both values, which is how GachaModule replays UseGacha or UsePvpGacha after queuing
 * it while disconnected.
 */
using com.garrarel.snowstorm.toa.module.pvp.messaging;
using allalor.common.patterns;
using com.garrarel.snowstorm.toa.module.gacha;
using FrimaEngine;
using System;
using UnityEngine;

namespace toa
{
	internal class GachaAction : BaseToaAction
	{
		private Action<string, Action<GameReward>> mAction;

		private string mGachaTemplateId;

		private Action<GameReward> mCallback;

		public GachaAction(Action<string, Action<GameReward>> aAction, string aGachaTemplateId, Action<GameReward> aCallback)
		{
			this.mAction = aAction;
			this.mGachaTemplateId = aGachaTemplateId;
			this.mCallback = aCallback;
		}

		public override void ProcessAction()
		{
			this.mAction(this.mGachaTemplateId, this.mCallback);
		}
	}
}
