using System.IO;
using Briteto;
using Flipper.Host;
using UnityEngine;
using Xunit;

namespace Flipper.Tests
{
    /// <summary>The camera in a level: the intro zoom, the zoom button, pinch zoom, the pan, and a tap on the fox.</summary>
    public class CameraTests : GameTest
    {
        readonly Device device = new Device(new StringWriter());

        static FlipperManager Manager { get { return FlipperManager.Instance; } }

        /// <summary>A first launch: the game's intro skipped with a hold, then world select's Play into level select.</summary>
        void OpenLevelSelect()
        {
            StartScene.Build();
            device.Wait(4f);
            device.Execute("hold 960 540 1");
            device.Wait(2f);
            device.Execute("click ButtonPlay");
            device.Wait(4f);
        }

        void OpenLevelOne()
        {
            OpenLevelSelect();
            device.Execute("click levelSelectButton_0");
        }

        void AssertCamera(float x, float y, float z)
        {
            Vector3 at = Camera.main.transform.position;
            Assert.True(Mathf.Abs(at.x - x) < 0.1f && Mathf.Abs(at.y - y) < 0.1f && Mathf.Abs(at.z - z) < 1f, "camera at " + at);
        }

        [Fact]
        public void InLevelOneTheIntroZoomHoldsTillATapAndPinchAndPanStayWithinTheirLimits()
        {
            OpenLevelOne();
            // The fox's intro clip is over well before 2 s; the close-up holds until a tap.
            device.Wait(2f);
            Assert.True(Fox.IntroAnimationComplete);
            AssertCamera(2f, 2f, -172f);
            device.Execute("tap tile 1 1");
            device.Wait(2f);
            AssertCamera(2f, 1f, -792f);
            Assert.False(UI.Instance.ScreenHUD.BtnZoom.interactable);

            // Fingers together zoom out, to 1000 beyond the normal view and no further; the zoom button comes in
            // and brings the normal view back.
            device.Execute("pinch 960 540 800 100");
            device.Execute("pinch 960 540 800 100");
            device.Wait(2f);
            AssertCamera(2f, 1f, -1792f);
            Assert.True(UnityEngine.UI.UIInput.Click("BtnZoom"));
            device.Wait(2f);
            AssertCamera(2f, 1f, -792f);
            Assert.False(UI.Instance.ScreenHUD.BtnZoom.interactable);

            // Fingers apart zoom in to 500 nearer and no further.
            device.Execute("pinch 960 540 200 700");
            device.Execute("pinch 960 540 200 700");
            device.Wait(2f);
            AssertCamera(2f, 1f, -292f);

            // Level one (18 by 4 units) is smaller than the pan's 10-unit margins: a pan holds the camera at its middle.
            device.Execute("click BtnZoom");
            device.Execute("pan 960 300 300 300");
            device.Wait(2f);
            AssertCamera(8f, 2f, -792f);
            device.Execute("pan 300 300 1800 900");
            device.Wait(2f);
            AssertCamera(8f, 2f, -792f);
            Assert.Equal(new Vector2(1f, 1f), Fox.CurrentArrayPosition);
            Assert.Empty(Errors);
        }

        [Fact]
        public void APanMovesTheCameraWithTheFingerAndStopsTenUnitsInsideTheLevelEdges()
        {
            OpenLevelSelect();
            // A level 30 units wide (tiles 0 to 15) and one high; the fox starts at x 6.
            Manager.StartCoroutine(Manager.LoadPlatformerLevel("Tests/CameraWideLevel", FlipperManager.GameState.GAME, FlipperLevelManager.LevelTheme.World_00, true));
            device.Wait(6f);
            AssertCamera(6f, 1f, -792f);

            // The camera keeps 10 units from the left edge, then follows the finger: 200 pixels of a 1080-pixel
            // screen at the camera's distance of 792 with its 1 degree field of view.
            device.Execute("pan 960 540 760 540");
            device.Wait(2f);
            AssertCamera(10f, 1f, -792f);
            device.Execute("pan 960 540 760 540");
            device.Wait(2f);
            AssertCamera(10f + 200f * 2f * 792f * (float)System.Math.Tan(0.5 * System.Math.PI / 180) / 1080f, 1f, -792f);

            device.Execute("pan 1800 540 100 540");
            device.Wait(2f);
            AssertCamera(20f, 1f, -792f);
            device.Execute("pan 100 540 1800 540");
            device.Execute("pan 100 540 1800 540");
            device.Wait(2f);
            AssertCamera(10f, 1f, -792f);
            Assert.Empty(Errors);
        }

        [Fact]
        public void InALevelWhoseTilesStartPastCellZeroATapWalksTheFoxToTheTappedTile()
        {
            OpenLevelSelect();
            // Tiles from cell (2, 1) on, without a border; the fox starts at (3, 2).
            Manager.StartCoroutine(Manager.LoadPlatformerLevel("Tests/OffsetLevel", FlipperManager.GameState.GAME, FlipperLevelManager.LevelTheme.World_00, true));
            device.Wait(6f);
            device.Execute("tap tile 6 1");
            device.Wait(3f);
            Assert.Equal(new Vector2(6f, 2f), Fox.CurrentArrayPosition);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ATapOnTheFoxPokesItWhereATapBesideItMovesItAndAHoldOnItDoesNeither()
        {
            OpenLevelOne();
            device.Wait(6f);

            int pokes = Tap("tap tile 2 1");
            Assert.Equal(0, pokes);
            Assert.Equal(new Vector2(2f, 1f), Fox.CurrentArrayPosition);

            pokes = Tap("tap tile 2 1");
            Assert.InRange(pokes, 1, Character.POKE_ANIMATIONS_AVAILABLE);
            Assert.Null(Fox.FinalDestinationTile);
            Assert.Equal(new Vector2(2f, 1f), Fox.CurrentArrayPosition);

            // Held a second or more, a press on the fox is neither a poke nor a tap to move.
            Assert.Equal(0, Tap("hold tile 2 1 1.2"));
            Assert.Equal(new Vector2(2f, 1f), Fox.CurrentArrayPosition);
            Assert.Empty(Errors);
        }

        /// <summary>Runs a touch command and the 2 s after it; returns the poke the fox's animator was given (0: none).</summary>
        int Tap(string command)
        {
            device.Execute(command);
            int poke = 0;
            for (int frame = 0; frame < 120; frame++)
            {
                device.Frame();
                poke = Mathf.Max(poke, Fox.animator.GetInteger("pokeIndex"));
            }
            return poke;
        }
    }
}
