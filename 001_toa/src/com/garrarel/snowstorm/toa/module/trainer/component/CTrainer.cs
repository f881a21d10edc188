/*
 * Unity component that exposes a trainer's deck list from its data part and its fixed settings
 * from the template cache. The template-backed properties are read-only and go through the
 * TTrainer lookup on each access.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.garrarel.snowstorm.toa.module.trainer.component.data;
using allalor.common.patterns;
using com.garrarel.snowstorm.template;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.attribute;
using com.garrarel.snowstorm.toa.module.trainer.component.collection;

namespace com.garrarel.snowstorm.toa.module.trainer.component {
  [System.Serializable]
  [AddComponentMenu("SnowStorm/CTrainer")]
  public class CTrainer : MonoBehaviour {
    /// <summary>
    /// Holds the per-entity state. DeckList reads and writes it directly, so it must be assigned
    /// before DeckList is used.
    /// </summary>
    [DataComponentPart]
    public DTrainer dTrainer;

    //Template from the TemplateManager
    public TTrainer TTrainer {
      get {
        // Each read fetches SnowstormView from the same GameObject and looks its TemplateId up
        // again. Nothing is cached here, and the view must be present.
        SnowstormView tView = GetComponent<SnowstormView>();
        return TemplateManager.Instance.TemplateCache.Get<TTrainer>(tView.TemplateId);
      }
    }

    //Operation
    public List<EntityId> DeckList
    {
      get
      {
        return dTrainer.deckList;
      }
      set
      {
        // Replaces the list reference itself; the entries are not copied.
        dTrainer.deckList = value;
      }
    }

    //Template
    public int Faction
    {
      get
      {
        // This property and each one below read a single TTrainer field and pay the full template
        // lookup each time. When several fields are needed, reading TTrainer once avoids the
        // repeated lookups.
        return TTrainer.faction;
      }
    }
    public string NameLocId
    {
      get
      {
        return TTrainer.nameLocId;
      }
    }
    public string DescLocId
    {
      get
      {
        return TTrainer.descLocId;
      }
    }
    public string LoreLocId
    {
      get
      {
        return TTrainer.loreLocId;
      }
    }
    public string ActorTemplateId
    {
      get
      {
        return TTrainer.actorTemplateId;
      }
    }
    public string ConceptImg
    {
      get
      {
        return TTrainer.conceptImg;
      }
    }
    public string DeckImg
    {
      get
      {
        return TTrainer.deckImg;
      }
    }
    public string MatchImg
    {
      get
      {
        return TTrainer.matchImg;
      }
    }
    public string SkillImg
    {
      get
      {
        return TTrainer.skillImg;
      }
    }
    public string HudImg
    {
      get
      {
        return TTrainer.hudImg;
      }
    }
    public string HurtImg
    {
      get
      {
        return TTrainer.hurtImg;
      }
    }
    public string SfxEntrance
    {
      get
      {
        return TTrainer.sfxEntrance;
      }
    }
    public string SfxDeath
    {
      get
      {
        return TTrainer.sfxDeath;
      }
    }
    public int HardCurrencyPrice
    {
      get
      {
        return TTrainer.hardCurrencyPrice;
      }
    }
    public bool IsAHideout
    {
      get
      {
        return TTrainer.isAHideout;
      }
    }
    public int Order
    {
      get
      {
        return TTrainer.order;
      }
    }
  }
}
