// Stand-in for the game's server: PvE combats and the loot bought after a defeat.
using System;
using System.Collections.Generic;
using System.Linq;
using com.garrarel.snowstorm.toa.module.pve.component.data;
using com.garrarel.snowstorm.toa.module.pve.exception;
using com.garrarel.snowstorm.toa.module.pve.messaging;
using com.garrarel.snowstorm.toa.module.pvp.messaging;

namespace ToaServer.Game
{
    public static class PveProcedures
    {
        public static void Register(GameWorld world)
        {
            world.Register("PreparePveCombat", (session, player, p) => Prepare(player, GameWorld.Arg<string>(p, 0)));
            world.Register("CompletePveCombat", (session, player, p) => Complete(player, GameWorld.Arg<bool>(p, 0)));
            world.Register("BuyLoot", (session, player, p) => BuyLoot(player, GameWorld.Arg<string>(p, 0), GameWorld.Arg<int>(p, 1), GameWorld.Arg<int>(p, 2)));
        }

        /// <summary>A tutorial pool (isFromTutorial, or named by TutorialConfiguration) costs no energy.</summary>
        private static bool IsTutorialPool(PveCombatPool pool)
        {
            var tutorial = GameData.Tutorial;
            return pool.isFromTutorial || pool.Id == tutorial.natureCombatPool || pool.Id == tutorial.undeadCombatPool;
        }

        /// <summary>
        /// Needs level ≥ levelRequirement, and energy ≥ energyCost after regeneration (else NotEnoughEnergyException;
        /// the client checks first). Takes the energy (from full, the refill time starts now, as the client's
        /// SpendEnergy). The combat is random from combatIdList when the pool is random, else the player's next one
        /// (it moves on after each victory and starts over after the last). The loot is rolled now and kept pending.
        /// </summary>
        private static CombatInfo Prepare(PlayerState player, string poolId)
        {
            var pool = GameData.Get<PveCombatPool>(poolId);
            var combats = pool != null && pool.combatIdList != null ? pool.combatIdList.Where(c => GameData.Get<PveCombat>(c) != null).ToList() : new List<string>();
            if (pool == null || combats.Count == 0)
            {
                throw GameWorld.Refuse("UnknownCombatPool", "No PvE pool '" + poolId + "' with combats.");
            }
            if (player.Level.level < pool.levelRequirement)
            {
                throw GameWorld.Refuse("LevelTooLow", string.Format("The pool needs level {0}.", pool.levelRequirement));
            }
            long now = GameWorld.Now();
            Rules.RegenerateEnergy(player, now);
            if (!IsTutorialPool(pool) && pool.energyCost > 0)
            {
                if (player.Energy.quantity < pool.energyCost)
                {
                    throw GameWorld.Fail(new NotEnoughEnergyException(), "NotEnoughEnergyException", string.Format("The combat costs {0} energy, the player has {1}.", pool.energyCost, player.Energy.quantity));
                }
                if (player.Energy.quantity >= GameData.Energy.maxEnergy)
                {
                    player.Energy.lastRefillTime = now;
                }
                player.Energy.quantity -= pool.energyCost;
            }
            string combatId;
            if (pool.random)
            {
                combatId = combats[player.Next(combats.Count)];
            }
            else
            {
                int next;
                player.PoolProgress.TryGetValue(pool.Id, out next);
                combatId = combats[next % combats.Count];
            }
            var combat = GameData.Get<PveCombat>(combatId);
            player.Pve = new PendingPve
            {
                PoolId = pool.Id,
                CombatId = combatId,
                UniqueId = Ids.New(),
                Loots = Rules.RollLoot(player, combat.lootTableId, combat.lootPickId)
            };
            return new CombatInfo { mLoots = new List<string>(player.Pve.Loots), mCombatId = combatId, mCombatUniqueId = player.Pve.UniqueId };
        }

        /// <summary>
        /// Victory: SOFT += softCurrencyReward, xp += experience (levelling up), every rolled loot granted (the client
        /// cannot say what it picked up). Defeat: nothing changes and the loot stays pending for BuyLoot. A combat
        /// is settled once; a second call (or none prepared) gives an empty reward.
        /// </summary>
        private static GameReward Complete(PlayerState player, bool victory)
        {
            var reward = Rules.NewReward(player);
            var pending = player.Pve;
            if (pending == null || pending.Completed)
            {
                return reward;
            }
            pending.Completed = true;
            pending.Victory = victory;
            if (!victory)
            {
                return reward;
            }
            var combat = GameData.Get<PveCombat>(pending.CombatId);
            var grant = new Grant();
            if (combat != null && combat.softCurrencyReward > 0)
            {
                player.AddCurrency((int)ECurrency.SOFT, combat.softCurrencyReward);
                grant.Soft.Add(combat.softCurrencyReward);
            }
            foreach (var lootId in pending.Loots)
            {
                Rules.GrantLoot(player, lootId, grant);
            }
            reward.lootIdList.AddRange(pending.Loots);
            pending.Loots.Clear();
            Rules.AddXp(player, combat != null ? combat.experience : 0);
            reward.xpAfter = player.Level.xp;
            reward.levelAfter = player.Level.level;
            Rules.AddGrant(player, reward, grant);
            reward.otherEntitiesUpdated.Add(Entities.Account(player));
            reward.otherEntitiesUpdated.AddRange(Entities.Currencies(player));
            int next;
            player.PoolProgress.TryGetValue(pending.PoolId, out next);
            player.PoolProgress[pending.PoolId] = next + 1;
            return reward;
        }

        /// <summary>
        /// Buys a loot left after a lost combat: it must still be pending, and the cost must be the ascending-sorted
        /// SpinConfiguration.spinCost[number of spins bought so far] in the given currency. Replies with the card, or
        /// with the currency won.
        /// </summary>
        private static object BuyLoot(PlayerState player, string lootId, int cost, int currencyType)
        {
            var pending = player.Pve;
            if (pending == null || !pending.Completed || pending.Victory || !pending.Loots.Contains(lootId))
            {
                throw GameWorld.Refuse("LootNotAvailable", "The loot '" + lootId + "' is not left from a lost combat.");
            }
            int expected = Rules.SortedCost(GameData.Spin.spinCost, pending.Spins);
            if (expected < 0 || cost != expected)
            {
                throw GameWorld.Refuse("BadLootCost", string.Format("This spin costs {0}, not {1}.", expected, cost));
            }
            Rules.Charge(player, currencyType, cost);
            pending.Spins++;
            pending.Loots.Remove(lootId);
            var grant = new Grant();
            Rules.GrantLoot(player, lootId, grant);
            if (grant.CardsTouched.Count > 0)
            {
                return Entities.Card(player, grant.CardsTouched[0]);
            }
            var loot = GameData.Get<Loot>(lootId);
            int type = loot != null && loot.lootType == (int)toa.EItemType.HARD_CURRENCY ? (int)ECurrency.HARD : (int)ECurrency.SOFT;
            return Entities.Currency(player, player.Currency(type));
        }
    }
}
