/*
 * Message holding a list of loot strings and two combat identifier strings.
 */
using System.Collections.Generic;

namespace com.garrarel.snowstorm.toa.module.pve.messaging
{
    public class CombatInfo
    {
        public List<string> mLoots;
		public string mCombatId;
		public string mCombatUniqueId;
    }
}
