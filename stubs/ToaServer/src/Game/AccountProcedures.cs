// Stand-in for the game's server: accounts, login, server time, player data and the modules' Load* requests.
using System.Collections.Generic;
using com.garrarel.snowstorm.toa.module.authentication.exception;
using com.garrarel.snowstorm.toa.module.authentication.messaging;

namespace ToaServer.Game
{
    public static class AccountProcedures
    {
        public static void Register(GameWorld world)
        {
            world.RegisterOpen("CheckSocialAccount", (session, p) =>
            {
                var player = world.FindBySocialId(GameWorld.Arg<string>(p, 0));
                return player != null ? Entities.Account(player) : null;
            });
            world.RegisterOpen("CreateAccountAndLogin", (session, p) =>
            {
                var userName = GameWorld.Arg<string>(p, 0);
                if (string.IsNullOrEmpty(userName))
                {
                    throw GameWorld.Fail(new LoginFailedException(), "LoginFailedException", "No user name.");
                }
                if (world.FindByUserName(userName) != null)
                {
                    throw GameWorld.Fail(new UsernameAlreadyTakenException(), "UsernameAlreadyTakenException", "The user name '" + userName + "' is already taken.");
                }
                var player = world.Create(userName, GameWorld.Arg<string>(p, 1));
                return LogIn(world, session, player);
            });
            // An unknown user name is created on the spot (the client retries Login with the same id forever
            // otherwise); its versionNumber stays empty until UpdatePlayerVersion.
            world.RegisterOpen("Login", (session, p) =>
            {
                var userName = GameWorld.Arg<string>(p, 0);
                if (string.IsNullOrEmpty(userName))
                {
                    throw GameWorld.Fail(new LoginFailedException(), "LoginFailedException", "No user name.");
                }
                var player = world.FindByUserName(userName) ?? world.Create(userName, string.Empty);
                return LogIn(world, session, player);
            });
            world.RegisterOpen("Logout", (session, p) =>
            {
                var player = GameWorld.PlayerOf(session);
                if (player != null)
                {
                    player.Player.isOnline = false;
                    world.Save(player);
                    GameWorld.Bind(session, null);
                }
                return null;
            });
            // Server time in milliseconds (GachaTimeUtils.SetServerTime reads ms as well as s), with the energy after
            // regeneration.
            world.Register("GetServerTime", (session, player, p) =>
            {
                long now = GameWorld.Now();
                Rules.RegenerateEnergy(player, now);
                return new ServerTimeResponse { serverTime = now, energy = Entities.Energy(player) };
            });

            world.Register("UpdatePlayerName", (session, player, p) =>
            {
                player.Player.playerName = GameWorld.Arg<string>(p, 0);
                return null;
            });
            world.Register("UpdatePlayerSocialData", (session, player, p) =>
            {
                player.Player.playerName = GameWorld.Arg<string>(p, 0);
                player.Player.socialId = GameWorld.Arg<string>(p, 1);
                return null;
            });
            // The update reward (PlayerConfiguration.updateRewardQuantity HC) is granted once per new version: sending
            // the version already stored gives nothing.
            world.Register("UpdatePlayerVersion", (session, player, p) =>
            {
                var version = GameWorld.Arg<string>(p, 0);
                if (version != player.Player.versionNumber)
                {
                    player.Player.versionNumber = version;
                    player.AddCurrency((int)ECurrency.HARD, GameData.Player.updateRewardQuantity);
                }
                return null;
            });

            world.Register("LoadCardList", (session, player, p) => Entities.Cards(player), false);
            world.Register("LoadDeckList", (session, player, p) => Entities.Decks(player), false);
            world.Register("LoadTrainerList", (session, player, p) => Entities.Trainers(player), false);
            world.Register("LoadCurrencyList", (session, player, p) =>
            {
                player.Currency((int)ECurrency.SOFT);
                player.Currency((int)ECurrency.HARD);
                return Entities.Currencies(player);
            });
            world.Register("LoadEnergy", (session, player, p) =>
            {
                Rules.RegenerateEnergy(player, GameWorld.Now());
                return Entities.Energy(player);
            });
            world.Register("LoadPvpStats", (session, player, p) =>
            {
                PvpProcedures.WeeklyReset(player, GameWorld.Now());
                return Entities.PvpStats(player);
            });
            world.Register("GetTutorialProgression", (session, player, p) => Entities.Tutorial(player), false);
            world.Register("UpdateTutorialProgression", (session, player, p) =>
            {
                int step = GameWorld.Arg<int>(p, 0);
                player.TutorialStep = step;
                player.Player.tutorialProgression = step;
                return null;
            });
        }

        private static object LogIn(GameWorld world, Session session, PlayerState player)
        {
            player.Player.isOnline = true;
            GameWorld.Bind(session, player);
            world.Save(player);
            world.Server.Log("Login: '{0}' (account {1})", player.Player.userName, player.AccountId);
            return Entities.Account(player);
        }
    }
}
