/*
 * Serializable gacha template with a hard currency cost, a rank requirement, ids for a loot table
 * and a loot pick, and an icon name. It also holds one guarantee count each for common, rare, epic
 * and legendary, soft currency and hard currency. It has no checks or logic; ToString writes every
 * field quoted, and a null string prints as empty text.
 */
using com.garrarel.entitysystem.attribute;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.player.component;
using System;

namespace com.garrarel.snowstorm.toa.module.gacha.component.data
{
	[Serializable]
	public class Gacha : Template
	{
		public int hardCurrencyCost;

		public int rankRequirement;

		public string lootTableId;

		public string lootPickId;

		public int guaranteeCommon;

		public int guaranteeRare;

		public int guaranteeEpic;

		public int guaranteeLegendary;

		public int guaranteeSoftCurrency;

		public int guaranteeHardCurrency;

		public string iconName;

		public override string ToString()
		{
			return string.Concat(new object[]
			{
				"[Gacha hardCurrencyCost=\"",
				this.hardCurrencyCost,
				"\", rankRequirement=\"",
				this.rankRequirement,
				"\", lootTableId=\"",
				this.lootTableId,
				"\", lootPickId=\"",
				this.lootPickId,
				"\", guaranteeCommon=\"",
				this.guaranteeCommon,
				"\", guaranteeRare=\"",
				this.guaranteeRare,
				"\", guaranteeEpic=\"",
				this.guaranteeEpic,
				"\", guaranteeLegendary=\"",
				this.guaranteeLegendary,
				"\", guaranteeSoftCurrency=\"",
				this.guaranteeSoftCurrency,
				"\", guaranteeHardCurrency=\"",
				this.guaranteeHardCurrency,
				"\", iconName=\"",
				this.iconName,
				"\"]"
			});
		}
	}
}
