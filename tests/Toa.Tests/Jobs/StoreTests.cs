// Tests of the store and energy job, from the start: the currency store (soft packs for hard currency, real-money
// packages the store stand-in never pays), the energy store and the energy refill timer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using allalor.common.patterns;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.toa.module.shop;
using FrimaEngine;
using TMPro;
using toa;
using ToaPlayer;
using ToaServer;
using ToaServer.Game;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Toa.Tests.Jobs
{
    [Collection("MainDriver")]
    public class StoreTests
    {
        /// <summary>A server stand-in and a player booted through PlayerHost, both under one temporary folder.</summary>
        private sealed class Run : JobRun
        {
            /// <summary>Boots (a new player skips the tutorial) up to the main menu, which builds itself over a few frames (the store service is launched there).</summary>
            public void ToMenu(Action afterBoot = null)
            {
                BootToMenu(afterBoot);
                Player.Wait(1.5f);
            }
        }

        private static long Local(ECurrency currency)
        {
            return MonoSingleton<DataManager>.Instance.GetCurrencyAmount(currency);
        }

        private static long Stored(PlayerState player, ECurrency currency)
        {
            return player.Currency((int)currency).Quantity;
        }

        private static string Text(PlayerHost player, string path)
        {
            GameObject go = player.FindObject(path);
            Assert.True(go != null, "nothing shown at " + path + ":\n" + player.Show());
            return go.GetComponent<TextMeshProUGUI>().text;
        }

        private static bool Interactable(PlayerHost player, string path)
        {
            return player.FindObject(path).GetComponent<ButtonIgloo>().interactable;
        }

        [Fact]
        public void SoftCurrencyPackBoughtWithHardCurrencyFromTheStart()
        {
            using var run = new Run();
            run.ToMenu();
            long soft = Local(ECurrency.SOFT), hard = Local(ECurrency.HARD);
            Assert.Equal(500, soft);
            Assert.Equal(150, hard);

            run.Player.Press("ScreenMainMenu.OnStoreSoftCurrencyPressed");
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_CurrencyStore") && !Interactable(run.Player, "Tabs/SoftTab"), 10), "no soft packs:\n" + run.Player.Show());
            Assert.True(Interactable(run.Player, "Tabs/HardTab"));
            Assert.Equal("20", Text(run.Player, "SoftPackages/SoftPackage1/Cost"));
            Assert.Equal("500", Text(run.Player, "SoftPackages/SoftPackage1/Quantity"));

            // 20 hard currency for 500 soft.
            run.Player.Press("PopupCurrencyStore.OnBuySoftPackage", "0");
            Assert.Equal(soft + 500, Local(ECurrency.SOFT));
            Assert.Equal(hard - 20, Local(ECurrency.HARD));
            Assert.True(run.Player.RunUntil(() => run.OnServer(p => Stored(p, ECurrency.SOFT) == soft + 500 && Stored(p, ECurrency.HARD) == hard - 20), 10),
                "the server did not store the purchase");
            // The coins fly to the balance, then the popup closes.
            run.Player.Wait(2f);
            run.Player.Press("PopupCurrencyStore.OnClosePressed");
            Assert.True(run.Player.RunUntil(() => !run.Player.IsShown("POPUP_CurrencyStore"), 5), run.Player.Show());
            Assert.True(run.Player.IsShown("SCREEN_MainMenu"));

            // A restart reads the balances the server kept.
            run.ToMenu();
            Assert.Equal(soft + 500, Local(ECurrency.SOFT));
            Assert.Equal(hard - 20, Local(ECurrency.HARD));
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void ARealMoneyPurchaseTheStoreRefusesLeavesThePlayerUnpaid()
        {
            using var run = new Run();
            run.ToMenu();
            long hard = Local(ECurrency.HARD);
            var failures = new List<PurchaseFailureReason>();
            // Buys a package on the open store: once the store has given its answers, nothing was given.
            Action<string, int> buyUnpaid = (package, answers) =>
            {
                run.Player.Press("PopupCurrencyStore.OnBuyHardPackage", package);
                Assert.True(run.Player.RunUntil(() => failures.Count == answers, 5), run.Player.Show());
                run.Player.Wait(1f);
                Assert.True(Local(ECurrency.HARD) == hard && run.OnServer(p => Stored(p, ECurrency.HARD) == hard && p.Currency((int)ECurrency.HARD).PremiumQuantity == 0));
            };

            // The store stand-in never initializes: the purchase cannot start.
            Assert.False(MonoSingleton<InAppPurchase.InAppStore>.Instance.IsReady);
            run.Player.Press("ScreenMainMenu.OnStoreHardCurrencyPressed");
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_CurrencyStore") && !Interactable(run.Player, "Tabs/HardTab"), 10), run.Player.Show());
            buyUnpaid("0", 0);

            // A store that answers (this test's own call): a declined payment, then a purchase reported made whose
            // receipt the validator refuses. Neither gives anything.
            run.ToMenu(UnityPurchasing.OpenForTests);
            Assert.True(MonoSingleton<InAppPurchase.InAppStore>.Instance.IsReady);
            run.Player.Press("ScreenMainMenu.OnStoreHardCurrencyPressed");
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_CurrencyStore") && !Interactable(run.Player, "Tabs/HardTab"), 10), run.Player.Show());
            var completed = new List<string>();
            MonoSingleton<InAppPurchase.InAppStore>.Instance.OnPurchaseCompleted += (id, result) => completed.Add(id);
            MonoSingleton<InAppPurchase.InAppStore>.Instance.OnPurchaseError += (id, reason) => failures.Add(reason);
            foreach (string receipt in new[] { null, "{\"Store\":\"GooglePlay\",\"TransactionID\":\"t1\",\"Payload\":\"unsigned\"}" })
            {
                if (receipt != null)
                {
                    UnityPurchasing.ReportNextPurchaseForTests(receipt);
                }
                buyUnpaid("4", failures.Count + 1);
            }
            Assert.Equal(new[] { PurchaseFailureReason.PaymentDeclined, PurchaseFailureReason.SignatureInvalid }, failures);
            Assert.Empty(completed);
            Assert.Empty(run.Errors);

            // Nor does the server give a real-money package asked for without the store.
            Singleton<ModuleManager>.Instance.GetModule<ShopModule>().BuyItem("ShopItem_Package_001");
            Assert.True(run.Player.RunUntil(() => run.Errors.Any(e => e.Contains("PurchaseNotVerified")), 5), string.Join("\n", run.Errors));
            Assert.Equal(hard, run.OnServer(p => Stored(p, ECurrency.HARD)));
        }

        [Fact]
        public void EnergyRefillsOnItsTimerAndIsBoughtWithHardCurrency()
        {
            using var run = new Run();
            run.ToMenu();
            Assert.Equal("10/10", Text(run.Player, "Buttons/EnergyButton/Amount"));
            Assert.Equal("", Text(run.Player, "Buttons/EnergyButton/Timer"));
            long hard = Local(ECurrency.HARD);

            // Energy 4 of 10, the last point refilled 590 s ago: one point comes after the 600 s refill time.
            run.Player.Shutdown();
            long lastRefill = GameWorld.Now() - 590000;
            run.OnServer(p => { p.Energy.quantity = 4; p.Energy.lastRefillTime = lastRefill; return 0; });
            run.ToMenu();
            Assert.Equal("4/10", Text(run.Player, "Buttons/EnergyButton/Amount"));
            Assert.NotEqual("", Text(run.Player, "Buttons/EnergyButton/Timer"));
            Assert.True(run.Player.RunUntil(() => Text(run.Player, "Buttons/EnergyButton/Amount") == "5/10", 15), run.Player.Show());
            Assert.Equal(lastRefill + 600000, MonoSingleton<DataManager>.Instance.GetLastEnergyRefill());

            // The 5 missing points cost 5 hard currency each.
            run.Player.Press("ScreenMainMenu.OnBtnEnergyPressed");
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_Energy"), 5), run.Player.Show());
            Assert.Equal("25", Text(run.Player, "BuyButton/Cost"));
            run.Player.Press("PopupEnergyStore.OnBuyEnergy");
            Assert.True(run.Player.RunUntil(() => !run.Player.IsShown("POPUP_Energy"), 5), run.Player.Show());
            Assert.Equal("10/10", Text(run.Player, "Buttons/EnergyButton/Amount"));
            Assert.Equal(hard - 25, Local(ECurrency.HARD));
            Assert.True(run.Player.RunUntil(() => run.OnServer(p => p.Energy.quantity == 10 && Stored(p, ECurrency.HARD) == hard - 25), 10),
                "the server did not store the energy bought");
            Assert.Empty(run.Errors);

            // Without the hard currency to pay, nothing is bought and the store opens on its hard currency tab.
            run.Player.Shutdown();
            run.OnServer(p => { p.Energy.quantity = 0; p.Energy.lastRefillTime = GameWorld.Now(); p.Currency((int)ECurrency.HARD).Quantity = 10; return 0; });
            run.ToMenu();
            Assert.Equal("0/10", Text(run.Player, "Buttons/EnergyButton/Amount"));
            run.Player.Press("ScreenMainMenu.OnBtnEnergyPressed");
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_Energy"), 5), run.Player.Show());
            Assert.Equal("50", Text(run.Player, "BuyButton/Cost"));
            run.Player.Press("PopupEnergyStore.OnBuyEnergy");
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_CurrencyStore") && !Interactable(run.Player, "Tabs/HardTab"), 10), run.Player.Show());
            run.Player.Wait(1f);
            Assert.Equal("0/10", Text(run.Player, "Buttons/EnergyButton/Amount"));
            Assert.Equal(10, Local(ECurrency.HARD));
            Assert.Equal(0, MonoSingleton<DataManager>.Instance.GetEnergyAmount());
            Assert.Equal(0, run.OnServer(p => p.Energy.quantity));
            Assert.Empty(run.Errors);
        }
    }
}
