/*
 * Serializable template holding a trainer's fixed settings: faction, localisation ids, image and
 * sound names, price and ordering. CTrainer reads these fields through its template lookup.
 */
using System;
using com.garrarel.snowstorm.core.level.component;
using com.garrarel.snowstorm.core.module.data;
using com.garrarel.entitysystem.entity;
using allalor.common.patterns;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.template.attribute;

namespace com.garrarel.snowstorm.toa.module.trainer.component.data {
  [Serializable]
  [TemplateComponentAttribute]
  public class TTrainer : Template {
    /// <summary>
    /// Kept as a plain int; nothing here maps it to a faction type.
    /// </summary>
    public int faction;
    public string nameLocId;
    public string descLocId;
    public string loreLocId;
    public string actorTemplateId;
    public string conceptImg;
    public string deckImg;
    public string matchImg;
    public string skillImg;
    public string hudImg;
    public string hurtImg;
    public string sfxEntrance;
    public string sfxDeath;
    public int hardCurrencyPrice;
    public bool isAHideout;
    public int order;

    public TTrainer(){
    }

    public override string ToString() {
      // Every field is wrapped in quotes, the numbers and the bool included. A new field must be
      // added here too, or it is left out of this text.
      return "[TTrainer faction=\"" + faction + "\", nameLocId=\"" + nameLocId + "\", descLocId=\"" + descLocId + 
      "\", loreLocId=\"" + loreLocId + "\", actorTemplateId=\"" + actorTemplateId +
      "\", conceptImg=\"" + conceptImg + "\", deckImg=\"" + deckImg + "\", matchImg=\"" + matchImg +
      "\", skillImg=\"" + skillImg + "\", hudImg=\"" + hudImg + "\", hurtImg=\"" + hurtImg +
      "\", sfxEntrance=\"" + sfxEntrance + "\", sfxDeath=\"" + sfxDeath + "\", hardCurrencyPrice=\"" + hardCurrencyPrice +
      "\", isAHideout=\"" + isAHideout + "\", order=\"" + order + "\"]";
    }
  }
}
