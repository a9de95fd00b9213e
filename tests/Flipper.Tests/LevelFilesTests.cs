using Briteto;
using Flipper.Host;
using UnityEngine;
using Xunit;
using Theme = Briteto.FlipperLevelManager.LevelTheme;

namespace Flipper.Tests
{
    /// <summary>Every level the game counts loads through its own level load, with a start and an end tile, and a
    /// present exactly where the level select draws one (every fifth level outside World_00).</summary>
    public class LevelFilesTests : GameTest
    {
        [Fact]
        public void EveryCountedLevelLoadsWithAStartAnEndAndThePresentTheLevelSelectShows()
        {
            PlayerPrefs.SetInt("currentTheme", 0);
            PlayerPrefs.Save();
            StartScene.Build();
            Assert.True(RunUntil(() => Game.State == FlipperManager.GameState.LEVELSELECT));
            for (Theme world = Theme.World_00; world < Theme.Count; world++)
            {
                Game.CurrentLevelTheme = world;
                Game.LevelCount = Game.CalculateNumberOfLevels(world);
                for (int level = 1; level <= Game.LevelCount; level++)
                {
                    string name = world + "/" + FlipperLevelManager.GetLevelName(world, level);
                    Game.LoadPlatformerLevel(level, false);
                    Assert.True(RunUntil(() => Game.CurrentLevelName == name && Game.State == FlipperManager.GameState.GAME, 10f), name + " did not load");
                    Assert.IsType<StartLevelTile>(Game.CurrentLevel.StartLocation);
                    Assert.IsType<EndLevelTile>(Game.CurrentLevel.EndLocation);
                    Assert.True(Game.CurrentLevel.HasPartyProp == (world != Theme.World_00 && level % 5 == 0), name);
                }
            }
            Assert.Empty(Errors);
        }
    }
}
