// Stand-in for the game's server: rules shared by several procedures (energy, xp, loot, cards, ranks, rewards).
using System;
using System.Collections.Generic;
using System.Linq;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.pve.component.data;
using com.garrarel.snowstorm.toa.module.pvp.configuration;
using com.garrarel.snowstorm.toa.module.pvp.messaging;
using toa;

namespace ToaServer.Game
{
    /// <summary>What a loot roll or a grant gave: card copies by template, and currency piles.</summary>
    public class Grant
    {
        public readonly List<string> CardTemplatesWon = new List<string>();
        public readonly List<CardState> CardsTouched = new List<CardState>();
        public readonly List<int> Soft = new List<int>();
        public readonly List<int> Hard = new List<int>();
    }

    public static class Rules
    {
        /// <summary>
        /// Energy regeneration (mirrors EnergySupervisor / DataManager.IncreaseEnergy): n = whole refill intervals
        /// since lastRefillTime; quantity = min(max, quantity + n); lastRefillTime moves n intervals on, or to now
        /// once full. Energy above the maximum (bought) is kept.
        /// </summary>
        public static void RegenerateEnergy(PlayerState player, long now)
        {
            var config = GameData.Energy;
            var energy = player.Energy;
            if (energy.quantity >= config.maxEnergy)
            {
                energy.lastRefillTime = now;
                return;
            }
            long interval = Math.Max(1, config.secondsBeforeRefill) * 1000L;
            long n = (now - energy.lastRefillTime) / interval;
            if (n <= 0)
            {
                return;
            }
            energy.quantity = (int)Math.Min(config.maxEnergy, energy.quantity + n);
            energy.lastRefillTime = energy.quantity >= config.maxEnergy ? now : energy.lastRefillTime + n * interval;
        }

        /// <summary>Adds xp within the level, levelling up by xpToReachNextLevel up to maxLevel (where xp stays 0).</summary>
        public static void AddXp(PlayerState player, long xp)
        {
            var level = player.Level;
            level.xp += Math.Max(0, xp);
            int maxLevel = Math.Max(1, GameData.Player.maxLevel);
            while (level.level < maxLevel)
            {
                long need = GameData.XpToNextLevel(level.level);
                if (need <= 0 || level.xp < need)
                {
                    break;
                }
                level.xp -= need;
                level.level++;
            }
            if (level.level >= maxLevel)
            {
                level.level = maxLevel;
                level.xp = 0;
            }
        }

        /// <summary>Weighted pick of an index; -1 when the list is empty. Weights of 0 or less count as 0 (all 0: uniform).</summary>
        public static int Pick<T>(PlayerState player, IList<T> items, Func<T, int> weight)
        {
            if (items == null || items.Count == 0)
            {
                return -1;
            }
            long total = items.Sum(i => (long)Math.Max(0, weight(i)));
            if (total <= 0)
            {
                return player.Next(items.Count);
            }
            long roll = player.Next((int)Math.Min(int.MaxValue, total));
            for (int i = 0; i < items.Count; i++)
            {
                roll -= Math.Max(0, weight(items[i]));
                if (roll < 0)
                {
                    return i;
                }
            }
            return items.Count - 1;
        }

        /// <summary>
        /// A loot roll: the number of picks weighted from LootPick (1 when it has none); for each pick a rarity by the
        /// table's LootChance weights (common..legendary = ERarity 1..4), then a Loot of that rarity from
        /// LootTable.lootIdList by weight (any loot of the table when none has that rarity). Returns Loot ids.
        /// </summary>
        public static List<string> RollLoot(PlayerState player, string lootTableId, string lootPickId)
        {
            var result = new List<string>();
            var table = GameData.Get<LootTable>(lootTableId);
            if (table == null || table.lootIdList == null)
            {
                return result;
            }
            var loots = table.lootIdList.Select(GameData.Get<Loot>).Where(l => l != null).ToList();
            if (loots.Count == 0)
            {
                return result;
            }
            int picks = 1;
            var pick = GameData.Get<LootPick>(lootPickId);
            if (pick != null && pick.pickQuantityList != null && pick.pickQuantityList.Count > 0)
            {
                var quantities = pick.pickQuantityList.Where(q => q != null).ToList();
                int index = Pick(player, quantities, q => q.weight);
                picks = index >= 0 ? quantities[index].quantity : 1;
            }
            var chance = GameData.Get<LootChance>(table.lootChanceId);
            for (int i = 0; i < picks; i++)
            {
                var candidates = loots;
                if (chance != null)
                {
                    var weights = new[] { chance.commonWeight, chance.rareWeight, chance.epicWeight, chance.legendaryWeight };
                    int rarity = (int)ERarity.COMMON + Pick(player, weights, w => w);
                    var ofRarity = loots.Where(l => l.rarity == rarity).ToList();
                    if (ofRarity.Count > 0)
                    {
                        candidates = ofRarity;
                    }
                }
                result.Add(candidates[Pick(player, candidates, l => l.weight)].Id);
            }
            return result;
        }

        public static bool IsCardLoot(int lootType)
        {
            return lootType >= (int)EItemType.CARD_COMMON && lootType <= (int)EItemType.CARD_LEGENDARY;
        }

