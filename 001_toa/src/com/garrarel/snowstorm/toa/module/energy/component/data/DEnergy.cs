/*
 * Serializable energy data holding a count and a last refill time as a long. ToString prints both
 * quoted, for example [DEnergy quantity="3", lastRefillTime="0"].
 */
using com.garrarel.entitysystem.attribute;
using com.garrarel.snowstorm.toa.module.player.component;
using System;

namespace com.garrarel.snowstorm.toa.module.energy.component.data
{
	[Serializable, DataComponent]
	public class DEnergy
	{
		public int quantity;

		public long lastRefillTime;

		public override string ToString()
		{
			return string.Concat(new object[]
			{
				"[DEnergy quantity=\"",
				this.quantity,
				"\", lastRefillTime=\"",
				this.lastRefillTime,
				"\"]"
			});
		}
	}
}
