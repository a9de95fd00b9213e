using System.IO;
using Briteto;
using Flipper.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Flipper.Tests
{
    public class TutorialCutsceneTests : GameTest
    {
        static Device Start()
        {
            StartScene.Build();
            Device device = new Device(new StringWriter());
            device.Wait(4f);
            return device;
        }

        /// <summary>A first launch: the game intro plays over world select; a held touch skips it.</summary>
        static Device StartAndSkipGameIntro()
        {
            Device device = Start();
            Assert.NotNull(Object.FindObjectOfType<FlipperCutscene>());
            SkipGameIntro();
            Assert.Null(Object.FindObjectOfType<FlipperCutscene>());
            return device;
        }

        /// <summary>A first launch that skips the intro and opens level 1 from the tutorial world's level select.</summary>
        static Device OpenLevelOne()
        {
            Device device = StartAndSkipGameIntro();
            device.Execute("click ButtonPlay");
            device.Wait(4f);
            device.Execute("click levelSelectButton_0");
            device.Wait(4f);
            return device;
        }

        static void Restart()
        {
            Engine.Quit();
            Engine.Reset();
        }

        static bool Skippable() { return Object.FindObjectOfType<SkipFingerDisplay>() != null; }

        static TutorialHand[] Hands() { return Object.FindObjectsOfType<TutorialHand>(); }

        static bool Tutorial01Saved()
        {
            return SaveGameManager.Active.CompleteTutorials != null && SaveGameManager.Active.CompleteTutorials.Contains(Tutorial.eTutorial.Tutorial01);
        }

        [Fact]
        public void FirstLevelTutorialHandStaysUntilEachMoveIsMadeThenIsSavedAndNotShownAgain()
        {
            Device device = OpenLevelOne();
            // The first step points at the cell the fox should walk to, and stays until it gets there.
            Assert.Single(Hands());
            Assert.Equal(new Vector2(6f, 1f), (Vector2)Hands()[0].transform.position);

            // A restart before the moves drops the tutorial with its hand and starts it again, unsaved.
            Tutorial first = Object.FindObjectOfType<Tutorial>();
            device.Execute("click ButtonMenu");
            device.Wait(1f);
            device.Execute("click ButtonRestart");
            device.Wait(4f);
            Assert.True(first == null);
            Assert.NotNull(Object.FindObjectOfType<Tutorial>());
            Assert.Single(Hands());
            Assert.False(Tutorial01Saved());

            // A poke at the fox ends the restarted level's close-up, which leaves the tile off the screen.
            device.Execute("tap 960 540");
            device.Wait(2f);
            device.Execute("tap tile 3 1");
            device.Wait(2f);
            // The second step shows the swipe of the flip tile.
            Assert.Single(Hands());
            Assert.Equal(10f, Hands()[0].transform.position.x);
            Assert.False(Tutorial01Saved());

            device.Execute("drag tile 5 2 up");
            device.Wait(1f);
            Assert.Empty(Hands());
            Assert.Null(Object.FindObjectOfType<Tutorial>());
            Assert.True(Tutorial01Saved());

            Restart();
            device = Start();
            device.Execute("click levelSelectButton_0");
            device.Wait(4f);
            Assert.Equal(1, FlipperManager.Instance.LevelNumber);
            Assert.Null(Object.FindObjectOfType<Tutorial>());
            Assert.Empty(Hands());
            Assert.Empty(Errors);
        }

        [Fact]
        public void AStepStartedByTheLastStepsEndCallbackEndsWithItsOwnCallback()
        {
            OpenLevelOne();
            TutorialHand hand = Hands()[0];
            Vector3 away = new Vector3(100f, 100f, 0f);
            bool secondEnded = false;
            hand.StartTapTutorial(away, () => hand.StartTapTutorial(away, () => secondEnded = true));
            hand.EndTutorial();
            Engine.Run(1f);
            hand.EndTutorial();
            Assert.True(RunUntil(() => secondEnded, 3f));
            Assert.Empty(Errors);
        }

        [Fact]
        public void QuittingLevelOneDropsTheTutorialHandInTheFrameItsTutorialGoes()
        {
            Device device = OpenLevelOne();
            Assert.Single(Hands());
            device.Execute("click ButtonMenu");
            device.Wait(1f);
            device.Execute("click ButtonQuit");
            // The tutorial's OnDestroy destroys the hand, which the engine does in the same end-of-frame pass.
            Assert.True(RunUntil(() => Object.FindObjectOfType<Tutorial>() == null, 5f));
            Assert.Empty(Hands());
            Assert.Empty(Errors);
        }

        [Fact]
        public void WorldTwoIntroPlaysInFullAfterTheWorldsWereSwipedDuringTheGameIntro()
        {
            Device device = Start();
            // The fox enters each world it is turned to, which asks its animator for a reset it is already in.
            device.Execute("drag 1400 500 500 500");
            device.Wait(2f);
            device.Execute("drag 1400 500 500 500");
            Assert.Equal(FlipperLevelManager.LevelTheme.World_02, FlipperManager.Instance.CurrentLevelTheme);
            Assert.True(RunUntil(() => SaveGameManager.Active.GameIntroCutscenePlayed, 15f));
            device.Wait(2f);
            Assert.True(UIInput.Click("ButtonPlay"));
            Assert.True(RunUntil(Skippable, 5f));
            device.Wait(6f);
            Assert.True(Skippable());
            Assert.Empty(Errors);
        }

        [Fact]
        public void GameIntroPlaysOnFirstLaunchUntilItsClipEndsAndNotOnTheNext()
        {
            Device device = Start();
            Assert.NotNull(Object.FindObjectOfType<FlipperCutscene>());
            Assert.Equal(Character.CharacterState.INVALID, FlipperManager.Instance.PlayerCharacter.State);
            Assert.False(SaveGameManager.Active.GameIntroCutscenePlayed);

            device.Wait(8f);
            Assert.Null(Object.FindObjectOfType<FlipperCutscene>());
            Assert.False(Skippable());
            Assert.True(SaveGameManager.Active.GameIntroCutscenePlayed);
            Assert.Equal(Character.CharacterState.IDLE, FlipperManager.Instance.PlayerCharacter.State);

            Restart();
            Start();
            Assert.Null(Object.FindObjectOfType<FlipperCutscene>());
            Assert.Empty(Errors);
        }

        [Fact]
        public void WorldIntroPlaysOnFirstEntryOnlyAndAHoldSkipsItButATapDoesNot()
        {
            Device device = StartAndSkipGameIntro();
            device.Execute("click ButtonNextWorld");
            device.Wait(2f);
            device.Execute("click ButtonPlay");
            device.Wait(3f);
            Assert.True(Skippable());
            Assert.False(UI.Instance.ScreenMenu.gameObject.activeSelf);

            device.Execute("tap 960 100");
            device.Wait(1f);
            Assert.True(Skippable());
            Assert.False(SaveGameManager.Active.GetWorldIntroPlayed(FlipperLevelManager.LevelTheme.World_01));

            // The intro's clips run 8 s: well before that, a hold of the skip time ends it.
            device.Execute("hold 960 100 1");
            device.Wait(0.5f);
            Assert.False(Skippable());
            Assert.True(UI.Instance.ScreenMenu.gameObject.activeSelf);
            Assert.True(SaveGameManager.Active.GetWorldIntroPlayed(FlipperLevelManager.LevelTheme.World_01));

            Restart();
            Start();
            Assert.Equal(FlipperLevelManager.LevelTheme.World_01, FlipperManager.Instance.CurrentLevelTheme);
            Assert.False(Skippable());
            Assert.True(UI.Instance.ScreenMenu.gameObject.activeSelf);
            Assert.Empty(Errors);
        }
    }
}
