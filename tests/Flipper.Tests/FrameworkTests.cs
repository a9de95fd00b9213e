/*
 * Exercises the game's shared services one at a time against the test engine: a profile written to
 * disk and read back, the serializer refusing a type from outside the game, the save manager
 * writing a changed profile during a frame, the behaviour manager's counted pauses, a delayed
 * tween, and an analytics event. Time passes only where a test calls Engine.Frame or Engine.Run.
 * The profile checks call Initialise and then SetActiveProfile again before each read, so every
 * read follows a fresh load.
 */
using System.IO;
using System.Text;
using Briteto;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Flipper.Tests
{
    public class FrameworkTests : GameTest
    {
        /// <summary>
        /// Instantiates a copy of the prefab loaded from Resources at this path; the loaded asset
        /// itself is not placed in the scene.
        /// </summary>
        static GameObject Spawn(string prefabPath)
        {
            return Object.Instantiate(Resources.Load<GameObject>(prefabPath));
        }

        /// <summary>
        /// A bare object with a RectTransform and an EffectRotation at rotationSpeed 90, so any
        /// frame the manager drives raises its z angle above 0.
        /// </summary>
        static EffectRotation SpawnRotation()
        {
            GameObject go = new GameObject("Spinner", typeof(RectTransform));
            EffectRotation rotation = go.AddComponent<EffectRotation>();
            rotation.rotationSpeed = 90f;
            return rotation;
        }

        [Fact]
        public void SavedProfileIsReadBackAndADamagedFileGivesAFreshProfile()
        {
            SaveGameManager.Initialise();
            SaveGameManager.SetActiveProfile(0);
            SaveGameManager.Active.CurrentCoinAmount = 250;
            SaveGameManager.Active.SaveLevelData(FlipperLevelManager.LevelTheme.World_00, 1, new LevelSaveData(1, true, true, false, 7, 2, 1));
            SaveGameManager.Save(true);

            // Loading again and reselecting profile 0 makes the checks below read what Save(true)
            // wrote.
            SaveGameManager.Initialise();
            SaveGameManager.SetActiveProfile(0);
            Assert.Equal(250, SaveGameManager.Active.CurrentCoinAmount);
            LevelSaveData level = SaveGameManager.Active.GetLevelData(FlipperLevelManager.LevelTheme.World_00, 1);
            Assert.True(level.LevelFinished);
            Assert.Equal(7, level.FlipAmount);
            Assert.Equal(2, level.CoinsCollected);

            // Five arbitrary bytes replace profile 0's file, and loading must still succeed with a
            // fresh profile holding 0 coins.
            File.WriteAllBytes(Path.Combine(DataPath, "SaveData0.save"), new byte[] { 1, 2, 3, 4, 5 });
            SaveGameManager.Initialise();
            SaveGameManager.SetActiveProfile(0);
            Assert.Equal(0, SaveGameManager.Active.CurrentCoinAmount);
        }

        [Fact]
        public void AFileNamingATypeOutsideTheGameIsRefused()
        {
            // The $type names a framework class outside the game, and DeserializePolymorphism must
            // throw JsonSerializationException instead of creating it.
            byte[] file = Encoding.UTF8.GetBytes("{\"$type\":\"System.Diagnostics.Process, System.Diagnostics.Process\"}");
            Assert.Throws<JsonSerializationException>(() => FlipperSerializer.DeserializePolymorphism<object>(file));
        }

        [Fact]
        public void SaveGameManagerSavesADirtiedProfileInItsLateUpdate()
        {
            Spawn("Managers/SaveGameManager");
            SaveGameManager.Initialise();
            SaveGameManager.SetActiveProfile(0);
            SaveGameManager.Active.CurrentCoinAmount = 40;
            // Setting the coins alone writes no file.
            Assert.False(File.Exists(Path.Combine(DataPath, "SaveData0.save")));

            // One frame lets the spawned manager write the profile and clear IsDirty, and the
            // reload below confirms that 40 was stored.
            Engine.Frame();

            Assert.True(File.Exists(Path.Combine(DataPath, "SaveData0.save")));
            Assert.False(SaveGameManager.Active.IsDirty);
            SaveGameManager.Initialise();
            SaveGameManager.SetActiveProfile(0);
            Assert.Equal(40, SaveGameManager.Active.CurrentCoinAmount);
        }

        [Fact]
        public void ManagerDrivesRegisteredBehavioursAndCountsPauses()
        {
            Spawn("LibContent/Managers/TorusBehaviourManager");
            EffectRotation rotation = SpawnRotation();

            Engine.Frame();
            float angle = rotation.transform.localEulerAngles.z;
            Assert.True(angle > 0f);

            // Pauses are counted: two pauses and one unpause still leave it paused, so the next
            // frame must not turn the spinner (compared to 3 decimal places).
            TorusBehaviourManager.SetPaused(true, 0);
            TorusBehaviourManager.SetPaused(true, 0);
            TorusBehaviourManager.SetPaused(false, 0);
            Engine.Frame();
            Assert.Equal(angle, rotation.transform.localEulerAngles.z, 3);

            // The second unpause brings the count back to zero, so the spinner turns again.
            TorusBehaviourManager.SetPaused(false, 0);
            Engine.Frame();
            Assert.True(rotation.transform.localEulerAngles.z > angle);
        }

        [Fact]
        public void ATweenWaitsForItsDelayThenEndsOnItsTarget()
        {
            GameObject mover = new GameObject("Mover");
            TorusGUID parent = mover.AddComponent<TorusGUID>();
            FlipperEffectManager.MoveTo(parent, mover, new Vector3(4f, 0f, 0f), 0.5f, delay: 1f);

            // At 0.9 s the 1 s delay has not run out, so the mover is still at x 0.
            Engine.Run(0.9f);
            Assert.Equal(0f, mover.transform.position.x);

            // By 1.7 s both the 1 s delay and the 0.5 s move are over, so x ends on 4 (to 4
            // decimal places).
            Engine.Run(0.8f);
            Assert.Equal(4f, mover.transform.position.x, 4);
        }

        [Fact]
        public void AProgressionEventReachesTheAnalyticsService()
        {
            // Cleared first so that Contains sees only what this call logs.
            GameAnalyticsSDK.GameAnalytics.Events.Clear();
            FlipperAnalytics.LogProgressEvent(FlipperAnalytics.ProgressionType.Complete, "World_00", "Level_001", null, 42);
            Assert.Contains(GameAnalyticsSDK.GameAnalytics.Events, e => e.StartsWith("progression Complete World_00:Level_001"));
        }
    }
}
