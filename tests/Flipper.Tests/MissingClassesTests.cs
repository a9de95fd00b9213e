using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Briteto;
using Prime31;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Flipper.Tests
{
    /// <summary>
    /// The game's classes that were missing from the first commit, each through a job that uses it:
    /// a transition, the item sets, receipt validation and the news messages.
    /// </summary>
    public class MissingClassesTests : GameTest
    {
        const string DeluxeSetProductID = "briteto.flipper.itemset.set_005";

        static GameObject Spawn(string prefabPath)
        {
            return UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefabPath));
        }

        [Fact]
        public void BadgeShineEndsOnItsLastKeyframeAndCallsOnComplete()
        {
            Spawn("LibContent/Managers/TransitionManager");
            UILevelSelectButton button = Spawn("Screens/LevelSelectButton").GetComponent<UILevelSelectButton>();
            button.State = UILevelSelectButton.AvailableState.Unlocked;
            button.RefreshDisplay();
            UILevelSelectButtonBadge badge = button.LevelCompleteBadge;
            FieldInfo shineCoroutine = typeof(UILevelSelectButtonBadge).GetField("shineCoroutine", BindingFlags.Instance | BindingFlags.NonPublic);
            Vector2 start = new Vector2(-90f, 50f), end = new Vector2(340f, -200f);
            Assert.Equal(start, badge.Shine.rectTransform.anchoredPosition);

            badge.ShowShine(0.5f);
            Engine.Run(0.25f);
            Vector2 halfway = badge.Shine.rectTransform.anchoredPosition;
            Assert.True(halfway.x > start.x && halfway.x < end.x);
            Assert.NotNull(shineCoroutine.GetValue(badge));

            Engine.Run(0.35f);
            Assert.Equal(end, badge.Shine.rectTransform.anchoredPosition);
            // The shine's onComplete forgets the finished transition.
            Assert.Null(shineCoroutine.GetValue(badge));
            Assert.Empty(Errors);
        }

        [Fact]
        public void ItemSetsLoadFromJsonWithTheDefaultSetUnlockedAndOneDeluxeSet()
        {
            SaveGameManager.Initialise();
            SaveGameManager.SetActiveProfile(0);
            // Loaded as UI.Awake does, before the screen's first frame.
            ScreenCharacterCustomisation screen = Spawn("Screens/ScreenCharacterCustomisation").GetComponent<ScreenCharacterCustomisation>();

            screen.LoadItemSets();

            CharacterCustomisationItemSets sets = screen.CustomisationSets;
            Assert.Equal(new[] { "set_001", "set_002", "set_003", "set_004", "set_005" }, sets.Keys);
            CharacterCustomisationItemSet first = sets["set_001"];
            Assert.Equal("set_001", first.itemSetName);
            Assert.Equal(new[] { "Shoes01", "Scarf01", "AlphaFox" }, first.setItemNames);
            Assert.Equal(new[] { CharacterCustomisationCategory.Shoes, CharacterCustomisationCategory.Scarf, CharacterCustomisationCategory.Skin }, first.itemCategories);
            foreach (KeyValuePair<string, CharacterCustomisationItemSet> set in sets)
            {
                Assert.Equal(set.Key, set.Value.itemSetName);
                Assert.Equal(set.Value.setItemNames.Length, set.Value.itemCategories.Length);
            }

            CharacterCustomisationItemSet deluxe = Assert.Single(sets.Values, set => set.deluxeSet);
            Assert.Equal("set_005", deluxe.itemSetName);
            Assert.Equal(DeluxeSetProductID, deluxe.appStoreProductId);
            // The save's default unlock (set_001) is one of the loaded sets.
            Assert.Equal(4, screen.GetNumberOfLockedCustomisationSets());
            Assert.Empty(Errors);
        }

        [Fact]
        public void RefusedReceiptStaysPendingAndIsRetried()
        {
            GoogleIABTestControls.Reset();
            GoogleIABTestControls.SetCatalogue(new GoogleSkuInfo { productId = DeluxeSetProductID, title = "Deluxe set", price = "2.99", priceCurrencyCode = "GBP", priceAmountMicros = 2990000 });
            GoogleIABTestControls.SetPays(true);
            ReceiptValidationServer server = new ReceiptValidationServer();
            server.Start();
            Environment.SetEnvironmentVariable(ReceiptValidationManager.VALIDATION_URL_ENVIRONMENT_VARIABLE, server.Url);
            try
            {
                Spawn("LibContent/Managers/IAPManager");
                Spawn("Managers/FlipperIAPManager");
                Assert.True(RunUntilAnswered(() => FlipperIAPManager.Instance.IAPInitialised, 10));
                ReceiptValidationManager validation = ReceiptValidationManager.Instance;
                List<IAPManager.PaymentResult> results = new List<IAPManager.PaymentResult>();

                // As FlipperIAPManager.PurchaseCustomisationItem pays, once its purchase screen is in.
                IAPManager.Instance.MakePayment(DeluxeSetProductID, false, (productID, result) => results.Add(result));
                Assert.True(RunUntilAnswered(() => results.Count == 1, 10));
                Assert.Equal(IAPManager.PaymentResult.ValidationFailed, results[0]);
                Assert.True(validation.HasPendingTransaction());
                Assert.Equal(DeluxeSetProductID, validation.GetPendingTransactionProductID());

                server.AcceptReceipts(true);
                Assert.True(IAPManager.Instance.RetryPendingTransactions((productID, result) => results.Add(result)));
                Assert.True(RunUntilAnswered(() => results.Count == 2, 10));
                Assert.Equal(IAPManager.PaymentResult.Succeeded, results[1]);
                Assert.False(validation.HasPendingTransaction());
                Assert.Equal(new[] { DeluxeSetProductID, DeluxeSetProductID }, server.ReceivedProductIDs);
                Assert.Empty(Errors);
            }
            finally
            {
                Environment.SetEnvironmentVariable(ReceiptValidationManager.VALIDATION_URL_ENVIRONMENT_VARIABLE, null);
                server.Stop();
                IAPManager.Finalise();
                GoogleIABTestControls.Reset();
            }
        }

        [Fact]
        public void DownloadedMessagesBecomePopupsShownOneAtATime()
        {
            string messagesFile = Path.Combine(DataPath, "messages.json");
            File.WriteAllText(messagesFile,
                "[{\"id\": 1, \"heading\": \"Welcome\", \"body\": \"World 2 is out\", \"imageUrl\": \"\", \"url\": \"\", \"data\": \"\"}," +
                " {\"id\": 2, \"heading\": \"Party\", \"body\": \"New hats\", \"imageUrl\": \"\", \"url\": \"\", \"data\": \"\"}]");
            MessagesServer server = new MessagesServer(messagesFile);
            server.Start();
            Environment.SetEnvironmentVariable(BritetoMessageManager.MESSAGES_URL_ENVIRONMENT_VARIABLE, server.Url);
            try
            {
                // The screen plays a sound through the game's audio managers, which read the save.
                SaveGameManager.Initialise();
                SaveGameManager.SetActiveProfile(0);
                Spawn("LibContent/Managers/AudioManager");
                Spawn("Managers/FlipperAudioManager");
                Spawn("LibContent/Managers/TransitionManager");
                ScreenMessages screen = Spawn("Screens/ScreenMessages").GetComponent<ScreenMessages>();
                BritetoMessageManager messages = BritetoMessageManager.Instance;

                screen.GetMessages();
                Assert.True(RunUntilAnswered(() => messages.messageDisplayedIndex == 1, 10));
                Engine.Run(0.3f);

                Assert.Equal(1, server.RequestCount);
                Assert.Equal(2, messages.MessagePopups.Count);
                BritetoMessagePopup first = messages.MessagePopups[0].GetComponent<BritetoMessagePopup>();
                BritetoMessagePopup second = messages.MessagePopups[1].GetComponent<BritetoMessagePopup>();
                Assert.Equal("Welcome", first.Heading.text);
                Assert.Equal("World 2 is out", first.Body.text);
                Assert.Equal("Party", second.Heading.text);
                Assert.True(screen.Background.activeSelf);
                Assert.True(first.gameObject.activeSelf);
                Assert.False(second.gameObject.activeSelf);
                Assert.Equal(new Vector2(0.5f, 0.5f), first.GetComponent<RectTransform>().anchorMin);
                Assert.Equal(1, PlayerPrefs.GetInt(BritetoMessageManager.LAST_MESSAGE_ID_KEY));

                Assert.True(UIInput.Click(first.ButtonOK));
                Engine.Run(0.3f);
                Assert.True(second.gameObject.activeSelf);
                Assert.Equal(new Vector2(1.5f, 0.5f), first.GetComponent<RectTransform>().anchorMin);
                Assert.Equal(new Vector2(0.5f, 0.5f), second.GetComponent<RectTransform>().anchorMin);
                Assert.Equal(2, PlayerPrefs.GetInt(BritetoMessageManager.LAST_MESSAGE_ID_KEY));

                Assert.True(UIInput.Click(second.ButtonOK));
                Engine.Run(0.3f);
                Assert.False(screen.Background.activeSelf);
                Assert.Empty(messages.MessagePopups);
                Assert.Equal(-1, messages.messageDisplayedIndex);
                Assert.Empty(Errors);
            }
            finally
            {
                Environment.SetEnvironmentVariable(BritetoMessageManager.MESSAGES_URL_ENVIRONMENT_VARIABLE, null);
                server.Stop();
            }
        }
    }
}
