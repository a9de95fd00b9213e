/*
 * Builds each scene by hand from new GameObjects, components or a prefab copy. It then steps the
 * engine frame by frame or for a span of time and checks the game's effect and helper code: spline
 * paths, random picks, the effect pool, fades and hovers, the themed background, the FPS counter
 * and the inactivity video. Errors gathers what was logged, so most tests end by asserting it is
 * empty. Shared statics such as FlipperManager.Instance, Engine.FrameStep and Handheld's list of
 * played movies are set or cleared first, and put back in finally where later tests would read
 * them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Briteto;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Flipper.Tests
{
    public class EffectsTests : GameTest
    {
        static GameObject Spawn(string prefabPath)
        {
            return Object.Instantiate(Resources.Load<GameObject>(prefabPath));
        }

        static void Tap()
        {
            // Began and Ended go in separate frames, so scripts see a press and a release as two
            // phases, as a real tap gives them.
            Input.SetTouches(new Touch(0, new Vector2(540f, 960f), TouchPhase.Began));
            Engine.Frame();
            Input.SetTouches(new Touch(0, new Vector2(540f, 960f), TouchPhase.Ended));
            Engine.Frame();
        }

        [Fact]
        public void AHermiteSplinePassesThroughItsPointsAndAnObjectFallsAlongOne()
        {
            HermiteSpline spline = new GameObject("Spline").AddComponent<HermiteSpline>();
            // The spline is moved off the origin before Reset, so the checks below pass only if
            // GetPoint turns points set in the spline's local space into world positions.
            spline.transform.position = new Vector3(1f, 0f, 0f);
            spline.Reset();
            Vector3[] points = { new Vector3(0f, 0f, 0f), new Vector3(2f, 3f, 0f), new Vector3(4f, -1f, 1f), new Vector3(6f, 2f, 0f) };
            for (int i = 0; i < points.Length; i++) spline.SetControlPointPosition(i, points[i]);
            for (int curve = 0; curve < spline.CurveCount; curve++)
            {
                Assert.True(Vector3.Distance(spline.transform.TransformPoint(points[curve]), spline.GetPoint(curve, 0f)) < 1e-4f);
                Assert.True(Vector3.Distance(spline.transform.TransformPoint(points[curve + 1]), spline.GetPoint(curve, 1f)) < 1e-4f);
            }

            GameObject coin = new GameObject("Coin");
            Vector3[] path = { Vector3.zero, new Vector3(3f, 2f, 0f), new Vector3(5f, 0f, 0f) };
            Vector3[] tangents = { Vector3.up * 4f, Vector3.right * 4f, Vector3.down * 4f };
            bool arrived = false;
            List<Vector3> seen = new List<Vector3>();
            // The coin moves over a duration of 1 along tangents of length 4: up at the start,
            // right at the middle and down at the end. The callback records whether it was handed
            // the coin itself.
            FlipperEffectManager.HermiteSpline(spline, coin, path, tangents, 1f, go => arrived = go == coin);
            for (int frame = 0; frame < 70; frame++)
            {
                Engine.Frame();
                seen.Add(coin.transform.position);
            }

            Assert.Contains(seen, p => Vector3.Distance(p, path[1]) < 1e-4f);
            Assert.Equal(path[2], coin.transform.position);
            Assert.True(arrived);
            // At t = 1, the point is exactly the last one. The tangent, given as down times 4,
            // comes back as the unit Vector3.down.
            Assert.Equal(path[2], HelperFunctions.GetPointOnSpline(1f, path, tangents));
            Assert.Equal(Vector3.down, HelperFunctions.GetTangentOnSpline(1f, path, tangents));
            Assert.Empty(Errors);
        }

        [Fact]
        public void ARandomPickFromOneValueGivesItAndAShuffleKeepsRowsOfDifferentLengths()
        {
            // The pick runs on a task with 1000 ms to finish, so a pick that never returns fails
            // the test instead of hanging the run. With only one value to give, it must give 2.
            Task<int> pick = Task.Run(() => HelperFunctions.RandomNoRepeat(2, 3, 2));
            Assert.True(pick.Wait(1000));
            Assert.Equal(2, pick.Result);

            // The rows hold 40 values and 1 value. After the shuffle, flattening and sorting must
            // give 0 to 40 once each, so no value is lost, doubled or cut off by the shorter row.
            int[][] rows = { Enumerable.Range(0, 40).ToArray(), new[] { 40 } };
            HelperFunctions.ShuffleJaggedArray(ref rows);
            Assert.Equal(Enumerable.Range(0, 41), rows.SelectMany(row => row).OrderBy(value => value));
        }

        [Fact]
        public void AnEffectPoolHandsOutAReleasedEffectAgainAndTakesItBackUnderThePool()
        {
            EffectManager effects = new GameObject("EffectManager").AddComponent<EffectManager>();
            effects.AddEffectGroup("Global");

            Effect poof = effects.PlayEffectAtPosition("Poof", new Vector3(1f, 2f, 3f));
            Assert.True(poof.gameObject.activeSelf);
            Assert.Equal(new Vector3(1f, 2f, 3f), poof.transform.position);
            // While the Poof handed out above is still out, asking again gives null. Yet POOF
            // later returns that same object, so names match regardless of case, and the null
            // comes from no free instance being left.
            Assert.Null(effects.PlayEffect("poof"));

            // A caller that carries the effect on one of its objects, then lets it go.
            Transform pool = poof.transform.parent;
            GameObject carrier = new GameObject("Carrier");
            poof.transform.SetParent(carrier.transform);
            effects.StopAndRelease(poof);
            Engine.Run(1f);

            // After release, the effect is inactive and back under its pool rather than the
            // carrier, while the carrier is still a root, so release moves only the effect.
            Assert.False(poof.gameObject.activeSelf);
            Assert.Same(pool, poof.transform.parent);
            Assert.Null(carrier.transform.parent);
            Assert.Same(poof, effects.PlayEffect("POOF"));
            Assert.Single(Errors);
        }

        [Fact]
        public void AFadeTakesItsDurationAHoverBobsAboveTheObjectAndAStaticPositionFollowsItsTarget()
        {
            GameObject target = new GameObject("Target");
            StaticWorldPosition follower = new GameObject("Follower").AddComponent<StaticWorldPosition>();
            follower.staticTransformPosition = target.transform;
            target.transform.position = new Vector3(5f, 6f, 7f);
            Engine.Frame();
            Assert.Equal(target.transform.position, follower.transform.position);

            // A fade of 1 s is under way at 0.75 s and done at 1 s, as the tutorial's pulse and the sun's fade take it.
            Renderer sun = new GameObject("Sun", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            FlipperEffectManager.FadeColourTo(follower, sun, new Color(1f, 1f, 1f, 0f), 1f);
            GameObject bob = new GameObject("Bob");
            bob.transform.SetParent(target.transform, false);
            bob.transform.localPosition = new Vector3(2f, 3f, 0f);
            FlipperEffectManager.Hover(follower, bob, 0.25f, 2f);
            Engine.Run(0.75f);
            // At 0.75, the alpha must be part way between 0.1 and 0.9. The hover has moved the bob
            // only along local y, by more than 0.1 and at most 0.25 above its 3.
            Assert.InRange(sun.material.color.a, 0.1f, 0.9f);
            Assert.Equal(2f, bob.transform.localPosition.x);
            Assert.InRange(bob.transform.localPosition.y, 3.1f, 3.25f);
            Engine.Run(0.3f);
            Assert.Equal(0f, sun.material.color.a);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheBackgroundFadesToANewThemeAndItsLayersFollowTheCamera()
        {
            new GameObject("TransitionManager").AddComponent<TransitionManager>();
            GameObject managerObject = new GameObject("FlipperManager");
            // The object is inactive before the component goes on, and Instance is assigned by
            // hand, so the background reads a FlipperManager whose theme is set here. The finally
            // block clears Instance so later tests do not find it.
            managerObject.SetActive(false);
            FlipperManager.Instance = managerObject.AddComponent<FlipperManager>();
            FlipperManager.Instance.CurrentLevelTheme = FlipperLevelManager.LevelTheme.World_00;
            GameObject camera = new GameObject("Main Camera", typeof(Camera));
            // MainCamera is the tag Unity's Camera.main looks up.
            camera.tag = "MainCamera";

            GameObject background = new GameObject("FlipperBackgroundManager", typeof(MeshRenderer));
            WorldBackgroundData[] worlds = new WorldBackgroundData[2];
            for (int i = 0; i < worlds.Length; i++)
            {
                worlds[i] = new GameObject("World_0" + i).AddComponent<WorldBackgroundData>();
                worlds[i].transform.SetParent(background.transform);
                worlds[i].skyTopColor = new Color(0.1f * i, 0.5f, 1f);
                worlds[i].skyBottomColor = new Color(1f, 0.2f * i, 0f);
                worlds[i].Sun = new GameObject("Sun", typeof(MeshRenderer));
                worlds[i].ParalaxGroup = new GameObject("Paralax", typeof(MeshRenderer));
                worlds[i].ParalaxGroup2 = new GameObject("Paralax2", typeof(MeshRenderer));
            }
            FlipperBackgroundManager backgroundManager = background.AddComponent<FlipperBackgroundManager>();
            backgroundManager.World02_FoxGlow = new GameObject("FoxGlow");
            Material sky = background.GetComponent<MeshRenderer>().materials[0];

            try
            {
                Engine.Frame();
                backgroundManager.ChangeToTheme(0);
                Engine.Run(0.5f);
                Assert.Equal(worlds[0].skyTopColor, sky.GetColor("_Color1"));

                backgroundManager.ChangeToTheme(1);
                Engine.Run(0.5f);
                Assert.Equal(worlds[1].skyTopColor, sky.GetColor("_Color1"));
                Assert.Equal(worlds[1].skyBottomColor, sky.GetColor("_Color2"));
                Assert.False(worlds[0].ParalaxGroup.activeSelf || worlds[0].ParalaxGroup2.activeSelf || worlds[0].Sun.activeSelf);
                Assert.True(worlds[1].ParalaxGroup.activeSelf && worlds[1].ParalaxGroup2.activeSelf && worlds[1].Sun.activeSelf);
                Assert.Equal(1f, worlds[1].Sun.GetComponent<MeshRenderer>().materials[0].color.a);
                Assert.False(backgroundManager.World02_FoxGlow.activeSelf);

                // With the camera at x 10, one ParalaxUpdate puts the first layer at 5 and the
                // second at 7, so each layer follows the camera by its own amount.
                camera.transform.position = new Vector3(10f, 0f, -10f);
                backgroundManager.ParalaxUpdate();
                Assert.Equal(5f, worlds[1].ParalaxGroup.transform.position.x, 4);
                Assert.Equal(7f, worlds[1].ParalaxGroup2.transform.position.x, 4);
                Assert.Empty(Errors);
            }
            finally
            {
                FlipperManager.Instance = null;
            }
        }

        [Fact]
        public void TheFpsCounterShowsTheFrameRateOncePerInterval()
        {
            Spawn("LibContent/Managers/TorusBehaviourManager");
            GameObject counter = new GameObject("FPSCounter", typeof(RectTransform));
            Text label = counter.AddComponent<Text>();
            counter.AddComponent<FPSCounter>();

            float step = Engine.FrameStep;
            try
            {
                // At 0.05 per frame, the rate is 20. Nothing is shown after 0.45, and after 0.55
                // the label reads 20.00 FPS in yellow, so the first update lands between the two.
                Engine.FrameStep = 0.05f;
                Engine.Run(0.45f);
                Assert.Equal("", label.text);
                Engine.Run(0.1f);
                Assert.Equal(string.Format("{0:F2} FPS", 20f), label.text);
                Assert.Equal(Color.yellow, label.color);
            }
            finally
            {
                Engine.FrameStep = step;
            }
        }

        [Fact]
        public void TheAttractVideoIsAskedForAfterTheInactivityTimeOutAndATouchPutsItOff()
        {
            Handheld.PlayedMovies.Clear();
            Spawn("LibContent/Managers/TorusBehaviourManager");
            new GameObject("MobileVideoPlayer").AddComponent<MobileVideoPlayer>();
            GameObject camera = new GameObject("Main Camera", typeof(Camera));
            MobilePlayVideoOnInactivity attract = camera.AddComponent<MobilePlayVideoOnInactivity>();
            attract.InactivityVideoName = new[] { "Attract.mp4" };

            // The engine runs 50 idle, then a tap, then 55 more, and nothing has played although
            // 105 have passed, so the tap restarted the wait. Ten more, 65 after the tap, and the
            // video has been asked for once.
            Engine.Run(50f);
            Tap();
            Engine.Run(55f);
            Assert.Empty(Handheld.PlayedMovies);

            Engine.Run(10f);
            // Paths go through Path.GetFullPath, so the check holds however the player joined
            // DataPath and the file name.
            Assert.Equal(new[] { Path.Combine(DataPath, "Attract.mp4") }, Handheld.PlayedMovies.ConvertAll(Path.GetFullPath));
            Engine.Run(attract.LoopVideoGap + 0.5f);
            Assert.Equal(2, Handheld.PlayedMovies.Count);

            // A video that cannot be read leaves no copy, so a later play reads it again.
            MobileVideoPlayer.PlayVideo("Missing.mp4", Color.black, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFit);
            Engine.Run(0.5f);
            Assert.False(File.Exists(Path.Combine(DataPath, "Missing.mp4")));
            Assert.Empty(Errors);
        }
    }
}
