using System;
using System.IO;
using Briteto;
using Flipper.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = Briteto.Character.CharacterState;

namespace Flipper.Tests
{
    /// <summary>World_00's levels played through the device: 1 (a wall crossed by one flip, a coin on the way),
    /// 2 (a coin behind the start, a step) and 3 (par 1: only a flip to the right bridges the death tile).</summary>
    public class PlayLevelTests : GameTest
    {
        readonly Device device = new Device(TextWriter.Null);

        static ScreenPostGame PostGame { get { return UI.Instance.ScreenPostGame; } }

        /// <summary>A returning player's launch opens World_00's level select; the level's button loads it.</summary>
        static void Play(int level)
        {
            PlayerPrefs.SetInt("currentTheme", 0);
            PlayerPrefs.Save();
            StartScene.Build();
            Assert.True(RunUntil(() => Game.State == FlipperManager.GameState.LEVELSELECT));
            Assert.True(ClickWhenReached("levelSelectButton_" + (level - 1)));
            Playing();
        }

        /// <summary>Waits until the level is in play, the fox has landed and the camera has left its close-up.</summary>
        static void Playing()
        {
            Assert.True(RunUntil(() => Game.State == FlipperManager.GameState.GAME && Fox.State == State.IDLE));
            Engine.Run(3.5f);
        }

        /// <summary>Sends the fox to the end tile and waits until the post-game tally has paid its coins.</summary>
        void Finish(int endX)
        {
            int coins = SaveGameManager.Active.CurrentCoinAmount;
            // A pinch zooms out, as a player does to bring the end tile onto the screen.
            device.Execute("pinch 960 540 800 100");
            Engine.Run(1f);
            device.Execute("tap tile " + endX + " 1");
            Assert.True(RunUntil(() => SaveGameManager.Active.CurrentCoinAmount > coins));
        }

        /// <summary>A swipe on a tile, then the time its flip takes.</summary>
        void Flip(int x, int y, string direction)
        {
            device.Execute("drag tile " + x + " " + y + " " + direction);
            Engine.Run(0.5f);
        }

        static bool[] BadgesShown()
        {
            return Array.ConvertAll(PostGame.Badges, badge => badge.activeSelf);
        }

