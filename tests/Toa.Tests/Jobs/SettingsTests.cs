// Tests of the settings job: options saved in userinfo.sav, the Google Play sign-in (link, rename, switch of
// account), the terms link and the credits, run from the start against the server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GooglePlayGames;
using TMPro;
using ToaPlayer;
using ToaServer;
using UnityEngine;
using Xunit;

namespace Toa.Tests.Jobs
{
    [Collection("MainDriver")]
    public class SettingsTests
    {
        private const string TermsUrl = "https://toa.example/terms-of-service";

        /// <summary>The server stand-in and one player device (its own data folder), booted as a user starts the game.</summary>
        private sealed class Run : JobRun
        {
            public Run()
            {
                PlayGamesPlatform.SignInForTests(null, null);
            }

            /// <summary>Starts the game on the named device; a new player skips the tutorial. Ends on the main menu.</summary>
            public void StartToMainMenu(string device = "data")
            {
                UseDevice(device);
                BootToMenu();
                Until(MainMenuReady, "no main menu");
            }

            /// <summary>The main menu alone, its name filled in.</summary>
            public bool MainMenuReady()
            {
                return Player.ScreenNames() == "SCREEN_MainMenu" && Text("Player/Name") != "";
            }

            public void Click(string name)
            {
                Player.Click(Player.FindObject(name), 0, 0);
            }

            public void OpenSettings()
            {
                Click("SettingsButton");
                Assert.True(Player.RunUntil(() => Player.IsShown("POPUP_Settings") && Text("Panel/Version") != "", 5), "no settings:\n" + Player.Show());
                Player.Wait(0.1f);
            }

            public string SignInLabel
            {
                get { return Text("Panel/SignInButton/Label"); }
            }

            /// <summary>The toggle's shown state: "on", "off", or null when it is not shown.</summary>
            public string Toggle(string name)
            {
                return Player.FindObject("Panel/" + name + "/On") != null ? "on" : Player.FindObject("Panel/" + name + "/Off") != null ? "off" : null;
            }

            /// <summary>The server's copy of the account saved under that user id (the player's UserId).</summary>
            public ToaServer.Game.PlayerState Stored(string userId)
            {
                lock (Server.Game.Lock)
                {
                    return Server.Game.FindByUserName(userId);
                }
            }

            public override void Dispose()
            {
                base.Dispose();
                PlayGamesPlatform.SignInForTests(null, null);
            }
        }

