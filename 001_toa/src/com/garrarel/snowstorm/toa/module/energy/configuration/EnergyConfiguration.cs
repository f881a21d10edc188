/*
 * Serializable energy settings template with an energy cap, the seconds before a refill and a hard
 * currency cost, all ints. ToString prints each value in quotes.
 */
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.player.component.data;
using System;

namespace com.garrarel.snowstorm.toa.module.energy.configuration
{
	[Serializable]
	public class EnergyConfiguration : Template
	{
		public int maxEnergy;

		public int secondsBeforeRefill;

		public int hardCurrencyCost;

		public override string ToString()
		{
			return string.Concat(new object[]
			{
				"[EnergyConfiguration maxEnergy=\"",
				this.maxEnergy,
				"\", secondsBeforeRefill=\"",
				this.secondsBeforeRefill,
				"\", hardCurrencyCost=\"",
				this.hardCurrencyCost,
				"\"]"
			});
		}
	}
}
