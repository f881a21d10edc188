// The job tests' harness: the server stand-in started in-process (free ports, its own certificate, the players saved
// under a temporary folder) and a player booted against it through ToaPlayer.PlayerHost, as the start joins them, with
// the errors the game logs. Disposing stops both, restores the host's globals and deletes the folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using allalor.common.patterns;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.toa.module.authentication;
using TMPro;
using ToaPlayer;
using ToaServer;
using ToaServer.Game;
using toa;
using UnityEngine;
using Xunit;

namespace Toa.Tests.Jobs
{
    public class JobRun : IDisposable
    {
        private readonly string mTrusted = WWW.TrustedCertificatePath;
        private readonly string mDataPath = Application.persistentDataPath;
        private readonly string mResources = Resources.RootPath;

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "toa-job-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Errors = new List<string>();
        public readonly ServerSettings Settings;
        public ToaServer.Server Server;
        public PlayerHost Player;

        /// <param name="configure">Changes the server's settings before it starts.</param>
        public JobRun(Action<ServerSettings> configure = null)
        {
            Application.logMessageReceived += OnLog;
            Settings = new ServerSettings { HttpPort = 0, TcpPort = 0, CertificatePath = Path.Combine(Folder, "localhost.pem"), PlayersPath = Path.Combine(Folder, "players") };
            if (configure != null)
            {
                configure(Settings);
            }
            StartServer();
            UseDevice("data");
        }

        private void OnLog(string message, string stack, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception)
            {
                Errors.Add(message + "\n" + stack);
            }
        }

        /// <summary>Starts the server; a server started again answers on the same ports, with the same saved players.</summary>
        public void StartServer()
        {
            Server = new ToaServer.Server(Settings);
            Server.Start();
            Settings.HttpPort = Server.HttpPort;
            Settings.TcpPort = Server.TcpPort;
        }

        /// <summary>The player on another device (its own data folder under the run's folder); the last one is shut down.</summary>
        public void UseDevice(string device)
        {
            if (Player != null)
            {
                Player.Shutdown();
            }
            Player = new PlayerHost(new PlayerSettings
            {
                DataPath = Path.Combine(Folder, device),
                TrustedCertificatePath = Server.CertificatePath,
                RoutingUrl = "https://localhost:" + Server.HttpPort + "/",
                Log = "errors"
            });
        }

        public void Until(Func<bool> condition, string what, float seconds = 60)
        {
            Assert.True(Player.RunUntil(condition, seconds), what + ":\n" + Player.Show() + string.Join("\n", Errors));
        }

        public bool MainMenuShown()
        {
            return Player.IsShown("SCREEN_MainMenu") && !Player.IsShown("SCREEN_Loading");
        }

        /// <summary>Boots (then runs afterBoot); a new player skips the tutorial; ends on the main menu.</summary>
        public void BootToMenu(Action afterBoot = null)
        {
            Player.Boot();
            if (afterBoot != null)
            {
                afterBoot();
            }
            Until(() => Player.IsShown("POPUP_FactionSelection") || MainMenuShown(), "no start");
            if (Player.IsShown("POPUP_FactionSelection"))
            {
                Player.Press("PopupFactionSelection.OnSkipTutorial");
            }
            Until(MainMenuShown, "no main menu");
        }

        /// <summary>Quits and starts the game again with the same saved files.</summary>
        public void Restart()
        {
            Player.Shutdown();
            BootToMenu();
        }

        /// <summary>Reads or changes the account the server keeps (there is one), under the world's lock.</summary>
        public T OnServer<T>(Func<PlayerState, T> read)
        {
            lock (Server.Game.Lock)
            {
                return read(Server.Game.Players.Single());
            }
        }

        public PlayerState Account
        {
            get { return OnServer(p => p); }
        }

        /// <summary>The id of the account the client is logged into, or null.</summary>
        public static string LoggedAccountId()
        {
            var authentication = Singleton<ModuleManager>.Instance.GetModule<AuthenticationModule>();
            return authentication != null && authentication.IsLoggedIn ? authentication.LoggedAccount.Id.ToString() : null;
        }

        /// <summary>The text shown at that path, or null when nothing is shown there.</summary>
        public string Text(string path)
        {
            GameObject go = Player.FindObject(path);
            return go != null ? go.GetComponent<TMP_Text>().text : null;
        }

        /// <summary>The cards the hand shows.</summary>
        public static List<Card> HandCards()
        {
            var hand = global::Player.CurrentPlayer != null ? global::Player.CurrentPlayer.GetComponent<Hand>() : null;
            return hand != null ? hand.Cards.Where(c => c != null).ToList() : new List<Card>();
        }

        public static bool IsPlaying
        {
            get { return GameController.CurrentState == GameController.EGameState.Playing && !GameController.IsGameOver; }
        }

        /// <summary>
        /// Taps the tank when its upgrade is paid for (as the AI upgrades its own), then drags each card the essence pays
        /// for up onto the battleground; with none played and a full tank or an empty hand, draws. Returns the cards played.
        /// </summary>
        public int PlayCards()
        {
            EssenceTank essence = global::Player.CurrentPlayer.EssenceTank;
            if (IsPlaying && essence.CanUpgrade())
            {
                Player.Click(UnityEngine.Object.FindObjectOfType<EssenceTankUI>().gameObject, 0, 0);
            }
            int played = 0;
            foreach (Card card in HandCards())
            {
                if (IsPlaying && essence.CanUseEssence(card.Info.cost))
                {
                    Player.Drag(card.gameObject, 640, 60, 640, 520, 6);
                    played++;
                }
            }
            if (IsPlaying && played == 0 && (essence.IsFull || HandCards().Count == 0))
            {
                Player.Press("ScreenBattleHud.OnDrawPressed");
            }
            return played;
        }

        /// <summary>Runs the frames as fast as they go (a battle needs no server until its end).</summary>
        public void Fast(Action action)
        {
            Player.Settings.RealTime = false;
            try
            {
                action();
            }
            finally
            {
                Player.Settings.RealTime = true;
            }
        }

        public virtual void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            Player.Shutdown();
            Server.Dispose();
            WWW.TrustedCertificatePath = mTrusted;
            Application.persistentDataPath = mDataPath;
            Resources.RootPath = mResources;
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}
