/*
 * Holds the loot for one PvE combat and decides when each piece is spawned. Card loot is grouped
 * under the card template's targetTemplateId, so it can be matched to the actor template it comes
 * from; soft and hard currency share a single coin list. DropLoot rolls for at most one piece per
 * call, trying the actor's card loot first and falling back to coins, while DropAllLoot spawns
 * every piece still pending without rolling. GetDroppedLoot collects whatever has been spawned so
 * far. When it is built with null combat loot, the collections exist but mIsInit stays false, so
 * the drop and query methods do nothing and return false or an empty list.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.toa.module.pve.component.data;
using com.garrarel.snowstorm.toa.module.card.component.data;

namespace toa
{
    public class InGameLootSystem
    {
        private bool mIsInit;
        /// <summary>
        /// Key is a card's targetTemplateId, compared against Actor.ActorTemplateId in
        /// HaveLootCard; each list keeps insertion order.
        /// </summary>
        private Dictionary<string, List<InGameLoot>> mLootActorDict;
        private List<InGameLoot> mLootCoinList;

        public InGameLootSystem(PveCombatLoot aPveLoot)
        {
            if(!mIsInit)
            {
                mLootActorDict = new Dictionary<string, List<InGameLoot>>();
                mLootCoinList = new List<InGameLoot>();

                if (aPveLoot != null)
                {
                    for (int i = 0; i < aPveLoot.RewardList.Count; i++)
                    {
                        AddLoot(aPveLoot.RewardList[i].mLoot, aPveLoot.RewardList[i].mReward);
                    }
                    mIsInit = true;
                }
            }
        }

        /// <summary>
        /// Card lists and the map itself are emptied after each entry's Clear is called; coin
        /// entries get Clear called but stay in mLootCoinList.
        /// </summary>
        public void Clear()
        {
            foreach (var list in mLootActorDict.Values)
            {
                for(int i = 0; i < list.Count; i++)
                {
                    list[i].Clear();
                }
                list.Clear();
            }
            mLootActorDict.Clear();

            for(int i = 0; i < mLootCoinList.Count; i++)
            {
                mLootCoinList[i].Clear();
            }
        }
        public void DropAllLoot(UnityEngine.Vector3 aPosition)
        {
            // No drop roll here: every piece not yet spawned is spawned at the same position, card
            // loot first and then coins.
            if(mIsInit)
            {
                foreach(var list in mLootActorDict.Values)
                {
                    for(int i = 0; i < list.Count; i++)
                    {
                        if(!list[i].IsDropped)
                        {
                            list[i].Drop(aPosition);
                        }
                    }
                }
                for(int i = 0; i < mLootCoinList.Count; i++)
                {
                    if (!mLootCoinList[i].IsDropped)
                    {
                        mLootCoinList[i].Drop(aPosition);
                    }
                }
            }
        }

        public bool DropLoot(Actor aActor)
        {
            bool isDropped = false;
            if (mIsInit)
            {
                // Spells use their own transform height instead of the shadow's, so their loot
                // starts its fall from where the spell is.
                UnityEngine.Vector3 dropPosition = aActor.GetShadowPosition();

                if (aActor.Info.role == (int)EActorRole.SPELL)
                {
                    dropPosition.y = aActor.transform.position.y;
                }

                InGameLoot loot;
                if(HaveLootCard(aActor.ActorTemplateId, out loot))
                {
                    // A failed roll leaves the card undropped, so it can be rolled again the next
                    // time an actor with this template is passed in.
                    isDropped = Drop(loot, dropPosition);
                }
                // At most one piece per call. For example, if the actor's card has a 30% rate and
                // the roll is 55, the first undropped coin is then rolled at the coin rate.
                if(!isDropped && HaveLootCoin(out loot))
                {
                    isDropped = Drop(loot, dropPosition);
                }
            }
            return isDropped;
        }
        public List<InGameLoot> GetDroppedLoot()
        {
            // A new list is built on each call, with cards in map order followed by coins.
            List<InGameLoot> dropLootList = new List<InGameLoot>();
            if (mIsInit)
            {
                foreach (var list in mLootActorDict.Values)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].IsDropped)
                        {
                            dropLootList.Add(list[i]);
                        }
                    }
                }
                for (int i = 0; i < mLootCoinList.Count; i++)
                {
                    if (mLootCoinList[i].IsDropped)
                    {
                        dropLootList.Add(mLootCoinList[i]);
                    }
                }
            }
            return dropLootList;
        }

        private void AddLoot(com.garrarel.snowstorm.toa.module.pve.component.data.Loot aLoot, SReward aReward)
        {
            switch ((EItemType)aLoot.lootType)
            {
                case EItemType.CARD_COMMON:
                case EItemType.CARD_RARE:
                case EItemType.CARD_EPIC:
                case EItemType.CARD_LEGENDARY:
                    // The card template supplies targetTemplateId, which decides which actor
                    // template's list receives this loot; several cards with the same target are
                    // appended to one list.
                    com.garrarel.snowstorm.toa.module.card.component.data.TCard card = FrimaEngine.MonoSingleton<DataManager>.Instance.GetCardTemplate(aLoot.lootTemplateId);
                    if (!mLootActorDict.ContainsKey(card.targetTemplateId))
                    {
                        List<InGameLoot> lootList = new List<InGameLoot>();
                        lootList.Add(new InGameLoot(aLoot, aReward));
                        mLootActorDict.Add(card.targetTemplateId, lootList);
                    }
                    else
                    {
                        List<InGameLoot> lootList = mLootActorDict[card.targetTemplateId];
                        lootList.Add(new InGameLoot(aLoot, aReward));
                    }
                    break;
                case EItemType.SOFT_CURRENCY:
                case EItemType.HARD_CURRENCY:
                    // Item types other than cards and currencies match no case and are not stored.
                    mLootCoinList.Add(new InGameLoot(aLoot, aReward));
                    break;
            }
        }
        private bool Drop(InGameLoot aInGameLoot, UnityEngine.Vector3 aPosition)
        {
            // Loot that fails its roll is neither spawned nor marked, so it stays available.
            if(aInGameLoot.IsCanBeDrop())
            {
                aInGameLoot.Drop(aPosition);
                return true;
            }
            return false;
        }

        private bool HaveLootCard(string aActorTemplateId, out InGameLoot aInGameLoot)
        {
            // Returns the first undropped entry in insertion order; the out value is null whenever
            // false is returned.
            if(mLootActorDict.ContainsKey(aActorTemplateId))
            {
                for(int i = 0; i < mLootActorDict[aActorTemplateId].Count; i++)
                {
                    if(!mLootActorDict[aActorTemplateId][i].IsDropped)
                    {
                        aInGameLoot = mLootActorDict[aActorTemplateId][i];
                        return true;
                    }
                }
            }
            aInGameLoot = null;
            return false;
        }
        private bool HaveLootCoin(out InGameLoot aInGameLoot)
        {
            // Coins are taken in insertion order and are not tied to any actor.
            for(int i = 0; i < mLootCoinList.Count; i++)
            {
                if(!mLootCoinList[i].IsDropped)
                {
                    aInGameLoot = mLootCoinList[i];
                    return true;
                }
            }
            aInGameLoot = null;
            return false;
        }
    }
}
