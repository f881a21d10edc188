// Stand-in for the game's server: the player's state as the TransportEntities the client rebuilds.
using System.Collections.Generic;
using System.Linq;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.collection;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.snowstorm.toa.module.authentication.component;
using com.garrarel.snowstorm.toa.module.authentication.component.collection;
using com.garrarel.snowstorm.toa.module.card.component.collection;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.currency.component.collection;
using com.garrarel.snowstorm.toa.module.currency.component.data;
using com.garrarel.snowstorm.toa.module.deck.component.collection;
using com.garrarel.snowstorm.toa.module.deck.component.data;
using com.garrarel.snowstorm.toa.module.energy.component.collection;
using com.garrarel.snowstorm.toa.module.energy.component.data;
using com.garrarel.snowstorm.toa.module.pvp.component.collection;
using com.garrarel.snowstorm.toa.module.pvp.component.data;
using com.garrarel.snowstorm.toa.module.trainer.component.collection;
using com.garrarel.snowstorm.toa.module.trainer.component.data;
using com.garrarel.snowstorm.toa.module.tutorial.component.collection;
using com.garrarel.snowstorm.toa.module.tutorial.component.data;

namespace ToaServer.Game
{
    /// <summary>ObjectId strings and the EntityIds made from them.</summary>
    public static class Ids
    {
        public static string New()
        {
            return ObjectId.NewId().ValueOf();
        }

        /// <summary>The EntityId of that database id in that collection; null for no id.</summary>
        public static EntityId Of(IDatabaseCollection collection, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            var id = new EntityId(collection);
            id.databaseId = new ObjectId(value);
            return id;
        }

        /// <summary>The database id string of an EntityId from a request (null or empty for none).</summary>
        public static string Value(EntityId id)
        {
            var value = id != null ? id.ToString() : null;
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }

    /// <summary>
    /// Builds the TransportEntities of a player's state. Prefab names (the start program's SnowstormViewCensus
    /// maps them to prefabs): PlayerPrefab, CardPrefab, DeckPrefab (the client's own name), TrainerPrefab,
    /// CurrencyPrefab, EnergyPrefab, PvpStatsPrefab, TutorialPrefab. Every entity is owned by the account.
    /// </summary>
    public static class Entities
    {
        public const string PlayerPrefab = "PlayerPrefab";
        public const string CardPrefab = "CardPrefab";
        public const string DeckPrefab = "DeckPrefab";
        public const string TrainerPrefab = "TrainerPrefab";
        public const string CurrencyPrefab = "CurrencyPrefab";
        public const string EnergyPrefab = "EnergyPrefab";
        public const string PvpStatsPrefab = "PvpStatsPrefab";
        public const string TutorialPrefab = "TutorialPrefab";

        private static TransportEntity Make(PlayerState player, IDatabaseCollection collection, string id, string templateId, string prefab, params object[] components)
        {
            return new TransportEntity
            {
                id = Ids.Of(collection, id),
                ownerId = Ids.Of(PlayerCollection.Instance, player.AccountId),
                parentId = null,
                templateId = templateId,
                prefabName = prefab,
                dataComponents = new List<object>(components)
            };
        }

        private static List<EntityId> IdList(IDatabaseCollection collection, IEnumerable<string> ids)
        {
            return ids.Select(i => Ids.Of(collection, i)).Where(i => i != null).ToList();
        }

        /// <summary>The account: DPlayer + DLevel (copies, so later changes do not alter a reply being written).</summary>
        public static TransportEntity Account(PlayerState player)
        {
            var p = player.Player;
            var dPlayer = new DPlayer
            {
                userName = p.userName,
                cardTemplateSeen = new List<string>(p.cardTemplateSeen ?? new List<string>()),
                cardTemplateWon = new List<string>(p.cardTemplateWon ?? new List<string>()),
                tutorialProgression = p.tutorialProgression,
                initialFactionSelected = p.initialFactionSelected,
                playerName = p.playerName,
                socialId = p.socialId,
                isOnline = p.isOnline,
                versionNumber = p.versionNumber
            };
            var dLevel = new DLevel { level = player.Level.level, xp = player.Level.xp };
            return Make(player, PlayerCollection.Instance, player.AccountId, null, PlayerPrefab, dPlayer, dLevel);
        }

