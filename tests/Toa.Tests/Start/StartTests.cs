// Tests of the start: the player program boots the game against the server stand-in, as a new and a returning player, and one starting offline.
using System;
using System.Collections.Generic;
using System.IO;
using ToaPlayer;
using Toa.Tests.Jobs;
using UnityEngine;
using Xunit;

namespace Toa.Tests.Start
{
    [Collection("MainDriver")]
    public class StartTests
    {
        [Fact]
        public void NewPlayerReachesTheFactionSelectionAndARestartLogsIntoTheSameAccount()
        {
            using var run = new JobRun();
            Assert.Equal("https", run.Server.HttpScheme);
            PlayerHost player = run.Player;
            List<string> errors = run.Errors;

            player.Boot();
            Assert.True(player.RunUntil(() => player.IsShown("SCREEN_TitleLoading"), 10), "no title loading screen:\n" + player.Show());
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_FactionSelection"), 60), "no faction selection:\n" + player.Show());
            Assert.Equal("Tutorial", HostLoop.CurrentSceneName);
            Assert.Empty(errors);
            string account = JobRun.LoggedAccountId();
            Assert.False(string.IsNullOrEmpty(account));
            string userId = UserSavedInfo.mCurrent.UserId;
            Assert.False(string.IsNullOrEmpty(userId));
            Assert.True(File.Exists(Path.Combine(run.Folder, "data", "userinfo.sav")));

            // A second start with the same saved files logs into the same account (Login, not CreateAccountAndLogin).
            player.Shutdown();
            Assert.Null(JobRun.LoggedAccountId());
            player.Boot();
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_FactionSelection"), 60), "no faction selection after the restart:\n" + player.Show());
            Assert.Equal(account, JobRun.LoggedAccountId());
            Assert.Equal(userId, UserSavedInfo.mCurrent.UserId);
            Assert.Empty(errors);
        }

        [Fact]
        public void OfflineTheNoConnectionPromptComesBackAtEachTryAgainAndOnlineTryAgainGetsIn()
        {
            using var run = new JobRun();
            PlayerHost player = run.Player;
            player.Settings.Offline = true;
            player.Boot();
            // Try again twice while offline, each time on the prompt shown anew, then once the network is back.
            GameObject tried = null;
            for (int attempt = 0; attempt < 3; attempt++)
            {
                Assert.True(player.RunUntil(() => player.FindObject("ConfirmButton") != tried && run.Text("Panel/Caption") == "UI/POPUP/POPUP_NoConnection_Title", 10), "no prompt:\n" + player.Show() + string.Join("\n", run.Errors));
                player.SetOffline(attempt < 2);
                tried = player.FindObject("ConfirmButton");
                player.Click(tried, 0, 0);
            }
            Assert.True(player.RunUntil(() => player.IsShown("POPUP_FactionSelection"), 60), "no faction selection:\n" + player.Show());
            Assert.Empty(run.Errors);
        }
    }
}
