/*
 * Serializable template holding an essence's upgrade cost, cap and eps value; ToString prints all
 * three for logging.
 */
using System;
using com.garrarel.snowstorm.template;

namespace com.garrarel.snowstorm.toa.module.pve.component.data {
    [Serializable]
    public class Essence : Template {

        public int upgradeCost;					// -1 if it cannot be upgraded
        public int cap;
        public float eps;
        
        public override string ToString() {
            return "[Essence upgradeCost=\"" + upgradeCost + "\", cap=\"" + cap + "\", eps=\"" + eps + "\"]";
        }
    }
}
