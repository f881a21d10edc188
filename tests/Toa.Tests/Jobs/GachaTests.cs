// Tests of the gacha job: from the start, a player opens packs in the Gacha scene (premium for hard currency, the
// arena pack on its timer) and is sent to the store when hard currency runs short.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrimaEngine;
using toa;
using ToaPlayer;
using ToaServer;
using ToaServer.Game;
using UnityEngine;
using Xunit;

namespace Toa.Tests.Jobs
{
    [Collection("MainDriver")]
    public class GachaTests
    {
        private const int HARD = 1;

        /// <summary>A server stand-in and a new player booted against it, with the errors the game logs.</summary>
        private sealed class Run : JobRun
        {
            public void OpenGachaScene()
            {
                Player.Press("ScreenMainMenu.OnGachaPressed");
                Assert.True(Player.RunUntil(() => Player.IsShown("SCREEN_Gacha") && !Player.IsShown("SCREEN_Loading"), 30), "no gacha screen:\n" + Player.Show() + string.Join("\n", Errors));
                Assert.Equal("Gacha", HostLoop.CurrentSceneName);
                Player.Wait(0.5f);
            }

            /// <summary>
            /// Taps the box each time it is ready until the popup closes; returns the card templates and the
            /// currency amounts shown, in the order they came out.
            /// </summary>
            public (List<string> Cards, List<string> Currencies) TapUntilClosed()
            {
                var cards = new List<string>();
                var currencies = new List<string>();
                Assert.True(Player.IsShown("POPUP_GachaReward"), "no reward popup:\n" + Player.Show());
                for (int taps = 0; taps < 40; taps++)
                {
                    Assert.True(Player.RunUntil(() => !Player.IsShown("POPUP_GachaReward") || UnityEngine.Object.FindObjectsOfType<GachaRewardBox>().Any(b => b.isActiveAndEnabled && b.IsReady), 20),
                        "the box never got ready:\n" + Player.Show());
                    if (!Player.IsShown("POPUP_GachaReward"))
                    {
                        return (cards, currencies);
                    }
                    UIScreen popup = Player.FindScreen("POPUP_GachaReward");
                    CardDisplayData card = popup.GetComponentsInChildren<CardDisplayData>(false).FirstOrDefault();
                    CurrencyCard currency = popup.GetComponentsInChildren<CurrencyCard>(false).FirstOrDefault();
                    if (card != null)
                    {
                        cards.Add(card.Info.Id);
                    }
                    else if (currency != null)
                    {
                        currencies.Add((currency.transform.Find("HardCurrencyIcon").gameObject.activeSelf ? "HC " : "SC ") + currency.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
                    }
                    Player.Press("PopupGachaReward.OnPressRewardBox");
                }
                throw new Xunit.Sdk.XunitException("the reward popup never closed:\n" + Player.Show());
            }
        }

        private static Dictionary<string, int> OwnedCopies(PlayerState player)
        {
            return player.Cards.GroupBy(c => c.TemplateId).ToDictionary(g => g.Key, g => g.Sum(c => c.Quantity));
        }

        private static Dictionary<string, int> Gained(Dictionary<string, int> before, Dictionary<string, int> after)
        {
            var gained = new Dictionary<string, int>();
            foreach (var pair in after)
            {
                int had;
                before.TryGetValue(pair.Key, out had);
                if (pair.Value > had)
                {
                    gained[pair.Key] = pair.Value - had;
                }
            }
            return gained;
        }


