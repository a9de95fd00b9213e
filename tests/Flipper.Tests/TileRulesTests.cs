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
    /// <summary>Plays a shipped level of World_01..03 through the device stand-in.</summary>
    public abstract class TileLevelTest : GameTest
    {
        protected readonly Device device = new Device(TextWriter.Null);
        protected readonly ITestOutputHelper log;
        protected TileLevelTest(ITestOutputHelper log) { this.log = log; }

        protected static FlipperLevelManager Level { get { return Game.CurrentLevel; } }

        /// <summary>A returning player who finished the world's earlier levels opens the level from its button.</summary>
        protected void Play(int world, int level)
        {
            PlayerPrefs.SetInt("currentTheme", world);
            PlayerPrefs.Save();
            StartScene.Build();
            Assert.True(RunUntil(() => Game.State == FlipperManager.GameState.LEVELSELECT));
            // A world's first visit plays its intro; the level buttons come after it and take no tap before.
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<SkipFingerDisplay>() != null));
            Engine.Run(1f);
            Assert.False(UIInput.Click("levelSelectButton_0"));
            Assert.True(RunUntil(() => SaveGameManager.Active.GetWorldIntroPlayed((FlipperLevelManager.LevelTheme)world), 20f));
            for (int n = 1; n < level; n++)
                SaveGameManager.Active.SaveLevelData((FlipperLevelManager.LevelTheme)world, n, new LevelSaveData(n, true, false, false, 10, 3, 0));
            UI.Instance.ScreenLevelSelect.UpdateLevelSelect((FlipperLevelManager.LevelTheme)world);
            Assert.True(ClickWhenReached("levelSelectButton_" + (level - 1)));
            Assert.True(RunUntil(() => Game.State == FlipperManager.GameState.GAME && Fox.State == State.IDLE), Game.State + " " + Fox.State + " " + string.Join("\n", Errors));
            Assert.Equal("World_0" + world + "/World_0" + world + "_Level_" + level.ToString("D3"), Game.CurrentLevelName);
            // A first touch (a poke at the fox) ends the level's intro close-up, and the camera settles.
            Vector2 fox = Camera.main.WorldToScreenPoint(Fox.CenterPosition);
            Do("tap " + fox.x + " " + fox.y, 2f);
        }

        /// <summary>The levels keep the editor's border of six cells: a level's own cell (x, y) is array cell (x + 6, y + 6).</summary>
        protected const int Border = 6;
        protected BaseTile At(int x, int y)
        {
            BaseTile tile = Level.GetLevelTileAtPosition(new Vector2(x + Border, y + Border));
            return tile == null ? null : tile; // a destroyed tile left in the grid is none
        }
        /// <summary>A short swipe from a tile (an eighth of the screen height), so that one ending near the HUD is not taken by it.</summary>
        protected void Drag(int x, int y, string direction)
        {
            Vector2 from = Camera.main.WorldToScreenPoint(At(x, y).transform.position);
            Vector2 way = direction == "up" ? Vector2.up : direction == "down" ? Vector2.down : direction == "left" ? Vector2.left : Vector2.right;
            Vector2 to = from + way * Screen.height * 0.125f;
            Do("drag " + from.x + " " + from.y + " " + to.x + " " + to.y);
        }
        protected Vector2 Cell(int x, int y) { return new Vector2(x + Border, y + Border); }
        protected void Walk(int x, int y) { Do("tap tile " + (x + Border) + " " + (y + Border), 3f); }
        protected void Hold(int x, int y, float seconds) { Do("hold tile " + (x + Border) + " " + (y + Border) + " " + seconds, 0.2f); }

        protected void Do(string command, float seconds = 1f)
        {
            device.Execute(command);
            Engine.Run(seconds);
            log.WriteLine(Time.time.ToString("0.00") + " " + command + ": " + Fox.State + " at " + Fox.CurrentArrayPosition + " flips " + Level.CurrentFlips);
        }

        /// <summary>Walks the fox to the end tile and waits for the level to finish.</summary>
        protected void Finish(int x, int y = 1)
        {
            // A pinch zooms out, as a player does to bring the end tile onto the screen.
            Do("pinch 960 540 800 100");
            Do("tap tile " + (x + Border) + " " + (y + Border));
            Assert.True(RunUntil(() => Level.IsLevelFinished), "the fox did not reach the end: " + Fox.State + " at " + Fox.CurrentArrayPosition);
        }

        /// <summary>Logged errors, less the missing props of the worlds whose props are not shipped yet.</summary>
        protected string[] RealErrors() { return Errors.Where(e => !e.Contains("No Props defined")).ToArray(); }
    }

    /// <summary>Each tile family in a shipped level of World_01..03, played through the device stand-in,
    /// at its rule's edge.</summary>
    public class TileRulesTests : TileLevelTest
    {
        public TileRulesTests(ITestOutputHelper log) : base(log) { }

        [Fact]
        public void ACounterTileFlipsUntilItsCountIsSpent()
        {
            Play(1, 1);
            CounterTile counter = Assert.IsType<CounterTile>(At(5, 2));
            Assert.Equal(1, counter.FlipsRemaining);
            Drag(5, 2, "right");
            Assert.Same(counter, At(6, 2));
            Assert.Equal(0, counter.FlipsRemaining);
            // The last flip is spent: the tile stays where it is and no flip is counted.
            Drag(6, 2, "left");
            Assert.Same(counter, At(6, 2));
            Assert.Null(At(5, 2));
            Assert.Equal(1, Level.CurrentFlips);
            Finish(8);
            Assert.Empty(RealErrors());
        }
        [Fact]
        public void ACounterOfTenFlippedOnceShowsTheDigitsOfAFreshCounterOfNine()
        {
            StartScene.Build();
            Engine.Run(4f);
            SkipGameIntro();
            Game.StartCoroutine(Game.LoadPlatformerLevel("Tests/CounterLevel", FlipperManager.GameState.GAME, FlipperLevelManager.LevelTheme.World_01, true));
            Assert.True(RunUntil(() => Game.State == FlipperManager.GameState.GAME && Fox.State == State.IDLE));
            Engine.Run(4f);
            CounterTile ten = (CounterTile)Level.GetLevelTileAtPosition(new Vector2(4, 3)), nine = (CounterTile)Level.GetLevelTileAtPosition(new Vector2(7, 3));
            Do("drag tile 4 3 right");
            Assert.Equal(9, ten.FlipsRemaining);
            Assert.Equal(Digits(nine), Digits(ten));
            Assert.Empty(RealErrors());
        }
        /// <summary>The digit (tenths of the texture's x offset) each of a counter's renderers shows.</summary>
        static string Digits(BaseTile tile)
        {
            return string.Join(",", tile.TileArt.GetComponentsInChildren<Renderer>().Select(r => (int)Mathf.Round(r.material.mainTextureOffset.x * 10f) % 10));
        }

        [Fact]
        public void LineTilesMoveOnlyAlongTheirAxis()
        {
            Play(1, 2);
            BaseTile horizontal = At(3, 2), vertical = At(6, 2);
            Assert.IsType<LineMovementTile>(horizontal);
            // Free cells, wrong axis: refused.
            Drag(3, 2, "up");
            Drag(6, 2, "right");
            Assert.Same(horizontal, At(3, 2));
            Assert.Same(vertical, At(6, 2));
            Assert.Equal(0, Level.CurrentFlips);
            Drag(3, 2, "right");
            Drag(6, 2, "up");
            Assert.Same(horizontal, At(4, 2));
            Assert.Same(vertical, At(6, 3));
            Finish(9);
            Assert.Empty(RealErrors());
        }

        [Fact]
        public void SingleDirectionTilesMoveOnlyTheirWay()
        {
            Play(1, 3);
            BaseTile up = At(3, 2), right = At(5, 2), down = At(8, 2);
            Assert.IsType<SingleDirectionMovementTile>(right);
            // Free cells the other way: refused.
            Drag(5, 2, "left");
            Drag(8, 2, "up");
            Assert.Same(right, At(5, 2));
            Assert.Same(down, At(8, 2));
            Assert.Equal(0, Level.CurrentFlips);
            Drag(3, 2, "up");
            Drag(5, 2, "right");
            Drag(8, 2, "down");
            Assert.Same(up, At(3, 3));
            Assert.Same(right, At(6, 2));
            Assert.Same(down, At(8, 1));
            Finish(11);
            Assert.Empty(RealErrors());
        }
        [Fact]
        public void AHeldStompCracksTheStoneUnderTheFoxAndTheLastUseBreaksIt()
        {
            Play(2, 1);
            StoneTile stone = Assert.IsType<StoneTile>(At(4, 1));
            Do("tap tile " + (4 + Border) + " " + (2 + Border), 3f);
            // A step onto the stone uses one of its three uses.
            Assert.Equal(new Vector2(4 + Border, 2 + Border), Fox.CurrentArrayPosition);
            Assert.Equal(2, stone.UsesLeft);
            // Let go before the stomp (0.25 s + 0.8 s): nothing.
            Hold(4, 1, 0.8f);
            Engine.Run(1f);
            Assert.Equal(2, stone.UsesLeft);
            Hold(4, 1, 1.2f);
            Engine.Run(1f);
            Assert.Equal(1, stone.UsesLeft);
            Assert.Same(stone, At(4, 1));
            Hold(4, 1, 1.2f);
            Assert.True(RunUntil(() => At(4, 1) == null, 5f));
            Assert.True(RunUntil(() => Fox.CurrentArrayPosition.y == 1 + Border && Fox.State == State.IDLE, 5f));
            Assert.Equal(new Vector2(4 + Border, 1 + Border), Fox.CurrentArrayPosition);
            Finish(8);
            Assert.Empty(RealErrors());
        }

        [Fact]
        public void ABombHeldPastItsFuseDestroysTheDestructibleTilesInItsPatternOnly()
        {
            Play(2, 2);
            BombTile bomb = Assert.IsType<BombTile>(At(3, 2));
            // Let go before the fuse (0.25 s + 1.5 s): nothing goes off.
            Hold(3, 2, 1.5f);
            Engine.Run(1f);
            Assert.Same(bomb, At(3, 2));
            Assert.IsType<DestructibleTile>(At(4, 2));
            // A destructible tile without dust breaks all the same.
            ((DestructibleTile)At(4, 2)).DestructibleTileArt.DustParticles = null;
            Hold(3, 2, 2f);
            Engine.Run(2f);
            Assert.Null(At(3, 2));
            // One cell east: destroyed; three cells east, two east and one below (out of the pattern) and
            // the solid ground two below: kept.
            Assert.Null(At(4, 2));
            Assert.IsType<DestructibleTile>(At(6, 2));
            Assert.IsType<DestructibleTile>(At(5, 1));
            Assert.NotNull(At(3, 0));
            Finish(9);
            // The test's own level: a bomb on the ground, an empty cell east of it and a destructible
            // tile beyond, which the blast does not reach.
            Assert.True(ClickWhenReached("BtnQuit"));
            Assert.True(RunUntil(() => Game.State == FlipperManager.GameState.LEVELSELECT));
            Game.StartCoroutine(Game.LoadPlatformerLevel("Tests/BombGapLevel", FlipperManager.GameState.GAME, FlipperLevelManager.LevelTheme.World_02, true));
            Assert.True(RunUntil(() => Game.CurrentLevelName == "Tests/BombGapLevel" && Fox.State == State.IDLE, 10f));
            Walk(1, 1); // a first touch ends the level's intro close-up
            Hold(3, 1, 2f);
            Engine.Run(2f);
            Assert.Null(At(3, 1));
            Assert.IsType<DestructibleTile>(At(5, 1));
            Assert.Empty(RealErrors());
        }
        [Fact]
        public void ATeleporterWithoutPowerDoesNothingAndWithPowerMovesTheFoxForOneFlip()
        {
            Play(2, 3);
            TeleporterStartTile teleporter = Assert.IsType<TeleporterStartTile>(At(3, 1));
            Do("tap tile " + (3 + Border) + " " + (2 + Border), 3f);
            Assert.Equal(new Vector2(3 + Border, 2 + Border), Fox.CurrentArrayPosition);
            Assert.False(teleporter.IsPowered);
            Hold(3, 1, 2.5f);
            Engine.Run(2f);
            Assert.Equal(new Vector2(3 + Border, 2 + Border), Fox.CurrentArrayPosition);
            Assert.Equal(0, Level.CurrentFlips);
            // The movable conduit, flipped down, links the source to the teleporter.
            Drag(4, 2, "down");
            Assert.True(RunUntil(() => teleporter.IsPowered, 3f));
            Hold(3, 1, 2.5f);
            Assert.True(RunUntil(() => Fox.State == State.IDLE && Fox.CurrentArrayPosition.x == 9 + Border, 5f), "fox at " + Fox.CurrentArrayPosition);
            Assert.Equal(2, Level.CurrentFlips);
            Finish(11);
            Assert.Empty(RealErrors());
        }
        [Fact]
        public void MeatGivesAFlipBackAndASignShowsItsMessage()
        {
            Play(3, 1);
            TextTile sign = Level.Tiles.OfType<TextTile>().Single();
            Assert.Equal("Flip the wall top left!", ((TextTileArt)sign.TileArt).TileText.text);
            Drag(3, 2, "right");
            Assert.Equal(0, Level.CurrentFlips);
            Drag(3, 2, "left");
            Assert.Equal(1, Level.CurrentFlips);
            Finish(0);
            // The meat on the way took the flip off.
            Assert.Equal(0, Level.CurrentFlips);
            Assert.Empty(RealErrors());
        }
    }
}
