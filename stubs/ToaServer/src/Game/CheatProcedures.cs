// Stand-in for the game's server: the debug menu's cheats (each applies its change and returns the entity).
using System;
using com.garrarel.snowstorm.toa.module.card.component.data;

namespace ToaServer.Game
{
    public static class CheatProcedures
    {
        public static void Register(GameWorld world)
        {
            world.Register("AddCurrency", (session, player, p) =>
            {
                player.AddCurrency(GameWorld.Arg<int>(p, 0), GameWorld.Arg<int>(p, 1));
                return Entities.Currency(player, player.Currency(GameWorld.Arg<int>(p, 0)));
            });
            world.Register("AddEloRating", (session, player, p) =>
            {
                Rules.SetRating(player, player.PvpStats.eloRating + GameWorld.Arg<int>(p, 0));
                if (player.PvpStats.rank > player.PvpStats.highestRankObtained)
                {
                    player.PvpStats.highestRankObtained = player.PvpStats.rank;
                }
                return Entities.PvpStats(player);
            });
            world.Register("RefillEnergyToMax", (session, player, p) =>
            {
                player.Energy.quantity = Math.Max(player.Energy.quantity, GameData.Energy.maxEnergy);
                player.Energy.lastRefillTime = GameWorld.Now();
                return Entities.Energy(player);
            });
            // One more copy of every card template.
            world.Register("AddAllCards", (session, player, p) =>
            {
                foreach (var card in GameData.All<TCard>())
                {
                    Rules.AddCard(player, card.Id, 1, null);
                }
                return Entities.Cards(player);
            });
            world.Register("AddLevel", (session, player, p) =>
            {
                int maxLevel = Math.Max(1, GameData.Player.maxLevel);
                player.Level.level = Math.Max(1, Math.Min(maxLevel, player.Level.level + GameWorld.Arg<int>(p, 0)));
                player.Level.xp = 0;
                return Entities.Account(player);
            });
            // Every card one level up, up to InventoryConfiguration.levelMax (when set).
            world.Register("IncreaseAllCardsLevel", (session, player, p) =>
            {
                int levelMax = GameData.Inventory.levelMax;
                foreach (var card in player.Cards)
                {
                    if (levelMax <= 0 || card.Level < levelMax)
                    {
                        card.Level++;
                    }
                }
                return Entities.Cards(player);
            });
            // The xp bar full: one xp short of the next level (0 at the last level).
            world.Register("MaxXp", (session, player, p) =>
            {
                player.Level.xp = Math.Max(0, GameData.XpToNextLevel(player.Level.level) - 1);
                return Entities.Account(player);
            });
            world.Register("ResetGachaTimer", (session, player, p) =>
            {
                player.PvpStats.pvpGachaLastOpening = 0;
                return Entities.PvpStats(player);
            });
        }
    }
}
