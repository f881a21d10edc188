/*
 * Serializable template holding one integer weight for each of four rarity tiers: common, rare,
 * epic and legendary. ToString prints all four in one bracketed line.
 */
using System;
using com.garrarel.snowstorm.template;

namespace com.garrarel.snowstorm.toa.module.pve.component.data {
    [Serializable]
    public class LootChance : Template {

        public int commonWeight;
        
        public int rareWeight;
        
        public int epicWeight;
        
        public int legendaryWeight;

        public override string ToString() {
            return "[LootChance commonWeight=\"" + commonWeight + "\", rareWeight=\"" + rareWeight + "\", epicWeight=\"" + epicWeight + "\", legendaryWeight=\"" + legendaryWeight + "\"]";
        }
    }
}