        /// <summary>Adds copies of a card template (a new card starts at level 1) and records it as won.</summary>
        public static CardState AddCard(PlayerState player, string templateId, int copies, Grant grant)
        {
            var card = player.CardByTemplate(templateId);
            if (card == null)
            {
                card = new CardState { Id = Ids.New(), TemplateId = templateId, Level = 1, Quantity = 0 };
                player.Cards.Add(card);
            }
            card.Quantity += Math.Max(0, copies);
            if (player.Player.cardTemplateWon == null)
            {
                player.Player.cardTemplateWon = new List<string>();
            }
            if (!player.Player.cardTemplateWon.Contains(templateId))
            {
                player.Player.cardTemplateWon.Add(templateId);
            }
            if (grant != null)
            {
                grant.CardTemplatesWon.Add(templateId);
                if (!grant.CardsTouched.Contains(card))
                {
                    grant.CardsTouched.Add(card);
                }
            }
            return card;
        }

        /// <summary>
        /// Grants one loot: CARD_* gives `quantity` copies (at least 1) of lootTemplateId; SOFT/HARD_CURRENCY gives
        /// `quantity` of that currency. Unknown loot is skipped.
        /// </summary>
        public static void GrantLoot(PlayerState player, string lootId, Grant grant)
        {
            var loot = GameData.Get<Loot>(lootId);
            if (loot == null)
            {
                return;
            }
            if (IsCardLoot(loot.lootType))
            {
                if (GameData.Get<TCard>(loot.lootTemplateId) != null)
                {
                    AddCard(player, loot.lootTemplateId, Math.Max(1, loot.quantity), grant);
                }
            }
            else if (loot.lootType == (int)EItemType.SOFT_CURRENCY)
            {
                player.AddCurrency((int)ECurrency.SOFT, loot.quantity);
                grant.Soft.Add(loot.quantity);
            }
            else if (loot.lootType == (int)EItemType.HARD_CURRENCY)
            {
                player.AddCurrency((int)ECurrency.HARD, loot.quantity);
                grant.Hard.Add(loot.quantity);
            }
        }

        /// <summary>A GameReward of the player's current xp/level/rating, every list empty (never null).</summary>
        public static GameReward NewReward(PlayerState player)
        {
            var stats = player.PvpStats;
            return new GameReward
            {
                xpBefore = player.Level.xp,
                xpAfter = player.Level.xp,
                levelBefore = player.Level.level,
                levelAfter = player.Level.level,
                ratingBefore = stats.eloRating,
                ratingAfter = stats.eloRating,
                rankBefore = stats.rank,
                rankAfter = stats.rank,
                selrofenRankBefore = stats.selrofenRank,
                selrofenRankAfter = stats.selrofenRank,
                hardCurrency = new List<int>(),
                softCurrency = new List<int>(),
                lootIdList = new List<string>(),
                cardTemplateIdListWon = new List<string>(),
                cardListCreated = new List<TransportEntity>(),
                otherEntitiesUpdated = new List<TransportEntity>()
            };
        }

        /// <summary>Puts a grant in a reward: the won templates, the touched cards' entities and the currency piles.</summary>
        public static void AddGrant(PlayerState player, GameReward reward, Grant grant)
        {
            reward.cardTemplateIdListWon.AddRange(grant.CardTemplatesWon);
            reward.cardListCreated.AddRange(grant.CardsTouched.Select(c => Entities.Card(player, c)));
            reward.softCurrency.AddRange(grant.Soft);
            reward.hardCurrency.AddRange(grant.Hard);
            reward.softCurrencyWon += grant.Soft.Sum();
        }

        /// <summary>The rank of a rating: the highest EloRank of the configuration with scoreToReach ≤ rating, else initialRank.</summary>
        public static int RankOf(double rating)
        {
            var reached = GameData.Ranks().Where(r => r.scoreToReach <= rating).ToList();
            return reached.Count > 0 ? reached.Max(r => r.rank) : GameData.Pvp.initialRank;
        }

        /// <summary>Sets the rating (at least 0) and the rank it gives.</summary>
        public static void SetRating(PlayerState player, double rating)
        {
            player.PvpStats.eloRating = Math.Max(0, rating);
            player.PvpStats.rank = RankOf(player.PvpStats.eloRating);
        }

        /// <summary>Sorted (ascending) copy of a cost list's entry, as the client sorts upgradeCost/spinCost; -1 past the end.</summary>
        public static int SortedCost(List<int> costs, int index)
        {
            if (costs == null || index < 0 || index >= costs.Count)
            {
                return -1;
            }
            var sorted = new List<int>(costs);
            sorted.Sort();
            return sorted[index];
        }

        /// <summary>Charges currency; refuses with NotEnoughCurrency when the balance does not cover it.</summary>
        public static void Charge(PlayerState player, int type, long amount)
        {
            if (amount <= 0)
            {
                return;
            }
            if (player.Balance(type) < amount)
            {
                throw GameWorld.Refuse("NotEnoughCurrency", string.Format("Needs {0} of currency {1}, has {2}.", amount, type, player.Balance(type)));
            }
            player.AddCurrency(type, -amount);
        }

        public static EloRank CurrentRank(PlayerState player)
        {
            return GameData.Rank(player.PvpStats.rank);
        }
    }
}
