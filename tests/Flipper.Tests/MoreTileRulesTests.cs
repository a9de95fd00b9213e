using System;
using System.IO;
using System.Linq;
using Briteto;
using Flipper.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;
using State = Briteto.Character.CharacterState;

namespace Flipper.Tests
{
    /// <summary>The tile families of the shipped levels 4 of World_01..03, played through the device stand-in,
    /// at their rule's edge.</summary>
    public class MoreTileRulesTests : GameTest
    {
        readonly Device device = new Device(TextWriter.Null);
        readonly ITestOutputHelper log;
        public MoreTileRulesTests(ITestOutputHelper log) { this.log = log; }

        static FlipperManager Game { get { return FlipperManager.Instance; } }
        static Character Fox { get { return Game.PlayerCharacter; } }
        static FlipperLevelManager Level { get { return Game.CurrentLevel; } }

        static bool RunUntil(Func<bool> done, float seconds = 30f)
        {
            for (float t = 0f; t < seconds && !done(); t += Engine.FrameStep) Engine.Frame();
            return done();
        }

        /// <summary>A returning player who finished the world's earlier levels opens the level from its button.</summary>
        void Play(int world, int level)
        {
            PlayerPrefs.SetInt("currentTheme", world);
            PlayerPrefs.Save();
            StartScene.Build();
            Assert.True(RunUntil(() => Game.State == FlipperManager.GameState.LEVELSELECT));
            Assert.True(RunUntil(() => SaveGameManager.Active.GetWorldIntroPlayed((FlipperLevelManager.LevelTheme)world), 20f));
            for (int n = 1; n < level; n++)
                SaveGameManager.Active.SaveLevelData((FlipperLevelManager.LevelTheme)world, n, new LevelSaveData(n, true, false, false, 10, 3, 0));
            UI.Instance.ScreenLevelSelect.UpdateLevelSelect((FlipperLevelManager.LevelTheme)world);
            Engine.Run(1f);
            Assert.True(UIInput.Click("levelSelectButton_" + (level - 1)));
            Assert.True(RunUntil(() => Game.State == FlipperManager.GameState.GAME && Fox.State == State.IDLE), Game.State + " " + Fox.State + " " + string.Join("\n", Errors));
            Assert.Equal("World_0" + world + "/World_0" + world + "_Level_" + level.ToString("D3"), Game.CurrentLevelName);
            Vector2 fox = Camera.main.WorldToScreenPoint(Fox.CenterPosition);
            Do("tap " + fox.x + " " + fox.y, 2f);
        }

        /// <summary>A level's own cell (x, y) is array cell (x + 6, y + 6).</summary>
        const int B = 6;
        BaseTile At(int x, int y) { return Level.GetLevelTileAtPosition(new Vector2(x + B, y + B)); }
        Vector2 Cell(int x, int y) { return new Vector2(x + B, y + B); }
        void Drag(int x, int y, string direction)
        {
            Vector2 from = Camera.main.WorldToScreenPoint(At(x, y).transform.position);
            Vector2 way = direction == "up" ? Vector2.up : direction == "down" ? Vector2.down : direction == "left" ? Vector2.left : Vector2.right;
            Vector2 to = from + way * Screen.height * 0.125f;
            Do("drag " + from.x + " " + from.y + " " + to.x + " " + to.y);
        }
        void Do(string command, float seconds = 1f)
        {
            device.Execute(command);
            Engine.Run(seconds);
            log.WriteLine(Time.time.ToString("0.00") + " " + command + ": " + Fox.State + " at " + Fox.CurrentArrayPosition + " flips " + Level.CurrentFlips);
        }
        void Walk(int x, int y) { Do("tap tile " + (x + B) + " " + (y + B), 3f); }
        void Finish(int x, int y)
        {
            Do("tap tile " + (x + B) + " " + (y + B));
            Assert.True(RunUntil(() => Level.IsLevelFinished), "the fox did not reach the end: " + Fox.State + " at " + Fox.CurrentArrayPosition);
        }
        string[] RealErrors() { return Errors.Where(e => !e.Contains("No Props defined")).ToArray(); }

