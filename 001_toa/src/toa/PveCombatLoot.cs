/*
 * Turns a combat's loot ID list into loot templates paired with reward descriptions, built once in
 * the constructor and kept in list order. Each reward's type comes from the loot's item type, and
 * a card template is fetched only for card rewards. The combat IDs are read straight from the
 * stored combat info.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.toa.module.pve.component.data;
using com.garrarel.snowstorm.toa.module.pve.messaging;

namespace toa {
    public class PveCombatLoot {

        CombatInfo mCombatInfo;
        List<SPveLoot> mRewardList;

        public PveCombatLoot(CombatInfo aCombatLootInfo) {

            mCombatInfo = aCombatLootInfo;

            mRewardList = new List<SPveLoot>();
            int lLength = mCombatInfo.mLoots.Count;
            // One struct value is reused across iterations; because it is a value type, each Add
            // stores a separate copy in the list.
            SPveLoot lPveLoot = new SPveLoot();
            for(int loop = 0; loop < lLength; loop++) {
                lPveLoot.mLoot = DataManager.Instance.GetLootTemplate(mCombatInfo.mLoots[loop]);
                lPveLoot.mReward = CreateReward(lPveLoot.mLoot);
                mRewardList.Add(lPveLoot);
            }
        }

        public string CombatID {
            get {
                return mCombatInfo.mCombatId;
            }
        }

        public string CombatUniqueID {
            get {
                return mCombatInfo.mCombatUniqueId;
            }
        }

        /// <summary>
        /// Returns the internal list itself, so changes by callers alter this object's rewards.
        /// </summary>
        public List<SPveLoot> RewardList {
            get {
                return mRewardList;
            }
        }

        SReward CreateReward(Loot aLoot) {

            SReward lReward = new SReward();
            // The loot's numeric type is cast to EItemType before it is mapped to a reward type.
            lReward.mType = GetRewardType((EItemType)aLoot.lootType);
            // Quantity is copied for every reward type, card rewards included.
            lReward.mCurrencyQuantity = aLoot.quantity;
            if(lReward.mType == ERewardType.CARD) {
                lReward.mCard = DataManager.Instance.GetCardTemplate(aLoot.lootTemplateId);
            } else {
                lReward.mCard = null;
            }
            return lReward;
        }

        /// <summary>
        /// Maps the four card rarities to CARD, soft and hard currency to their currency types, and
        /// any other item type to NONE.
        /// </summary>
        ERewardType GetRewardType(EItemType aType) {
            switch(aType) {
                case EItemType.CARD_COMMON:
                case EItemType.CARD_RARE:
                case EItemType.CARD_EPIC:
                case EItemType.CARD_LEGENDARY:
                       return ERewardType.CARD;
                case EItemType.SOFT_CURRENCY:
                        return ERewardType.CURRENCY_SOFT;
                case EItemType.HARD_CURRENCY:
                        return ERewardType.CURRENCY_HARD;
                default:
                        return ERewardType.NONE;
            }
        }

        /// <summary>
        /// Pairs a loot template with the reward built from it.
        /// </summary>
        public struct SPveLoot {
            public SReward mReward;
            public Loot mLoot;
        }
    }
}