        [Fact]
        public void APlayerTurnsMusicOffAndRenamesThemselfBothHoldAfterARestartAndTheCreditsShowTheirGroups()
        {
            using var run = new Run();
            run.StartToMainMenu();
            string userId = UserSavedInfo.mCurrent.UserId;
            Assert.Equal("UI/GENERIC/GuessPlayerName", run.Text("Player/Name"));

            run.OpenSettings();
            Assert.Equal("on", run.Toggle("MusicToggle"));
            Assert.Equal("UI/BUTTON/BTN_SignIn", run.SignInLabel);
            run.Click("MusicToggle");
            Assert.Equal("off", run.Toggle("MusicToggle"));
            run.Click("TermsButton");
            Assert.Equal(TermsUrl, Application.OpenedUrls.LastOrDefault());

            // Google Play: the test puts an account on the device; signing in links it to this save.
            PlayGamesPlatform.SignInForTests("g-1001", "Alice");
            run.Click("SignInButton");
            Assert.True(run.Player.RunUntil(() => run.SignInLabel == "UI/BUTTON/BTN_SignOut" && run.Stored(userId).Player.socialId == "g-1001", 10), "not linked:\n" + run.Player.Show());
            Assert.Equal("Alice", run.Stored(userId).Player.playerName);

            // The account is renamed on the device; signing out and in again renames the player.
            run.Click("SignInButton");
            Assert.Equal("UI/BUTTON/BTN_SignIn", run.SignInLabel);
            PlayGamesPlatform.SignInForTests("g-1001", "Alice Cooper");
            run.Click("SignInButton");
            Assert.True(run.Player.RunUntil(() => run.Stored(userId).Player.playerName == "Alice Cooper", 10), "not renamed:\n" + run.Player.Show());
            Assert.Equal("UI/BUTTON/BTN_SignOut", run.SignInLabel);
            run.Click("CloseButton");
            Assert.True(run.Player.RunUntil(() => !run.Player.IsShown("POPUP_Settings"), 5));

            // A restart with the account gone from the device: the saved name and options hold.
            PlayGamesPlatform.SignInForTests(null, null);
            run.StartToMainMenu();
            Assert.Equal(userId, UserSavedInfo.mCurrent.UserId);
            Assert.Equal("Alice Cooper", run.Text("Player/Name"));
            run.OpenSettings();
            Assert.Equal("off", run.Toggle("MusicToggle"));
            Assert.Equal("on", run.Toggle("SFXToggle"));
            Assert.Equal("on", run.Toggle("CameraToggle"));

            // The credits show every group of Credits/CreditsData, scroll, and close at the end.
            run.Click("CreditsButton");
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_Credits") && run.Player.Show().Contains("xUnit"), 5), "no credits:\n" + run.Player.Show());
            string credits = run.Player.Show();
            foreach (string line in new[] { "CREDITS/TOA_TEAM", "The toa game team", "CREDITS/STAND_INS", "The server stand-in" })
            {
                Assert.Contains(line, credits);
            }
            Transform container = run.Player.FindObject("Container").transform;
            float start = container.localPosition.y;
            run.Player.Wait(2);
            Assert.True(container.localPosition.y > start, "the credits do not scroll");
            Assert.True(run.Player.RunUntil(() => !run.Player.IsShown("POPUP_Credits"), 60), "the credits never end");
            Assert.True(run.Player.IsShown("POPUP_Settings"));
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void AGoogleAccountLinkedToAnotherSaveIsLeftOnNoAndLoadedOnYes()
        {
            using var run = new Run();
            // Device A links the Google account to its save.
            run.StartToMainMenu("device-a");
            string userA = UserSavedInfo.mCurrent.UserId;
            string accountA = JobRun.LoggedAccountId();
            PlayGamesPlatform.SignInForTests("g-2002", "Bob");
            run.OpenSettings();
            run.Click("SignInButton");
            Assert.True(run.Player.RunUntil(() => run.Stored(userA).Player.socialId == "g-2002", 10), "not linked:\n" + run.Player.Show());

            // Device B, a new player without the account, then signs in with it in the settings.
            PlayGamesPlatform.SignInForTests(null, null);
            run.StartToMainMenu("device-b");
            string userB = UserSavedInfo.mCurrent.UserId;
            Assert.NotEqual(userA, userB);
            PlayGamesPlatform.SignInForTests("g-2002", "Bob");
            run.OpenSettings();
            run.Click("SignInButton");
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_TextPromptLoading") && run.Text("Caption") == "UI/POPUP/POPUP_SavegameGoogle_Title", 10), "no question:\n" + run.Player.Show());

            // No: signed out again, still on B, nothing linked to B.
            run.Click("CancelButton");
            Assert.True(run.Player.RunUntil(() => !run.Player.IsShown("POPUP_TextPromptLoading"), 5));
            Assert.Equal("UI/BUTTON/BTN_SignIn", run.SignInLabel);
            Assert.False(Social.localUser.authenticated);
            Assert.Equal(userB, UserSavedInfo.mCurrent.UserId);
            Assert.True(string.IsNullOrEmpty(run.Stored(userB).Player.socialId));

            // Yes: the settings close and the game logs into A's save (ConnectionManager.SwitchAccount).
            run.Click("SignInButton");
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_TextPromptLoading") && run.Text("Caption") == "UI/POPUP/POPUP_SavegameGoogle_Title", 10), "no question:\n" + run.Player.Show());
            run.Click("ConfirmButton");
            Assert.True(run.Player.RunUntil(() => JobRun.LoggedAccountId() == accountA && run.MainMenuReady(), 20), "no switch: " + JobRun.LoggedAccountId() + " vs " + accountA + " errors: " + string.Join(" / ", run.Errors) + "\n" + run.Player.Show());
            Assert.Equal(userA, UserSavedInfo.mCurrent.UserId);
            Assert.Equal("g-2002", UserSavedInfo.mCurrent.SocialId);
            Assert.Equal("Bob", run.Text("Player/Name"));

            // The next start on device B opens A's save.
            run.StartToMainMenu("device-b");
            Assert.Equal(accountA, JobRun.LoggedAccountId());
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void ASignInWithoutAnAccountOnTheDeviceLinksNothingAndASignOutHoldsAtTheNextStart()
        {
            using var run = new Run();
            run.StartToMainMenu();
            // The sign-in the new device was refused is remembered by its first save.
            Assert.True(UserSavedInfo.mCurrent.UserDeniedSocialSignIn);
            string userId = UserSavedInfo.mCurrent.UserId;
            run.OpenSettings();
            run.Click("SignInButton");
            run.Player.Wait(0.5f);
            Assert.Equal("UI/BUTTON/BTN_SignIn", run.SignInLabel);
            Assert.True(run.Player.FindObject("Panel/SignInButton").GetComponent<UnityEngine.UI.Button>().interactable);
            Assert.False(Social.localUser.authenticated);
            Assert.True(string.IsNullOrEmpty(UserSavedInfo.mCurrent.SocialId));
            Assert.True(string.IsNullOrEmpty(run.Stored(userId).Player.socialId));

            // Linked, then signed out: the next start does not sign in, though the account is still on the device.
            PlayGamesPlatform.SignInForTests("g-3003", "Carol");
            run.Click("SignInButton");
            Assert.True(run.Player.RunUntil(() => run.SignInLabel == "UI/BUTTON/BTN_SignOut" && run.Stored(userId).Player.socialId == "g-3003", 10), "not linked:\n" + run.Player.Show());
            run.Click("SignInButton");
            Assert.Equal("UI/BUTTON/BTN_SignIn", run.SignInLabel);
            Assert.True(UserSavedInfo.mCurrent.UserDeniedSocialSignIn);
            run.StartToMainMenu();
            Assert.False(Social.localUser.authenticated);
            Assert.Equal("Carol", run.Text("Player/Name"));
            run.OpenSettings();
            Assert.Equal("UI/BUTTON/BTN_SignIn", run.SignInLabel);
            Assert.Empty(run.Errors);
        }
    }
}
