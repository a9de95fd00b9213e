using System;
using System.IO;
using System.Linq;
using Briteto;
using Flipper.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Theme = Briteto.FlipperLevelManager.LevelTheme;

namespace Flipper.Tests
{
    public class SelectScreensTests : GameTest
    {
        readonly Device device = new Device(TextWriter.Null);

        /// <summary>Runs until the game reaches the state, then lets its screen come in.</summary>
        static bool InState(FlipperManager.GameState state)
        {
            bool reached = RunUntil(() => FlipperManager.Instance.State == state, 10f);
            Engine.Run(4f);
            return reached;
        }

        /// <summary>The level button of a 1-based level on the page shown.</summary>
        static UILevelSelectButton Level(int number)
        {
            GameObject button = GameObject.Find("levelSelectButton_" + (number - 1));
            return button == null ? null : button.GetComponentInChildren<UILevelSelectButton>();
        }

        /// <summary>A level as the game saves it at the end of a play.</summary>
        static void Played(Theme theme, int number, bool finished, bool perfect = false)
        {
            SaveGameManager.Active.SaveLevelData(theme, number, new LevelSaveData(number, finished, perfect, perfect, 10, 3, 0));
        }

        /// <summary>A played-through start: the game intro seen, world select open on World_00.</summary>
        void OpenWorldSelect()
        {
            StartScene.Build();
            SaveGameManager.Active.GameIntroCutscenePlayed = true;
            foreach (Theme theme in new[] { Theme.World_01, Theme.World_02, Theme.World_03 }) SaveGameManager.Active.SetWorldIntroPlayed(theme, true);
            Assert.True(InState(FlipperManager.GameState.WORLDSELECT));
        }

        [Fact]
        public void APlayerSwipesToAWorldAndUnlocksALevelByAnAdThatOutlastsARestart()
        {
            OpenWorldSelect();

            // A player who has finished World_01's levels 1-5 (level 2 perfect) swipes to it.
            for (int level = 1; level <= 5; level++) Played(Theme.World_01, level, true, level == 2);
            device.Execute("drag 1400 500 500 500");
            Engine.Run(2f);
            ScreenWorldSelect worlds = UI.Instance.ScreenWorldSelect;
            Assert.Equal(Theme.World_01, FlipperManager.Instance.CurrentLevelTheme);
            Assert.Equal(1, PlayerPrefs.GetInt("currentTheme"));
            Assert.Equal("7/180", worlds.numBadges.text);
            Assert.True(worlds.buttonPurchaseWorld.gameObject.activeInHierarchy);

            Assert.True(UIInput.Click("ButtonPlay"));
            Assert.True(InState(FlipperManager.GameState.LEVELSELECT));
            Assert.Equal(UILevelSelectButton.AvailableState.Perfect, Level(2).State);
            for (int level = 1; level <= 8; level++)
            {
                Assert.True(Level(level).Button.interactable);
                Assert.Equal(level >= 6, Level(level).ViewAdImage.enabled);
                Assert.Equal(level <= 5, Level(level).LevelCompleteBadge.Icon.activeSelf);
            }
            Assert.Equal(UILevelSelectButton.AvailableState.Locked, Level(9).State);
            Assert.False(Level(9).Button.interactable);

            Assert.Empty(Errors);

            // Level 7 (its button in the row of the page arrows) is behind an ad: the ad's reward unlocks it in the
            // save and the game goes on to load it.
            Assert.True(UIInput.Click("levelSelectButton_6"));
            Assert.True(RunUntil(() => SaveGameManager.Active.GetLevelData(Theme.World_01, 7) != null, 10f));
            Assert.Equal(7, FlipperManager.Instance.LevelNumber);
            Assert.True(RunUntil(() => FlipperManager.Instance.State == FlipperManager.GameState.GAME, 10f));

            Engine.Quit();
            Engine.Reset();
            StartScene.Build();
            Assert.True(InState(FlipperManager.GameState.LEVELSELECT));
            Assert.Equal(Theme.World_01, FlipperManager.Instance.CurrentLevelTheme);
            Assert.False(Level(7).ViewAdImage.enabled);
            Assert.True(Level(7).Button.interactable);
            Assert.True(Level(6).ViewAdImage.enabled);
            Assert.False(Level(9).Button.interactable);
            Assert.Empty(Errors);
        }

