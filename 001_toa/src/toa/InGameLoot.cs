/*
 * Wraps one PvE loot entry together with its reward. It maps the loot's item type to a drop
 * category, rolls whether the loot drops, and spawns a loot prefab in the battleground at most
 * once. Drop rates come from the shared parameter manager, and item types that are not cards or
 * currencies get the INVALID category and a rate of 0.
 */
using FrimaEngine;
using System;
using com.garrarel.snowstorm.toa.module.pve.component.data;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.player.component;
using UnityEngine;

namespace toa
{
    public class InGameLoot
    {
        private bool mIsDropped;
        private com.garrarel.snowstorm.toa.module.pve.component.data.Loot mLoot;
        private SReward mReward;

        public com.garrarel.snowstorm.toa.module.pve.component.data.Loot DroppedLoot
        {
            get { return mLoot; }
        }
        public EDropType DropType
        {
            get
            {
                // Both currency types share the COIN category; any other item type yields INVALID.
                switch ((EItemType)mLoot.lootType)
                {
                    case EItemType.CARD_COMMON: return EDropType.COMMON;
                    case EItemType.CARD_RARE: return EDropType.RARE;
                    case EItemType.CARD_EPIC: return EDropType.EPIC;
                    case EItemType.CARD_LEGENDARY: return EDropType.LEGENDARY;
                    case EItemType.SOFT_CURRENCY: return EDropType.COIN;
                    case EItemType.HARD_CURRENCY: return EDropType.COIN;
                }
                return EDropType.INVALID;
            }
        }
        public bool IsDropped
        {
            get { return mIsDropped; }
        }
        public SReward Reward
        {
            get { return mReward; }
        }

        public InGameLoot(com.garrarel.snowstorm.toa.module.pve.component.data.Loot aLoot, SReward aReward)
        {
            mIsDropped = false;
            mLoot = aLoot;
            mReward = aReward;
        }
        public void Clear()
        {
            
        }
        public void Drop(Vector3 aPosition)
        {
            // mIsDropped is set even when the prefab fails to load, the LootUI component is
            // missing or there is no current player, so the loot is counted as dropped without
            // anything being spawned.
            if (!mIsDropped)
            {
                GameObject lootObject = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.Loot));
                if (lootObject)
                {
                    GameObject lootInstance = GameObject.Instantiate<GameObject>(lootObject);
                    if (lootInstance)
                    {
                        LootUI lootUI = lootInstance.GetComponent<LootUI>();
                        if (lootUI && Player.CurrentPlayer != null)
                        {
                            // The loot is registered with the battleground before Spawn positions
                            // it.
                            Battleground.Instance.AddLootToBattleground(lootUI);
                            lootUI.Spawn(DropType, aPosition, Player.CurrentPlayer.PlayerSide);
                        }
                    }
                }
                mIsDropped = true;
            }
        }
        public bool IsCanBeDrop()
        {
            int dropRate = GetDropRate();
            // Random.Range with int arguments excludes the maximum, so the roll is 1..100. A rate
            // of 30 succeeds on rolls 1–30, which is 30%; a rate of 0 never drops and a rate of
            // 100 or more always drops.
            int dropPercentage = UnityEngine.Random.Range(1, 101);
            return (dropPercentage <= dropRate);
        }

        private int GetDropRate()
        {
            switch ((EItemType)mLoot.lootType)
            {
                case EItemType.CARD_COMMON: return MonoSingleton<ParameterManager>.Instance.GetDropRate(EDropType.COMMON);
                case EItemType.CARD_RARE: return MonoSingleton<ParameterManager>.Instance.GetDropRate(EDropType.RARE);
                case EItemType.CARD_EPIC: return MonoSingleton<ParameterManager>.Instance.GetDropRate(EDropType.EPIC);
                case EItemType.CARD_LEGENDARY: return MonoSingleton<ParameterManager>.Instance.GetDropRate(EDropType.LEGENDARY);
                case EItemType.SOFT_CURRENCY: return MonoSingleton<ParameterManager>.Instance.GetDropRate(EDropType.COIN);
                case EItemType.HARD_CURRENCY: return MonoSingleton<ParameterManager>.Instance.GetDropRate(EDropType.COIN);
            }
            // Unknown item types get a rate of 0, so IsCanBeDrop never returns true for them.
            return 0;
        }
    }
}
