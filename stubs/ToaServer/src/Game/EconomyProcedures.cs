// Stand-in for the game's server: currency, shop, energy and gacha.
using System;
using System.Collections.Generic;
using System.Linq;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.gacha.component.data;
using com.garrarel.snowstorm.toa.module.pve.component.data;
using com.garrarel.snowstorm.toa.module.pvp.messaging;
using com.garrarel.snowstorm.toa.module.shop.component.data;
using toa;

namespace ToaServer.Game
{
    public static class EconomyProcedures
    {
        /// <summary>Tutorial step at which the tutorial is done (TutorialManager.ETutorialStep.STEP_DONE).</summary>
        private const int TutorialDone = 24;

        public static void Register(GameWorld world)
        {
            // Only HARD → SOFT exists in the client (PopupNotEnoughSC): qtyUsed must be at least
            // ceil(qtyAdded / hardToSoftCurrencyConversion).
            world.Register("BuyCurrency", (session, player, p) =>
            {
                int used = GameWorld.Arg<int>(p, 0), added = GameWorld.Arg<int>(p, 1);
                int qtyUsed = GameWorld.Arg<int>(p, 2), qtyAdded = GameWorld.Arg<int>(p, 3);
                int conversion = Math.Max(1, GameData.Currency.hardToSoftCurrencyConversion);
                if (used != (int)ECurrency.HARD || added != (int)ECurrency.SOFT || qtyAdded < 0 || qtyUsed < (qtyAdded + conversion - 1) / conversion)
                {
                    throw GameWorld.Refuse("BadConversion", string.Format("{0} of currency {1} do not buy {2} of currency {3}.", qtyUsed, used, qtyAdded, added));
                }
                Rules.Charge(player, used, qtyUsed);
                player.AddCurrency(added, qtyAdded);
                return null;
            });
            world.Register("BuyItem", (session, player, p) =>
            {
                BuyItem(player, GameWorld.Arg<string>(p, 0));
                return null;
            });
            world.Register("BuyEnergy", (session, player, p) =>
            {
                int quantity = GameWorld.Arg<int>(p, 0);
                if (quantity <= 0)
                {
                    throw GameWorld.Refuse("BadQuantity", "Buy at least one energy.");
                }
                long now = GameWorld.Now();
                Rules.RegenerateEnergy(player, now);
                Rules.Charge(player, (int)ECurrency.HARD, (long)quantity * GameData.Energy.hardCurrencyCost);
                player.Energy.quantity += quantity;
                return null;
            });
            world.Register("UseGacha", (session, player, p) => UseGacha(player, GameWorld.Arg<string>(p, 0), false));
            world.Register("UsePvpGacha", (session, player, p) => UseGacha(player, GameWorld.Arg<string>(p, 0), true));
        }

        /// <summary>
        /// Charges currencyCost in currencyType (SOFT or HARD) and grants `quantity` of itemType (currency, or copies
        /// of the card itemId). Real-money items (ECurrency.REAL) are refused: no receipt reaches the server, so
        /// no payment can be checked.
        /// </summary>
        private static void BuyItem(PlayerState player, string itemId)
        {
            var item = GameData.Get<ShopItem>(itemId);
            if (item == null)
            {
                throw GameWorld.Refuse("UnknownItem", "No shop item '" + itemId + "'.");
            }
            if (item.currencyType != (int)ECurrency.SOFT && item.currencyType != (int)ECurrency.HARD)
            {
                throw GameWorld.Refuse("PurchaseNotVerified", "The item '" + itemId + "' is paid in currency " + item.currencyType + ", which the server cannot take.");
            }
            Rules.Charge(player, item.currencyType, (long)Math.Ceiling(item.currencyCost));
            switch (item.itemType)
            {
                case (int)EItemType.SOFT_CURRENCY:
                    player.AddCurrency((int)ECurrency.SOFT, item.quantity);
                    break;
                case (int)EItemType.HARD_CURRENCY:
                    player.AddCurrency((int)ECurrency.HARD, item.quantity);
                    break;
                default:
                    if (Rules.IsCardLoot(item.itemType) && GameData.Get<TCard>(item.itemId) != null)
                    {
                        Rules.AddCard(player, item.itemId, Math.Max(1, item.quantity), null);
                    }
                    break;
            }
        }

