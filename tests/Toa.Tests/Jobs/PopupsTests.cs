// Tests of the popups job: cheats, connection loss and the offline queue, the back key, the update reward, the
// generic text prompt; from the start, as a player drives them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using allalor.common.patterns;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.toa.module.deck;
using com.garrarel.snowstorm.toa.module.deck.component;
using FrimaEngine;
using TMPro;
using toa;
using ToaPlayer;
using ToaServer;
using ToaServer.Game;
using UnityEngine;
using Xunit;

namespace Toa.Tests.Jobs
{
    /// <summary>
    /// The shared collection name makes xunit run these tests one at a time alongside the gacha
    /// tests, which matters because each run swaps process-wide values (the trusted certificate
    /// path, the persistent data path, the resource root) and the assertions read client
    /// singletons.
    /// </summary>
    [Collection("MainDriver")]
    public class PopupsTests
    {
        /// <summary>A server stand-in and a player; the server can stop and start again at the same address.</summary>
        private sealed class Run : JobRun
        {
            /// <param name="editData">Changes a copy of the server's game data set before it starts.</param>
            public Run(Action<string> editData = null) : base(settings =>
            {
                // Without editData the server keeps its default data set; only when an edit is
                // asked for is a private copy made, so the shared files are never changed.
                if (editData != null)
                {
                    // PlayersPath is the run folder plus "players", so GetDirectoryName yields the
                    // run folder and the copy lands beside it as "server-data"; it is deleted with
                    // the folder when the run is disposed.
                    settings.DataPath = Path.Combine(Path.GetDirectoryName(settings.PlayersPath), "server-data");
                    // A fresh ServerSettings supplies the default data path as the source. This
                    // runs inside configure, which the base constructor calls before StartServer,
                    // so the server starts on the edited copy.
                    Copy(new ServerSettings().DataPath, settings.DataPath);
                    // editData receives the copy's root, so the paths it builds are relative to
                    // the data set, as the rating test's cdn/templates path is.
                    editData(settings.DataPath);
                }
            })
            {
            }

            /// <summary>A new player skips the tutorial and lands on the main menu, its display built.</summary>
            public void ToMainMenu()
            {
                BootToMenu();
                // BootToMenu returns as soon as the menu shows with no loading screen; the two
                // extra seconds let the menu's contents be built before tests read labels such as
                // the player level.
                Player.Wait(2);
            }
        }

