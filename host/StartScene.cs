// The start scene, built in code as Unity would load it from the game's start scene file: every object
// is made inactive with its components and inspector fields, then the objects are woken in the order
// the game's code needs (FlipperManager's Awake loads the save profile before UI's screens read it).
// Prefab references are loaded from the Resources folder; it holds no game rule.
using Briteto;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Flipper.Host
{
    public static class StartScene
    {
        public const string CharacterPrefabPath = "Characters/Fox";
        public const string WorldCharacterPrefabPath = "Characters/WorldCharacter_";

        /// <summary>Builds the start scene and wakes it; the first Engine.Frame() runs the Starts.</summary>
        public static void Build()
        {
            GameObject camera = MainCamera(out GameObject background);
            // The UI camera looks at the overlay canvas, whose world space is screen pixels: a tap's ray
            // through it meets the overlay's parts under the finger (the party pack's box).
            GameObject uiCamera = Make("UICamera");
            Camera uiCameraView = uiCamera.AddComponent<Camera>();
            uiCameraView.orthographic = true;
            uiCameraView.orthographicSize = Screen.height * 0.5f;
            uiCamera.transform.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, -1000f);
            GameObject uiModelCamera = Make("UIModelCamera");
            uiModelCamera.AddComponent<Camera>().transform.position = new Vector3(0f, -1000f, -10f);
            GameObject manager = Manager(uiCamera.GetComponent<Camera>(), uiModelCamera.GetComponent<Camera>());
            GameObject overlay = Canvas("CanvasOverlay");
            // The overlay draws, and takes taps, above the UI canvas (the coin display, purchase screen and party pack sit on it).
            overlay.GetComponent<Canvas>().sortingOrder = 1;
            GameObject ui = UserInterface(overlay);
            GameObject eventSystem = Make("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<StandaloneInputModule>();
            GameObject videoPlayer = Make("MobileVideoPlayer");
            videoPlayer.AddComponent<MobileVideoPlayer>();

            foreach (GameObject go in new[] { camera, uiCamera, uiModelCamera, background, manager, overlay, ui, eventSystem, videoPlayer })
                go.SetActive(true);
        }

        /// <summary>A scene object, inactive until the scene wakes.</summary>
        static GameObject Make(string name, Transform parent = null)
        {
            GameObject go = new GameObject(name);
            if (parent == null) go.SetActive(false);
            else go.transform.SetParent(parent, false);
            return go;
        }

        static GameObject MainCamera(out GameObject background)
        {
            GameObject go = Make("Main Camera");
            go.tag = "MainCamera";
            go.transform.position = new Vector3(0f, 0f, -672f);
            go.AddComponent<Camera>().fieldOfView = 1f;
            // The attract video (StreamingAssets) plays after a minute without a touch; its script sits on the main camera.
            go.AddComponent<MobilePlayVideoOnInactivity>().InactivityVideoName = new[] { "Attract.mp4" };

            // The camera's Background is the sky: FlipperBackgroundManager's own renderer carries the sky
            // material and one WorldBackgroundData per world sits under it in LevelTheme order (the game
            // waits for the manager's object to be active again after the party room hides Background).
            background = Make("Background");
            background.AddComponent<MeshRenderer>();
            FlipperBackgroundManager backgrounds = background.AddComponent<FlipperBackgroundManager>();
            backgrounds.Sky = background;
            GameObject glow = Make("World02_FoxGlow", background.transform);
            glow.AddComponent<SmoothSimpleFollow>();
            glow.SetActive(false);
            backgrounds.World02_FoxGlow = glow;
            Color[] skies =
            {
                new Color(0.55f, 0.85f, 1f), new Color(0.35f, 0.75f, 0.95f), new Color(0.1f, 0.1f, 0.3f), new Color(1f, 0.7f, 0.45f),
            };
            for (int world = 0; world < (int)FlipperLevelManager.LevelTheme.Count; world++)
            {
                WorldBackgroundData data = Make(((FlipperLevelManager.LevelTheme)world).ToString(), background.transform).AddComponent<WorldBackgroundData>();
                data.skyTopColor = skies[world];
                data.skyBottomColor = Color.white;
                // Each world's parallax layers (the nearer one with drifting clouds) and sun halves start hidden;
                // a theme change fades them in.
                data.ParalaxGroup = Make("ParalaxGroup", data.transform);
                data.ParalaxGroup2 = Make("ParalaxGroup2", data.transform);
                Make("Clouds", data.ParalaxGroup2.transform).AddComponent<Clouds>();
                data.Sun = Make("Sun", data.transform);
                data.SunBottom = Make("SunBottom", data.transform);
                data.SunRotationSpeed = 5f;
                foreach (GameObject part in new[] { data.ParalaxGroup, data.ParalaxGroup2, data.Sun, data.SunBottom })
                {
                    part.AddComponent<MeshRenderer>();
                    part.SetActive(false);
                }
            }

            SmoothCameraFollow follow = go.AddComponent<SmoothCameraFollow>();
            follow.Background = background;
            follow.BackgroundScale = Vector3.one;
            follow.BackgroundLocation = new Vector3(0f, 0f, 655f);
            follow.targetZoom = -672f;
            follow.cutsceneCameraLocatorPrefab = Resources.Load<GameObject>("Cutscenes/CutsceneCameraLocator");
            return go;
        }

        static GameObject Manager(Camera uiCamera, Camera uiModelCamera)
        {
            GameObject go = Make("FlipperManager");
            FlipperManager manager = go.AddComponent<FlipperManager>();
            manager.CharacterPrefab = Resources.Load<GameObject>(CharacterPrefabPath);
            manager.UiCamera = uiCamera;
            manager.uiModelCamera = uiModelCamera;

            GameObject marker = Make("MoveMarker", go.transform);
            marker.AddComponent<Animator>();
            marker.SetActive(false);
            manager.MoveMarker = marker;

            manager.cannonParticles = new ParticleSystem[2];
            for (int i = 0; i < manager.cannonParticles.Length; i++)
                manager.cannonParticles[i] = Make("CannonParticles" + i, go.transform).AddComponent<ParticleSystem>();

            // The menu cameras look at the menu levels (Levels/Level_Select, Levels/World_Select) from
            // above their floor; world select moves its locator along x to the chosen world.
            manager.levelSelectCameraLocator = Make("LevelSelectCameraLocator", go.transform).transform;
            manager.levelSelectCameraLocator.localPosition = new Vector3(10f, 6f, 0f);
            manager.worldSelectCameraLocator = Make("WorldSelectCameraLocator", go.transform).transform;
            manager.worldSelectCameraLocator.localPosition = new Vector3(10f, 6f, 0f);

            // The tutorial world has no guest character.
            manager.worldCharacterPrefabs = new GameObject[(int)FlipperLevelManager.LevelTheme.Count];
            for (int world = 1; world < manager.worldCharacterPrefabs.Length; world++)
                manager.worldCharacterPrefabs[world] = Resources.Load<GameObject>(WorldCharacterPrefabPath + world.ToString("00"));
            return go;
        }

        static GameObject Canvas(string name)
        {
            GameObject go = Make(name);
            go.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            CanvasScaler scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1334f, 750f);
            scaler.matchWidthOrHeight = 0.5f;
            return go;
        }

        static GameObject UserInterface(GameObject overlay)
        {
            GameObject go = Canvas("UI");
            GameObject menu = Make("Menu", go.transform);
            GameObject wipe = Make("FoxWipe", go.transform);
            wipe.AddComponent<Image>();
            wipe.SetActive(false);

            UI ui = go.AddComponent<UI>();
            ui.Menu = menu;
            ui.canvasOverlay = overlay.transform;
            ui.FoxWipe = wipe;
            return go;
        }
    }
}
