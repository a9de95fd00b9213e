/*
 * Drives the game from StartScene.Build by tapping buttons by name and waiting on FlipperManager's
 * state, then checks the audio, the saved toggles, the HUD and where each level leads.
 * RunUntilState follows every load or menu change, so assertions never read a scene that is still
 * loading. Click waits for each button in turn, so a tap such as ButtonMenu can bring up the
 * buttons named after it.
 */
using System;
using System.Collections.Generic;
using Briteto;
using Flipper.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Flipper.Tests
{
    /// <summary>The in-game menu's sound toggles and quit, the audio managers' variants, the HUD's flip counter and the
    /// end of a world. Data/Levels/AudioMenuLevel (par 10) is the test's own level, loaded through the game's level path.</summary>
    public class AudioMenuTests : GameTest
    {
        /// <summary>
        /// Read through FlipperManager.Instance on every use rather than kept, so after
        /// Engine.Reset and a second build the checks reach whichever manager is current.
        /// </summary>
        static FlipperManager Manager { get { return FlipperManager.Instance; } }

        /// <summary>
        /// Fails unless the state, the level name and the end of loading all hold at once within
        /// RunUntil's limit of 15. Without the name check, a state left from the previous level
        /// could pass, and without LoadingLevel, a level still coming in could pass.
        /// </summary>
        static void RunUntilState(FlipperManager.GameState state, string levelName)
        {
            Assert.True(RunUntil(() => Manager.State == state && Manager.CurrentLevelName == levelName && !Manager.LoadingLevel, 15f));
        }

        static void LoadTestLevel(FlipperLevelManager.LevelTheme theme)
        {
            // The load runs as a coroutine on the manager, so it only moves on while RunUntilState
            // steps the engine. The theme is passed in so the one test level can be loaded as part
            // of any world.
            Manager.StartCoroutine(Manager.LoadPlatformerLevel("Tests/AudioMenuLevel", FlipperManager.GameState.GAME, theme, true));
            RunUntilState(FlipperManager.GameState.GAME, "Tests/AudioMenuLevel");
        }

        /// <summary>Taps each button a moment after it is shown.</summary>
        static void Click(params string[] buttons)
        {
            foreach (string button in buttons)
            {
                Assert.True(RunUntil(() => UIInput.ClickableButtonNames().Contains(button), 15f));
                Engine.Run(0.3f);
                Assert.True(UIInput.Click(button), button);
                Engine.Run(0.2f);
            }
        }

        static string Sprite(Button button)
        {
            return button.GetComponent<Image>().sprite.name;
        }

        [Fact]
        public void MusicAndSfxTogglesMuteAreSavedAndStayOffAfterARestart()
        {
            StartScene.Build();
            RunUntilState(FlipperManager.GameState.WORLDSELECT, FlipperManager.LEVEL_NAME_WORLD_SELECT);
            Assert.True(FlipperAudioManager.Instance.music.isPlaying);
            Click("ButtonMenu", "ButtonMusic", "ButtonSFX");
            Assert.False(FlipperAudioManager.Instance.music.isPlaying);
            Assert.Equal(0f, AudioManager.Instance.GetSFXVolume());
            Assert.Equal("MusicOff", Sprite(UI.Instance.ScreenMenu.ButtonMusic));
            Assert.Equal("SFXOff", Sprite(UI.Instance.ScreenMenu.ButtonSFX));

            // Quit, Reset and a fresh build act as closing and reopening the game, so only what
            // was saved carries over. This time the game opens at level select, not world select.
            Engine.Quit();
            Engine.Reset();
            StartScene.Build();
            RunUntilState(FlipperManager.GameState.LEVELSELECT, FlipperManager.LEVEL_NAME_LEVEL_SELECT);
            Click("ButtonMenu");
            Assert.Equal("MU_theme_loop_01", FlipperAudioManager.Instance.music.clip.name);
            Assert.False(FlipperAudioManager.Instance.music.isPlaying);
            Assert.Equal(0f, AudioManager.Instance.GetSFXVolume());
            Assert.Equal("MusicOff", Sprite(UI.Instance.ScreenMenu.ButtonMusic));
            Assert.Equal("SFXOff", Sprite(UI.Instance.ScreenMenu.ButtonSFX));

            Click("ButtonMusic", "ButtonSFX");
            Assert.True(FlipperAudioManager.Instance.music.isPlaying);
            Assert.Equal(1f, AudioManager.Instance.GetSFXVolume());
            Assert.True(SaveGameManager.Active.Music && SaveGameManager.Active.SFX);
            Assert.Equal("MusicOn", Sprite(UI.Instance.ScreenMenu.ButtonMusic));

            // Muted while a level's first track fades in over the menu's: it stays muted.
            Click("levelSelectButton_0");
            RunUntilState(FlipperManager.GameState.GAME, "World_00/World_00_Level_001");
            Click("ButtonMenu", "ButtonMusic");
            // After running the engine for 2, the level's track has replaced the menu's as the
            // clip, yet playback stays off.
            Engine.Run(2f);
            Assert.Equal("MU_World_00_01", FlipperAudioManager.Instance.music.clip.name);
            Assert.False(FlipperAudioManager.Instance.music.isPlaying);
            Assert.Empty(Errors);
        }

        [Fact]
        public void PlaySoundPicksOneOfTheVariantsAndReleasesFinishedSources()
        {
            StartScene.Build();
            Engine.Run(1f);
            HashSet<string> played = new HashSet<string>();
            // More sounds than the pool's 32 sources: each is released when its one-second clip has played.
            for (int i = 0; i < 40; i++)
            {
                // PlaySound returns the source it used. Reading clip.name on a null source would
                // throw, so the loop only finishes if sources that have played come back to the
                // pool.
                played.Add(FlipperAudioManager.Instance.PlaySound("MU_sting_positive_long").clip.name);
                Engine.Run(0.1f);
            }
            // Every played name must be one of the four numbered variants, and seeing more than
            // one name over 40 plays shows the pick is not fixed.
            Assert.Subset(new HashSet<string> { "MU_sting_positive_long_01", "MU_sting_positive_long_02", "MU_sting_positive_long_03", "MU_sting_positive_long_04" }, played);
            Assert.True(played.Count > 1);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheHudFlipCounterTurnsOrangeUnderAFifthOfParLeftAndRedOverPar()
        {
            StartScene.Build();
            RunUntilState(FlipperManager.GameState.WORLDSELECT, FlipperManager.LEVEL_NAME_WORLD_SELECT);
            LoadTestLevel(FlipperLevelManager.LevelTheme.World_00);
            ScreenHUD hud = UI.Instance.ScreenHUD;
            Color32 green = new Color32(19, 207, 34, 255), orange = new Color32(255, 150, 0, 255), red = new Color32(210, 68, 12, 255);
            // Par is 10 and a fifth of it is 2. At 8 flips, 2 are left and the counter stays
            // green. At 9, 1 is left and it turns orange, which it stays at 10 with 0 left. At 11
            // it shows -1 in red, so the count may go below zero.
            foreach (var (flips, shown, colour) in new[] { (0, "10", green), (8, "2", green), (9, "1", orange), (10, "0", orange), (11, "-1", red) })
            {
                // No engine frame runs between this set and the checks, so setting CurrentFlips
                // must update the HUD text and colour at once.
                Manager.CurrentLevel.CurrentFlips = flips;
                Assert.Equal(shown, hud.TextFlipsLeft.text);
                Assert.Equal(colour, (Color32)hud.FlipPanel.color);
            }
        }

        [Fact]
        public void QuitReturnsToTheMenuTheLevelCameFrom()
        {
            StartScene.Build();
            RunUntilState(FlipperManager.GameState.WORLDSELECT, FlipperManager.LEVEL_NAME_WORLD_SELECT);
            Click("ButtonMenu", "ButtonCredits");
            RunUntilState(FlipperManager.GameState.GAME, FlipperManager.LEVEL_NAME_CREDITS);
            Click("ButtonMenu", "ButtonQuit");
            RunUntilState(FlipperManager.GameState.WORLDSELECT, FlipperManager.LEVEL_NAME_WORLD_SELECT);

            Click("ButtonPlay");
            RunUntilState(FlipperManager.GameState.LEVELSELECT, FlipperManager.LEVEL_NAME_LEVEL_SELECT);
            Click("levelSelectButton_0");
            RunUntilState(FlipperManager.GameState.GAME, "World_00/World_00_Level_001");
            Click("ButtonMenu", "ButtonQuit");
            RunUntilState(FlipperManager.GameState.LEVELSELECT, FlipperManager.LEVEL_NAME_LEVEL_SELECT);
        }

        [Fact]
        public void NextLevelAfterAWorldsLastLevelOpensTheNextWorldAndAfterTheLastWorldTheCredits()
        {
            StartScene.Build();
            RunUntilState(FlipperManager.GameState.WORLDSELECT, FlipperManager.LEVEL_NAME_WORLD_SELECT);
            LoadTestLevel(FlipperLevelManager.LevelTheme.World_00);
            // Setting LevelNumber to the tutorial world's count makes the test level count as that
            // world's last without playing it through. The next level is then world select, with
            // World_01 chosen and stored as 1 under currentTheme.
            Manager.LevelNumber = FlipperManager.TUTORIAL_WORLD_LEVEL_COUNT;
            Manager.LoadNextLevel();
            RunUntilState(FlipperManager.GameState.WORLDSELECT, FlipperManager.LEVEL_NAME_WORLD_SELECT);
            Assert.Equal(FlipperLevelManager.LevelTheme.World_01, Manager.CurrentLevelTheme);
            Assert.Equal(1, PlayerPrefs.GetInt("currentTheme"));

            // The theme is set on the manager as well as passed to the load, so World_03 is the
            // current world when WORLD_LEVEL_COUNT marks its last level.
            Manager.CurrentLevelTheme = FlipperLevelManager.LevelTheme.World_03;
            LoadTestLevel(FlipperLevelManager.LevelTheme.World_03);
            Manager.LevelNumber = FlipperManager.WORLD_LEVEL_COUNT;
            Manager.LoadNextLevel();
            RunUntilState(FlipperManager.GameState.GAME, FlipperManager.LEVEL_NAME_CREDITS);
        }
    }
}