        /// <summary>
        /// Recreates every file under from at the same relative path under to, creating folders as
        /// needed. Only files are listed, so empty folders are not copied, and File.Copy without
        /// overwrite throws if a target already exists.
        /// </summary>
        private static void Copy(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>
        /// Reads the client's cached amount, not the server's; the tests compare it with OnServer
        /// reads to check both sides agree.
        /// </summary>
        private static long Balance(ECurrency currency)
        {
            return MonoSingleton<DataManager>.Instance.GetCurrencyAmount(currency);
        }

        [Fact]
        public void ACheatAddsCurrencyAndADeckSavedOfflineReachesTheRestartedServer()
        {
            // The using declaration disposes the run when the test ends, even when an assertion
            // throws: player and server stop, globals are restored and the folder is deleted.
            using var run = new Run();
            run.ToMainMenu();
            PlayerHost player = run.Player;

            // The cheat console (its menu button is hidden: the handler is pressed) lists the cheat manager's entries.
            long hard = Balance(ECurrency.HARD);
            // Before any change the client's balance must already match the server's account.
            Assert.Equal(run.OnServer(p => p.Balance((int)ECurrency.HARD)), hard);
            player.Press("ScreenMainMenu.OnCheatConsolePressed");
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_Cheat"), 5), player.Show());
            player.Wait(0.1f);
            // Checking the label ties the button to its entry, so pressing the first cheat is
            // known to add 1000; if a start of 50 is assumed, both sides must then reach 1050.
            Assert.Equal("Add 1000 hard currency", run.Text("Panel/Cheat1/Label"));
            player.Press("PopupCheat.OnCheat1Pressed");
            long expected = hard + 1000;
            // The client is polled because the cheat goes through the server asynchronously; the
            // server read that follows confirms the amount was stored, not only shown.
            Assert.True(player.RunUntil(() => Balance(ECurrency.HARD) == expected, 10), player.Show());
            Assert.Equal(expected, run.OnServer(p => p.Balance((int)ECurrency.HARD)));
            player.Press("PopupCheat.OnBackPressed");
            Assert.True(player.RunUntil(() => !player.IsShown("POPUP_Cheat"), 5), player.Show());

            // The server goes down: the connection is lost, the automatic retries fail.
            run.Server.Stop();
            // Thirty seconds covers the client's automatic retries, which must all fail before
            // IsConnected turns false.
            Assert.True(player.RunUntil(() => !MonoSingleton<ConnectionManager>.Instance.IsConnected, 30), "still connected");

            // A deck saved while offline is queued, and the prompt offers to try again.
            CDeck deck = MonoSingleton<DataManager>.Instance.GetAllDecks().First();
            // The rename is made on the client's deck, then the deck module is handed the cached
            // entity for the same id; with no connection, the save can only be queued.
            deck.dDeck.name = "Saved offline";
            Singleton<ModuleManager>.Instance.GetModule<DeckModule>().UpdateDeck(Singleton<EntityCache>.Instance.Get(deck.GetId()));
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_TextPromptLoading"), 30), player.Show());
            player.Wait(0.1f);
            // The confirm button's label key identifies the failure prompt's Try again choice.
            Assert.Equal("UI/BUTTON/BTN_TryAgain", run.Text("ConfirmButton/Label"));

            // Back up: try again reconnects, logs in again and replays the queued save.
            run.StartServer();
            player.Press("PopupTextPrompt.OnClickConfirm");
            // The new name arriving on the server proves the queued save was replayed after
            // reconnecting and logging in again; the account itself persists under the players
            // folder.
            Assert.True(player.RunUntil(() => run.OnServer(p => p.Decks.Any(d => d.Name == "Saved offline")), 60), "the deck did not reach the server:\n" + player.Show() + string.Join("\n", run.Errors));
            Assert.True(MonoSingleton<ConnectionManager>.Instance.IsConnected);
            Assert.False(player.IsShown("POPUP_TextPromptLoading"));
            Assert.True(player.RunUntil(() => player.IsShown("SCREEN_MainMenu") && !player.IsShown("SCREEN_Loading"), 30), player.Show());
            // After the reconnect the client's balance still equals the amount after the cheat, so
            // nothing was lost or applied twice.
            Assert.True(player.RunUntil(() => Balance(ECurrency.HARD) == expected, 10), player.Show());
        }

        [Fact]
        public void TheBackKeyClosesTheNewestPopupLeavesTheInventoryThenAsksToQuitAndOnlyYesQuits()
        {
            using var run = new Run();
            run.ToMainMenu();
            PlayerHost player = run.Player;

            // The inventory, a screen its scene holds: the back key closes the filters over it, then goes to the menu.
            player.Press("ScreenMainMenu.OnInventoryPressed");
            Assert.True(player.RunUntil(() => player.IsShown("SCREEN_Inventory") && !player.IsShown("SCREEN_Loading"), 30), player.Show());
            player.Press("ScreenInventory.OnFilterPressed");
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_Filters"), 5), player.Show());
            player.Back();
            Assert.True(player.RunUntil(() => !player.IsShown("POPUP_Filters"), 5), player.Show());
            // BackPressed staying false shows the first back key closed only the filters, not the
            // screen beneath them.
            Assert.False(UnityEngine.Object.FindObjectOfType<ScreenInventory>().BackPressed);
            player.Back();
            Assert.True(player.RunUntil(() => player.IsShown("SCREEN_MainMenu") && !player.IsShown("SCREEN_Loading"), 30), player.Show());

            // The credits over the settings: the back key closes the credits, then the settings.
            player.Click(player.FindObject("SettingsButton"), 0, 0);
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_Settings"), 5), player.Show());
            player.Click(player.FindObject("CreditsButton"), 0, 0);
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_Credits"), 5), player.Show());
            player.Wait(0.1f);
            player.Back();
            Assert.True(player.RunUntil(() => !player.IsShown("POPUP_Credits"), 5), player.Show());
            Assert.True(player.IsShown("POPUP_Settings"));
            player.Back();
            Assert.True(player.RunUntil(() => !player.IsShown("POPUP_Settings"), 5), player.Show());
            player.Wait(0.5f);
            // Half a second with no text prompt shows the back key that closed the settings did
            // not also reach the menu's quit prompt.
            Assert.False(player.IsShown("POPUP_TextPrompt"));

            // No popup left: the menu asks to quit (a Yes/No prompt); No stays.
            player.Back();
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_TextPrompt"), 5), player.Show());
            player.Wait(0.1f);
            // Texts read as localization keys here, so the caption key identifies the exit prompt.
            Assert.Equal("UI/POPUP/POPUP_ExitGame_Title", run.Text("Panel/Caption"));
            player.Press("PopupTextPrompt.OnClickCancel");
            Assert.True(player.RunUntil(() => !player.IsShown("POPUP_TextPrompt"), 5), player.Show());
            player.Wait(0.5f);
            // No keeps the game running: isQuitting is still false half a second later.
            Assert.False(Application.isQuitting);

            // Yes quits.
            player.Back();
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_TextPrompt"), 5), player.Show());
            player.Wait(0.1f);
            player.Press("PopupTextPrompt.OnClickConfirm");
            // Checked right after the press with no RunUntil, so the confirm press itself has
            // marked the application as quitting.
            Assert.True(Application.isQuitting);
        }

        [Fact]
        public void AnOutdatedSavedVersionGetsTheUpdateRewardOnce()
        {
            using var run = new Run();
            run.ToMainMenu();
            PlayerHost player = run.Player;
            string version = MonoSingleton<ToaConfiguration>.Instance.AppVersion;
            Assert.False(player.IsShown("POPUP_Update"));
            // The server's hard balance before the reward, compared with after collecting.
            long hard = run.OnServer(p => p.Balance((int)ECurrency.HARD));

            // The account was last played with an older version: the next start offers the update reward.
            player.Shutdown();
            lock (run.Server.Game.Lock)
            {
                // With the client shut down, the saved version is made older directly on the
                // account, under the world's lock as OnServer takes it.
                run.Server.Game.Players.Single().Player.versionNumber = "0.0.1";
            }
            player.Boot();
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_Update"), 60), player.Show());
            player.Wait(0.1f);
            // The expected amount comes from the client's parameters; requiring it above zero
            // ensures the balance checks below actually detect the reward.
            int reward = MonoSingleton<ParameterManager>.Instance.GetUpdateRewardQuantity();
            Assert.True(reward > 0);
            Assert.Equal("x" + reward, run.Text("Currencies/Amount"));
            player.Press("PopupUpdate.OnBtnCollectReward");
            Assert.True(player.RunUntil(() => !player.IsShown("POPUP_Update"), 20), player.Show());
            player.Wait(0.1f);
            Assert.Equal(hard + reward, Balance(ECurrency.HARD));
            // Collecting stores the current app version on the account, the state the final start
            // relies on to show no popup.
            Assert.True(player.RunUntil(() => run.OnServer(p => p.Player.versionNumber) == version, 10));
            Assert.Equal(hard + reward, run.OnServer(p => p.Balance((int)ECurrency.HARD)));

            // Once: the next start shows no popup.
            player.Shutdown();
            player.Boot();
            Assert.True(player.RunUntil(() => player.IsShown("SCREEN_MainMenu") && !player.IsShown("SCREEN_Loading"), 60), player.Show());
            // Three seconds on the menu give the popup time to appear if it were going to.
            player.Wait(3);
            Assert.False(player.IsShown("POPUP_Update"));
        }
    
        [Fact]
        public void CheatLevelsShowOnTheMenuTheLevelUpPopupClosesWithItsCallbackAndTheRatePromptWaitsADay()
        {
            // The configuration file's path relative to the data set's root, edited in the
            // server's copy.
            string configuration = Path.Combine("cdn", "templates", "com.garrarel.snowstorm.toa.module.game.configuration.GameConfiguration", "GameConfiguration.json");
            using var run = new Run(data =>
            {
                string path = Path.Combine(data, configuration);
                // A plain text replace turns app rating on; if the file's text does not match
                // exactly, nothing changes and the first eligibility assertion fails.
                File.WriteAllText(path, File.ReadAllText(path).Replace("\"appRatingEnabled\": false", "\"appRatingEnabled\": true"));
            });
            run.ToMainMenu();
            PlayerHost player = run.Player;
            // A new account starts at level 1, so two presses of the level cheat must show 2, then
            // 3.
            Assert.Equal("1", run.Text("Player/Level"));

            // "Add one level" is on the cheat list's second page; twice makes level 3.
            player.Press("ScreenMainMenu.OnCheatConsolePressed");
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_Cheat"), 5), player.Show());
            player.Wait(0.1f);
            // The level cheat is on the second page, so the paging press must come before Cheat3
            // is read and pressed.
            player.Press("CheatPaging.OnNextPressed");
            Assert.Equal("Add one level", run.Text("Panel/Cheat3/Label"));
            player.Press("PopupCheat.OnCheat3Pressed");
            Assert.True(player.RunUntil(() => run.Text("Player/Level") == "2", 10), player.Show());
            player.Press("PopupCheat.OnCheat3Pressed");
            Assert.True(player.RunUntil(() => run.Text("Player/Level") == "3", 10), player.Show());
            // The server's level must agree with the menu's: 1 + 2 = 3.
            Assert.Equal(3, run.OnServer(p => p.Level.level));
            player.Back();
            Assert.True(player.RunUntil(() => !player.IsShown("POPUP_Cheat"), 5), player.Show());

            // The level-up popup, as a battle's reward opens it: the back key closes it through its close event, which
            // runs the caller's callback.
            bool closed = false;
            // The popup is opened directly with its config, whose callback flips closed, so the
            // test can see the close event ran it.
            MonoSingleton<global::SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_LevelUp,
                new PopupLevelUp.SPopupLevelUpConfig { mPlayerLevel = "3", mCallback = () => closed = true }, true);
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_LevelUp"), 5), player.Show());
            player.Wait(1.5f);
            Assert.Equal("3", run.Text("Panel/Level"));
            player.Back();
            Assert.True(player.RunUntil(() => !player.IsShown("POPUP_LevelUp"), 5), player.Show());
            Assert.True(closed);

            // The rate prompt, as the PvP screen opens it when the player is eligible: Later waits a day.
            AppRating rating = MonoSingleton<AppRating>.Instance;
            // Eligible now; after Later it is not, until AppRatePopupLastTimeShown is moved back
            // 25 hours, past the one-day wait.
            Assert.True(rating.CheckAppRatingEligibility());
            MonoSingleton<global::SceneManager>.Instance.ShowScreen(EScreen.POPUP_Rate, true);
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_Rate"), 5), player.Show());
            player.Wait(0.1f);
            Assert.Equal("UI/BUTTON/BTN_RateLater", run.Text("LaterButton/Label"));
            player.Press("PopupRate.OnLaterPressed");
            Assert.True(player.RunUntil(() => !player.IsShown("POPUP_Rate"), 5), player.Show());
            Assert.False(rating.CheckAppRatingEligibility());

            // A day later it is offered again; Rate opens the store page and it is never offered after.
            UserSavedInfo.mCurrent.AppRatePopupLastTimeShown = DateTime.Now.AddHours(-25);
            Assert.True(rating.CheckAppRatingEligibility());
            MonoSingleton<global::SceneManager>.Instance.ShowScreen(EScreen.POPUP_Rate, true);
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_Rate"), 5), player.Show());
            player.Wait(0.1f);
            // Clearing the opened URLs makes Single count only the one opened by Rate.
            Application.OpenedUrls.Clear();
            player.Press("PopupRate.OnRatePressed");
            Assert.True(player.RunUntil(() => !player.IsShown("POPUP_Rate"), 5), player.Show());
            Assert.Single(Application.OpenedUrls);
            // The same 25-hour shift that made it eligible after Later now leaves it ineligible,
            // so only the Rate choice can explain it.
            UserSavedInfo.mCurrent.AppRatePopupLastTimeShown = DateTime.Now.AddHours(-25);
            Assert.False(rating.CheckAppRatingEligibility());
        }
    
