/*
 * Serializable template pairing a level number with the XP needed to reach the next level, held as
 * a long; ToString prints both quoted.
 */
using com.garrarel.snowstorm.template;
using System;

namespace com.garrarel.snowstorm.toa.module.player.component.data
{
	[Serializable]
	public class PlayerLevel : Template
	{
		public int level;

		public long xpToReachNextLevel;

		public override string ToString()
		{
			return string.Concat(new object[]
			{
				"[PlayerLevel level=\"",
				this.level,
				"\", xpToReachNextLevel=\"",
				this.xpToReachNextLevel,
				"\"]"
			});
		}
	}
}
