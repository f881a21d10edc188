using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.template;

namespace com.garrarel.snowstorm.toa.module.pve.component.data {

    [Serializable]
    public class LootTable : Template {

        /// <summary>
        /// Holds Loot template ids; the rarity weights come from the LootChance template named by
        /// lootChanceId.
        /// </summary>
        public List<string> lootIdList;				// Link to a sub template
        
        public string lootChanceId;				// Link to a sub template

        public override string ToString() {
            return "[LootTable lootIdList=\"" + lootIdList + "\", lootChanceId=\"" + lootChanceId + "\"]";
        }
    }
}
