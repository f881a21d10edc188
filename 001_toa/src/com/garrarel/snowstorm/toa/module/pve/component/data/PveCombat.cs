/*
 * Serializable template describing one PvE combat: its order, its soft-currency and experience
 * rewards, and the ids of its loot table and loot pick templates. It also holds the battleground
 * size, the IA deck id and the IA behaviour. PveModule fetches it by combat id when a
 * PreparePveCombat answer arrives.
 */
using System;
using com.garrarel.snowstorm.template;

namespace com.garrarel.snowstorm.toa.module.pve.component.data {
    [Serializable]
    public class PveCombat : Template {
		public int orderId;

        public int softCurrencyReward;

        public int experience;

        public string lootTableId;

        public string lootPickId;
        
		public float battlegroundSize;						// Size of the battleground on on Y axis

        public string deckId;								// The IA Deck


		public string iaBehavior;                           // The IA behaviour

		public override string ToString() {
            return "[PveCombat orderId=\"" + orderId + "\", softCurrencyReward=\"" + softCurrencyReward + "\", experience=\"" + experience + "\", lootTableId=\"" + lootTableId + "\", lootPickId=\"" + lootPickId + "\", battlegroundSize=\"" + battlegroundSize + "\", deckId=\"" + deckId + "\", iaBehavior=\"" + iaBehavior + "\"]";
        }
    }
}
