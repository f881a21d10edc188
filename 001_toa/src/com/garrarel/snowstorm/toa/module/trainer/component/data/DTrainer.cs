/*
 * Serializable data part of a trainer that holds its deck as entity ids.
 */
using System;
using System.Collections.Generic;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.attribute;

namespace com.garrarel.snowstorm.toa.module.trainer.component.data {
  [Serializable]
  [DataComponentAttribute]
  public class DTrainer {
    public List<EntityId> deckList;

    public DTrainer() {
    }

    public override string ToString() {
      // deckList prints as the list type name, not as its entries.
      return "[DTrainer deckList=\"" + deckList + "\"]";
    }
  }
}
