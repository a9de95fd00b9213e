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
    /// <summary>
    /// Every command ends as a run of Frame calls. Execute splits a line into words, Point and
    /// Direction turn those words into screen points, and Touch or Gesture set the touches in Input
    /// one frame at a time. Frame steps the engine and then compares the scene with what the
    /// instance remembers, so the last state, the source-to-clip map and the list of started sounds
    /// carry over from one command to the next. The static readers (State, Texts, Show,
    /// ActiveScreens) only look at the scene, and the public ones can be called without a Device.
    /// </summary>
    public sealed class Device
    {
        /// <summary>
        /// Printed by the help command, and every error line in Execute points to it, so a new case
        /// in the switch needs a line here as well.
        /// </summary>
        public const string Help =
            "commands (one a line; screen points in pixels from the bottom left, tiles by level array x y):\n" +
            "  tap X Y | tap tile X Y                  a short touch\n" +
            "  drag X1 Y1 X2 Y2 | drag tile X Y DIR    a swipe (DIR: up, down, left, right)\n" +
            "  hold X Y SECONDS | hold tile X Y SECONDS\n" +
            "  pinch X Y FROM TO                       two fingers about X Y moved from FROM to TO pixels apart (a zoom)\n" +
            "  pan X1 Y1 X2 Y2                         a finger moved to X2 Y2 and lifted there (a camera pan)\n" +
            "  click BUTTON                            a tap at the centre of a UI button by name (or Parent/Name, or a part inside it)\n" +
            "  buttons                                 the names of the buttons a tap can reach now\n" +
            "  texts                                   the texts shown on the screen now (Parent/Name: text)\n" +
            "  show NAME                               the active parts of an active object (e.g. a level button), with their texts\n" +
            "  sounds                                  the sounds started since the last 'sounds' (clip names)\n" +
            "  wait SECONDS | state | help | quit";

        /// <summary>Frames a touch stays down in a tap; drags move over this many frames.</summary>
        const int TapFrames = 3, DragFrames = 10;

        /// <summary>
        /// Every report and state line goes here; Device only writes to it and never flushes or
        /// closes it.
        /// </summary>
        readonly TextWriter output;
        /// <summary>
        /// Null until the first frame that finds a FlipperManager, so the first state line has no
        /// "old -&gt;" part.
        /// </summary>
        FlipperManager.GameState? lastState;
        /// <summary>
        /// Clip names added by TrackSounds since the last sounds command, in order and with repeats
        /// kept.
        /// </summary>
        readonly List<string> sounds = new List<string>();
        /// <summary>
        /// The clip each source was playing at the last frame. A source leaves the map when it
        /// stops, so the same clip played again after a stop counts as a new start.
        /// </summary>
        readonly Dictionary<AudioSource, AudioClip> playing = new Dictionary<AudioSource, AudioClip>();

        public Device(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>One frame at the fixed step, then a line if the game state changed.</summary>
        public void Frame()
        {
            // The game advances first, so the sound and state checks below see this frame's
            // results.
            Engine.Frame();
            TrackSounds();
            FlipperManager manager = FlipperManager.Instance;
            // With no manager nothing is printed and lastState is kept, so a new manager that
            // comes up in the same state prints no line.
            if (manager == null || manager.State == lastState) return;
            output.WriteLine("state " + (lastState.HasValue ? lastState.Value + " -> " : "") + manager.State);
            lastState = manager.State;
        }

        /// <summary>Notes each clip that one of the audio manager's sources starts playing.</summary>
        void TrackSounds()
        {
            if (AudioManager.Instance == null) return;
            // The true argument includes sources on inactive children; each one's isPlaying then
            // decides.
            foreach (AudioSource source in AudioManager.Instance.GetComponentsInChildren<AudioSource>(true))
            {
                if (!source.isPlaying)
                {
                    playing.Remove(source);
                    continue;
                }
                // A start is a source that is playing now but was not in the map, or one whose
                // clip changed; a clip that keeps playing is counted once. Example: a source plays
                // A, then B without stopping, giving A and B; it stops and plays A again, giving A
                // once more. Sources are only sampled once a frame, so a clip that starts and ends
                // between two frames is never seen.
                if (!playing.TryGetValue(source, out AudioClip was) || was != source.clip) sounds.Add(source.clip.name);
                playing[source] = source.clip;
            }
        }

        public void Wait(float seconds)
        {
            // Rounds up so that any part of a step costs a whole frame; the 0.001 keeps float
            // error from adding one. Example: with a step of 0.02, wait 0.1 gives 5 frames even if
            // the division comes out slightly over 5. Zero or negative seconds run no frame.
            for (int frames = Mathf.CeilToInt(seconds / Engine.FrameStep - 0.001f); frames > 0; frames--) Frame();
        }

        /// <summary>Runs one command line; false when it asks to quit.</summary>
        public bool Execute(string line)
        {
            // A null separator splits on any whitespace and empty entries are dropped, so runs of
            // spaces or tabs make no empty words. The command word is matched case-insensitively,
            // but "tile" in the arguments must be lower case.
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are treated as comments and keep the session
            // going.
            if (words.Length == 0 || words[0].StartsWith("#")) return true;
            // Only bad arguments are caught: a non-number (FormatException), too few words
            // (IndexOutOfRangeException), or no level or a tile off the screen
            // (InvalidOperationException). Any other exception goes up to the caller.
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
                        // A tap keeps the finger down at one point for TapFrames frames.
                        Touch(tap, tap, TapFrames * Engine.FrameStep);
                        break;
                    case "hold":
                        // The seconds come after the point, and next says where that is: 2 words
                        // on for pixels, 3 for tile X Y.
                        Vector2 at = Point(words, 1, out next);
                        Touch(at, at, Number(words, next));
                        break;
                    case "drag":
                        Vector2 from = Point(words, 1, out next);
                        // With "tile" first, the end is the tile's screen point plus a fixed swipe
                        // in the named direction. Otherwise the next words, pixels or tile X Y,
                        // give the end point. Example: drag tile 2 3 up ends at the point of tile
                        // (2,3) plus (0, length).
                        Touch(from, words[1] == "tile" ? from + Direction(words[next]) : Point(words, next, out next), DragFrames * Engine.FrameStep);
                        break;
                    case "pinch":
                        Vector2 centre = Point(words, 1, out next);
                        // Each distance is halved and placed on both sides of the centre along x.
                        // Example: pinch 100 200 50 150 starts the fingers at (75,200) and
                        // (125,200) and ends them at (25,200) and (175,200).
                        Vector2 apart = new Vector2(Number(words, next) * 0.5f, 0f), toApart = new Vector2(Number(words, next + 1) * 0.5f, 0f);
                        Gesture(new[] { centre - apart, centre + apart }, new[] { centre - toApart, centre + toApart });
                        break;
                    case "pan":
                        Vector2 panFrom = Point(words, 1, out next);
                        // One finger goes through Gesture rather than Touch, so it rests at the
                        // end point for a frame before it lifts there.
                        Gesture(new[] { panFrom }, new[] { Point(words, next, out next) });
                        break;
                    case "click":
                        // The rest of the line is joined back with single spaces, so names with
                        // spaces work, though runs of spaces collapse to one.
                        string name = string.Join(" ", words, 1, words.Length - 1);
                        Button button = UIInput.Named(name);
                        // Named giving null means no active button matched. A button that exists
                        // but can't be reached gets its reason from Unreached, and no touch is
                        // sent.
                        if (button == null || !UIInput.Reaches(button))
                        {
                            output.WriteLine(button == null ? "no active button " + name : Unreached(name, button));
                            break;
                        }
                        Vector2 buttonCentre = UIInput.Centre(button);
                        // Cleared before the tap, so that afterwards it holds this button only if
                        // the tap itself pressed it; any other value, null included, is reported
                        // as a miss.
                        UIInput.LastPressed = null;
                        Touch(buttonCentre, buttonCentre, TapFrames * Engine.FrameStep);
                        output.WriteLine(UIInput.LastPressed == button ? "clicked " + name : "the tap missed " + name + " (it moved or changed during the tap)");
                        break;
                    case "sounds":
                        output.WriteLine("sounds: " + string.Join(", ", sounds));
                        sounds.Clear();
                        break;
                    case "buttons":
                        output.WriteLine("buttons: " + string.Join(", ", UIInput.ClickableButtonNames()));
                        break;
                    case "texts":
                        foreach (string shown in Texts()) output.WriteLine(shown);
                        break;
                    case "show":
                        string shownName = string.Join(" ", words, 1, words.Length - 1);
                        // GameObject.Find only finds active objects, and it accepts a Parent/Name
                        // path.
                        GameObject shownObject = GameObject.Find(shownName);
                        output.WriteLine(shownObject == null ? "no active object " + shownName : Show(shownObject.transform, ""));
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
                // The whole trimmed line is echoed with the exception's message, and the session
                // goes on.
                output.WriteLine("can't do '" + line.Trim() + "': " + e.Message + " (help lists the commands)");
            }
            return true;
        }

        /// <summary>A finger down at from, moved to to over the duration, then lifted.</summary>
        void Touch(Vector2 from, Vector2 to, float seconds)
        {
            // At least one frame, so a zero or tiny duration still gives Began and then Ended.
            // Example: a tap of 3 steps gives frames = 3: Began, Moved at 1/3 and 2/3 of the way,
            // then Ended at the end point, four Frame calls in all.
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Engine.FrameStep));
            Input.SetTouches(new UnityEngine.Touch(0, from, TouchPhase.Began));
            Frame();
            for (int i = 1; i < frames; i++)
            {
                Vector2 at = from + (to - from) * ((float)i / frames);
                // For a tap or hold from equals to, so no Moved touch is set on those frames.
                if (at != from) Input.SetTouches(new UnityEngine.Touch(0, at, TouchPhase.Moved));
                Frame();
            }
            // The lift is reported at the end point, a third of the way past the last Moved
            // position in the example above.
            Input.SetTouches(new UnityEngine.Touch(0, to, TouchPhase.Ended));
            Frame();
        }

        /// <summary>Fingers down at from, moved over DragFrames frames until they rest at to, then lifted there.</summary>
        void Gesture(Vector2[] from, Vector2[] to)
        {
            // from and to must have the same length, because to is indexed by from's count. Finger
            // ids are the array indices, so a pinch uses ids 0 and 1.
            UnityEngine.Touch[] touches = new UnityEngine.Touch[from.Length];
            // Runs DragFrames + 2 frames. Frame 0 is Began at from; frames 1 to DragFrames are
            // Moved, reaching to at i = DragFrames; one more frame is Ended at to, because the Min
            // clamps the fraction to 1.
            for (int i = 0; i <= DragFrames + 1; i++)
            {
                TouchPhase phase = i == 0 ? TouchPhase.Began : i > DragFrames ? TouchPhase.Ended : TouchPhase.Moved;
                for (int f = 0; f < from.Length; f++)
                    touches[f] = new UnityEngine.Touch(f, from[f] + (to[f] - from[f]) * Mathf.Min(1f, (float)i / DragFrames), phase);
                Input.SetTouches(touches);
                Frame();
            }
        }

        /// <summary>"X Y" in screen pixels, or "tile X Y": where that level cell shows on the screen (refused off it).</summary>
        static Vector2 Point(string[] words, int index, out int next)
        {
            // Any word other than the exact "tile" is read as the X of a pixel pair. next tells
            // the caller where its following argument starts.
            if (words[index] != "tile")
            {
                next = index + 2;
                return new Vector2(Number(words, index), Number(words, index + 1));
            }
            next = index + 3;
            // Tile coordinates are parsed as floats and cast, so they are truncated toward zero:
            // 2.7 gives 2 and -0.5 gives 0.
            int x = (int)Number(words, index + 1), y = (int)Number(words, index + 2);
            FlipperLevelManager level = FlipperManager.Instance == null ? null : FlipperManager.Instance.CurrentLevel;
            if (level == null) throw new InvalidOperationException("no level is loaded");
            BaseTile tile = level.GetLevelTileAtPosition(new Vector2(x, y));
            // A cell with no tile falls back to its grid coordinates times GRID_SIZE, so empty
            // cells can be targeted too.
            Vector3 world = tile != null ? tile.transform.position
                : new Vector3(x * FlipperLevelManager.GRID_SIZE, y * FlipperLevelManager.GRID_SIZE, 0f);
            Vector2 point = Camera.main.WorldToScreenPoint(world);
            // Refusing here keeps a touch from being set outside the screen, and the message
            // suggests a pan.
            if (!OnScreen(point))
                throw new InvalidOperationException("tile " + x + " " + y + " is off the screen at " + point + " (pan first)");
            return point;
        }

        /// <summary>A swipe in a direction a quarter longer than the game's flip distance (as it measures a drag: in
        /// screen heights), so that it flips the tile and ends near it, on the level rather than over the HUD.</summary>
        static Vector2 Direction(string word)
        {
            // The length in pixels is Screen.height × TILE_FLIP_DISTANCE × 1.25. Example: if the
            // height were 1000 and the distance 0.1, a swipe would be 125 pixels.
            float length = Screen.height * FlipperManager.TILE_FLIP_DISTANCE * 1.25f;
            switch (word.ToLowerInvariant())
            {
                case "up": return new Vector2(0f, length);
                case "down": return new Vector2(0f, -length);
                case "left": return new Vector2(-length, 0f);
                case "right": return new Vector2(length, 0f);
            }
            // Direction words are matched case-insensitively; any other word raises
            // FormatException, which Execute reports.
            throw new FormatException("a direction is up, down, left or right");
        }

        static float Number(string[] words, int index)
        {
            // The invariant culture always reads "." as the decimal point, whatever the host's
            // locale. NumberStyles.Float allows a sign, surrounding white space, a decimal point
            // and an exponent, but no thousands separators.
            return float.Parse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>The game state, current level, theme, coins and the active screens.</summary>
        public static string State()
        {
            FlipperManager manager = FlipperManager.Instance;
            if (manager == null) return "no FlipperManager";
            // The number is added only for levels numbered above zero; other scenes show just the
            // name.
            string level = manager.CurrentLevelName + (manager.LevelNumber > 0 ? " (level " + manager.LevelNumber + ")" : "");
            // Gives "?" when no profiles are loaded or none is active, so Active is never read in
            // those cases.
            string coins = SaveGameManager.Profiles == null || SaveGameManager.ActiveProfileIndex < 0 ? "?" : SaveGameManager.Active.CurrentCoinAmount.ToString();
            return "state=" + manager.State + " level=" + level + " theme=" + manager.CurrentLevelTheme
                + " coins=" + coins + " screens=" + string.Join(",", ActiveScreens()) + Play() + Audio() + Shown();
        }

        /// <summary>What shows over the game: a cutscene (a held touch skips it) and tutorial hands, a hand in the
        /// level at its screen point.</summary>
        static string Shown()
        {
            // Any SkipFingerDisplay in the scene is reported as a cutscene playing.
            string shown = UnityEngine.Object.FindObjectOfType<SkipFingerDisplay>() != null ? " cutscene=playing (hold to skip)" : "";
            foreach (TutorialHand hand in UnityEngine.Object.FindObjectsOfType<TutorialHand>())
                shown += " tutorialHand=" + (hand.GetComponentInParent<Canvas>() != null ? "on " + hand.transform.parent.name
                    : ((Vector2)Camera.main.WorldToScreenPoint(hand.transform.position)).ToString());
            return shown;
        }

        /// <summary>What is heard: the music track playing (or off) and whether the SFX mixer volume is up.</summary>
        static string Audio()
        {
            FlipperAudioManager audio = FlipperAudioManager.Instance;
            // Empty when either audio manager is missing, so State then has no audio part.
            if (audio == null || AudioManager.Instance == null) return "";
            AudioSource music = audio.music;
            // sfx counts as on for any mixer volume above zero.
            return " music=" + (music != null && music.isPlaying ? music.clip.name : "off") + " sfx=" + (AudioManager.Instance.GetSFXVolume() > 0f ? "on" : "off");
        }

        /// <summary>In a level: the fox, the level's flips and coins with the HUD's counters; after it, the post-game badges shown and coins paid.</summary>
        static string Play()
        {
            FlipperManager manager = FlipperManager.Instance;
            FlipperLevelManager level = manager.CurrentLevel;
            // Only a loaded level numbered above zero gets this part; menus and other scenes get
            // nothing.
            if (level == null || manager.LevelNumber <= 0) return "";
            UI ui = UI.Instance;
            string play = " fox=" + manager.PlayerCharacter.State + "@" + manager.PlayerCharacter.CurrentArrayPosition + " flips=" + level.CurrentFlips
                + "/par " + level.ParFlips + " levelCoins=" + level.CollectedCoins + "/" + level.InitialCoins + " camera=" + Camera.main.transform.position;
            if (ui.ScreenHUD.gameObject.activeInHierarchy)
            {
                Color32 panel = ui.ScreenHUD.FlipPanel.color;
                // The flip panel colour is printed as #RRGGBB from its Color32 bytes, with alpha
                // dropped; pure red gives #FF0000.
                play += " hud=[flips to par " + ui.ScreenHUD.TextFlipsLeft.text + string.Format(" #{0:X2}{1:X2}{2:X2}", panel.r, panel.g, panel.b)
                    + ", coins left " + ui.ScreenHUD.TextCoinsLeft.text + "]";
            }
            // The badges and bonus coins are only added while the post-game screen is active.
            if (!ui.ScreenPostGame.gameObject.activeInHierarchy) return play;
            List<string> badges = new List<string>();
            foreach (GameObject badge in ui.ScreenPostGame.Badges)
                if (badge.activeInHierarchy) badges.Add(badge.name);
            List<string> bonus = new List<string>();
            foreach (Text text in ui.ScreenPostGame.BonusCoinsText)
                if (text.gameObject.activeInHierarchy) bonus.Add(text.text);
            return play + " badges=[" + string.Join(",", badges) + "] bonus=[" + string.Join(",", bonus) + "]";
        }

        /// <summary>Why a tap at the button's centre does not press it.</summary>
        static string Unreached(string name, Button button)
        {
            // Reasons are checked in this order: the centre is off the screen; nothing is hit at
            // the centre; ButtonAt gives this same button, so only its interactable state can be
            // in the way; otherwise the object on top is named as covering it.
            Vector2 centre = UIInput.Centre(button);
            GameObject top = UIInput.TopAt(centre);
            return "a tap can't reach " + name + ": " + (!OnScreen(centre) ? "its centre " + centre + " is off the screen"
                : top == null ? "nothing takes a tap at its centre " + centre : UIInput.ButtonAt(centre) == button ? "it is not interactable now"
                : "covered by " + top.name + " at its centre " + centre);
        }

        /// <summary>Whether a UI object's centre lies on the screen (overlay canvases place their parts in screen pixels).</summary>
        static bool OnScreen(Transform t)
        {
            // Anything not under a Canvas counts as off the screen. For an object under one, the
            // transform position is taken as screen pixels, which holds for overlay canvases.
            return t.GetComponentInParent<Canvas>() != null && OnScreen(t.position);
        }

        static bool OnScreen(Vector2 point)
        {
            // The edges are inclusive: x runs from 0 to Screen.width and y from 0 to
            // Screen.height.
            return point.x >= 0f && point.y >= 0f && point.x <= Screen.width && point.y <= Screen.height;
        }

        /// <summary>The active UI texts with something written whose centre lies on the screen, as Parent/Name: text.</summary>
        public static List<string> Texts()
        {
            List<string> shown = new List<string>();
            foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
            {
                // Disabled, empty and off-screen texts are skipped, and line breaks become " | "
                // so that each text stays on one output line.
                if (!text.isActiveAndEnabled || string.IsNullOrEmpty(text.text) || !OnScreen(text.transform)) continue;
                shown.Add(text.transform.parent.name + "/" + text.name + ": " + text.text.Replace("\n", " | "));
            }
            return shown;
        }

        /// <summary>An object and its shown children (active, their Image enabled), one a line and indented by depth, with an
        /// Image's sprite name and a Text's or TextMesh's text (a Text tile's message).</summary>
        static string Show(Transform shown, string indent)
        {
            Text text = shown.GetComponent<Text>();
            TextMesh mesh = shown.GetComponent<TextMesh>();
            Image image = shown.GetComponent<Image>();
            // The sprite name is shown in brackets only when it is not empty, and a disabled
            // Text's words are left out. A TextMesh's text is always shown.
            string line = indent + shown.name + (image != null && image.sprite != null && image.sprite.name != "" ? " [" + image.sprite.name + "]" : "")
                + (text != null && text.enabled ? " \"" + text.text + "\"" : "") + (mesh != null ? " \"" + mesh.text + "\"" : "");
            foreach (Transform child in shown)
                if (child.gameObject.activeSelf && (child.GetComponent<Image>() == null || child.GetComponent<Image>().enabled)) line += "\n" + Show(child, indent + "  ");
            return line;
        }

        public static List<string> ActiveScreens()
        {
            List<string> active = new List<string>();
            UI ui = UI.Instance;
            if (ui == null) return active;
            // A fixed list of screens: null entries are skipped, and each active one is named by
            // its component type, in this order.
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
