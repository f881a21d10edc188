// Stand-in for the game's server: faction and starter deck, decks, cards and trainers.
using System;
using System.Collections.Generic;
using System.Linq;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.deck.component.data;
using com.garrarel.snowstorm.toa.module.deck.messaging;
using com.garrarel.snowstorm.toa.module.trainer.component.data;

namespace ToaServer.Game
{
    public static class CollectionProcedures
    {
        public static void Register(GameWorld world)
        {
            world.Register("SelectFaction", (session, player, p) => SelectFaction(player, GameWorld.Arg<int>(p, 0)));
            world.Register("CreateDeck", (session, player, p) =>
            {
                SaveDeck(player, GameWorld.Arg<TransportEntity>(p, 0), true);
                return null;
            });
            world.Register("UpdateDeck", (session, player, p) =>
            {
                SaveDeck(player, GameWorld.Arg<TransportEntity>(p, 0), false);
                return null;
            });
            world.Register("DeleteDeck", (session, player, p) =>
            {
                var deck = player.DeckById(Ids.Value(GameWorld.Arg<EntityId>(p, 0)));
                if (deck != null)
                {
                    Unlink(player, deck.Id);
                    player.Decks.Remove(deck);
                }
                return null;
            });
            world.Register("GetOpponentDeck", (session, player, p) => OpponentDeck(world, GameWorld.Arg<string>(p, 0)), false);

            world.Register("SellCard", (session, player, p) =>
            {
                Sell(player, Ids.Value(GameWorld.Arg<EntityId>(p, 0)), 1);
                return null;
            });
            world.Register("SellExtraCards", (session, player, p) =>
            {
                var sold = GameWorld.Arg<Dictionary<string, int>>(p, 0) ?? new Dictionary<string, int>();
                foreach (var pair in sold)
                {
                    Sell(player, pair.Key, pair.Value);
                }
                return null;
            });
            world.Register("UpdateCardLevel", (session, player, p) =>
            {
                UpgradeCard(player, Ids.Value(GameWorld.Arg<EntityId>(p, 0)));
                return null;
            });
            world.Register("CardSeen", (session, player, p) =>
            {
                var templateId = GameWorld.Arg<string>(p, 0);
                if (player.Player.cardTemplateSeen == null)
                {
                    player.Player.cardTemplateSeen = new List<string>();
                }
                if (!string.IsNullOrEmpty(templateId) && !player.Player.cardTemplateSeen.Contains(templateId))
                {
                    player.Player.cardTemplateSeen.Add(templateId);
                }
                return null;
            });

            world.Register("UnlockTrainer", (session, player, p) =>
            {
                var templateId = GameWorld.Arg<string>(p, 0);
                var template = GameData.Get<TTrainer>(templateId);
                if (template == null)
                {
                    throw GameWorld.Refuse("UnknownTrainer", "No trainer template '" + templateId + "'.");
                }
                if (player.Trainers.Any(t => t.TemplateId == templateId))
                {
                    throw GameWorld.Refuse("TrainerAlreadyOwned", "The trainer '" + templateId + "' is already unlocked.");
                }
                Rules.Charge(player, (int)ECurrency.HARD, template.hardCurrencyPrice);
                var trainer = new TrainerState { Id = Ids.New(), TemplateId = templateId };
                player.Trainers.Add(trainer);
                return Entities.Trainer(player, trainer);
            });
        }

