using System;
using com.garrarel.snowstorm.template;

namespace com.garrarel.snowstorm.toa.module.pve.component.data {
    [Serializable]
    public class PickQuantity : Template {

        /// <summary>
        /// With entries of quantity 1 weight 75 and quantity 2 weight 25, two picks come up one
        /// time in four.
        /// </summary>
        public int quantity;							// Number of time the player could pick a reward
        public int weight;								// Weight of that number of pick quantity (usually 100)

        public override string ToString() {
            return "[PickQuantity quantity=\"" + quantity + "\", weight=\"" + weight + "\"]";
        }
    }
}
