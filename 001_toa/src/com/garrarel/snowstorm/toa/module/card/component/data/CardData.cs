/*
 * Declares serializable data shapes for cards. DCard is a per-entity data component holding a
 * level, a quantity and a list of EntityId values. TCard, CardRarity, Effect and SpellTemplate are
 * Template subclasses whose public fields describe card definitions, rarity tiers, effects and
 * spells. Each class only carries fields plus a ToString for logging. The types are not linked by
 * object references, only by plain int and string fields such as targetTemplateId.
 */
using System;
using System.Collections.Generic;
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.entity;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.template.attribute;

namespace com.garrarel.snowstorm.toa.module.card.component.data
{
	/// <summary>
	/// Its public fields form the serialized state of a card entity. deckList holds EntityId
	/// values, not the entities themselves.
	/// </summary>
	[Serializable]
	[DataComponent]
	public class DCard
	{
		public int level;
		public int quantity;
		public List<EntityId> deckList;

		/// <summary>
		/// Builds a log line by concatenation. A null field prints as empty text. deckList goes
		/// through List's own ToString, which prints the list's type name, not the ids it contains.
		/// </summary>
		public override string ToString ()
		{
			return "[DCard level=\"" + level + "\", quantity=\"" + quantity +"\", deckList=\"" + deckList +"\"]";
		}
	}

	/// <summary>
	/// This is the only class in the file that carries TemplateComponent as well as Serializable.
	/// The other Template subclasses here are marked Serializable only.
	/// </summary>
	[Serializable]
	[TemplateComponent]
	public class TCard : Template
	{
		public int faction;
		public string rarity;
		public int icon;
		public int cost;
		public int qty;
		public string nameLocId;
		public string descLocId;
		public string loreLocId;
		public string familyLocId;
		public string pictureResourceName;
		public string thumbnailResourceName;
		public string iconResourceName;
		public int cardType;
		public string targetTemplateId;

		public override string ToString ()
		{
			return "[TCard faction=\"" + faction + "\", rarity=\"" + rarity +"\", icon=\"" + icon +"\", cost=\"" + cost +"\", qty=\"" + qty +"\", nameLocId=\"" + nameLocId +"\", descLocId=\"" + descLocId +"\", loreLocId=\"" + loreLocId +"\", familyLocId=\"" + familyLocId +"\", pictureResourceName=\"" + pictureResourceName +"\", thumbnailResourceName=\"" + thumbnailResourceName +"\", iconResourceName=\"" + iconResourceName +"\", cardType=\"" + cardType +"\", targetTemplateId=\"" + targetTemplateId +"\"]";
		}
	}

	/// <summary>
	/// A Template rather than a data component. upgradeCost is printed by ToString as its list
	/// type, not its entries.
	/// </summary>
	[Serializable]
	public class CardRarity : Template
	{
		public int maxLevel;
		public int expA;
		public int expB;
		public int expC;
		public int dismantleXp;
		public int sellGold;
		public int maxLimitationInDeck;
		public int order;
		public string locId;
		public int doobers;
		public List<int> upgradeCost;

		public override string ToString ()
		{
			return "[CardRarity maxLevel=\"" + maxLevel + "\", expA=\"" + expA +"\", expB=\"" + expB +"\", expC=\"" + expC +"\", dismantleXp=\"" + dismantleXp +"\", sellGold=\"" + sellGold +"\", maxLimitationInDeck=\"" + maxLimitationInDeck +"\", order=\"" + order +"\", locId=\"" + locId +"\", doobers=\"" + doobers +"\", upgradeCost=\"" + upgradeCost +"\"]";
		}
	}

	/// <summary>
	/// Holds only numeric fields. allegiance, tag and statType are plain ints with no enum typing
	/// applied here.
	/// </summary>
	[Serializable]
	public class Effect : Template
	{
		public int allegiance;
		public int tag;
		public int statType;
		public float stat;
		public float duration;
		public float range;

		/// <summary>
		/// Float fields are formatted with the current culture, so a stat of 1.5 may print as 1,5
		/// on some systems.
		/// </summary>
		public override string ToString ()
		{
			return "[Effect allegiance=\"" + allegiance + "\", tag=\"" + tag +"\", statType=\"" + statType +"\", stat=\"" + stat +"\", duration=\"" + duration +"\", range=\"" + range +"\"]";
		}
	}

	/// <summary>
	/// Follows the same pattern as Effect with more fields. statA, statB and statC are floats,
	/// while statType, targetColor, targetType and round are ints with no enum typing here.
	/// </summary>
	[Serializable]
	public class SpellTemplate : Template
	{
		public int allegiance;
		public int targetQty;
		public float targetScale;
		public float statA;
		public float statB;
		public float statC;
		public float influenceMultiplier;
		public int statType;
		public int targetColor;
		public int targetType;
		public float duration;
		public string aiInfo;
		public string aiGoodWith;
		public string aiBadAgainst;
		public string aiCategory;
		public string upgradeLocId;
		public string nameLocId;
		public int round;

		public override string ToString ()
		{
			return "[SpellTemplate allegiance=\"" + allegiance + "\", targetQty=\"" + targetQty +"\", targetScale=\"" + targetScale +"\", statA=\"" + statA +"\", statB=\"" + statB +"\", statC=\"" + statC +"\", influenceMultiplier=\"" + influenceMultiplier +"\", statType=\"" + statType +"\", targetColor=\"" + targetColor +"\", targetType=\"" + targetType +"\", duration=\"" + duration +"\", aiInfo=\"" + aiInfo +"\", aiGoodWith=\"" + aiGoodWith +"\", aiBadAgainst=\"" + aiBadAgainst +"\", aiCategory=\"" + aiCategory +"\", upgradeLocId=\"" + upgradeLocId +"\", nameLocId=\"" + nameLocId +"\", round=\"" + round +"\"]";
		}
	}
}