        /// <summary>
        /// Sets the faction and builds its starter deck from the IADeck of DeckConfiguration.defaultDeckList with that
        /// faction (the first one when none has it): one card per distinct IACard (copies = how often it is listed,
        /// level = its highest IACard level), its trainer, and the deck using them. Choosing again returns what the
        /// first choice made (nothing is built twice).
        /// </summary>
        private static NewPlayerDeck SelectFaction(PlayerState player, int faction)
        {
            var reply = new NewPlayerDeck { otherEntitiesList = new List<TransportEntity>() };
            if (player.Player.initialFactionSelected == 0 || player.Decks.Count == 0)
            {
                player.Player.initialFactionSelected = faction;
                var decks = (GameData.Deck.defaultDeckList ?? new List<string>()).Select(GameData.Get<IADeck>).Where(d => d != null).ToList();
                var iaDeck = decks.FirstOrDefault(d => d.faction == faction) ?? decks.FirstOrDefault();
                if (iaDeck != null)
                {
                    var grant = new Grant();
                    var deck = new DeckState { Id = Ids.New(), Name = iaDeck.deckName, NameId = iaDeck.deckName, CreationDate = GameWorld.Now() };
                    foreach (var entry in iaDeck.cardList ?? new List<IACard>())
                    {
                        if (entry == null || GameData.Get<TCard>(entry.cardId) == null)
                        {
                            continue;
                        }
                        var card = Rules.AddCard(player, entry.cardId, 1, grant);
                        card.Level = Math.Max(card.Level, Math.Max(1, entry.level));
                        card.DeckList.Add(deck.Id);
                        deck.CardList.Add(card.Id);
                    }
                    var trainer = player.Trainers.FirstOrDefault(t => t.TemplateId == iaDeck.trainerId);
                    if (trainer == null && iaDeck.trainerId != null)
                    {
                        trainer = new TrainerState { Id = Ids.New(), TemplateId = iaDeck.trainerId };
                        player.Trainers.Add(trainer);
                    }
                    if (trainer != null)
                    {
                        trainer.DeckList.Add(deck.Id);
                        deck.TrainerId = trainer.Id;
                    }
                    player.Decks.Add(deck);
                }
            }
            reply.player = Entities.Account(player);
            reply.otherEntitiesList.AddRange(Entities.Cards(player));
            reply.otherEntitiesList.AddRange(Entities.Trainers(player));
            reply.otherEntitiesList.AddRange(Entities.Decks(player));
            return reply;
        }

        /// <summary>
        /// Stores a deck built by the client, under its id. Checked: the cards are owned, no card is used more often
        /// than owned or than its rarity's maxLimitationInDeck, at most numberOfCardsInDeck cards (fewer is allowed:
        /// the editor saves drafts; StartMatchmaking wants a full deck), the trainer is owned, and a new deck fits in
        /// the decks unlocked at the player's level (DeckUnlock entries reached, at most maximumNumberOfDeck).
        /// The cards' and trainers' deck lists are updated to match.
        /// </summary>
        private static void SaveDeck(PlayerState player, TransportEntity entity, bool create)
        {
            var data = entity != null && entity.dataComponents != null ? entity.dataComponents.OfType<DDeck>().FirstOrDefault() : null;
            var id = entity != null ? Ids.Value(entity.id) : null;
            if (data == null || id == null)
            {
                throw GameWorld.Refuse("BadDeck", "The deck entity has no id or no DDeck.");
            }
            var cardIds = (data.cardList ?? new List<EntityId>()).Select(Ids.Value).Where(v => v != null).ToList();
            var config = GameData.Deck;
            if (config.numberOfCardsInDeck > 0 && cardIds.Count > config.numberOfCardsInDeck)
            {
                throw GameWorld.Refuse("BadDeck", string.Format("A deck holds at most {0} cards.", config.numberOfCardsInDeck));
            }
            foreach (var group in cardIds.GroupBy(c => c))
            {
                var card = player.CardById(group.Key);
                if (card == null)
                {
                    throw GameWorld.Refuse("BadDeck", "The card " + group.Key + " is not owned.");
                }
                var rarity = GameData.RarityOf(GameData.Get<TCard>(card.TemplateId));
                if (group.Count() > card.Quantity || (rarity != null && rarity.maxLimitationInDeck > 0 && group.Count() > rarity.maxLimitationInDeck))
                {
                    throw GameWorld.Refuse("BadDeck", "Too many copies of card " + group.Key + ".");
                }
            }
            var trainerId = Ids.Value(data.trainerId);
            if (trainerId != null && player.TrainerById(trainerId) == null)
            {
                throw GameWorld.Refuse("BadDeck", "The trainer " + trainerId + " is not owned.");
            }
            var deck = player.DeckById(id);
            if (deck == null)
            {
                int unlocked = (config.deckUnlockList ?? new List<DeckUnlock>()).Count(u => u != null && u.unlockLevel <= player.Level.level);
                if (config.maximumNumberOfDeck > 0)
                {
                    unlocked = Math.Min(unlocked, config.maximumNumberOfDeck);
                }
                if (player.Decks.Count >= unlocked)
                {
                    throw GameWorld.Refuse("DeckLimitReached", string.Format("{0} decks are unlocked at level {1}.", unlocked, player.Level.level));
                }
                deck = new DeckState { Id = id, CreationDate = data.creationDate > 0 ? data.creationDate : GameWorld.Now() };
                player.Decks.Add(deck);
            }
            else if (!create && data.creationDate > 0)
            {
                deck.CreationDate = data.creationDate;
            }
            deck.Name = data.name;
            deck.NameId = data.nameId;
            deck.CardList = cardIds;
            deck.TrainerId = trainerId;
            Unlink(player, deck.Id);
            foreach (var cardId in cardIds)
            {
                player.CardById(cardId).DeckList.Add(deck.Id);
            }
            if (trainerId != null)
            {
                player.TrainerById(trainerId).DeckList.Add(deck.Id);
            }
        }