        [Fact]
        public void OnResumeAnOutdatedClientGetsTheUpdatePopupAndAServerInMaintenanceItsPrompt()
        {
            using var run = new Run();
            run.ToMainMenu();
            PlayerHost player = run.Player;

            // Maintenance: the prompt's Try again asks the routing again.
            run.Settings.IsOnMaintenance = true;
            // Pausing then resuming the host loop makes the client check the server again on
            // resume; the test changes the same Settings object the running server was built with.
            HostLoop.Pause(true);
            HostLoop.Pause(false);
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_TextPrompt"), 10), player.Show());
            player.Wait(0.1f);
            Assert.Equal("UI/POPUP/POPUP_Maintenance_Title", run.Text("Panel/Caption"));
            // Maintenance ends before Try again, so the retry succeeds and after two seconds
            // neither prompt nor update popup remains.
            run.Settings.IsOnMaintenance = false;
            player.Press("PopupTextPrompt.OnClickConfirm");
            player.Wait(2);
            Assert.False(player.IsShown("POPUP_TextPrompt"));
            Assert.False(player.IsShown("POPUP_Update"));

            // Outdated (the client's 1.0 below the minimum): the update popup in update mode; its button opens the
            // store page, closing does nothing.
            run.Settings.MinimumClientVersion = "1.0.1";
            HostLoop.Pause(true);
            HostLoop.Pause(false);
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_Update"), 10), player.Show());
            player.Wait(0.1f);
            Assert.NotNull(player.FindObject("UpdatePanel/UpdateButton"));
            // An update button with no collect button shows update mode rather than the reward
            // mode seen after an outdated saved version.
            Assert.Null(player.FindObject("RewardPanel/CollectButton"));
            Application.OpenedUrls.Clear();
            player.Press("PopupUpdate.OnBtnGotoUpdatePage");
            Assert.Single(Application.OpenedUrls);
            player.Press("PopupUpdate.OnClosePressed");
            player.Wait(1);
            // Close leaves an outdated client blocked: the popup is still shown a second later.
            Assert.True(player.IsShown("POPUP_Update"));
        }
    