        [Fact]
        public void UnlockRuleSpendsThreeSlotsOnUnfinishedLevelsAdsGateTheRestAndPresentsSitOnEveryFifthSlot()
        {
            OpenWorldSelect();
            Assert.True(UIInput.Click("ButtonPlay"));
            Assert.True(InState(FlipperManager.GameState.LEVELSELECT));
            ScreenLevelSelect levels = UI.Instance.ScreenLevelSelect;
            // World_00: ten levels on one page, no party room, no presents, no ads.
            Assert.Equal(10, levels.GetComponentsInChildren<UILevelSelectButton>().Length);
            Assert.False(levels.ButtonPartyRoom.gameObject.activeSelf);
            Assert.False(levels.ButtonLevelSelectNext.gameObject.activeSelf);
            Assert.False(Level(5).PresentAvailableImage.gameObject.activeSelf || Level(3).PresentAvailableImage.gameObject.activeSelf);
            Assert.Equal(new[] { true, true, true, false }, new[] { Level(1), Level(2), Level(3), Level(4) }.Select(b => b.Button.interactable));

            // World_01 bare: the three free levels, then locked; presents on levels 5, 10, 15 only; the party room.
            FlipperManager.Instance.LevelCount = FlipperManager.Instance.CalculateNumberOfLevels(Theme.World_01);
            levels.UpdateLevelSelect(Theme.World_01);
            Assert.Equal(new[] { false, false, false }, new[] { Level(1), Level(2), Level(3) }.Select(b => b.ViewAdImage.enabled));
            Assert.Equal(UILevelSelectButton.AvailableState.Locked, Level(4).State);
            Assert.Equal(Enumerable.Range(1, 15).Select(n => n % 5 == 0), Enumerable.Range(1, 15).Select(n => Level(n).PresentAvailableImage.gameObject.activeSelf));
            Assert.True(levels.ButtonPartyRoom.gameObject.activeSelf);

            // Levels 1-5 finished (4 perfect), level 6 played unfinished: 6-8 take the three slots, 9 is locked.
            for (int level = 1; level <= 5; level++) Played(Theme.World_01, level, true, level == 4);
            Played(Theme.World_01, 6, false);
            levels.UpdateLevelSelect(Theme.World_01);
            Assert.Equal(UILevelSelectButton.AvailableState.Perfect, Level(4).State);
            Assert.True(Level(4).CoinsCollectedBadge.Icon.activeSelf);
            Assert.Equal(UILevelSelectButton.AvailableState.Unlocked, Level(3).State);
            Assert.True(Level(3).LevelCompleteBadge.Icon.activeSelf);
            Assert.False(Level(3).CoinsCollectedBadge.Icon.activeSelf);
            Assert.Equal(new[] { false, true, true }, new[] { Level(6), Level(7), Level(8) }.Select(b => b.ViewAdImage.enabled));
            Assert.Equal(UILevelSelectButton.AvailableState.Locked, Level(9).State);
            Assert.False(Level(5).PresentAvailableImage.gameObject.activeSelf);
            Assert.True(Level(10).PresentAvailableImage.gameObject.activeSelf);

            // Bought (as a paid purchase leaves the save): the same levels open without an ad.
            SaveGameManager.Active.SetWorldUnlocked(Theme.World_01, true);
            levels.UpdateLevelSelect(Theme.World_01);
            Assert.DoesNotContain(new[] { Level(7), Level(8) }, b => b.ViewAdImage.enabled);
            Assert.Equal(UILevelSelectButton.AvailableState.Locked, Level(9).State);

            // Reset profile: the save starts again, so World_01 is back to its three free levels.
            Assert.True(UIInput.Click("ResetProfileButton"));
            Assert.Null(SaveGameManager.Active.GetLevelData(Theme.World_01, 1));
            Assert.Equal(UILevelSelectButton.AvailableState.Locked, Level(4).State);
            Assert.Empty(Errors);
        }

