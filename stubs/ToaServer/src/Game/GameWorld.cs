// Stand-in for the game's server: the accounts in memory, saved to the players folder, and the handler plumbing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.toa.module.authentication.component;

namespace ToaServer.Game
{
    /// <summary>
    /// Every account, in memory, each saved to `&lt;PlayersPath&gt;/&lt;accountId&gt;.json` after each request that
    /// changes it. One lock guards the whole game state (requests and the matchmaking timer).
    /// </summary>
    public class GameWorld
    {
        private const string PlayerKey = "ToaServer.Game.Player";

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        private readonly Dictionary<string, PlayerState> byUserName = new Dictionary<string, PlayerState>(StringComparer.Ordinal);

        public GameWorld(Server server)
        {
            Server = server;
        }

        /// <summary>Loads the game data and the saved accounts (called by Server.Start).</summary>
        public void Start()
        {
            lock (Lock)
            {
                PlayersPath = Server.Settings.PlayersPath ?? Path.Combine(Server.Settings.DataPath, "players");
                Data = GameData.Load(Server.Settings.DataPath, Server.Data, message => Server.Log("{0}", message));
                byUserName.Clear();
                LoadPlayers();
            }
        }

        public readonly object Lock = new object();

        public Server Server { get; private set; }

        public GameData Data { get; private set; }

        public string PlayersPath { get; private set; }

        public IEnumerable<PlayerState> Players
        {
            get { return byUserName.Values; }
        }

        /// <summary>Milliseconds since 1970 (the unit of every stored time).</summary>
        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>Reads every saved account.</summary>
        public void LoadPlayers()
        {
            var files = Directory.Exists(PlayersPath) ? Directory.GetFiles(PlayersPath, "*.json") : new string[0];
            foreach (var file in files)
            {
                try
                {
                    var player = JsonSerializer.Deserialize<PlayerState>(File.ReadAllText(file), JsonOptions);
                    if (player != null && player.Player != null && player.Player.userName != null)
                    {
                        byUserName[player.Player.userName] = player;
                    }
                }
                catch (JsonException e)
                {
                    Server.Log("Player file '{0}' skipped: {1}", file, e.Message);
                }
            }
            Server.Log("Players: {0} loaded from '{1}'", byUserName.Count, PlayersPath);
        }

        public void Save(PlayerState player)
        {
            Directory.CreateDirectory(PlayersPath);
            var file = Path.Combine(PlayersPath, player.AccountId + ".json");
            var temp = file + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(player, JsonOptions));
            File.Move(temp, file, true);
        }

        public PlayerState FindByUserName(string userName)
        {
            PlayerState player;
            return userName != null && byUserName.TryGetValue(userName, out player) ? player : null;
        }

        public PlayerState FindBySocialId(string socialId)
        {
            return string.IsNullOrEmpty(socialId) ? null : byUserName.Values.FirstOrDefault(p => p.Player.socialId == socialId);
        }

        public void Add(PlayerState player)
        {
            byUserName[player.Player.userName] = player;
        }

        public static void Bind(Session session, PlayerState player)
        {
            lock (session.State)
            {
                session.State[PlayerKey] = player;
            }
        }

        public static PlayerState PlayerOf(Session session)
        {
            object player;
            lock (session.State)
            {
                return session.State.TryGetValue(PlayerKey, out player) ? player as PlayerState : null;
            }
        }

        /// <summary>The session's logged-in player; answers ServerException "NotLoggedIn" when there is none.</summary>
        public static PlayerState Require(Session session)
        {
            var player = PlayerOf(session);
            if (player == null)
            {
                throw Fail(new ServerException(), "NotLoggedIn", "Log in first.");
            }
            return player;
        }

        /// <summary>A ProcedureException answering with that exception, its name and message set.</summary>
        public static ProcedureException Fail(AppException exception, string name, string message)
        {
            exception.name = name ?? exception.GetType().Name;
            exception.message = message;
            return new ProcedureException(exception);
        }

        /// <summary>A refused request the player could have avoided (not enough currency, not owned...).</summary>
        public static ProcedureException Refuse(string name, string message)
        {
            return Fail(new UserException(), name, message);
        }

        /// <summary>Registers a procedure of a logged-in player: run under the lock, then the player is saved.</summary>
        public void Register(string name, Func<Session, PlayerState, List<object>, object> handler, bool saves = true)
        {
            Server.Handlers[name] = (session, parameters) =>
            {
                lock (Lock)
                {
                    var player = Require(session);
                    try
                    {
                        return handler(session, player, parameters);
                    }
                    finally
                    {
                        if (saves)
                        {
                            Save(player);
                        }
                    }
                }
            };
        }

        /// <summary>Registers a procedure that needs no login (it runs under the lock too).</summary>
        public void RegisterOpen(string name, Func<Session, List<object>, object> handler)
        {
            Server.Handlers[name] = (session, parameters) =>
            {
                lock (Lock)
                {
                    return handler(session, parameters);
                }
            };
        }

        /// <summary>The parameter at that index, converted to T the way the AMF codec converts values; default when absent.</summary>
        public static T Arg<T>(List<object> parameters, int index)
        {
            if (parameters == null || index >= parameters.Count)
            {
                return default(T);
            }
            return (T)Snowstorm.Serialization.Amf.AmfUtils.ConvertTo(parameters[index], typeof(T));
        }

        /// <summary>
        /// A new account, as CreateAccountAndLogin makes it: DPlayer (versionNumber = appVersion), DLevel{1, 0},
        /// currencies from CurrencyConfiguration, full energy, PvP stats at initialRank/initialEloRating, tutorial 0.
        /// No cards, decks or trainers before SelectFaction.
        /// </summary>
        public PlayerState Create(string userName, string appVersion)
        {
            long now = Now();
            var pvp = GameData.Pvp;
            var player = new PlayerState
            {
                AccountId = Ids.New(),
                EnergyId = Ids.New(),
                PvpStatsId = Ids.New(),
                TutorialId = Ids.New(),
                RandomSeed = PlayerState.SeedOf(userName)
            };
            player.Player = new DPlayer
            {
                userName = userName,
                cardTemplateSeen = new List<string>(),
                cardTemplateWon = new List<string>(),
                tutorialProgression = 0,
                initialFactionSelected = 0,
                playerName = string.Empty,
                socialId = string.Empty,
                isOnline = true,
                versionNumber = appVersion
            };
            player.Level = new DLevel { level = 1, xp = 0 };
            var currency = GameData.Currency;
            player.Currency((int)ECurrency.SOFT).Quantity = currency.defaultSoftCurrency;
            player.Currency((int)ECurrency.SOFT).AllTimeQuantity = currency.defaultSoftCurrency;
            player.Currency((int)ECurrency.HARD).Quantity = currency.defaultHardCurrency;
            player.Currency((int)ECurrency.HARD).AllTimeQuantity = currency.defaultHardCurrency;
            player.Energy.quantity = GameData.Energy.maxEnergy;
            player.Energy.lastRefillTime = now;
            player.PvpStats.rank = pvp.initialRank;
            player.PvpStats.highestRankObtained = pvp.initialRank;
            player.PvpStats.eloRating = pvp.initialEloRating;
            player.PvpStats.lastWeeklyReset = now;
            Add(player);
            Save(player);
            return player;
        }
    }
}
