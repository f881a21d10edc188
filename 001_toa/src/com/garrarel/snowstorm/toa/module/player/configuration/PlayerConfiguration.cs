/*
 * Serializable player settings: a list of PlayerLevel entries, a maximum level and an update
 * reward quantity. ToString does not print the list entry by entry; concatenation shows the list's
 * type name.
 */
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.player.component.data;
using System;
using System.Collections.Generic;

namespace com.garrarel.snowstorm.toa.module.player.configuration
{
	[Serializable]
	public class PlayerConfiguration : Template
	{
		public List<PlayerLevel> playerLevelList;

		public int maxLevel;

		public int updateRewardQuantity;

		public override string ToString()
		{
			return string.Concat(new object[]
			{
				"[PlayerConfiguration playerLevelList=\"",
				this.playerLevelList,
				"\", maxLevel=\"",
				this.maxLevel,
				"\", updateRewardQuantity=\"",
				this.updateRewardQuantity,
				"\"]"
			});
		}
	}
}
