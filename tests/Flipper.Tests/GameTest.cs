using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Briteto;
using Flipper.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The game keeps singletons, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Flipper.Tests
{
    /// <summary>
    /// Base of every test: a fresh temp persistent data folder, an empty scene and a zeroed clock;
    /// the errors and exceptions the game logs are collected. The news messages are asked of a local
    /// port where nothing listens (the download fails at once) unless a test serves them.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataPath;
        protected readonly List<string> Errors = new List<string>();

        protected static FlipperManager Game { get { return FlipperManager.Instance; } }
        protected static Character Fox { get { return Game.PlayerCharacter; } }

        protected GameTest()
        {
            DataPath = Path.Combine(Path.GetTempPath(), "flipper-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
            Environment.SetEnvironmentVariable(BritetoMessageManager.MESSAGES_URL_ENVIRONMENT_VARIABLE, "http://127.0.0.1:9/");
            Engine.Reset();
            Prime31.GoogleIABTestControls.Reset();
            SupersonicTestControls.Reset();
            GameAnalyticsSDK.GameAnalytics.Events.Clear();
            Application.logMessageReceived += OnLog;
        }

        void OnLog(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception) Errors.Add(message);
        }

        /// <summary>Runs frames until done, for at most the seconds of game time given; says whether it came.</summary>
        protected static bool RunUntil(Func<bool> done, float seconds = 30f)
        {
            for (float t = 0f; t < seconds && !done(); t += Engine.FrameStep) Engine.Frame();
            return done();
        }

        /// <summary>Runs frames until done, giving the stand-in servers' answers real time to arrive.</summary>
        protected static bool RunUntilAnswered(Func<bool> done, double realSeconds = 30)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > realSeconds) return false;
                Engine.Frame();
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>Taps a button as soon as a tap at its centre reaches it (as a player waits for a screen to come in),
        /// within the seconds of game time given; says whether it was pressed.</summary>
        protected static bool ClickWhenReached(string buttonName, float seconds = 30f)
        {
            bool clicked = false;
            return RunUntil(() => clicked = clicked || UIInput.Click(buttonName), seconds);
        }

        /// <summary>Skips a first launch's game intro, which plays over world select from about 3.5 s in, by a held touch
        /// (as a player does); world select's buttons have slid in after it.</summary>
        protected static void SkipGameIntro()
        {
            Device device = new Device(TextWriter.Null);
            device.Execute("hold 960 540 1");
            device.Wait(1f);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            Engine.Reset();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