        [Fact]
        public void AStartHeldByMaintenanceGoesOnOnceItEndsThoughTheGameWasPausedMeanwhile()
        {
            using var run = new Run();
            PlayerHost player = run.Player;
            run.Settings.IsOnMaintenance = true;
            // Boot alone, not BootToMenu, since this start must stop at the maintenance prompt.
            player.Boot();
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_TextPrompt"), 10), player.Show());
            run.Settings.IsOnMaintenance = false;
            HostLoop.Pause(true);
            HostLoop.Pause(false);
            // Despite the pause and resume while held, the start must continue to faction
            // selection, a new player's first stop.
            run.Until(() => player.IsShown("POPUP_FactionSelection"), "the start does not go on");
        }

        [Fact]
        public void AnExpiredSessionDroppedByTheServerAsksToTryAgainAndLogsInAgain()
        {
            using var run = new Run();
            run.ToMainMenu();
            PlayerHost player = run.Player;
            // Exactly one connected session exists, the player's; Single throws otherwise.
            Session session = run.Server.Sessions.Single(x => x.Connected);

            session.Drop(0);
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_TextPromptLoading"), 30), player.Show());
            player.Wait(0.1f);
            Assert.Equal("UI/BUTTON/BTN_TryAgain", run.Text("ConfirmButton/Label"));
            player.Press("PopupTextPrompt.OnClickConfirm");
            // A connected session with a player from GameWorld.PlayerOf means the client logged in
            // again, not just reconnected.
            Assert.True(player.RunUntil(() => run.Server.Sessions.Any(x => x.Connected && GameWorld.PlayerOf(x) != null), 30), "not logged in again:\n" + player.Show() + string.Join("\n", run.Errors));
            Assert.True(player.RunUntil(() => player.IsShown("SCREEN_MainMenu") && !player.IsShown("SCREEN_Loading"), 30), player.Show());

            // Logged in: a cheat reaches the account.
            player.Wait(2);
            player.Press("ScreenMainMenu.OnCheatConsolePressed");
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_Cheat"), 5), player.Show());
            player.Wait(0.1f);
            // The soft balance before the second cheat, which must end up 1000 higher on the
            // server and then on the client.
            long soft = run.OnServer(p => p.Balance((int)ECurrency.SOFT));
            player.Press("PopupCheat.OnCheat2Pressed");
            Assert.True(player.RunUntil(() => run.OnServer(p => p.Balance((int)ECurrency.SOFT)) == soft + 1000, 10), string.Join("\n", run.Errors));
            Assert.True(player.RunUntil(() => Balance(ECurrency.SOFT) == soft + 1000, 5), player.Show());
        }
    }
}