        /// <summary>
        /// Opens a pack. UseGacha charges hardCurrencyCost HC, except the first "Gacha_Trainer" pack while the
        /// tutorial is not done. UsePvpGacha is free but needs rankRequirement ≤ rank and the arena timer
        /// (pvpGachaLastOpening + rankGachaTimerInMinutes) passed; it restarts the timer. The roll comes from the
        /// pack's lootTableId/lootPickId, then the guarantees are topped up: guaranteeX cards of at least rarity X
        /// (drawn from the table's loots of rarity X), plus guaranteeSoft/HardCurrency. At least one card is
        /// always given (the client's box never opens otherwise).
        /// </summary>
        private static GameReward UseGacha(PlayerState player, string gachaId, bool pvp)
        {
            var gacha = GameData.Get<Gacha>(gachaId);
            if (gacha == null)
            {
                throw GameWorld.Refuse("UnknownGacha", "No gacha '" + gachaId + "'.");
            }
            long now = GameWorld.Now();
            var stats = player.PvpStats;
            if (pvp)
            {
                if (gacha.rankRequirement > stats.rank)
                {
                    throw GameWorld.Refuse("RankTooLow", string.Format("The pack needs rank {0}, the player is rank {1}.", gacha.rankRequirement, stats.rank));
                }
                if (stats.pvpGachaLastOpening + GameData.Gacha.rankGachaTimerInMinutes * 60000L >= now)
                {
                    throw GameWorld.Refuse("GachaTimerRunning", "The arena pack is not ready yet.");
                }
                stats.pvpGachaLastOpening = now;
            }
            else if (gacha.Name == "Gacha_Trainer" && player.TutorialStep < TutorialDone && !player.FreeTrainerPackUsed)
            {
                player.FreeTrainerPackUsed = true;
            }
            else
            {
                Rules.Charge(player, (int)ECurrency.HARD, gacha.hardCurrencyCost);
            }

            var grant = new Grant();
            var lootIds = Rules.RollLoot(player, gacha.lootTableId, gacha.lootPickId);
            var rolledRarities = new List<int>();
            foreach (var lootId in lootIds)
            {
                var loot = GameData.Get<Loot>(lootId);
                if (loot != null && Rules.IsCardLoot(loot.lootType))
                {
                    rolledRarities.Add(GameData.RarityValue(GameData.Get<TCard>(loot.lootTemplateId)));
                }
                Rules.GrantLoot(player, lootId, grant);
            }
            var table = GameData.Get<LootTable>(gacha.lootTableId);
            var tableLoots = table != null && table.lootIdList != null
                ? table.lootIdList.Select(GameData.Get<Loot>).Where(l => l != null && Rules.IsCardLoot(l.lootType) && GameData.Get<TCard>(l.lootTemplateId) != null).ToList()
                : new List<Loot>();
            var guarantees = new[]
            {
                Tuple.Create((int)ERarity.LEGENDARY, gacha.guaranteeLegendary),
                Tuple.Create((int)ERarity.EPIC, gacha.guaranteeEpic),
                Tuple.Create((int)ERarity.RARE, gacha.guaranteeRare),
                Tuple.Create((int)ERarity.COMMON, gacha.guaranteeCommon)
            };
            foreach (var guarantee in guarantees)
            {
                var ofRarity = tableLoots.Where(l => GameData.RarityValue(GameData.Get<TCard>(l.lootTemplateId)) == guarantee.Item1).ToList();
                int missing = guarantee.Item2 - rolledRarities.Count(r => r >= guarantee.Item1);
                for (int i = 0; i < missing && ofRarity.Count > 0; i++)
                {
                    var loot = ofRarity[Rules.Pick(player, ofRarity, l => l.weight)];
                    lootIds.Add(loot.Id);
                    rolledRarities.Add(guarantee.Item1);
                    Rules.GrantLoot(player, loot.Id, grant);
                }
            }
            if (grant.CardTemplatesWon.Count == 0 && tableLoots.Count > 0)
            {
                var loot = tableLoots[Rules.Pick(player, tableLoots, l => l.weight)];
                lootIds.Add(loot.Id);
                Rules.GrantLoot(player, loot.Id, grant);
            }
            if (gacha.guaranteeSoftCurrency > 0)
            {
                player.AddCurrency((int)ECurrency.SOFT, gacha.guaranteeSoftCurrency);
                grant.Soft.Add(gacha.guaranteeSoftCurrency);
            }
            if (gacha.guaranteeHardCurrency > 0)
            {
                player.AddCurrency((int)ECurrency.HARD, gacha.guaranteeHardCurrency);
                grant.Hard.Add(gacha.guaranteeHardCurrency);
            }

            var reward = Rules.NewReward(player);
            reward.lootIdList.AddRange(lootIds);
            Rules.AddGrant(player, reward, grant);
            reward.otherEntitiesUpdated.AddRange(Entities.Currencies(player));
            if (pvp)
            {
                reward.otherEntitiesUpdated.Add(Entities.PvpStats(player));
            }
            return reward;
        }
    }
}
