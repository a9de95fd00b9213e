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
    public class MoreTileRulesTests : TileLevelTest
    {
        public MoreTileRulesTests(ITestOutputHelper log) : base(log) { }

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
            Do("hold tile " + (11 + Border) + " " + (0 + Border) + " 1.2", 2f);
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
    

        [Fact]
        public void ARailCarriesTheFoxInItsVehicleAlongItsAxisToItsStop()
        {
            Play(2, 5);
            RailTile rail = Assert.IsType<RailTile>(At(2, 0));
            Walk(2, 0);
            Assert.Equal(Cell(2, 1), Fox.CurrentArrayPosition);
            Assert.True(Fox.IsInsideVehicle);
            // Free cells across the rail's axis: refused.
            Drag(2, 0, "up");
            Assert.Same(rail, At(2, 0));
            Drag(2, 0, "right");
            Assert.True(RunUntil(() => At(6, 0) == rail && Fox.State == State.IDLE, 5f), "rail at " + rail.TilePosition);
            // It stops at its fourth cell although the next one is free.
            Engine.Run(1f);
            Assert.Same(rail, At(6, 0));
            Assert.Null(At(7, 0));
            Assert.Equal(Cell(6, 1), Fox.CurrentArrayPosition);
            Assert.Equal(1, Level.CurrentFlips);
            Walk(8, 0);
            Assert.Equal(Cell(8, 1), Fox.CurrentArrayPosition);
            Assert.False(Fox.IsInsideVehicle);
            // The movable death tile is flipped out of the fox's way.
            Drag(9, 1, "up");
            Assert.IsType<MovableDeathTile>(At(9, 2));
            Finish(10, 1);
            Assert.Equal(2, Level.CurrentFlips);
            Assert.Empty(RealErrors());
        }

        [Fact]
        public void AMovableDeathTileIsNotFlippedOntoTheFoxAndKillsItWhenWalkedInto()
        {
            Play(2, 5);
            Walk(2, 0);
            Drag(2, 0, "right");
            Assert.True(RunUntil(() => At(6, 0) is RailTile && Fox.State == State.IDLE, 5f));
            Walk(8, 0);
            MovableDeathTile death = Assert.IsType<MovableDeathTile>(At(9, 1));
            Drag(9, 1, "left");
            Assert.Same(death, At(9, 1));
            Assert.Equal(1, Level.CurrentFlips);
            FlipperLevelManager first = Level;
            device.Execute("tap tile " + (10 + Border) + " " + (1 + Border));
            Assert.True(RunUntil(() => Fox.State == State.DEAD, 5f), Fox.State + " at " + Fox.CurrentArrayPosition);
            Assert.True(RunUntil(() => Level != first && Fox.State == State.IDLE, 10f));
            Assert.IsType<MovableDeathTile>(At(9, 1));
            Assert.IsType<RailTile>(At(2, 0));
            Assert.Empty(RealErrors());
        }
    }
}