        [Fact]
        public void APlatformCarriesTheFoxButNotIntoAWallAndACountingOneStopsWhenSpent()
        {
            Play(1, 4);
            PlatformTile platform = Assert.IsType<PlatformTile>(At(3, 0));
            Walk(3, 1);
            Assert.Equal(Cell(3, 1), Fox.CurrentArrayPosition);
            Drag(3, 0, "right");
            Assert.Same(platform, At(4, 0));
            Assert.Equal(Cell(4, 1), Fox.CurrentArrayPosition);
            // The platform's own cell is free, but the fox's would be the ledge: refused.
            Drag(4, 0, "right");
            Assert.Same(platform, At(4, 0));
            Assert.Equal(1, Level.CurrentFlips);
            Drag(4, 0, "up");
            Assert.Same(platform, At(4, 1));
            Assert.Equal(Cell(4, 2), Fox.CurrentArrayPosition);
            // A counting platform moves once, then its moves are spent.
            PlatformCounterTile counter = Assert.IsType<PlatformCounterTile>(At(10, 3));
            Assert.Equal(1, counter.MovesRemaining);
            Drag(10, 3, "right");
            Drag(11, 3, "right");
            Assert.Same(counter, At(11, 3));
            Assert.Equal(0, counter.MovesRemaining);
            Assert.Equal(3, Level.CurrentFlips);
            Finish(8, 2);
            Assert.Empty(RealErrors());
        }

        [Fact]
        public void ASlideCarriesTheFoxUntilTheFirstBlockedCellForOneFlipAndAMovableStoneIsStomped()
        {
            Play(2, 4);
            SlideTile slide = Assert.IsType<SlideTile>(At(3, 0));
            Walk(3, 1);
            Drag(3, 0, "right");
            Assert.True(RunUntil(() => At(7, 0) == slide && !slide.IsMoving && Fox.State == State.IDLE, 5f), "slide at " + slide.TilePosition);
            Engine.Run(1f);
            // Four free cells, then the ground: it stops just before it.
            Assert.Same(slide, At(7, 0));
            Assert.Equal(Cell(7, 1), Fox.CurrentArrayPosition);
            Assert.Equal(1, Level.CurrentFlips);
            // A movable stone drops one cell a flip into the gap and no further (the third flip is refused).
            MovableStoneTile stone = Assert.IsType<MovableStoneTile>(At(11, 2));
            Drag(11, 2, "down");
            Drag(11, 1, "down");
            Drag(11, 0, "down");
            Assert.Same(stone, At(11, 0));
            Assert.Equal(3, Level.CurrentFlips);
            Walk(11, 1);
            Assert.Equal(Cell(11, 1), Fox.CurrentArrayPosition);
            // A step onto it uses one of its three uses, the stomp another.
            Assert.Equal(2, stone.UsesLeft);
            Do("hold tile " + (11 + B) + " " + (0 + B) + " 1.2", 2f);
            Assert.Equal(1, stone.UsesLeft);
            Assert.Same(stone, At(11, 0));
            Finish(12, 1);
            Assert.Empty(RealErrors());
        }

        [Fact]
        public void APoweredForceFieldHoldsTheFoxInStasisUntilItsPowerIsCut()
        {
            Play(3, 4);
            ForceFieldTile field = Level.Tiles.OfType<ForceFieldTile>().Single();
            Walk(3, 1);
            Assert.Equal(Cell(3, 1), Fox.CurrentArrayPosition);
            Assert.False(field.ForceFieldEnabled);
            // The movable conduit, flipped down, links the source through the static conduits to the field.
            Drag(4, 4, "down");
            Assert.True(RunUntil(() => field.ForceFieldEnabled && Fox.State == State.STASIS, 5f), Fox.State.ToString());
            Assert.Same(field, At(3, 1));
            Drag(4, 3, "up");
            Assert.True(RunUntil(() => !field.ForceFieldEnabled && Fox.State == State.IDLE, 5f), Fox.State.ToString());
            Assert.Null(At(3, 1));
            Finish(8, 1);
            Assert.Empty(RealErrors());
        }
    }
}
