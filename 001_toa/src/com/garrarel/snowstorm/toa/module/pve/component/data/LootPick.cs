/*
 * Serializable template holding the list of PickQuantity entries for a loot pick. ToString prints
 * the list object itself, not its items.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.template;

namespace com.garrarel.snowstorm.toa.module.pve.component.data {

    [Serializable]
    public class LootPick : Template {

        public List<PickQuantity> pickQuantityList;				// Link to a sub template

        public override string ToString() {
            return "[LootPick pickQuantityList=\"" + pickQuantityList + "\"]";
        }
    }
}
