// Tests of the start: the player program boots the game against the server stand-in, as a new and a returning player.
using System;
using System.Collections.Generic;
using System.IO;
using allalor.common.patterns;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.toa.module.authentication;
using ToaPlayer;
using ToaServer;
using UnityEngine;
using Xunit;

namespace Toa.Tests.Start
{
    [Collection("MainDriver")]
    public class StartTests
    {
        private static string LoggedAccountId()
        {
            var authentication = Singleton<ModuleManager>.Instance.GetModule<AuthenticationModule>();
            return authentication != null && authentication.IsLoggedIn ? authentication.LoggedAccount.Id.ToString() : null;
        }

        [Fact]
        public void NewPlayerReachesTheFactionSelectionAndARestartLogsIntoTheSameAccount()
        {
            var folder = Path.Combine(Path.GetTempPath(), "toa-start-" + Guid.NewGuid().ToString("N"));
            var trusted = WWW.TrustedCertificatePath;
            var dataPath = Application.persistentDataPath;
            var resources = Resources.RootPath;
            PlayerHost player = null;
            var errors = new List<string>();
            Application.LogCallback onLog = (message, stack, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception)
                {
                    errors.Add(message);
                }
            };
            Application.logMessageReceived += onLog;
            try
            {
                using var server = new ToaServer.Server(new ServerSettings { HttpPort = 0, TcpPort = 0, CertificatePath = Path.Combine(folder, "localhost.pem"), PlayersPath = Path.Combine(folder, "players") });
                server.Start();
                Assert.Equal("https", server.HttpScheme);
                player = new PlayerHost(new PlayerSettings
                {
                    DataPath = Path.Combine(folder, "data"),
                    TrustedCertificatePath = server.CertificatePath,
                    RoutingUrl = "https://localhost:" + server.HttpPort + "/",
                    Log = "errors"
                });

                player.Boot();
                Assert.True(player.RunUntil(() => player.IsShown("SCREEN_TitleLoading"), 10), "no title loading screen:\n" + player.Show());
                Assert.True(player.RunUntil(() => player.IsShown("POPUP_FactionSelection"), 60), "no faction selection:\n" + player.Show());
                Assert.Equal("Tutorial", HostLoop.CurrentSceneName);
                Assert.Empty(errors);
                string account = LoggedAccountId();
                Assert.False(string.IsNullOrEmpty(account));
                string userId = UserSavedInfo.mCurrent.UserId;
                Assert.False(string.IsNullOrEmpty(userId));
                Assert.True(File.Exists(Path.Combine(folder, "data", "userinfo.sav")));

                // A second start with the same saved files logs into the same account (Login, not CreateAccountAndLogin).
                player.Shutdown();
                Assert.Null(LoggedAccountId());
                player.Boot();
                Assert.True(player.RunUntil(() => player.IsShown("POPUP_FactionSelection"), 60), "no faction selection after the restart:\n" + player.Show());
                Assert.Equal(account, LoggedAccountId());
                Assert.Equal(userId, UserSavedInfo.mCurrent.UserId);
                Assert.Empty(errors);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                if (player != null)
                {
                    player.Shutdown();
                }
                WWW.TrustedCertificatePath = trusted;
                Application.persistentDataPath = dataPath;
                Resources.RootPath = resources;
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