        public static TransportEntity Card(PlayerState player, CardState card)
        {
            var data = new DCard { level = card.Level, quantity = card.Quantity, deckList = IdList(DeckCollection.Instance, card.DeckList) };
            return Make(player, CardCollection.Instance, card.Id, card.TemplateId, CardPrefab, data);
        }

        public static List<TransportEntity> Cards(PlayerState player)
        {
            return player.Cards.Select(c => Card(player, c)).ToList();
        }

        public static TransportEntity Deck(PlayerState player, DeckState deck)
        {
            var data = new DDeck
            {
                name = deck.Name,
                nameId = deck.NameId,
                cardList = IdList(CardCollection.Instance, deck.CardList),
                trainerId = Ids.Of(TrainerCollection.Instance, deck.TrainerId) ?? EntityId.EMPTY,
                creationDate = deck.CreationDate
            };
            return Make(player, DeckCollection.Instance, deck.Id, null, DeckPrefab, data);
        }

        public static List<TransportEntity> Decks(PlayerState player)
        {
            return player.Decks.Select(d => Deck(player, d)).ToList();
        }

        public static TransportEntity Trainer(PlayerState player, TrainerState trainer)
        {
            var data = new DTrainer { deckList = IdList(DeckCollection.Instance, trainer.DeckList) };
            return Make(player, TrainerCollection.Instance, trainer.Id, trainer.TemplateId, TrainerPrefab, data);
        }

        public static List<TransportEntity> Trainers(PlayerState player)
        {
            return player.Trainers.Select(t => Trainer(player, t)).ToList();
        }

        public static TransportEntity Currency(PlayerState player, CurrencyState currency)
        {
            var data = new DCurrency { type = currency.Type, quantity = currency.Quantity, premiumQuantity = currency.PremiumQuantity, allTimeQuantity = currency.AllTimeQuantity };
            return Make(player, CurrencyCollection.Instance, currency.Id, null, CurrencyPrefab, data);
        }

        public static List<TransportEntity> Currencies(PlayerState player)
        {
            return player.Currencies.OrderBy(c => c.Type).Select(c => Currency(player, c)).ToList();
        }

        public static TransportEntity Energy(PlayerState player)
        {
            var data = new DEnergy { quantity = player.Energy.quantity, lastRefillTime = player.Energy.lastRefillTime };
            return Make(player, EnergyCollection.Instance, player.EnergyId, null, EnergyPrefab, data);
        }

        public static TransportEntity PvpStats(PlayerState player)
        {
            var s = player.PvpStats;
            var data = new DPvpStats
            {
                eloRating = s.eloRating,
                rank = s.rank,
                selrofenRank = s.selrofenRank,
                highestRankObtained = s.highestRankObtained,
                numberOfGamesPlayed = s.numberOfGamesPlayed,
                lastTimerStart = s.lastTimerStart,
                rewardWinCount = s.rewardWinCount,
                weeklyWinCount = s.weeklyWinCount,
                weeklyLossCount = s.weeklyLossCount,
                allTimeWinCount = s.allTimeWinCount,
                allTimeLossCount = s.allTimeLossCount,
                lastWeeklyReset = s.lastWeeklyReset,
                lastPlayedTime = s.lastPlayedTime,
                pvpGachaLastOpening = s.pvpGachaLastOpening
            };
            return Make(player, PvpCollection.Instance, player.PvpStatsId, null, PvpStatsPrefab, data);
        }

        public static TransportEntity Tutorial(PlayerState player)
        {
            var data = new DTutorial { currentStep = player.TutorialStep };
            return Make(player, TutorialCollection.Instance, player.TutorialId, null, TutorialPrefab, data);
        }
    }
}