        [Fact]
        public void WorldsStopAtTheEndsWhilePagesWrapAndASinglePageIgnoresSwipes()
        {
            OpenWorldSelect();
            device.Execute("drag 500 500 1400 500");
            Engine.Run(1f);
            Assert.Equal(Theme.World_00, FlipperManager.Instance.CurrentLevelTheme);
            device.Execute("drag 1400 500 500 500");
            Engine.Run(1f);
            Assert.Equal(Theme.World_01, FlipperManager.Instance.CurrentLevelTheme);
            // A world not bought offers its purchase on the screen.
            Assert.True(UI.Instance.ScreenWorldSelect.buttonPurchaseWorld.gameObject.activeInHierarchy);
            for (int swipe = 0; swipe < 3; swipe++)
            {
                device.Execute("drag 1400 500 500 500");
                Engine.Run(1f);
            }
            Assert.Equal(Theme.World_03, FlipperManager.Instance.CurrentLevelTheme);
            Assert.Equal(3, PlayerPrefs.GetInt("currentTheme"));
            Assert.False(UI.Instance.ScreenWorldSelect.nextWorldArrow.GetComponent<Button>().interactable);

            Assert.True(UIInput.Click("ButtonPlay"));
            Assert.True(InState(FlipperManager.GameState.LEVELSELECT));
            Assert.NotNull(Level(1));
            Assert.True(UIInput.Click("ButtonLevelSelectPrev"));
            Engine.Run(1f);
            Assert.NotNull(Level(46));
            Assert.Null(Level(1));
            device.Execute("drag 1400 500 500 500");
            Engine.Run(1f);
            Assert.NotNull(Level(1));
            Assert.Null(Level(46));

            // World_00's ten levels fit one page: a swipe there leaves its levels playable.
            Assert.True(UIInput.Click("ButtonWorldSelect"));
            Assert.True(InState(FlipperManager.GameState.WORLDSELECT));
            for (int click = 0; click < 3; click++) Assert.True(UIInput.Click("ButtonPrevWorld"));
            Assert.True(UIInput.Click("ButtonPlay"));
            Assert.True(InState(FlipperManager.GameState.LEVELSELECT));
            device.Execute("drag 1400 500 500 500");
            Engine.Run(1f);
            Assert.True(Level(1).Button.interactable);
            // A world of one full page (fifteen levels; none has it) shows that page without arrows, from any page.
            FlipperManager.Instance.LevelCount = 15;
            UI.Instance.ScreenLevelSelect.UpdateLevelSelect(Theme.World_00, 1);
            Assert.False(UI.Instance.ScreenLevelSelect.ButtonLevelSelectNext.gameObject.activeSelf);
            Assert.NotNull(Level(15));
            Assert.Empty(Errors);
        }

        [Fact]
        public void AWorldCharacterPicksItsFirstWalkFromWhereItStands()
        {
            StartScene.Build();
            // A world character placed at x 20 facing right, told to wander no farther than where it stands.
            GameObject penguin = UnityEngine.Object.Instantiate(Game.worldCharacterPrefabs[1], new Vector3(20f, 3f, 1f), Quaternion.Euler(0f, 90f, 0f));
            penguin.GetComponent<CharacterBrain>().wanderRadius = 0f;
            Animator animator = penguin.GetComponent<Animator>();
            Engine.Frame();
            // Its first walk is picked about where it stands: it has arrived and idles, with no turn latched.
            Assert.False(animator.GetBool("turnAround"));
            Assert.False(animator.GetBool("walk"));
            Assert.Empty(Errors);
        }
    }
}
