// The player's device for the host: runs frames at the fixed step and turns typed commands into touches,
// UI clicks and waits; prints a line at each game state change it sees and, on request, the game's state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Briteto;
using UnityEngine;
using UnityEngine.UI;

namespace Flipper.Host
{
    public sealed class Device
    {
        public const string Help =
            "commands (one a line; screen points in pixels from the bottom left, tiles by level array x y):\n" +
            "  tap X Y | tap tile X Y                  a short touch\n" +
            "  drag X1 Y1 X2 Y2 | drag tile X Y DIR    a swipe (DIR: up, down, left, right)\n" +
            "  hold X Y SECONDS | hold tile X Y SECONDS\n" +
            "  click BUTTON                            a tap on an active UI button by name (or Parent/Name)\n" +
            "  buttons                                 the names of the buttons a tap can reach now\n" +
            "  wait SECONDS | state | help | quit";

        /// <summary>Frames a touch stays down in a tap; drags move over this many frames.</summary>
        const int TapFrames = 3, DragFrames = 10;

        readonly TextWriter output;
        FlipperManager.GameState? lastState;

        public Device(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>One frame at the fixed step, then a line if the game state changed.</summary>
        public void Frame()
        {
            Engine.Frame();
            FlipperManager manager = FlipperManager.Instance;
            if (manager == null || manager.State == lastState) return;
            output.WriteLine("state " + (lastState.HasValue ? lastState.Value + " -> " : "") + manager.State);
            lastState = manager.State;
        }

        public void Wait(float seconds)
        {
            for (int frames = Mathf.CeilToInt(seconds / Engine.FrameStep - 0.001f); frames > 0; frames--) Frame();
        }

        /// <summary>Runs one command line; false when it asks to quit.</summary>
        public bool Execute(string line)
        {
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return true;
            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "quit":
                    case "exit":
                        return false;
                    case "wait":
                        Wait(Number(words, 1));
                        break;
                    case "tap":
                        Vector2 tap = Point(words, 1, out int next);
                        Touch(tap, tap, TapFrames * Engine.FrameStep);
                        break;
                    case "hold":
                        Vector2 at = Point(words, 1, out next);
                        Touch(at, at, Number(words, next));
                        break;
                    case "drag":
                        Vector2 from = Point(words, 1, out next);
                        Touch(from, words[1] == "tile" ? from + Direction(words[next]) : Point(words, next, out next), DragFrames * Engine.FrameStep);
                        break;
                    case "click":
                        string name = string.Join(" ", words, 1, words.Length - 1);
                        output.WriteLine(UIInput.Click(name) ? "clicked " + name : "no active button " + name);
                        Frame();
                        break;
                    case "buttons":
                        output.WriteLine("buttons: " + string.Join(", ", UIInput.ClickableButtonNames()));
                        break;
                    case "state":
                        output.WriteLine(State());
                        break;
                    case "help":
                        output.WriteLine(Help);
                        break;
                    default:
                        output.WriteLine("unknown command: " + words[0] + " (help lists them)");
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is InvalidOperationException)
            {
                output.WriteLine("can't do '" + line.Trim() + "': " + e.Message + " (help lists the commands)");
            }
            return true;
        }

        /// <summary>A finger down at from, moved to to over the duration, then lifted.</summary>
        void Touch(Vector2 from, Vector2 to, float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Engine.FrameStep));
            Input.SetTouches(new UnityEngine.Touch(0, from, TouchPhase.Began));
            Frame();
            for (int i = 1; i < frames; i++)
            {
                Vector2 at = from + (to - from) * ((float)i / frames);
                if (at != from) Input.SetTouches(new UnityEngine.Touch(0, at, TouchPhase.Moved));
                Frame();
            }
            Input.SetTouches(new UnityEngine.Touch(0, to, TouchPhase.Ended));
            Frame();
        }

        /// <summary>"X Y" in screen pixels, or "tile X Y": where that level cell shows on the screen.</summary>
        static Vector2 Point(string[] words, int index, out int next)
        {
            if (words[index] != "tile")
            {
                next = index + 2;
                return new Vector2(Number(words, index), Number(words, index + 1));
            }
            next = index + 3;
            int x = (int)Number(words, index + 1), y = (int)Number(words, index + 2);
            FlipperLevelManager level = FlipperManager.Instance == null ? null : FlipperManager.Instance.CurrentLevel;
            if (level == null) throw new InvalidOperationException("no level is loaded");
            BaseTile tile = level.GetLevelTileAtPosition(new Vector2(x, y));
            Vector3 world = tile != null ? tile.transform.position
                : new Vector3(x * FlipperLevelManager.GRID_SIZE, y * FlipperLevelManager.GRID_SIZE, 0f);
            return Camera.main.WorldToScreenPoint(world);
        }

        /// <summary>A swipe of a fifth of the screen height in a direction.</summary>
        static Vector2 Direction(string word)
        {
            float length = Screen.height * 0.2f;
            switch (word.ToLowerInvariant())
            {
                case "up": return new Vector2(0f, length);
                case "down": return new Vector2(0f, -length);
                case "left": return new Vector2(-length, 0f);
                case "right": return new Vector2(length, 0f);
            }
            throw new FormatException("a direction is up, down, left or right");
        }

        static float Number(string[] words, int index)
        {
            return float.Parse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>The game state, current level, theme, coins and the active screens.</summary>
        public static string State()
        {
            FlipperManager manager = FlipperManager.Instance;
            if (manager == null) return "no FlipperManager";
            string level = manager.CurrentLevelName + (manager.LevelNumber > 0 ? " (level " + manager.LevelNumber + ")" : "");
            string coins = SaveGameManager.Profiles == null || SaveGameManager.ActiveProfileIndex < 0 ? "?" : SaveGameManager.Active.CurrentCoinAmount.ToString();
            return "state=" + manager.State + " level=" + level + " theme=" + manager.CurrentLevelTheme
                + " coins=" + coins + " screens=" + string.Join(",", ActiveScreens());
        }

        public static List<string> ActiveScreens()
        {
            List<string> active = new List<string>();
            UI ui = UI.Instance;
            if (ui == null) return active;
            Component[] screens =
            {
                ui.ScreenMenu, ui.ScreenLevelSelect, ui.ScreenWorldSelect, ui.ScreenHUD, ui.CoinDisplay, ui.ScreenPostGame,
                ui.ScreenCharacterCustomisation, ui.ScreenPartyRoom, ui.ScreenPurchaseIAPDisplay, ui.ScreenMessages, ui.ScreenPartyPack,
            };
            foreach (Component screen in screens)
                if (screen != null && screen.gameObject.activeInHierarchy) active.Add(screen.GetType().Name);
            return active;
        }
    }
}
