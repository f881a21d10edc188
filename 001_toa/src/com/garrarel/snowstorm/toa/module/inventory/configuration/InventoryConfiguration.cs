/*
 * Serializable inventory template with two lists of Filter entries for essence and level buttons,
 * their maximums, a card limit for fusion and a sell quantity.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.inventory.component.data;

namespace com.garrarel.snowstorm.toa.module.inventory.configuration
{
    [Serializable]
    public class InventoryConfiguration : Template
    {
        public List<Filter> essenceBtnList;

        public List<Filter> levelBtnList;

        public int essenceMax;

        public int levelMax;

        public int maxCardNumberForFusion;

        public int sellDoobersQuantity;

        public override string ToString()
        {
            // Both lists print as their type name rather than their entries, because List does not
            // override ToString, so Filter's own ToString is not reached.
            return
                "[InventoryConfiguration essenceBtnList=\"" + essenceBtnList + "\", levelBtnList=\"" + levelBtnList
                + "\", essenceMax=\"" + essenceMax + "\", levelMax=\"" + levelMax + "\", maxCardNumberForFusion=\""
                + maxCardNumberForFusion + "\", sellDoobersQuantity=\"" + sellDoobersQuantity + "\"]";
        }
    }
}
