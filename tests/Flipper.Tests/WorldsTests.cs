/*
 * For World_00 and World_01, starts the game with currentTheme set in PlayerPrefs, enters the
 * first level from level select and lets it play for 8 s. It then checks the level name, that
 * every placed prop sits under PropHolder, that BorderArt holds four LevelBorder pieces, and that
 * the background material's _Color1 is the world's skyTopColor.
 */
using System;
using Briteto;
using Flipper.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Flipper.Tests
{
    /// <summary>The first level of each world loads with its theme's props, the level border and the world's sky,
    /// and plays on with nothing logged as an error.</summary>
    public class WorldsTests : GameTest
    {
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void FirstLevelLoadsWithPropsBorderAndSkyAndPlays(int world)
        {
            // Saved before the start scene is built, so the launch opens level select on this
            // world.
            PlayerPrefs.SetInt("currentTheme", world);
            PlayerPrefs.Save();
            StartScene.Build();
            Assert.True(RunUntil(() => Game.State == FlipperManager.GameState.LEVELSELECT));
            Assert.True(ClickWhenReached("levelSelectButton_0"));
            Assert.True(RunUntil(() => Game.State == FlipperManager.GameState.GAME));
            Engine.Run(8f);

            FlipperLevelManager level = Game.CurrentLevel;
            // For world 1 the name must be World_01/World_01_Level_001.
            Assert.Equal("World_0" + world + "/World_0" + world + "_Level_001", Game.CurrentLevelName);
            Assert.True(level.PropsPlaced > 0);
            // Every placed prop must be a direct child of PropHolder: PropsPlaced equals its child
            // count.
            Assert.Equal(level.PropsPlaced, level.PropHolder.transform.childCount);
            Assert.Equal(4, level.transform.Find("BorderArt").GetComponentsInChildren<LevelBorder>().Length);
            FlipperBackgroundManager background = FlipperBackgroundManager.Instance;
            Assert.Equal(background.worldData[world].skyTopColor, background.GetComponent<Renderer>().material.GetColor("_Color1"));
            Assert.Empty(Errors);
        }
    }
}
