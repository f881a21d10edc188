using System;
using com.garrarel.snowstorm.template;

namespace com.garrarel.snowstorm.toa.module.pve.component.data {
    [Serializable]
    public class Loot : Template {

        /// <summary>
        /// Shown code does not map rarity values, so keep them matching the LootChance weights for
        /// the same rarity.
        /// </summary>
        public int rarity;
        
        public int lootType;
        
        public string lootTemplateId;

        /// <summary>
        /// Relative weight: with weights 1 and 3, the second loot is picked three times out of
        /// four.
        /// </summary>
        public int weight;							// Weight against all the other loots in the LootTable
        
        public int quantity;							// Quantity of this loot added to the inventory if get picked
        
        public override string ToString() {
            return "[Loot rarity=\"" + rarity + "\", lootType=\"" + lootType + "\", lootTemplateId=\"" + lootTemplateId + "\", weight=\"" + weight + "\", quantity=\"" + quantity + "\"]";
        }
    }
}
