using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.template;

namespace com.garrarel.snowstorm.toa.module.pve.component.data {

    [Serializable]
    public class PveCombatPool : Template {

        public string nameLocId;					// Used to display it in Battle Choice UI
        
        /// <summary>
        /// When false, combats are played in combatIdList order.
        /// </summary>
        public bool random;					// Should the combat order be random or following the list order
        
        public int levelRequirement;

        /// <summary>
        /// Starting a combat can raise NotEnoughEnergyException on "PreparePveCombat".
        /// </summary>
        public int energyCost;

        public List<string> combatIdList;

        public bool isFromTutorial;

        public override string ToString() {
            return "[PveCombatPool nameLocId=\"" + nameLocId + "\", random=\"" + random + "\", levelRequirement=\"" + levelRequirement + "\", energyCost=\"" + energyCost + "\", combatIdList=\"" + combatIdList + "\", isFromTutorial=\"" + isFromTutorial + "\"]";
        }
    }
}
