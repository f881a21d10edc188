// Stand-in for the game's server: one player's stored state (saved as JSON under the players folder).
using System;
using System.Collections.Generic;
using System.Linq;
using com.garrarel.snowstorm.toa.module.authentication.component;
using com.garrarel.snowstorm.toa.module.energy.component.data;
using com.garrarel.snowstorm.toa.module.pvp.component.data;

namespace ToaServer.Game
{
    /// <summary>A card the player owns: template, level, copies, and the decks using it (a deck id once per copy).</summary>
    public class CardState
    {
        public string Id;
        public string TemplateId;
        public int Level = 1;
        public int Quantity;
        public List<string> DeckList = new List<string>();
    }

    public class DeckState
    {
        public string Id;
        public string Name;
        public string NameId;
        public List<string> CardList = new List<string>();
        public string TrainerId;
        public long CreationDate;
    }

    public class TrainerState
    {
        public string Id;
        public string TemplateId;
        public List<string> DeckList = new List<string>();
    }

    public class CurrencyState
    {
        public string Id;
        public int Type;
        public long Quantity;
        public long PremiumQuantity;
        public long AllTimeQuantity;
    }

    /// <summary>The PvE combat prepared last: its rolled loot stays here after a defeat, for BuyLoot.</summary>
    public class PendingPve
    {
        public string PoolId;
        public string CombatId;
        public string UniqueId;
        public List<string> Loots = new List<string>();
        public bool Completed;
        public bool Victory;
        public int Spins;
    }

    /// <summary>The player's current PvP search or match (against the AI, or another player when RoomName is set).</summary>
    public class MatchState
    {
        public string MatchId;
        public string DeckId;
        /// <summary>True while searching (before NoOpponentFound or OpponentFound).</summary>
        public bool Queued;
        public string IaDeckId;
        public string OpponentName;
        public string Behavior;
        public double OpponentElo;
        /// <summary>Against another player: the Photon room, the opponent's rank, trainer image and deck id.</summary>
        public string RoomName;
        public int OpponentRank;
        public string OpponentTrainerImage;
        public string OpponentDeckId;
    }

    /// <summary>
    /// Everything the server keeps for one account. Ids are ObjectId strings (EntityIds are made from them when
    /// sent); the player, level, energy and PvP stats are kept as the game's own data components.
    /// </summary>
    public class PlayerState
    {
        public string AccountId;
        public DPlayer Player = new DPlayer();
        public DLevel Level = new DLevel();
        public string EnergyId;
        public DEnergy Energy = new DEnergy();
        public string PvpStatsId;
        public DPvpStats PvpStats = new DPvpStats();
        public string TutorialId;
        public int TutorialStep;
        public List<CurrencyState> Currencies = new List<CurrencyState>();
        public List<CardState> Cards = new List<CardState>();
        public List<DeckState> Decks = new List<DeckState>();
        public List<TrainerState> Trainers = new List<TrainerState>();
        public PendingPve Pve;
        /// <summary>Next combat index per non-random PvE pool.</summary>
        public Dictionary<string, int> PoolProgress = new Dictionary<string, int>();
        public MatchState Match;
        /// <summary>Elo of the AI decks this player met (DIAPvpDeck's eloRating), by IADeck id.</summary>
        public Dictionary<string, double> AiDeckElo = new Dictionary<string, double>();
        /// <summary>Whether the free tutorial Trainer pack was opened.</summary>
        public bool FreeTrainerPackUsed;
        /// <summary>Seed of this account's loot rolls and how many draws were made, so a reload continues the sequence.</summary>
        public int RandomSeed;
        public long RandomDraws;

        [System.Text.Json.Serialization.JsonIgnore]
        private Random random;

        /// <summary>The account's own seeded Random (seed from the user name), resumed where the last run left it.</summary>
        public int Next(int maxExclusive)
        {
            if (random == null)
            {
                random = new Random(RandomSeed);
                for (long i = 0; i < RandomDraws; i++)
                {
                    random.Next();
                }
            }
            RandomDraws++;
            int value = random.Next();
            return maxExclusive <= 0 ? 0 : value % maxExclusive;
        }

        /// <summary>A stable seed from a name (FNV-1a), the same on every run.</summary>
        public static int SeedOf(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name ?? string.Empty)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return (int)(hash & 0x7FFFFFFF);
            }
        }

        public CurrencyState Currency(int type)
        {
            var currency = Currencies.FirstOrDefault(c => c.Type == type);
            if (currency == null)
            {
                currency = new CurrencyState { Id = Ids.New(), Type = type };
                Currencies.Add(currency);
            }
            return currency;
        }

        public long Balance(int type)
        {
            var currency = Currencies.FirstOrDefault(c => c.Type == type);
            return currency != null ? currency.Quantity : 0;
        }

        /// <summary>Adds (or with a negative amount, takes) currency; gains count in allTimeQuantity.</summary>
        public void AddCurrency(int type, long amount)
        {
            var currency = Currency(type);
            currency.Quantity += amount;
            if (amount > 0)
            {
                currency.AllTimeQuantity += amount;
            }
        }

        public CardState CardById(string id)
        {
            return id == null ? null : Cards.FirstOrDefault(c => c.Id == id);
        }

        public CardState CardByTemplate(string templateId)
        {
            return Cards.FirstOrDefault(c => c.TemplateId == templateId);
        }

        public DeckState DeckById(string id)
        {
            return id == null ? null : Decks.FirstOrDefault(d => d.Id == id);
        }

        public TrainerState TrainerById(string id)
        {
            return id == null ? null : Trainers.FirstOrDefault(t => t.Id == id);
        }
    }
}