        /// <summary>Removes a deck id from every card's and trainer's deck list.</summary>
        private static void Unlink(PlayerState player, string deckId)
        {
            foreach (var card in player.Cards)
            {
                card.DeckList.RemoveAll(d => d == deckId);
            }
            foreach (var trainer in player.Trainers)
            {
                trainer.DeckList.RemoveAll(d => d == deckId);
            }
        }

        /// <summary>Sells up to `count` copies (down to 0) for the rarity's sellGold each, in SOFT.</summary>
        private static void Sell(PlayerState player, string cardId, int count)
        {
            var card = player.CardById(cardId);
            if (card == null)
            {
                throw GameWorld.Refuse("UnknownCard", "The card " + cardId + " is not owned.");
            }
            count = Math.Min(Math.Max(0, count), card.Quantity);
            var rarity = GameData.RarityOf(GameData.Get<TCard>(card.TemplateId));
            card.Quantity -= count;
            player.AddCurrency((int)ECurrency.SOFT, (long)(rarity != null ? rarity.sellGold : 0) * count);
        }

        /// <summary>
        /// One level up for SOFT = the rarity's ascending-sorted upgradeCost[level − 1] (0 past the list, as
        /// PopupCardTrain). Refused at InventoryConfiguration.levelMax or at the player's level (the client's rules).
        /// </summary>
        private static void UpgradeCard(PlayerState player, string cardId)
        {
            var card = player.CardById(cardId);
            if (card == null)
            {
                throw GameWorld.Refuse("UnknownCard", "The card " + cardId + " is not owned.");
            }
            int levelMax = GameData.Inventory.levelMax;
            if ((levelMax > 0 && card.Level >= levelMax) || card.Level >= player.Level.level)
            {
                throw GameWorld.Refuse("CardLevelMaxed", string.Format("The card is level {0} (player level {1}, max {2}).", card.Level, player.Level.level, levelMax));
            }
            var rarity = GameData.RarityOf(GameData.Get<TCard>(card.TemplateId));
            int cost = Math.Max(0, Rules.SortedCost(rarity != null ? rarity.upgradeCost : null, card.Level - 1));
            Rules.Charge(player, (int)ECurrency.SOFT, cost);
            card.Level++;
        }

        /// <summary>Any player's deck of that database id, with its cards and trainer; refused when none has it.</summary>
        private static OpponentData OpponentDeck(GameWorld world, string deckId)
        {
            foreach (var owner in world.Players)
            {
                var deck = owner.DeckById(deckId);
                if (deck == null)
                {
                    continue;
                }
                var trainer = owner.TrainerById(deck.TrainerId);
                return new OpponentData
                {
                    cardList = deck.CardList.Distinct().Select(owner.CardById).Where(c => c != null).Select(c => Entities.Card(owner, c)).ToList(),
                    deck = Entities.Deck(owner, deck),
                    trainer = trainer != null ? Entities.Trainer(owner, trainer) : null,
                    playerName = string.IsNullOrEmpty(owner.Player.playerName) ? owner.Player.userName : owner.Player.playerName,
                    rank = owner.PvpStats.rank,
                    level = owner.Level.level
                };
            }
            throw GameWorld.Refuse("UnknownDeck", "No deck '" + deckId + "'.");
        }
    }
}
