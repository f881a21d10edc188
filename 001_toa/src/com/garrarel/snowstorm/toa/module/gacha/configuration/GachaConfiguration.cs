/*
 * Serializable template holding one setting, a rank gacha timer in minutes, which ToString prints
 * quoted, for example [GachaConfiguration rankGachaTimerInMinutes="60"].
 */
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.player.component.data;
using System;

namespace com.garrarel.snowstorm.toa.module.gacha.configuration
{
	[Serializable]
	public class GachaConfiguration : Template
	{
		public int rankGachaTimerInMinutes;

		public override string ToString()
		{
			return "[GachaConfiguration rankGachaTimerInMinutes=\"" + this.rankGachaTimerInMinutes + "\"]";
		}
	}
}
