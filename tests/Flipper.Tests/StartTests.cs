/*
 * Follows the game from a cold start. On first launch the state goes from LOADING to WORLDSELECT,
 * and Play enters level select for World_00 with ten buttons. After Quit and Reset, a second
 * launch goes straight to LEVELSELECT. Run records each state change frame by frame, so a test can
 * check the order in which states were passed through.
 */
using System.Collections.Generic;
using Briteto;
using Flipper.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Flipper.Tests
{
    public class StartTests : GameTest
    {
        /// <summary>Runs frames for the seconds given and returns the game states seen on the way.</summary>
        static List<FlipperManager.GameState> Run(float seconds)
        {
            List<FlipperManager.GameState> seen = new List<FlipperManager.GameState>();
            // Steps by Engine.FrameStep until the seconds are used; for example, with a step of
            // 0.02, 4 s runs 200 frames.
            for (float t = 0f; t < seconds; t += Engine.FrameStep)
            {
                Engine.Frame();
                FlipperManager.GameState state = FlipperManager.Instance.State;
                // Only changes are recorded, so LOADING held for many frames and then WORLDSELECT
                // gives the list [LOADING, WORLDSELECT].
                if (seen.Count == 0 || seen[seen.Count - 1] != state) seen.Add(state);
            }
            return seen;
        }

        [Fact]
        public void FirstLaunchOpensWorldSelectPlayEntersLevelSelectAndTheNextLaunchOpensLevelSelect()
        {
            StartScene.Build();
            Assert.Equal(new[] { FlipperManager.GameState.LOADING, FlipperManager.GameState.WORLDSELECT }, Run(4f));
            SkipGameIntro();

            Assert.True(UIInput.Click("ButtonPlay"));
            Run(4f);
            Assert.Equal(FlipperManager.GameState.LEVELSELECT, FlipperManager.Instance.State);
            Assert.Equal(FlipperLevelManager.LevelTheme.World_00, FlipperManager.Instance.CurrentLevelTheme);
            // World_00 has ten levels: their buttons are shown on the first page, the first three playable.
            UILevelSelectButton[] shown = UI.Instance.ScreenLevelSelect.GetComponentsInChildren<UILevelSelectButton>();
            Assert.Equal(10, shown.Length);
            // Only three of the ten buttons accept clicks on a first run.
            Assert.Equal(3, System.Array.FindAll(shown, b => b.Button.interactable).Length);

            // Quit and Reset end the first run before the game is built again.
            Engine.Quit();
            Engine.Reset();
            StartScene.Build();
            Assert.Equal(new[] { FlipperManager.GameState.LOADING, FlipperManager.GameState.LEVELSELECT }, Run(4f));
            Assert.Equal("Level_Select", FlipperManager.Instance.CurrentLevelName);
            Assert.Empty(Errors);
        }
    }
}
