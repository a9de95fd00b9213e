/*
 * Runs world and item-set purchases end to end. GoogleIABTestControls sets the catalogue and
 * whether billing pays, a local ReceiptValidationServer accepts or refuses receipts, and Setting
 * points ReceiptValidationManager at the server's URL for the test's length. Each test reaches
 * World_01 on world select through AtWorld1, clicks the real buttons, and waits with
 * RunUntilAnswered or ClickWhenReached. It then checks the saved profile, the purchase screen's
 * text, the product ids the server received and the analytics business events. Setting is released
 * through using, so the variable's earlier value comes back even when an assertion fails.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Briteto;
using Flipper.Host;
using GameAnalyticsSDK;
using Prime31;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Theme = Briteto.FlipperLevelManager.LevelTheme;

namespace Flipper.Tests
{
    /// <summary>
    /// In-app purchases as world select's buttons and the menu's restore button run them, against the billing
    /// stand-in (a test's own call fills its catalogue and pays) and the receipt validation stand-in.
    /// </summary>
    public class PurchaseTests : GameTest
    {
        /// <summary>
        /// Product ids of World_01 and the deluxe item set, as billing and validation see them.
        /// </summary>
        const string World1 = "briteto.flipper.worlds.world_01";
        const string DeluxeSet = "briteto.flipper.itemset.set_005";

        /// <summary>
        /// Catalogue entry whose title is its id and whose price string is shown as given; 990000
        /// micros is 0.99 GBP, which the business event records as 99.
        /// </summary>
        static GoogleSkuInfo Sku(string productID, string price)
        {
            return new GoogleSkuInfo { productId = productID, title = productID, price = price, priceCurrencyCode = "GBP", priceAmountMicros = 990000 };
        }

        /// <summary>A first launch, swiped on to World_01 (not bought) on world select.</summary>
        static ScreenWorldSelect AtWorld1()
        {
            // Starts the game, waits for world select, runs 3 s more before skipping the intro,
            // then swipes one world on and checks that World_01 is current.
            StartScene.Build();
            Assert.True(RunUntilAnswered(() => FlipperManager.Instance.State == FlipperManager.GameState.WORLDSELECT));
            Engine.Run(3f);
            SkipGameIntro();
            Assert.True(UIInput.Click("ButtonNextWorld"));
            Engine.Run(2f);
            Assert.Equal(Theme.World_01, FlipperManager.Instance.CurrentLevelTheme);
            return UI.Instance.ScreenWorldSelect;
        }

        static ScreenPurchaseIAP PurchaseScreen { get { return UI.Instance.ScreenPurchaseIAPDisplay; } }

        /// <summary>
        /// True only while the purchase screen is active with exactly this heading, so a heading
        /// left on a hidden screen does not count.
        /// </summary>
        static bool ScreenSays(string heading) { return PurchaseScreen.gameObject.activeSelf && PurchaseScreen.HeadingText.text == heading; }

        [Fact]
        public void WorldSelectShowsPricesAndAWorldIsUnlockedOnlyWhenPaidAndItsReceiptAccepted()
        {
            GoogleIABTestControls.SetCatalogue(Sku(World1, "0.99"), Sku(DeluxeSet, "2.99"));
            using ReceiptValidationServer validation = new ReceiptValidationServer();
            // The server is started and its URL set before AtWorld1, so every validation this test
            // makes reaches it.
            validation.Start();
            using Setting url = new Setting(ReceiptValidationManager.VALIDATION_URL_ENVIRONMENT_VARIABLE, validation.Url);
            ScreenWorldSelect worldSelect = AtWorld1();
            // The price text is the catalogue string 0.99, unchanged.
            Assert.Equal("0.99", worldSelect.worldPriceText.text);

            // The billing stand-in answers unpaid (the user cancelled): the screen tells so and nothing is unlocked.
            Assert.True(UIInput.Click("ButtonPurchaseWorld"));
            Assert.True(RunUntilAnswered(() => ScreenSays("Purchase Canceled")));
            Assert.Equal("Frosty Peaks", PurchaseScreen.BodyText.text);
            Assert.False(SaveGameManager.Active.IsWorldPurchased(Theme.World_01));
            Assert.True(UIInput.Click("ButtonFailed"));
            Assert.True(RunUntilAnswered(() => !PurchaseScreen.gameObject.activeSelf));
            // A deluxe set bought as the customisation screen buys it is told of the failure.
            bool? setBought = null;
            // Buys the set the way the customisation screen does; the callback gets false, and the
            // failure screen still has to be dismissed.
            FlipperIAPManager.Instance.PurchaseCustomisationItem(DeluxeSet, bought => setBought = bought);
            Assert.True(RunUntilAnswered(() => setBought.HasValue));
            Assert.False(setBought.Value);
            Assert.True(ClickWhenReached("ButtonFailed"));
            Assert.False(SaveGameManager.Active.Collectables.IsItemSetUnlocked("set_005", false));
            // Neither unpaid purchase sent a receipt or logged a business event.
            Assert.Empty(validation.ReceivedProductIDs);
            Assert.DoesNotContain(GameAnalytics.Events, e => e.StartsWith("business"));

            // From here billing pays and the server accepts, so the same button now unlocks
            // World_01.
            GoogleIABTestControls.SetPays(true);
            validation.AcceptReceipts(true);
            Assert.True(ClickWhenReached("ButtonPurchaseWorld"));
            Assert.True(RunUntilAnswered(() => SaveGameManager.Active.IsWorldPurchased(Theme.World_01)));
            Assert.True(ScreenSays("Purchase Successful"));
            // Once the receipt is accepted, no transaction is left pending.
            Assert.False(ReceiptValidationManager.Instance.HasPendingTransaction());
            Engine.Run(1f);
            // A second later the purchase button is hidden for the owned world.
            Assert.False(worldSelect.buttonPurchaseWorld.gameObject.activeSelf);
            // Exactly one business event: GBP, 99 from the 990000 micros, the World item type with
            // the product id, and cart shop.
            Assert.Equal(new[] { "business GBP 99 World:" + World1 + " cart=shop" }, GameAnalytics.Events.FindAll(e => e.StartsWith("business")));
            Assert.Empty(Errors);
        }

        [Fact]
        public void APriceInAnyCurrencyShowsAndARestoreIsNoSaleAndIsToldWhenTheStoreCannotBeReached()
        {
            // Prices as the store formats them in its own locale (the device's culture is another).
            GoogleIABTestControls.SetCatalogue(Sku(World1, "£0.99"), Sku(DeluxeSet, "2,99 €"));
            GoogleIABTestControls.SetPays(true);
            using ReceiptValidationServer validation = new ReceiptValidationServer();
            validation.Start();
            validation.AcceptReceipts(true);
            using Setting url = new Setting(ReceiptValidationManager.VALIDATION_URL_ENVIRONMENT_VARIABLE, validation.Url);
            // The store's own formatted price, pound sign included, is shown exactly as given.
            Assert.Equal("£0.99", AtWorld1().worldPriceText.text);
            Assert.True(UIInput.Click("ButtonPurchaseWorld"));
            Assert.True(RunUntilAnswered(() => SaveGameManager.Active.IsWorldPurchased(Theme.World_01)));

            // The menu's restore brings back the bought world: a message, and no second sale.
            BritetoMessageManager messages = BritetoMessageManager.Instance;
            Assert.True(ClickWhenReached("ButtonMenu"));
            Assert.True(ClickWhenReached("ButtonRestoreTransactions"));
            // Two popups are awaited: the restore's notice and its result.
            Assert.True(RunUntil(() => messages.MessagePopups.Count == 2, 5f));
            // Still one business event, because restoring an owned world is not another sale.
            Assert.Single(GameAnalytics.Events, e => e.StartsWith("business"));
            Assert.Empty(Errors);

            // With the billing service gone (offline) the restore is told it failed.
            foreach (GameObject popup in messages.MessagePopups.ToArray()) Assert.True(RunUntil(() => UIInput.Click(popup.GetComponent<BritetoMessagePopup>().ButtonOK), 5f));
            // With billing unbound, the next restore must end in a popup whose body is Failed.
            GoogleIAB.unbindService();
            Assert.True(ClickWhenReached("ButtonRestoreTransactions"));
            Assert.True(RunUntil(() => messages.MessagePopups.Exists(p => p.GetComponent<BritetoMessagePopup>().Body.text == "Failed"), 5f));
        }

        [Fact]
        public void RefusedReceiptStaysPendingAndTheMenusRestoreUnlocksTheWorldWithAMessage()
        {
            // Billing pays, but the server has not been told to accept, so the paid receipt is
            // refused.
            GoogleIABTestControls.SetCatalogue(Sku(World1, "0.99"));
            GoogleIABTestControls.SetPays(true);
            using ReceiptValidationServer validation = new ReceiptValidationServer();
            validation.Start();
            using Setting url = new Setting(ReceiptValidationManager.VALIDATION_URL_ENVIRONMENT_VARIABLE, validation.Url);
            AtWorld1();

            Assert.True(UIInput.Click("ButtonPurchaseWorld"));
            Assert.True(RunUntilAnswered(() => ScreenSays("Purchase Failed")));
            // The refused receipt stays pending and the world stays locked.
            Assert.True(ReceiptValidationManager.Instance.HasPendingTransaction());
            Assert.False(SaveGameManager.Active.IsWorldPurchased(Theme.World_01));
            Assert.True(UIInput.Click("ButtonFailed"));

            // Once the server accepts, the menu's restore sends the pending receipt again and
            // unlocks the world.
            validation.AcceptReceipts(true);
            Assert.True(ClickWhenReached("ButtonMenu"));
            Assert.True(ClickWhenReached("ButtonRestoreTransactions"));
            Assert.True(RunUntilAnswered(() => SaveGameManager.Active.IsWorldPurchased(Theme.World_01)));
            Assert.False(ReceiptValidationManager.Instance.HasPendingTransaction());
            // The server saw World1 twice: the refused request and the restore's.
            Assert.Equal(new[] { World1, World1 }, validation.ReceivedProductIDs);

            // The restore's notice, then its result, through the messages queue.
            BritetoMessageManager messages = BritetoMessageManager.Instance;
            // Half a second lets both popups queue; only the first, the notice, is dismissed,
            // after which the result becomes active.
            Engine.Run(0.5f);
            Assert.Equal(2, messages.MessagePopups.Count);
            BritetoMessagePopup notice = messages.MessagePopups[0].GetComponent<BritetoMessagePopup>();
            BritetoMessagePopup restored = messages.MessagePopups[1].GetComponent<BritetoMessagePopup>();
            Assert.Equal("Restore Purchases", notice.Heading.text);
            Assert.True(UIInput.Click(notice.ButtonOK));
            Engine.Run(0.5f);
            Assert.True(restored.gameObject.activeSelf);
            Assert.Equal("\"Frosty Peaks\" Restored", restored.Body.text);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ThePurchaseTimeOutCountsFromTheScreenBeingInAndAPurchaseWhileOneRunsIsRefused()
        {
            GoogleIABTestControls.SetCatalogue(Sku(World1, "0.99"), Sku("briteto.flipper.worlds.world_02", "0.99"));
            GoogleIABTestControls.SetPays(true);
            // A validation server that takes the request and never answers keeps the paid purchase running.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            using Setting url = new Setting(ReceiptValidationManager.VALIDATION_URL_ENVIRONMENT_VARIABLE, "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/");
            try
            {
                AtWorld1();
                // A 600 s validation time-out cannot end the purchase here, so only the screen's
                // own 30 s time-out is measured.
                ReceiptValidationManager.Instance.TimeOutDuration = 600f;
                Assert.True(UIInput.Click("ButtonPurchaseWorld"));
                // The screen takes a second to come in; its 30 s time-out starts then.
                Engine.Run(30.5f);
                Assert.True(IAPManager.Instance.IsPurchasing);
                Assert.True(ScreenSays("Purchasing"));
                Engine.Run(1f);
                Assert.True(ScreenSays("Purchase Failed"));

                // World_02 is bought while World_01's purchase still runs: refused once its screen is in
                // (paid, it would wait for its validation as World_01's does).
                Assert.True(UIInput.Click("ButtonFailed"));
                Assert.True(ClickWhenReached("ButtonNextWorld"));
                Engine.Run(2f);
                // World_01's purchase is still running, so World_02's is refused once its screen
                // is in, about 1.5 s after the click.
                Assert.True(UIInput.Click("ButtonPurchaseWorld"));
                Engine.Run(0.5f);
                Assert.True(ScreenSays("Purchasing"));
                Engine.Run(1f);
                Assert.True(ScreenSays("Purchase Failed"));
                Assert.Equal("Glow Caves", PurchaseScreen.BodyText.text);
                Assert.False(SaveGameManager.Active.IsWorldPurchased(Theme.World_02));
                Assert.Empty(Errors);
            }
            finally
            {
                // Stopped in finally so the port is released even when an assertion fails.
                silent.Stop();
            }
        }
    }

    /// <summary>A setting (environment variable) of the game, given for a test's length.</summary>
    sealed class Setting : IDisposable
    {
        /// <summary>
        /// previous holds the variable's value before the test, or null if it was unset; Dispose
        /// writes it back, and writing null removes the variable.
        /// </summary>
        readonly string name, previous;

        public Setting(string name, string value)
        {
            this.name = name;
            previous = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
        }

        public void Dispose() { Environment.SetEnvironmentVariable(name, previous); }
    }
}