        [Fact]
        public void LevelOneFromLevelSelectIsFlippedWalkedFinishedAndSaved()
        {
            Play(1);
            Assert.Equal("World_00/World_00_Level_001", Game.CurrentLevelName);
            Flip(5, 2, "right");
            Assert.Equal(1, Game.CurrentLevel.CurrentFlips);
            Assert.Equal("0", UI.Instance.ScreenHUD.TextFlipsLeft.text);

            Finish(8);
            // Goal, coins (1 + 100) and par badges; the tally shows the total.
            Assert.Equal(new[] { true, true, true }, BadgesShown());
            Assert.Equal("+301", PostGame.BonusCoinsText[0].text);
            Assert.Equal("1/1", PostGame.BadgesText[1].text);
            Engine.Frame();
            Profile saved = FlipperSerializer.DeserializePolymorphism<Profile>(File.ReadAllBytes(Path.Combine(DataPath, "SaveData0.save")), true);
            LevelSaveData level = saved.GetLevelData(FlipperLevelManager.LevelTheme.World_00, 1);
            Assert.True(level.LevelFinished && level.FlipParBeaten && level.AllCoinsCollected);
            Assert.Equal(1, level.FlipAmount);
            Assert.Equal(1, level.CoinsCollected);
            Assert.Equal(301, saved.CurrentCoinAmount);

            Assert.True(ClickWhenReached("BtnQuit"));
            Assert.True(RunUntil(() => Game.State == FlipperManager.GameState.LEVELSELECT));
            Engine.Run(3f);
            UILevelSelectButton button = GameObject.Find("levelSelectButton_0").GetComponentInChildren<UILevelSelectButton>();
            Assert.Equal(UILevelSelectButton.AvailableState.Perfect, button.State);
            Assert.True(button.LevelCompleted);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TwentyLevelsOnANewBadgeBringsTheLabelledRatePromptWhoseRateButtonOpensTheStorePage()
        {
            Play(1);
            SaveGameManager.Active.NumberOfLevelsPlayedSinceRateUs = 21;
            Application.OpenedURLs.Clear();
            Flip(5, 2, "right");
            Finish(8);
            Engine.Run(2f);
            RateThisApp prompt = PostGame.rateThisAppController;
            Assert.True(prompt.gameObject.activeSelf);
            Assert.Equal("Please take a moment to rate it. Thank you for your support!", prompt.messageBody.text);
            Button[] answers = { prompt.buttonRate, prompt.buttonRemind, prompt.buttonDecline };
            Assert.Equal(new[] { "Rate now", "Remind me later", "No thanks" }, Array.ConvertAll(answers, button => button.GetComponentInChildren<Text>().text));
            // Each answer takes a tap while the prompt shows.
            Assert.True(Array.TrueForAll(answers, UIInput.Reaches));

            Assert.True(UIInput.Click("ButtonRate"));
            Assert.True(SaveGameManager.Active.HasRatedApp);
            Assert.Equal(new[] { "market://details?id=" + Application.bundleIdentifier }, Application.OpenedURLs);
            // The thanks lingers five seconds, then the prompt slides away.
            Engine.Run(6f);
            Assert.False(prompt.gameObject.activeSelf);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AReplayUnderParEarnsTheParBadgeAndKeepsTheFewestFlips()
        {
            Play(3);
            // Over par: the flip tile goes left and back before it bridges the death tile.
            Flip(3, 2, "left");
            Flip(2, 2, "right");
            Flip(3, 2, "right");
            Finish(8);
            Assert.Equal(new[] { true, true, false }, BadgesShown());
            Assert.Equal("3/1", PostGame.BadgesText[2].text);
            LevelSaveData level = SaveGameManager.Active.GetLevelData(FlipperLevelManager.LevelTheme.World_00, 3);
            Assert.False(level.FlipParBeaten);
            Assert.Equal(3, level.FlipAmount);

            Assert.True(ClickWhenReached("BtnRestart"));
            Playing();
            Assert.Equal(0, Game.CurrentLevel.CurrentFlips);
            Flip(3, 2, "right");
            Finish(8);
            // Only the par badge is new (+100); goal and coins were had before.
            Assert.Equal(new[] { true, true, true }, BadgesShown());
            Assert.Equal("+100", PostGame.BonusCoinsText[0].text);
            Assert.True(level.FlipParBeaten);
            Assert.Equal(1, level.FlipAmount);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AReplayWithoutEveryCoinKeepsTheCoinBadgeAndTheBestCount()
        {
            Play(2);
            device.Execute("tap tile 0 1");
            Assert.True(RunUntil(() => Game.CurrentLevel.CollectedCoins == 1 && Fox.State == State.IDLE));
            Finish(9);
            Assert.Equal(new[] { true, true, true }, BadgesShown());
            LevelSaveData level = SaveGameManager.Active.GetLevelData(FlipperLevelManager.LevelTheme.World_00, 2);
            Assert.True(level.AllCoinsCollected);
            Assert.Equal(2, level.CoinsCollected);

            Assert.True(ClickWhenReached("BtnRestart"));
            Playing();
            int coins = SaveGameManager.Active.CurrentCoinAmount;
            Finish(9);
            // The coin behind the start is left: 1 of 2, paid without a badge.
            Assert.Equal("1/2", PostGame.BadgesText[1].text);
            Assert.Equal(coins + 1, SaveGameManager.Active.CurrentCoinAmount);
            Assert.True(level.AllCoinsCollected);
            Assert.Equal(2, level.CoinsCollected);
            Assert.Empty(Errors);
        }

        [Fact]
        public void WalkingIntoADeathTileKillsTheFoxAndRestartsTheLevel()
        {
            Play(3);
            FlipperLevelManager first = Game.CurrentLevel;
            // Flipped up, the tile leaves the fox a jump down onto the death tile.
            Flip(3, 2, "up");
            device.Execute("pinch 960 540 800 100");
            Engine.Run(1f);
            device.Execute("tap tile 8 1");
            Assert.True(RunUntil(() => Fox.State == State.DEAD));
            Playing();
            Assert.NotSame(first, Game.CurrentLevel);
            Assert.Equal(0, Game.CurrentLevel.CurrentFlips);
            Assert.Equal(new Vector2(1, 1), Fox.CurrentArrayPosition);
            Assert.IsType<MovementTile>(Game.CurrentLevel.GetLevelTileAtPosition(new Vector2(3, 2)));
            Assert.Null(SaveGameManager.Active.GetLevelData(FlipperLevelManager.LevelTheme.World_00, 3));

            // Killed while it centres on a tile between two steps of a walk (as a death tile kills it), it stays dead.
            device.Execute("tap tile 4 1");
            Assert.True(RunUntil(() => Fox.State == State.INVALID, 5f));
            Fox.StateChange(State.DEAD);
            Engine.Run(0.3f);
            Assert.Equal(State.DEAD, Fox.State);
            Assert.Empty(Errors);
        }
    }
}
