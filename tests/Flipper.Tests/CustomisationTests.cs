using System.Collections.Generic;
using Briteto;
using Flipper.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Flipper.Tests
{
    /// <summary>
    /// Character customisation from the level select's menu: equipping an item set, the party pack bought
    /// with coins, a deluxe set bought through the store.
    /// </summary>
    public class CustomisationTests : GameTest
    {
        const int PartyPackCost = 6000;

        static CollectablesSaveData Collectables { get { return SaveGameManager.Active.Collectables; } }

        /// <summary>A first launch into the level select, with the coins and sets the player has, and the
        /// customisation screen opened from the menu (it opens on the item sets).</summary>
        static void OpenCustomisation(int coins, params string[] unlockedSets)
        {
            StartScene.Build();
            Engine.Run(4f);
            SkipGameIntro();
            Assert.True(UIInput.Click("ButtonPlay"));
            Engine.Run(4f);
            SaveGameManager.Active.CurrentCoinAmount = coins;
            foreach (string set in unlockedSets) Collectables.SetItemSetLockState(set, true);
            Assert.True(UIInput.Click("ButtonCharacter"));
            Engine.Run(3f);
        }

        /// <summary>The names of the fox's items, one a category ("" for none).</summary>
        static string[] Outfit()
        {
            List<string> names = new List<string>();
            foreach (Object item in FlipperManager.Instance.PlayerCharacter.Customisation.CurrentCustomisationItems)
                names.Add(item == null ? "" : item.name.Replace("(Clone)", ""));
            return names.ToArray();
        }

        static void Tap(Vector2 at)
        {
            Input.SetTouches(new UnityEngine.Touch(0, at, TouchPhase.Began));
            Engine.Frame();
            Input.SetTouches(new UnityEngine.Touch(0, at, TouchPhase.Ended));
            Engine.Run(0.1f);
        }

        [Fact]
        public void AnUnlockedSetDressesTheFoxAndTheNextStartLoadsIt()
        {
            OpenCustomisation(0, "set_004");
            Assert.Equal(new[] { "", "Shoes01", "Scarf01", "AlphaFox", "" }, Outfit());
            // Each set's button is where a tap can reach it.
            foreach (Button button in UI.Instance.ScreenCharacterCustomisation.GetComponentsInChildren<Button>())
                Assert.InRange(button.transform.position.x, 0f, Screen.width);

            Assert.True(UIInput.Click("set_004_preview"));
            Engine.Run(0.5f);
            string[] dressed = { "Hat03", "Shoes03", "Scarf01", "AlphaFox", "Pet01" };
            Assert.Equal(dressed, Outfit());
            Assert.True(UIInput.Click("ButtonBack"));
            Engine.Run(2f);

            Engine.Quit();
            Engine.Reset();
            StartScene.Build();
            Engine.Run(4f);
            Assert.Equal(dressed, Outfit());
            Pet pet = FlipperManager.Instance.playerPet;
            Assert.NotNull(pet);
            // An arrival callback that sends the pet on with its own callback: that one runs too.
            bool arrived = false;
            pet.SetDestination(new Vector3(2f, 2f, 0f), true, p => p.SetDestination(new Vector3(4f, 2f, 0f), true, q => arrived = true));
            Assert.True(RunUntil(() => arrived, 3f));
            Assert.Empty(Errors);
        }

        [Fact]
        public void PartyPackTakesItsPriceForTheLastLockedCoinSetAndIsThenNoLongerOffered()
        {
            OpenCustomisation(PartyPackCost + 1000, "set_002", "set_003");

            Assert.True(UIInput.Click("PartyPackPreview(Clone)"));
            Engine.Run(2f);
            Assert.Equal(1000, SaveGameManager.Active.CurrentCoinAmount);
            Assert.Equal("1,000", UI.Instance.CoinDisplay.coinText.text);
            Assert.True(Collectables.IsItemSetUnlocked("set_004"));
            Assert.False(Collectables.IsItemSetUnlocked("set_005"));

            // The pack opens at a tap on it; its items fly out, and the next tap closes it, dressing the fox.
            ScreenPartyPack reveal = UI.Instance.ScreenPartyPack;
            Tap(reveal.partyPackItem.transform.position);
            Engine.Run(4f);
            Tap(new Vector2(100f, 100f));
            Engine.Run(2f);
            Assert.False(reveal.gameObject.activeSelf);
            Assert.Equal(new[] { "Hat03", "Shoes03", "Scarf01", "AlphaFox", "Pet01" }, Outfit());

            // Only the deluxe set is left locked, and a party pack never holds it.
            Assert.False(UIInput.Click("PartyPackPreview(Clone)"));
            Engine.Run(1f);
            Assert.Equal(1000, SaveGameManager.Active.CurrentCoinAmount);
            Assert.False(Collectables.IsItemSetUnlocked("set_005"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void PartyPackWithTooFewCoinsIsRefusedAndTakesNothing()
        {
            OpenCustomisation(PartyPackCost - 1);

            Assert.True(UIInput.Click("PartyPackPreview(Clone)"));
            Engine.Run(2f);
            Assert.Equal(PartyPackCost - 1, SaveGameManager.Active.CurrentCoinAmount);
            Assert.Equal("5,999", UI.Instance.CoinDisplay.coinText.text);
            Assert.False(UI.Instance.ScreenPartyPack.gameObject.activeSelf);
            Assert.Equal(4, UI.Instance.ScreenCharacterCustomisation.GetNumberOfLockedCustomisationSets());
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheCoinDisplayHiddenWhileCountingCountsAgainWhenShown()
        {
            StartScene.Build();
            Engine.Run(4f);
            ScreenCoinDisplay display = UI.Instance.CoinDisplay;
            UI.Instance.ShowCoinDisplay(true);
            display.AddCoins(500);
            Engine.Run(0.1f);
            UI.Instance.HideCoinDisplay();
            Engine.Run(0.5f);
            UI.Instance.ShowCoinDisplay(true);
            display.AddCoins(500);
            Engine.Run(1f);
            Assert.Equal("500", display.coinText.text);
            Assert.Empty(Errors);
        }

        [Fact]
        public void DeluxeSetStaysLockedWhileTheStoreDoesNotPay()
        {
            OpenCustomisation(PartyPackCost);

            Assert.True(UIInput.Click("set_005_preview"));
            Engine.Run(3f);
            Assert.False(Collectables.IsItemSetUnlocked("set_005"));
            Assert.Equal(PartyPackCost, SaveGameManager.Active.CurrentCoinAmount);
            Assert.Equal(new[] { "", "Shoes01", "Scarf01", "AlphaFox", "" }, Outfit());
            Assert.False(UI.Instance.ScreenPartyPack.gameObject.activeSelf);
            Assert.Empty(Errors);
        }
    }
}