        [Fact]
        public void APlayerOpensAPremiumPackForHardCurrencyAndTheArenaPackForFreeOnItsTimer()
        {
            using var run = new Run();
            run.BootToMenu();
            // The premium pack costs more than a new account holds; the hard currency a purchase would bring is
            // granted on the server (the store stand-in never pays), then the player comes back.
            run.OnServer(p => { p.AddCurrency(HARD, 300); return 0; });
            run.Restart();
            run.OpenGachaScene();

            long hardBefore = run.OnServer(p => p.Currency(HARD).Quantity);
            Assert.Equal(hardBefore, MonoSingleton<DataManager>.Instance.GetCurrencyAmount(ECurrency.HARD));
            var cardsBefore = run.OnServer(OwnedCopies);
            run.Player.Press("ScreenGacha.OnPremiumGachaPressed");
            var premium = run.TapUntilClosed();

            // The cards that came out are the ones the server stored, the pack's price is spent, and the
            // client holds the same.
            Assert.NotEmpty(premium.Cards);
            Assert.Equal(premium.Cards.Distinct().OrderBy(id => id), Gained(cardsBefore, run.OnServer(OwnedCopies)).Keys.OrderBy(id => id));
            long hardAfter = run.OnServer(p => p.Currency(HARD).Quantity);
            Assert.Equal(hardBefore - 300, hardAfter);
            Assert.Equal(hardAfter, MonoSingleton<DataManager>.Instance.GetCurrencyAmount(ECurrency.HARD));
            var owned = MonoSingleton<DataManager>.Instance.GetCardsByTemplateId(premium.Cards.Distinct().ToList());
            Assert.True(premium.Cards.All(owned.ContainsKey));
            Assert.True(run.Player.IsShown("SCREEN_Gacha"));

            // The arena pack is open to a new account's rank: free, and its opening restarts the timer.
            Assert.Contains("button OpenButton -> ScreenGacha.OnPvpGachaPressed", run.Player.Show());
            cardsBefore = run.OnServer(OwnedCopies);
            long openedAfter = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            run.Player.Press("ScreenGacha.OnPvpGachaPressed");
            var arena = run.TapUntilClosed();
            Assert.NotEmpty(arena.Cards);
            Assert.Equal(arena.Cards.Distinct().OrderBy(id => id), Gained(cardsBefore, run.OnServer(OwnedCopies)).Keys.OrderBy(id => id));
            Assert.Equal(hardAfter, run.OnServer(p => p.Currency(HARD).Quantity));
            Assert.True(run.OnServer(p => p.PvpStats.pvpGachaLastOpening) >= openedAfter - 1000);
            run.Player.Step();
            string screen = run.Player.Show();
            Assert.Contains("button OpenButton (disabled) -> ScreenGacha.OnPvpGachaPressed", screen);
            Assert.Contains("text Timer: \"UI/SCREEN/SCREEN_Gacha_ArenaTimer\"", screen);
            Assert.InRange(GachaTimeUtils.GachaTime, 239 * 60, 240 * 60);
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void APackTheHardCurrencyCannotPayLeadsToTheStoreAndSpendsNothing()
        {
            using var run = new Run();
            run.BootToMenu();
            run.OpenGachaScene();
            long hardBefore = run.OnServer(p => p.Currency(HARD).Quantity);
            Assert.True(hardBefore < 300);
            int cardsBefore = run.OnServer(p => p.Cards.Count);

            run.Player.Press("ScreenGacha.OnPremiumGachaPressed");
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_NotEnoughHC"), 5), "no not-enough popup:\n" + run.Player.Show());
            Assert.False(run.Player.IsShown("POPUP_GachaReward"));
            Assert.Contains("button GoToShopButton -> PopupNotEnoughHC.OnGoToShopPressed", run.Player.Show());
            run.Player.Press("PopupNotEnoughHC.OnClosePressed");
            Assert.True(run.Player.RunUntil(() => !run.Player.IsShown("POPUP_NotEnoughHC"), 5));

            run.Player.Wait(1f);
            Assert.Equal(hardBefore, run.OnServer(p => p.Currency(HARD).Quantity));
            Assert.Equal(hardBefore, MonoSingleton<DataManager>.Instance.GetCurrencyAmount(ECurrency.HARD));
            Assert.Equal(cardsBefore, run.OnServer(p => p.Cards.Count));
            Assert.Empty(run.Errors);
        }
    }
}
