/*
 * Runs the game as a single persistent manager. On Awake it builds the shared managers and the
 * player character. On Start it opens world select or level select for a saved theme. Each
 * UpdateScript pass sends pointer input to one of three actions: drag a tile (FlipTile), tap to
 * send the character somewhere, or pan and zoom the camera. These share the per-press fields
 * DragTile, tileMoving, cameraCanPan, cameraIsPanning and mouseDownScreenPosition, which MouseDown
 * resets. Loading is a coroutine: fade out, replace the FlipperLevelManager, wait for IsReady,
 * then StateChange into the target state, which sets up UI and camera. Completion runs through
 * LevelCompleted, FinishLevel, LoadNextLevel and WorldComplete.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Briteto
{
    public class FlipperManager : TorusBehaviour
    {
        public const bool DISABLE_ADS = false;
        public const bool DISABLE_CUTSCENES = false;
        public const bool DISABLE_COSTS = false;
        public const bool ACCESS_ALL_LEVELS = false;

        /// <summary>
        /// CalculateNumberOfLevels returns TUTORIAL_WORLD_LEVEL_COUNT for World_00 and this count
        /// for every other theme, so World_00 ends after level 10 and the others after level 60.
        /// </summary>
        public const int WORLD_LEVEL_COUNT = 60;
        public const int TUTORIAL_WORLD_LEVEL_COUNT = 10;

        public const bool DEMO_MODE = false;

        public const int SCREEN_TIMEOUT_DEFAULT_DURATION = 120; // 2 minutes.

        /// <summary>
        /// Measured in viewport units scaled by aspect, as returned by GetDistanceInViewportSpace,
        /// so 0.1 is a tenth of the screen height. Before any flip, a drag past 0.1 flips the tile.
        /// A release flips past 0.1 * 0.5 = 0.05, or past 0.1 * 1.5 = 0.15 once the tile has moved.
        /// A tap on empty ground must stay within 0.1 * 0.4 = 0.04.
        /// </summary>
        public const float TILE_FLIP_DISTANCE = 0.1f;
        public const float TILE_DRAG_THRESHOLD_MULTIPLIER = 1.5f;
        public const float TILE_SWIPE_THRESHOLD_MULTIPLIER = 0.5f;

        public const int BADGE_COMPLETION_COIN_BONUS = 100;

        /// <summary>
        /// Prefix for every level resource path. A gameplay level becomes "Levels/" + theme + "/" +
        /// the name from FlipperLevelManager.GetLevelName.
        /// </summary>
        public const string LEVELS_RESOURCES_BASE_PATH = "Levels/";
        public const string LEVEL_NAME_LEVEL_SELECT = "Level_Select";
        public const string LEVEL_NAME_WORLD_SELECT = "World_Select";
        public const string LEVEL_NAME_CREDITS = "Credits_Level";

        /// <summary>
        /// World select loads its base file for World_00 and then adds one more copy per theme,
        /// each shifted by a further 11 units along x: World_01 at 11, World_02 at 22, and so on.
        /// </summary>
        public static Vector2 WORLD_SELECT_ADDITIVE_LEVEL_OFFSET = Vector2.right * 11f;
        public static int CloneStringLength = 7;

        public static FlipperManager Instance { get; set; }
        public int LevelCount { get; set; }
        public GameState State { get; set; }
        public GameObject CharacterPrefab;
        public Pet playerPet;
        public GameObject MoveMarker;
        public MovementTile DragTile;
        public Camera UiCamera;
        public Camera uiModelCamera;
        /// <summary>
        /// The getter is private, so outside code can only switch the marker on or off. The flag
        /// gates PlaceMarkerAtVisibleTileLocation; PlaceMarkerAtLocation does not check it.
        /// </summary>
        public bool DestinationMarkerEnabled
        {
            private get { return destinationMarkerEnabled; }
            set { destinationMarkerEnabled = value; }
        }
        public PartyRoom PartyRoom;
        public SmoothCameraFollow smoothCamera;
        public ParticleSystem[] cannonParticles;
        public bool LoadingLevel { get; set; }
        public int LevelNumber { get; set; }
        /// <summary>
        /// Stays true until the first SetUpLevelSelect or SetUpWorldSelect runs. While it is true,
        /// entering a select state plays a zoom onto the character and delays the menu setup by 2
        /// seconds.
        /// </summary>
        [HideInInspector]
        public bool appStarting = true;

        /// <summary>
        /// A count rather than a flag: GameUpdate ignores all input while the value is above zero,
        /// so each lock must be paired with its own release.
        /// </summary>
        public int PlayerControlLock
        {
            get { return playerControlLocks; }
            set { playerControlLocks = value; }
        }

        // The current level considered active by the game.
        public FlipperLevelManager CurrentLevel { get; set; }
        /// <summary>
        /// Saved under the PlayerPrefs key "currentTheme". It picks the level count, the level
        /// resource folder, the save slot, the music and the background.
        /// </summary>
        public FlipperLevelManager.LevelTheme CurrentLevelTheme { get; set; }
        public Character PlayerCharacter { get; private set; }
        /// <summary>
        /// Both are updated in the loading coroutine only after the fade to black. The credits
        /// branch of FinishLevel reads PreviousLevelName to decide which select screen to return
        /// to.
        /// </summary>
        public string PreviousLevelName { get; private set; }
        public string CurrentLevelName { get; private set; }

        public Transform levelSelectCameraLocator;
        public Transform worldSelectCameraLocator;
        public GameObject[] worldCharacterPrefabs;

        /// <summary>
        /// Set when the press lands on the player character. MouseUp treats a release within 1
        /// second of dragStartTime as a poke.
        /// </summary>
        private bool isDraggingCharacter;
        private float dragStartTime;

        private int playerControlLocks;
        /// <summary>
        /// Set by the first FlipTile call of a press, even when the tile could not move. From then
        /// on it raises the release threshold and blocks tap-to-move until the next MouseDown.
        /// </summary>
        private bool tileMoving;
        /// <summary>
        /// Latches true once a pan gesture moves more than 20 pixels from its anchor, and stays
        /// true until the next MouseDown. While it is true, the pan dead zone is skipped and
        /// MouseUp will not set a destination.
        /// </summary>
        private bool cameraIsPanning;
        /// <summary>
        /// Origin for drag distance and direction. After each successful flip it is moved to the
        /// tile's new screen position, so the next flip is measured from the tile.
        /// </summary>
        private Vector3 mouseDownScreenPosition = Vector3.zero;

        /// <summary>
        /// Seconds between the crossfades in PlayLevelMusic: the second track starts at 120 s and
        /// the third at 240 s.
        /// </summary>
        public float timeBeforeNextTrackPlays = 120f;

        /// <summary>
        /// Holds the pinch distance from the previous frame, so each frame's zoom is relative to
        /// the last frame. This makes the zoom incremental rather than measured from the start of
        /// the gesture.
        /// </summary>
        private float multiTouchPrevDist;
        /// <summary>
        /// Touch count from the last MultiTouchHandler call. A drop from two fingers to one
        /// re-anchors the pan on the remaining finger.
        /// </summary>
        private int multiTouchPrevCount;

        private Coroutine LevelMusicCoroutine;
        private GameObject activeTutorialObject;

        private Animator moveMarkerAnimator;
        private UI ui;

        public bool playerHasZoomed;
        /// <summary>
        /// Set false while a tile is held, which keeps the camera from panning under a tile drag.
        /// MouseDown, a multi-finger touch and MouseUp's tile path set it back to true.
        /// </summary>
        private bool cameraCanPan = true;

        private bool destinationMarkerEnabled = true;

        /// <summary>
        /// Set by LoadCreditsLevel and overwritten by every loading coroutine. It makes FinishLevel
        /// and ReStartLevel loop through the credits instead of saving level data.
        /// </summary>
        private bool isInCredits;

        // Intro variables
        private bool skipIntroZoom = false;
        private Coroutine ZoomResetIntroCoroutine = null;

        /// <summary>
        /// Screen-space anchor of the current pan gesture, with z fixed at 1, together with the
        /// camera offset when the gesture was anchored. The pan target is always computed from
        /// these two fields rather than added up frame by frame.
        /// </summary>
        private Vector3 multiTouchOrigin = Vector3.zero;
        private Vector3 multiTouchOriginCameraOffset = Vector3.zero;

        protected override void Awake()
        {
            // Instance is assigned first so that managers created below can reach
            // FlipperManager.Instance during their own setup.
            Instance = this;
            DontDestroyOnLoad(this);

            // Just detect the quality... DONT set quality to be good, because its handles in AutoGraphicsDetectManager
            AutoGraphicsDetectManager.AutoDetectGraphicsQuality(0, 1000, true);

            GameObject managersParent = new GameObject("Managers");
            // The managers are parented under this object so they share its DontDestroyOnLoad
            // lifetime across scene loads.
            managersParent.transform.parent = this.transform;

            // Managers
            GameObject instantiatedTorusBehaviourManager = Instantiate(Resources.Load<GameObject>("LibContent/Managers/TorusBehaviourManager"));
            GameObject instantiatedTransitionManager = Instantiate(Resources.Load<GameObject>("LibContent/Managers/TransitionManager"));
            GameObject instantiatedAudioManager = Instantiate(Resources.Load<GameObject>("LibContent/Managers/AudioManager"));
            GameObject instantLocalisationManager = Instantiate(Resources.Load<GameObject>("LibContent/Managers/LocalisationManager"));
            GameObject instantiatedIAPManager = Instantiate(Resources.Load<GameObject>("LibContent/Managers/IAPManager"));

            instantiatedTorusBehaviourManager.transform.parent = managersParent.transform;
            instantiatedTransitionManager.transform.parent = managersParent.transform;
            instantiatedAudioManager.transform.parent = managersParent.transform;
            instantLocalisationManager.transform.parent = managersParent.transform;
            instantiatedIAPManager.transform.parent = managersParent.transform;

            // The audio and localisation managers are used only after their prefabs have been
            // instantiated just above; this order must hold.
            AudioManager.Instance.Initialise(32);
            AudioManager.Instance.LoadAudioMixer("Master");
            AudioManager.Instance.AddAudioClipGroup("Global");
            AudioManager.Instance.AddAudioClipGroup("Music");

            LocalisationManager.Initialise();

            // Flipper Managers.
            GameObject instantiatedSaveGameManager = Instantiate(Resources.Load<GameObject>("Managers/SaveGameManager"));
            GameObject instantiatedFlipperIAPManager = Instantiate(Resources.Load<GameObject>("Managers/FlipperIAPManager"));
            GameObject instantiatedFlipperAudioManager = Instantiate(Resources.Load<GameObject>("Managers/FlipperAudioManager"));

            instantiatedSaveGameManager.transform.parent = managersParent.transform;
            instantiatedFlipperAudioManager.transform.parent = managersParent.transform;
            instantiatedFlipperIAPManager.transform.parent = managersParent.transform;     
                       
            SaveGameManager.Initialise();
            // Selects profile 0 so that SaveGameManager.Active is available for everything that
            // follows, including theme checks and level saves.
            SaveGameManager.SetActiveProfile(0);

            // Player Character.
            GameObject playerCharacter = Instantiate(CharacterPrefab);            
            PlayerCharacter = playerCharacter.GetComponent<Character>();

            // Attaching the listener to the character makes sound heard from the player's position
            // rather than the camera's.
            playerCharacter.AddComponent<AudioListener>();

            AutoGraphicsDetectManager.SetSleepTimeOut(SCREEN_TIMEOUT_DEFAULT_DURATION, false);
        }

        private void Start()
        {
            smoothCamera = Camera.main.GetComponent<SmoothCameraFollow>();

            ui = UI.Instance;

            // it is the first time we are going to set the theme
            // this will be overwritten by anything load later so its a safe place to do it
            bool hasThemeKey = PlayerPrefs.HasKey("currentTheme");
            CurrentLevelTheme = (FlipperLevelManager.LevelTheme)PlayerPrefs.GetInt("currentTheme", (int)FlipperLevelManager.LevelTheme.World_00);
            PlayerPrefs.SetInt("currentTheme", (int)CurrentLevelTheme);

            // Computed once here. LoadPlatformerLevel(int) checks requested level numbers against
            // this count.
            LevelCount = CalculateNumberOfLevels(CurrentLevelTheme);

            if (hasThemeKey)
            {
                LoadLevelSelect();
            }
            else
            {
                LoadWorldSelect();
            }

            TorusBehaviourManager.AddUpdate(this);

            // The animator is cached here, and SetMoveMarkerAnimationTrigger relies on it. No
            // trigger should be sent before Start has run.
            moveMarkerAnimator = MoveMarker.GetComponent<Animator>();

            if(FlipperBackgroundManager.Instance == null)
            {
                Debug.LogError("Did you turn off the background?!");
            }

            FlipperBackgroundManager.Instance.ChangeToTheme((int)CurrentLevelTheme);

            // The key is written just below, so the messages are fetched only from the second
            // launch on.
            if (PlayerPrefs.HasKey("FirstTimeLoad"))
            {
                UI.Instance.ScreenMessages.GetMessages();
            }

            PlayerPrefs.SetInt("FirstTimeLoad", 1);
            PlayerPrefs.Save();
        }

        public override void UpdateScript()
        {
            // Input is handled only in GAME, LEVELSELECT and WORLDSELECT, and only when no pointer
            // is over UI. StateUpdate runs every pass regardless.
            if (State == GameState.GAME || State == GameState.LEVELSELECT || State == GameState.WORLDSELECT)
            {
                if(!IsTouchOverUI())
                {
                    GameUpdate();
                }
            }

            StateUpdate();
        }

        /// <summary>
        /// Returns true if a pointer is over a UI element. With a TouchInputModule, each live touch
        /// is checked by its fingerId and any one over UI counts; ended or cancelled touches are
        /// skipped, and with no touches the result is false. Any other input module uses the
        /// default pointer check.
        /// </summary>
        private bool IsTouchOverUI()
        {
            bool touchingOverUI = false;
            if(EventSystem.current.currentInputModule is TouchInputModule)
            {
                for(int i = 0; i < Input.touchCount; i++)
                {
                    var activeTouch = Input.touches[i];
                    if(activeTouch.phase != TouchPhase.Ended && activeTouch.phase != TouchPhase.Canceled)
                    {
                        if (EventSystem.current.IsPointerOverGameObject(Input.touches[i].fingerId))
                        {
                            touchingOverUI = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                touchingOverUI = EventSystem.current.IsPointerOverGameObject();
            }

            return touchingOverUI;
        }

        private void StateUpdate()
        {
            switch (State)
            {
                // Only the GAME state has per-frame work, the background parallax; the other
                // states do nothing here.
                case GameState.GAME:
                    // The update is called in scene space so moving the background with the camera like this is safe.
                    FlipperBackgroundManager.Instance.ParalaxUpdate();
                    break;
                case GameState.LEVELSELECT:
                    break;
                case GameState.WORLDSELECT:
                    break;
                case GameState.LOADING:
                    break;
            }
        }

        /// <summary>
        /// Runs exit actions for the old state, then assigns the new state, then runs entry actions
        /// for it. A request for the current state returns at once, so setup never runs twice.
        /// </summary>
        public void StateChange(GameState state)
        {
            if (this.State == state)
            {
                return;
            }

            switch (this.State)
            {
                case GameState.GAME:
                    {
                        // Leaving gameplay cancels a pending intro zoom reset, so it cannot fire
                        // on a menu or during loading.
                        if(ZoomResetIntroCoroutine != null)
                        {
                            StopCoroutine(ZoomResetIntroCoroutine);
                            ZoomResetIntroCoroutine = null;
                        }
                        break;
                    }
                case GameState.LEVELSELECT:
                    break;
                case GameState.WORLDSELECT:
                    break;
                case GameState.LOADING:
                    break;
            }


            this.State = state;

            // Loading can call StateChange before Start has cached the UI, so the cache is filled
            // here on demand.
            if(ui == null)
            {
                ui = UI.Instance;
            }
            
            switch (state)
            {
                case GameState.GAME:
                    {
                        PlayerCharacter.SetToSpawnPos();

                        ui.ScreenHUD.gameObject.SetActive(true);

                        ui.ScreenMenu.SetQuitAndRestartEnabled(true);

                        // The zoom is reset and the camera snapped to its target before zooming in
                        // on the character, so the intro zoom starts from a known framing.
                        // ZoomResetAfterIntro later restores the normal zoom.
                        ui.ZoomReset();
                        smoothCamera.InstantlyMoveCameraToTarget();
                        ui.ZoomInToCharacter();
                        
                        ZoomResetIntroCoroutine = StartCoroutine(ZoomResetAfterIntro());

                        StartCoroutine(ui.FadeInAndOut(false));
                        break;
                    }

                case GameState.LEVELSELECT:


                    PlayerCharacter.SetToSpawnPos();

                    //Playing intro camera
                    if ( !SaveGameManager.Active.GetWorldIntroPlayed(CurrentLevelTheme) && worldCharacterPrefabs[(int)CurrentLevelTheme] != null)
                    {
                        SetUpLevelSelect(true, false);
                        ui.ScreenLevelSelect.PlayIntroCutscene();
                    }
                    else
                    {
                        StartCoroutine(ui.FadeInAndOut(false));
                        
                        if (appStarting)
                        {
                            ui.ZoomMenuSelect(true);
                            ui.ZoomInToCharacter(Vector3.zero, 0f, true, true);
                            smoothCamera.InstantlyMoveCameraToTarget();
                            // Invoke can only call a method with no parameters, so this calls the
                            // no-argument overload, which runs SetUpLevelSelect(false, true) after
                            // the 2-second zoom-in.
                            Invoke("SetUpLevelSelect", 2);
                        }
                        else
                        {
                            SetUpLevelSelect(true, true);
                            ui.ScreenLevelSelect.ShowLevelSelect();
                        }
                    }
                    break;
                case GameState.WORLDSELECT:

                    StartCoroutine(ui.FadeInAndOut(false));
                    
                    PlayerCharacter.SetToSpawnPos();
                    
                    if (appStarting)
                    {
                        ui.ZoomMenuSelect(true);
                        ui.ZoomInToCharacter(Vector3.zero, 0f, true, true);
                        smoothCamera.InstantlyMoveCameraToTarget();
                        // As with level select, the menu setup waits 2 seconds for the start-up
                        // zoom. The UI is told the character is already positioned on this path,
                        // and not positioned on the immediate path below.
                        Invoke("SetUpWorldSelect", 2);
                        UI.Instance.ScreenWorldSelect.WorldSelectCharacterPositioned = true;
                    }
                    else
                    {
                        UI.Instance.ScreenWorldSelect.WorldSelectCharacterPositioned = false;
                        SetUpWorldSelect(true);
                    }

                    break;
                case GameState.LOADING:
                    break;
            }
        }
        
        private void SetUpLevelSelect()
        {
            SetUpLevelSelect(false, true);
        }

        /// <summary>
        /// zoomInstantly drives both the UI zoom and the camera move to levelSelectCameraLocator.
        /// display decides whether the level list is shown now; the cutscene path passes false and
        /// shows the list later.
        /// </summary>
        private void SetUpLevelSelect(bool zoomInstantly, bool display)
        {
            ui.ZoomMenuSelect(zoomInstantly);

            ui.ScreenMenu.gameObject.SetActive(true);
            ui.EnableLevelSelect();

            if(display)
                ui.ScreenLevelSelect.ShowLevelSelect();

            ui.ScreenMenu.SetQuitAndRestartEnabled(false);
            
            smoothCamera.UpdateTarget(levelSelectCameraLocator, zoomInstantly);

            appStarting = false;
        }

        private void SetUpWorldSelect()
        {
            SetUpWorldSelect(false);
        }

        private void SetUpWorldSelect(bool zoomInstantly)
        {
            ui.EnableWorldSelect();

            ui.ScreenMenu.SetQuitAndRestartEnabled(false);

            ui.ZoomMenuSelect(zoomInstantly);

            ui.ScreenMenu.gameObject.SetActive(true);

            smoothCamera.UpdateTarget(worldSelectCameraLocator, zoomInstantly);

            appStarting = false;
        }

        /// <summary>
        /// Called when the intro zoom ends. It restores the default zoom only if the player has not
        /// zoomed by hand, and always re-enables character customisation.
        /// </summary>
        private void ZoomReset()
        {
            if (playerHasZoomed == false)
            {
                ui.ZoomReset(false);
            }

            if (ui)
            {
                ui.ScreenMenu.SetCharacterCustomisationEnabled(true);
            }
        }

        /// <summary>
        /// Checks run in order. Locks or a dead character block everything. A finished level only
        /// lets a click skip animations. Two or more touches drop any held tile. Then exactly one
        /// of press, hold or release is handled this frame, and a release returns before camera
        /// handling.
        /// </summary>
        private void GameUpdate()
        {
            //If the game is locked input doesn't function
            if (playerControlLocks > 0 || (PlayerCharacter != null && PlayerCharacter.State == Character.CharacterState.DEAD))
            {
                return;
            }

            // If the level is finished, the player can click to continue
            if (CurrentLevel != null && CurrentLevel.IsLevelFinished)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    PlayerCharacter.ToggleBoolAnimation("skipAnims");
                }

                // Dropping the held tile here means a tile grabbed before the level finished
                // cannot be flipped afterwards.
                if(DragTile != null)
                {
                    DragTile = null;
                }

                return;
            }

            //if there are multiple touches reset the tile
            if (Input.touchCount > 1)
            {
                DragTile = null;
                cameraCanPan = true;
            }

            //Game Logic
            if (Input.GetMouseButtonDown(0) && Input.touchCount < 2)
            {
                MouseDown();
            }
            else if (Input.GetMouseButton(0))
            {
                MouseDrag();
            }
            else if (Input.GetMouseButtonUp(0))
            {
                MouseUp();
                return;
            }

            //if the tile is not being dragged and the player is not moving and the player is not dragging a character
            //multitouch, zoom and pan controls
            if (State != GameState.LEVELSELECT && PlayerCharacter.IntroAnimationComplete && PlayerCharacter.State != Character.CharacterState.EXIT && State != GameState.WORLDSELECT && DragTile == null && cameraCanPan)
            {
                if (Input.touchCount > 0)
                {
                    MultiTouchHandler();
                }
                // A mouse or its scroll wheel without touches (no touch zero to read) takes the mouse controls.
                else if (Input.GetMouseButton(0) || Input.GetAxis("Mouse ScrollWheel") != 0)
                {
                    MultiTouchHandlerPC();
                }
            }
        }

        /// <summary>
        /// Starts a new press: per-press state is cleared, the press time is recorded, and the
        /// intro zoom is marked skippable. If there is no level array, it returns before recording
        /// the press position or looking for a tile.
        /// </summary>
        private void MouseDown()
        {
            smoothCamera.ResetFollowPlayer();

            // Reset the tile moving state to indicate that we haven't tried to move it yet.
            tileMoving = false;
            cameraCanPan = true;
            cameraIsPanning = false;
            isDraggingCharacter = false;

            dragStartTime = Time.time;

            skipIntroZoom = true;
            PlayerCharacter.animator.SetBool("skipAnims",true);

            ui.ScreenMenu.HideMenu();

            if (CurrentLevel.LevelArray == null)
            {
                return;
            }

            mouseDownScreenPosition = Input.mousePosition;
            DragTile = null;

            // Was there an object where we clicked?
            GameObject objectUnderClick = HelperFunctions.ObjectUnderClick();

            if (objectUnderClick != null)
            {
                // Did we click it and is there a moveable tile component underneath it.
                var movementTile = objectUnderClick.GetComponent<MovementTile>();

                if (movementTile != null)
                {
                    DragTile = movementTile;
                    cameraCanPan = false;
                }
                // Just check if we have clicked the player.
                else
                {
                    Character characterComponent = objectUnderClick.GetComponent<Character>();
                    if (characterComponent != null && characterComponent == PlayerCharacter)
                    {
                        isDraggingCharacter = true;
                    }
                }
            }
        }

        /// <summary>
        /// Before the first flip, the tile flips once the pointer has moved more than
        /// TILE_FLIP_DISTANCE from the press. After that, it flips again whenever the pointer's
        /// level-array cell differs from the tile's, so a held tile keeps stepping toward the
        /// pointer one cell at a time.
        /// </summary>
        private void MouseDrag()
        {
            //if there is no tile to drag, do nothing
            if (DragTile != null)
            {
                if (!tileMoving)
                {
                    Vector3 currentTouchPosition = Input.mousePosition;

                    // Calculate the distance in viewport space, so we account for screen resolution.
                    float distanceDraggedInFinishDirection = GetDistanceInViewportSpace(mouseDownScreenPosition, currentTouchPosition);

                    // If we are currently over the drag threshold, attempt to move the tile.
                    float dragThreshold = tileMoving ? TILE_FLIP_DISTANCE * TILE_DRAG_THRESHOLD_MULTIPLIER : TILE_FLIP_DISTANCE;
                    if (distanceDraggedInFinishDirection > dragThreshold && tileMoving == false)
                    {
                        FlipTile();
                    }
                }
                else
                {
                    Vector3 mouseWorldPosition = HelperFunctions.GetMouseWorldPositionAtZ(Camera.main, 0.0f);
                    Vector2 levelArrayMousePosition = CurrentLevel.WorldPosToLevelArrayPos(mouseWorldPosition);

                    if (levelArrayMousePosition != DragTile.TilePosition)
                    {
                        FlipTile();
                    }
                }
            }
        }

        /// <summary>
        /// Handles three cases on release. A character held under 1 second gets a poke. A press on
        /// empty ground becomes a tap-to-move only if it was short and still. A held tile either
        /// flips or, if barely moved, acts as a tap on that spot.
        /// </summary>
        private void MouseUp()
        {
            // If we have pressed and held on a character relatively quickly then declare the character being dragging finished.
            if (isDraggingCharacter && Time.time - dragStartTime < 1.0f)
            {
                PlayerCharacter.PlayPokeAnimation();
                isDraggingCharacter = false;
                return;
            }
            // Since there is no movable tile, just set the players destination.
            else if (DragTile == null && PlayerCharacter != null)
            {
                // Only do this if it is a small drag.
                float distanceDragged = GetDistanceInViewportSpace(mouseDownScreenPosition, Input.mousePosition);

                // Example: a press on the ground released after 0.5 s, having moved 0.03, passes
                // every check and sets the destination. The same press moving 0.05, or released
                // after 0.8 s, does nothing. A longer hold on the character skips the distance
                // check but still has to pass the timing check.
                if (distanceDragged > TILE_FLIP_DISTANCE * 0.4f && isDraggingCharacter == false)
                {
                    return;
                }

                if (Time.time - dragStartTime > 0.75f)
                {
                    return;
                }
                if (tileMoving)
                {
                    return;
                }
                if (cameraIsPanning)
                {
                    return;
                }

                SetCharacterDestinationFromInput();
                isDraggingCharacter = false;
                return;
            }
            // Otherwise try to move the tile if it was grabbed.
            else if (DragTile != null)
            {
                // With no flip yet, a swipe of more than 0.05 flips the tile. After a flip the
                // origin has been moved to the tile, so the pointer must be more than 0.15 from it
                // to flip again.
                float moveTileDistance = tileMoving ? TILE_FLIP_DISTANCE * TILE_DRAG_THRESHOLD_MULTIPLIER : TILE_FLIP_DISTANCE * TILE_SWIPE_THRESHOLD_MULTIPLIER;

                // Calculate the distance in viewport space, so we account for screen resolution.
                float distanceDraggedInFinishDirection = GetDistanceInViewportSpace(mouseDownScreenPosition, Input.mousePosition);

                if (distanceDraggedInFinishDirection > moveTileDistance)
                {
                    FlipTile();
                }
                else if (PlayerCharacter != null && !tileMoving)
                {
                    if (Time.time - dragStartTime < 0.75f)
                    {
                        SetCharacterDestinationFromInput();
                    }
                }
                isDraggingCharacter = false;
                DragTile = null;
            }
            cameraCanPan = true;
        }

        /// <summary>
        /// Does nothing while the tile is still animating a previous move. The swipe direction
        /// comes from the press origin to the current pointer.
        /// </summary>
        private void FlipTile()
        {
            if (DragTile.IsMoving)
            {
                return;
            }

            // Attempt to move the tile.
            Vector3 dragDirection = CalculateDirection(Input.mousePosition, mouseDownScreenPosition);
            Coroutine movingCoroutine = DragTile.MoveTile(dragDirection);

            // If there is no coroutine the tile couldn't move, so release it.
            if (movingCoroutine == null)
            {
                DragTile = null;
            }
            else
            {
                // The origin is moved to the screen position of the tile's level-array cell, with
                // z at 0, so the next threshold is measured from where the tile sits.
                mouseDownScreenPosition = Camera.main.WorldToScreenPoint(CurrentLevel.LevelArrayToWorldPosition(DragTile.TilePosition));
                mouseDownScreenPosition.z = 0;
            }

            // Set even when the move failed. This blocks tap-to-move for the rest of this press.
            tileMoving = true;
        }

        // This function will return the distance between vectorAScreenSpace, and vectorBScreenSpace in viewport space.
        private float GetDistanceInViewportSpace(Vector3 vectorAScreenSpace, Vector3 vectorBScreenSpace)
        {
            Camera cam = Camera.main;

            Vector3 vectorAViewSpace = cam.ScreenToViewportPoint(vectorAScreenSpace);
            Vector3 vectorBViewSpace = cam.ScreenToViewportPoint(vectorBScreenSpace);
            Vector3 distance = vectorBViewSpace - vectorAViewSpace;
            // Viewport coordinates run from 0 to 1 on both axes, so x is scaled by the aspect
            // ratio to put both axes in units of screen height. On a 1920x1080 screen, a 108-pixel
            // vertical drag gives 0.1, and a 192-pixel horizontal drag gives 0.1 * 1.778 = 0.178.
            distance.x *= cam.aspect;
            return distance.magnitude;
        }

        // Calculate the direction in which the tile is being swiped.
        private Vector3 CalculateDirection(Vector3 finalLocation, Vector3 initialLocation)
        {
            Vector3 dir = finalLocation - initialLocation;

            // Vertical movement.
            if (Mathf.Abs(dir.y) > Mathf.Abs(dir.x))
            {
                if (initialLocation.y < finalLocation.y)
                {
                    return Vector3.up;
                }
                else
                {
                    return Vector3.down;
                }
            }
            // Horizontal movement.
            if (initialLocation.x < finalLocation.x)
            {
                return Vector3.right;
            }
            else
            {
                return Vector3.left;
            }
        }

        private void SetCharacterDestinationFromInput()
        {
            // The character cannot be moved in these states.
            switch(PlayerCharacter.State)
            {
                // INVALID is also the state set for the intro cutscene, so taps are ignored while
                // it plays.
                case Character.CharacterState.INVALID:
                case Character.CharacterState.FALL:
                case Character.CharacterState.RIDE:
                case Character.CharacterState.TELEPORT:
                {
                    return;
                }
            }

            // Get the mouse position in world position.
            Vector3 worldPos = HelperFunctions.GetMouseWorldPositionAtZ(Camera.main, 0.0f);

            // Set the player destination to the worldPos in level array position.
            PlayerCharacter.SetEndDestination(worldPos, true);
        }

        /// <summary>
        /// Place the movement marker on destination tile. Profided tile will
        /// be insuring that the HighestSinglePathTile is found so that the
        /// travel icon looks like it is on the top of the surface.
        /// </summary>
        /// <param name="destinationTile">The tile to be marking.</param>
        public void PlaceMarkerAtVisibleTileLocation(BaseTile destinationTile)
        {
            // When disabled, the marker is left untouched, so a previously placed marker stays
            // where it was.
            if (!destinationMarkerEnabled)
            {
                return;
            }

            BaseTile markerTile = CurrentLevel.GetHighestValidLevelTile(destinationTile, 3);
            Vector3 markerPosition = CurrentLevel.LevelTileToWorldTopPosition(markerTile);
            PlaceMarkerAtLocation(markerPosition);
        }

        public void PlaceMarkerAtLocation(Vector3 position)
        {
            // The depth is forced to -5 so the marker sits at a fixed z whatever position the
            // caller passes.
            position.z = -5f;

            MoveMarker.transform.position = position;

            // Setting z scale to -1 mirrors the marker when the target is to the right of the
            // player, so it faces the direction of travel.
            if(position.x > PlayerCharacter.transform.position.x)
            {
                MoveMarker.transform.localScale = new Vector3(1.0f, 1.0f, -1.0f);
            }
            else
            {
                MoveMarker.transform.localScale = Vector3.one;
            }

            // The object is activated before the trigger is sent, because
            // SetMoveMarkerAnimationTrigger skips markers that are not active in the hierarchy.
            MoveMarker.SetActive(true);
            SetMoveMarkerAnimationTrigger("restart");
        }

        public void PostFinishLevelAnimations(GameObject partyItemBox = null)
        {
            // In this case, we have got some post finished animations.
            if (partyItemBox != null)
            {
                // The box is parented to the character and its local transform reset before the
                // fixed offset is applied, so it launches from the same place relative to the
                // character every time. Without a box, nothing happens.
                partyItemBox.transform.parent = PlayerCharacter.transform;
                HelperFunctions.ResetLocalTransform(partyItemBox.transform);

                partyItemBox.transform.localPosition = new Vector3(-2.252f, 1.481f, -1.188f);

                Animator partyBoxAnimator = partyItemBox.GetComponent<Animator>();
                partyBoxAnimator.SetTrigger("Launched");
                partyItemBox.GetComponent<AnimEvent>().SetRendererVisible(true);
            }
        }

        public void FinishLevel(GameObject partyItemBox = null)
        {
            // The game is now loading. Nothing should continue to update after this point.
            StateChange(GameState.LOADING);

            ui.TurnOffAllMenus();

            bool hasRewardItem = partyItemBox != null;
            bool completed = true;
            bool hasCollectedAllCoins = false;
            bool completedUnderPar = false;

            // This level must have all coins collected.
            if((CurrentLevel.InitialCoins - CurrentLevel.CollectedCoins) <= 0)
            {
                hasCollectedAllCoins = true;
                FlipperAnalytics.LogEvent("CollectAllCoins:Success:" + CurrentLevelTheme.ToString() + ":" + FlipperAnalytics.ConvertToAnalyticsLevelName(LevelNumber), CurrentLevel.CollectedCoins);
            }
            else
            {
                FlipperAnalytics.LogEvent("CollectAllCoins:Failure:" + CurrentLevelTheme.ToString() + ":" + FlipperAnalytics.ConvertToAnalyticsLevelName(LevelNumber), CurrentLevel.CollectedCoins);
            }

            // This level must be completed under par in order to be valid.
            if ((CurrentLevel.CurrentFlips - CurrentLevel.ParFlips) <= 0)
            {
                completedUnderPar = true;
                FlipperAnalytics.LogEvent("CompletedUnderPar:Success:" + CurrentLevelTheme.ToString() + ":" + FlipperAnalytics.ConvertToAnalyticsLevelName(LevelNumber), CurrentLevel.CurrentFlips);
            }
            else
            {
                FlipperAnalytics.LogEvent("CompletedUnderPar:Failure:" + CurrentLevelTheme.ToString() + ":" + FlipperAnalytics.ConvertToAnalyticsLevelName(LevelNumber), CurrentLevel.CurrentFlips);
            }


            if (isInCredits == false)
            {
                // Retrieve past level data.
                LevelSaveData prevSaveData = SaveGameManager.Active.GetLevelData(CurrentLevelTheme, LevelNumber);

                // Save the new level data.
                LevelSaveData saveData = new LevelSaveData(LevelNumber, completed, completedUnderPar, hasCollectedAllCoins, CurrentLevel.CurrentFlips, CurrentLevel.CollectedCoins, 0);

                // Do the post game animations.
                StartCoroutine(ui.ScreenPostGame.PostGame(prevSaveData, saveData, partyItemBox));

                // Record the score and old high scores.
                SaveGameManager.Active.SaveLevelData(CurrentLevelTheme, LevelNumber, saveData, hasRewardItem);
                                
            }
            else
            {
                // In the credits nothing is saved. After 5 seconds the game returns to world
                // select if that is where the credits were entered from, and otherwise to level
                // select.
                float creditsCompleteDelay = 5.0f;
 
                // Loads the next world as the previous state must be the last unlocked level before the credits.
                 if (LEVEL_NAME_WORLD_SELECT == PreviousLevelName)
                     Invoke("LoadWorldSelect", creditsCompleteDelay);
                 else
                    Invoke("LoadLevelSelect", creditsCompleteDelay);
            }

            // A coin source event is logged only when some coins were collected.
            if (CurrentLevel.CollectedCoins > 0)
            {
                FlipperAnalytics.LogResourceEvent(FlipperAnalytics.ResourceFlowType.Source, CurrentLevel.CollectedCoins, FlipperAnalytics.ResourceItemType.LevelComplete, "LevelCoins", FlipperAnalytics.ResourceCurrency.Coins);
            }

            FlipperAnalytics.LogProgressEvent(FlipperAnalytics.ProgressionType.Complete, CurrentLevelTheme.ToString(), FlipperAnalytics.ConvertToAnalyticsLevelName(LevelNumber), null, Mathf.FloorToInt(CurrentLevel.TimeTaken));
        }

        /// <summary>
        /// Restarts the current level or the credits. The level music restarts only when a sound
        /// other than the default negative sting is passed, so an ordinary failure restart keeps
        /// the current music running.
        /// </summary>
        public void ReStartLevel(bool logAnalyticsFailure = true, string foxWipeSound = "MU_sting_negative")
        {
            if (logAnalyticsFailure)
            {
                FlipperAnalytics.LogProgressEvent(FlipperAnalytics.ProgressionType.Fail, CurrentLevelTheme.ToString(), FlipperAnalytics.ConvertToAnalyticsLevelName(LevelNumber), null, Mathf.FloorToInt(CurrentLevel.TimeTaken));
            }

            if(isInCredits)
            {
                LoadCreditsLevel();

                return;
            }

            LoadPlatformerLevel(LevelNumber, foxWipeSound != "MU_sting_negative", foxWipeSound);
        }

        /// <summary>
        /// Example: in World_00, finishing level 9 loads level 10, while finishing level 10 asks
        /// for 11, which exceeds 10 and completes the world.
        /// </summary>
        public void LoadNextLevel()
        {
            int coming = LevelNumber + 1;
            int numberOfLevels = CalculateNumberOfLevels(CurrentLevelTheme);
            if (coming > numberOfLevels)
            {
                //code to handle end of world
                WorldComplete();
            }
            else
            {
                LoadPlatformerLevel(LevelNumber + 1, true, "MU_sting_neutral");
            }
        }

        /// <summary>
        /// After the last theme, the credits load. Otherwise the next theme is made current and
        /// saved to PlayerPrefs, the background change is queued, and world select loads.
        /// </summary>
        private void WorldComplete()
        {
            int nextWorld = (int)CurrentLevelTheme + 1;

            if(nextWorld >= (int)FlipperLevelManager.LevelTheme.Count)
            {
                LoadCreditsLevel();
            }
            else
            {
                CurrentLevelTheme = (FlipperLevelManager.LevelTheme)nextWorld;

                //remember this theme for when we first load next time
                PlayerPrefs.SetInt("currentTheme", nextWorld);
                PlayerPrefs.Save();

                // The coroutine is started before LoadWorldSelect, so it first sees the old, ready
                // level and waits.
                StartCoroutine(ChangeThemeAfterLoadingComplete(nextWorld));
            
                LoadWorldSelect();
            }
        }

        private IEnumerator ChangeThemeAfterLoadingComplete(int worldIndex)
        {
            // Wait until the new level has started loading.
            while (CurrentLevel == null || (CurrentLevel != null && CurrentLevel.IsReady))
            {
                yield return null;
            }

            // The theme is applied only after the background object is active again.
            while(!FlipperBackgroundManager.Instance.gameObject.activeSelf)
            {
                yield return null;
            }

            FlipperBackgroundManager.Instance.ChangeToTheme(worldIndex);
        }

        public void LoadLevelSelect()
        {
            StartCoroutine(LoadPlatformerLevel(LEVEL_NAME_LEVEL_SELECT, GameState.LEVELSELECT, CurrentLevelTheme, true, "MU_sting_neutral"));
            // -1 marks a non-gameplay level. This is assigned after StartCoroutine has run the
            // loading coroutine up to its first yield.
            LevelNumber = -1;
        }

        public void LoadWorldSelect()
        {
            // World select always loads its base file with the World_00 theme; the loading
            // coroutine then adds one copy for each later theme.
            StartCoroutine(LoadPlatformerLevel(LEVEL_NAME_WORLD_SELECT, GameState.WORLDSELECT, FlipperLevelManager.LevelTheme.World_00, true, "MU_sting_neutral"));
            LevelNumber = -1;
        }

        public void LoadCreditsLevel(string foxWipeSound = "MU_sting_neutral")
        {
            isInCredits = true;

            StartCoroutine(LoadPlatformerLevel(LEVEL_NAME_CREDITS, GameState.GAME, CurrentLevelTheme, true, foxWipeSound, isInCredits));

            LevelNumber = -1;
        }

        public void LoadPlatformerLevel(int index, bool startMusic, string foxWipeSound = "MU_sting_neutral")
        {
            //if levelnumber is out of range go back to levelselect
            if (index < 0 || index > LevelCount)
            {
                LoadLevelSelect();
                return;
            }

            string levelName = CurrentLevelTheme + "/" + FlipperLevelManager.GetLevelName(CurrentLevelTheme, index);

            LevelNumber = index;

            ui.ScreenMenu.HideMenu();

            StartCoroutine(LoadPlatformerLevel(levelName, GameState.GAME, CurrentLevelTheme, startMusic, foxWipeSound));

            // The level-select page holding this level is saved per theme, under the key
            // "<theme>_currentLevelPage".
            int pageIndex = ScreenLevelSelect.GetPageNumberFromLevelNumber(LevelNumber);
            PlayerPrefs.SetInt(CurrentLevelTheme.ToString() + "_currentLevelPage", pageIndex);
            PlayerPrefs.Save();

            FlipperAnalytics.LogProgressEvent(FlipperAnalytics.ProgressionType.Start, CurrentLevelTheme.ToString(), FlipperAnalytics.ConvertToAnalyticsLevelName(index));
        }

        /// <summary>
        /// Step order matters. The screen fades to black before anything visible changes. Input is
        /// blocked with LOADING. The old level manager is destroyed and a new one is initialised
        /// from "Levels/" + levelName. The coroutine waits for IsReady and enters the target state,
        /// then starts the character, music and tutorial. LoadingLevel stays true throughout.
        /// </summary>
        public IEnumerator LoadPlatformerLevel(string levelName, GameState transitionToState, FlipperLevelManager.LevelTheme theme, bool startMusic, string foxWipeSound = "MU_sting_neutral",bool isCredits = false)
        {
            isInCredits = isCredits;
            LoadingLevel = true;

            SetMoveMarkerAnimationTrigger("end");

            if (activeTutorialObject)
            {
                Destroy(activeTutorialObject);
            }
            
            // Play a screen wipe to hide everything while the level is loading.
            if(ui != null)
            {
                // The coroutine waits for the full fade to black before changing anything, so the
                // swap is never seen.
                yield return StartCoroutine(ui.FadeInAndOut(fadeToBlack: true, stingSound: foxWipeSound));
            }

            PreviousLevelName = CurrentLevelName;
            CurrentLevelName = levelName;

            // Stop any currently running particle systems and clear them.
            foreach (ParticleSystem cannonParticle in cannonParticles)
            {
                cannonParticle.Stop();
                cannonParticle.Clear();
            }

            smoothCamera.Background.SetActive(true);
            Instance.playerHasZoomed = false;

            // Block any gameplay input until the level is ready.
            StateChange(GameState.LOADING);

            // Reset the player
            PlayerCharacter.StateChange(Character.CharacterState.INTRO);
            DragTile = null;

            // Clean up any preexisting level manager.
            if (CurrentLevel != null)
            {
                // Destroy takes effect at the end of the frame, while the new manager is created
                // straight away, so CurrentLevel points to the new level from here on.
                Destroy(CurrentLevel.gameObject);
            }

            // Ensure it is created.
            GameObject newLevelObject = new GameObject("CurrentLevelManager");
            CurrentLevel = newLevelObject.AddComponent<FlipperLevelManager>();

            // Initialise the current level.
            CurrentLevel.Initialise(LEVELS_RESOURCES_BASE_PATH + levelName, theme);

            // Shutdown the ui in preperation for loading the new level.
            if (ui != null)
            {
                ui.TurnOffAllMenus();

                if (Instance.PartyRoom != null)
                {
                    Destroy(PartyRoom.gameObject);
                }

                ui.ScreenHUD.UpdateFlipUntilPar(Instance.CurrentLevel.ParFlips);
            }

            if(levelName == LEVEL_NAME_WORLD_SELECT)
            {
                var addWorldTheme = FlipperLevelManager.LevelTheme.World_01;
                var offset = Vector2.zero;

                // Starting at World_01, each later theme waits for the level to be ready, then
                // adds the same file again with that theme, shifted a further 11 units along x.
                // The add coroutine is not waited on; the next pass waits on IsReady instead.
                do
                {
                    while (!CurrentLevel.IsReady)
                    {
                        yield return null;
                    }

                    offset += WORLD_SELECT_ADDITIVE_LEVEL_OFFSET;

                    StartCoroutine(CurrentLevel.AddToLevelArrayFromFile(LEVELS_RESOURCES_BASE_PATH + levelName, addWorldTheme, offset));

                    addWorldTheme++;

                } while (addWorldTheme < FlipperLevelManager.LevelTheme.Count);
            }

            // Create a coroutine that will delay the level being started until
            // the level manager has completed creating everything, then go to
            // gameplay state.
            yield return StartCoroutine(LevelLoadWaitCoroutine(transitionToState));

            // One extra frame passes after the state change before the character is started.
            yield return null;

            PlayerCharacter.LevelStart();

            if(playerPet != null)
            {
                playerPet.moveToPosFast = false;
            }

            // Gameplay levels restart the themed track sequence. Level select and world select
            // crossfade to the menu loop. In both cases music changes only when startMusic is
            // true.
            if (levelName != LEVEL_NAME_LEVEL_SELECT && levelName != LEVEL_NAME_WORLD_SELECT)
            {
                if (startMusic)
                {
                    if (LevelMusicCoroutine != null)
                    {
                        StopCoroutine(LevelMusicCoroutine);
                    }
                    LevelMusicCoroutine = StartCoroutine(PlayLevelMusic(CurrentLevelTheme));
                }
                ui.ScreenMenu.gameObject.SetActive(true);
            }
            else
            {
                if (startMusic)
                {
                    if(LevelMusicCoroutine != null)
                    {
                        StopCoroutine(LevelMusicCoroutine);
                    }

                    FlipperAudioManager.Instance.CrossfadeNewMusic("MU_theme_loop_01");
                }
            }

            if (CurrentLevel.levelTutorial != Tutorial.eTutorial.None)
            {
                // A tutorial prefab is created only for a level that has one and whose tutorial is
                // not yet recorded as complete. Its completion callback saves it, so it does not
                // appear again.
                if (SaveGameManager.Active.CompleteTutorials == null || !SaveGameManager.Active.CompleteTutorials.Contains(CurrentLevel.levelTutorial))
                {
                    activeTutorialObject = Instantiate(Resources.Load("Tutorials/"+Tutorial.TutorialNames[(int)CurrentLevel.levelTutorial])) as GameObject;
                    activeTutorialObject.GetComponent<Tutorial>().OnTutorialComplete = SetTutorialComplete;
                }
            }

            LoadingLevel = false;
        }

        /// <summary>
        /// Polls IsReady once per frame, then changes state. The state setup therefore always sees
        /// a fully built level.
        /// </summary>
        private IEnumerator LevelLoadWaitCoroutine(GameState transitionToState)
        {
            while (!CurrentLevel.IsReady)
            {
                yield return null;
            }

            StateChange(transitionToState);
        }

        public int CalculateNumberOfLevels(FlipperLevelManager.LevelTheme world)
        {
            if (world == FlipperLevelManager.LevelTheme.World_00)
            {
                return TUTORIAL_WORLD_LEVEL_COUNT;
            }
            else
            {
                return WORLD_LEVEL_COUNT;
            }
        }

        public void SetMoveMarkerAnimationTrigger(string triggerName)
        {
            // Triggers are skipped when the marker is missing or inactive, so callers need no
            // checks of their own.
            if (MoveMarker && MoveMarker.activeInHierarchy)
            {
                moveMarkerAnimator.SetTrigger(triggerName);
            }
        }
        
        /// <summary>
        /// Keeps the camera offset at least 10 units inside the level's edges around the player. A
        /// margin is at most half the level, so a level under 20 units holds the camera at its middle.
        /// </summary>
        private Vector3 ClampCameraTargetOffset(Vector3 cameraTargetOffset)
        {
            Vector3 playerPosition = PlayerCharacter.transform.position;
            Vector3 levelMiddle = CurrentLevel.midPosition.transform.position;
            float marginX = Mathf.Min(10, levelMiddle.x);
            float marginY = Mathf.Min(10, levelMiddle.y);

            // Assumes the level spans from 0 to twice its middle and that the camera sits at
            // player position plus offset. Example: middle (30, 15) and player x 12 give marginX
            // 10 and an x range of [-2, 38], so the camera's x stays between 10 and 50.
            cameraTargetOffset.x = Mathf.Clamp(cameraTargetOffset.x, -playerPosition.x + marginX, levelMiddle.x * 2 - playerPosition.x - marginX);
            cameraTargetOffset.y = Mathf.Clamp(cameraTargetOffset.y, -playerPosition.y + marginY, levelMiddle.y * 2 - playerPosition.y - marginY);

            return cameraTargetOffset;
        }

        private void MultiTouchHandler()
        {
            // With one finger, the pan follows that finger; with two, it is replaced below by
            // their midpoint.
            Vector3 cameraMoveInput = Input.touches[0].position;

            // Two finger touch.
            if (Input.touchCount > 1)
            {
                // This is the moment the touches are added. Should be to set the origin.
                if (Input.touches[1].phase == TouchPhase.Began || Input.touches[0].phase == TouchPhase.Began)
                {
                    // Store touch origin.
                    multiTouchOrigin = (Input.touches[0].position + Input.touches[1].position) * 0.5f;
                    multiTouchOrigin.z = 1;

                    // Store the current offset.
                    multiTouchOriginCameraOffset = smoothCamera.targetOffset;

                    // Store the initial distance between the two touches.
                    multiTouchPrevDist = Vector3.Distance(Input.touches[0].position, Input.touches[1].position);

                    // Set up smoothness while multi touch is down.
                    smoothCamera.smoothingTime = 0.05f;
                }
                // Touches have been released.
                else if (Input.touches[1].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Ended)
                {
                    // Also reset camera smoothness.
                    smoothCamera.smoothingTime = 0.25f;
                }

                playerHasZoomed = true;
                cameraMoveInput = (Input.touches[0].position + Input.touches[1].position) * 0.5f;
            }
            // Single touch.
            else if (Input.touchCount == 1)
            {
                // This is the moment the touches are added. Should be to set the origin.
                if (Input.touches[0].phase == TouchPhase.Began || Input.touchCount < multiTouchPrevCount)
                {
                    // Store touch origin.
                    multiTouchOrigin = Input.touches[0].position;
                    multiTouchOrigin.z = 1;

                    // Store the current offset.
                    multiTouchOriginCameraOffset = smoothCamera.targetOffset;

                    // Store the initial distance between the two touches.
                    multiTouchPrevDist = 0;

                    // Set up smoothness while multi touch is down.
                    smoothCamera.smoothingTime = 0.05f;
                }
                // Touches have been released.
                else if (Input.touches[0].phase == TouchPhase.Ended)
                {
                    smoothCamera.smoothingTime = 0.25f;
                }
            }

            // Always transform to the depth of the player.
            cameraMoveInput.z = 1;

            // Grab the correct world positions.
            Vector3 originWorldPos = HelperFunctions.GetWorldPosAtInput(Camera.main, multiTouchOrigin, 0f);
            Vector3 newWorldPos = HelperFunctions.GetWorldPosAtInput(Camera.main, cameraMoveInput, 0f);

            // Calculate the difference to determine the pan.
            Vector3 cameraTargetOffset = originWorldPos - newWorldPos + multiTouchOriginCameraOffset;

            float zoomScale = 1.0f;
            float distance = 0;

            // If we are multi touch, then calculate current zoom.
            if (Input.touchCount > 1)
            {
                distance = Vector3.Distance(Input.touches[0].position, Input.touches[1].position);
                // multiTouchPrevDist is overwritten at the end of every call, so this ratio is the
                // change since the last frame. For example, fingers moving from 200 to 220 pixels
                // apart give 1.1.
                zoomScale = distance / multiTouchPrevDist;
            }

            float cameraMoveInputDistance = Vector3.Distance(multiTouchOrigin, cameraMoveInput);

            // Moves within 20 pixels of the anchor are a dead zone, until cameraIsPanning latches
            // for the rest of the press.
            if(cameraMoveInputDistance > 20 || cameraIsPanning)
            {
                // Clamp the camera offset value to prevent the user seeing past the level dimensions.
                cameraTargetOffset = ClampCameraTargetOffset(cameraTargetOffset);

                smoothCamera.ResetFollowPlayer();
                cameraIsPanning = true;
            }
            else
            {
                // Otherwise, just restore the previous offset as we dont want to zoom or move the camera.
                cameraTargetOffset = smoothCamera.targetOffset;
            }

            // Camera zoom depends on whether we are zoomed in, or out as this is logarithmic.
            if (zoomScale > 1.0f)
            {
                // Example: a scale of 1.1 adds 60 to z and a scale of 0.9 subtracts 60, so equal
                // pinches in and out move the camera the same amount.
                cameraTargetOffset.z = (zoomScale - 1.0f) * 600f + smoothCamera.targetOffset.z;
            }
            else
            {
                cameraTargetOffset.z = smoothCamera.targetOffset.z - (1.0f - zoomScale) * 600f;
            }

            // Clamp the zoom scale as there is a limit to how far out the camera is allowed to zoom.
            cameraTargetOffset.z = Mathf.Clamp(cameraTargetOffset.z, -1000, 500);


            // Ensure the background is scaled correctly.
            float backgroundScaleFactor = Mathf.Max(Instance.CurrentLevel.midPosition.transform.localPosition.x, Instance.CurrentLevel.midPosition.transform.localPosition.y) / ui.zoomOutMult;
            smoothCamera.BackgroundScale = backgroundScaleFactor * Vector3.one;

            // Any pinch change, offset change or active pan enables the zoom button, which lets
            // the player restore the default view.
            if(multiTouchPrevDist != distance || smoothCamera.targetOffset != cameraTargetOffset || cameraIsPanning)
            {
                ui.SetZoomButtonEnabled(true);
            }

            smoothCamera.targetOffset = cameraTargetOffset;
            multiTouchPrevDist = distance;
            multiTouchPrevCount = Input.touchCount;
        }

        /// <summary>
        /// The mouse counterpart of MultiTouchHandler. A press, or any frame with scroll input,
        /// re-anchors the pan. Each scroll step zooms by a fixed ratio instead of a pinch.
        /// </summary>
        private void MultiTouchHandlerPC()
        {
            Vector3 cameraMoveInput = Input.mousePosition;

            // Mouse button down or scroll wheel action.
            if (Input.GetMouseButtonDown(0) || Input.GetAxis("Mouse ScrollWheel") != 0)
            {
                // Store touch origin.
                multiTouchOrigin = Input.mousePosition;
                multiTouchOrigin.z = 1;

                // Store the current offset.
                multiTouchOriginCameraOffset = smoothCamera.targetOffset;

                // Store the initial distance between the two touches.
                multiTouchPrevDist = 0;

                // Set up smoothness while multi touch is down.
                smoothCamera.smoothingTime = 0.1f;
            }
            // Mouse button released.
            else if (Input.GetMouseButtonUp(0))
            {
                // Also reset camera smoothness.
                smoothCamera.smoothingTime = 0.25f;
            }

            // Always transform to the depth of the player.
            cameraMoveInput.z = 1;

            // Grab the correct world positions.
            Vector3 originWorldPos = HelperFunctions.GetWorldPosAtInput(Camera.main, multiTouchOrigin, 0f);
            Vector3 newWorldPos = HelperFunctions.GetWorldPosAtInput(Camera.main, cameraMoveInput, 0f);

            // Calculate the difference to determine the pan.
            Vector3 cameraTargetOffset = originWorldPos - newWorldPos + multiTouchOriginCameraOffset;

            float cameraMoveInputDistance = Vector3.Distance(Input.mousePosition, multiTouchOrigin);

            if (cameraMoveInputDistance > 20 || cameraIsPanning)
            {
                // Clamp the camera offset value to prevent the user seeing past the level dimensions.
                cameraTargetOffset = ClampCameraTargetOffset(cameraTargetOffset);

                smoothCamera.ResetFollowPlayer();
                cameraIsPanning = true;
            }
            else
            {
                cameraTargetOffset = smoothCamera.targetOffset;
            }

            float zoomScale = 1.0f;
            bool zoomed = false;

            // Scroll out.
            if (Input.GetAxis("Mouse ScrollWheel") < 0)
            {
                zoomScale = 0.8f;
                zoomed = true;
                playerHasZoomed = true;
            }
            // Scroll in.
            else if (Input.GetAxis("Mouse ScrollWheel") > 0)
            {
                zoomScale = 1.2f;
                zoomed = true;
                playerHasZoomed = true;
            }

            // Camera zoom depends on whether we are zoomed in, or out as this is logarithmic.
            if (zoomScale > 1.0f)
            {
                cameraTargetOffset.z = (zoomScale - 1.0f) * 600f + smoothCamera.targetOffset.z;
            }
            else
            {
                cameraTargetOffset.z = smoothCamera.targetOffset.z - (1.0f - zoomScale) * 600f;
            }



            // The first time this runs after the player has zoomed, targetZoom is set to -792 and
            // z is lowered by 620, once. Later frames skip this because targetZoom already
            // matches.
            if (playerHasZoomed && smoothCamera.targetZoom != -792f)
            {
                smoothCamera.targetZoom = -792f;
                cameraTargetOffset.z -= 620;
            }



            // Clamp the zoom scale as there is a limit to how far out the camera is allowed to zoom.
            cameraTargetOffset.z = Mathf.Clamp(cameraTargetOffset.z, -1000, 500);

            // Ensure the background is scaled correctly.
            float backgroundScaleFactor = Mathf.Max(Instance.CurrentLevel.midPosition.transform.localPosition.x, Instance.CurrentLevel.midPosition.transform.localPosition.y) / ui.zoomOutMult;
            smoothCamera.BackgroundScale = backgroundScaleFactor * Vector3.one;

            // Here the field holds the mouse's distance from the anchor. MultiTouchHandler
            // overwrites it whenever it re-anchors.
            multiTouchPrevDist = cameraMoveInputDistance;

            if(smoothCamera.targetOffset != cameraTargetOffset || zoomed || cameraIsPanning)
            {
                ui.SetZoomButtonEnabled(true);
            }

            smoothCamera.targetOffset = cameraTargetOffset;
        }

        /// <summary>
        /// Waits until the character's intro animation is complete and the player has pressed, or
        /// until maxDuration (3.5 s by default) has passed. It then marks the intro complete and
        /// restores the zoom. The timer only advances after each yielded frame.
        /// </summary>
        IEnumerator ZoomResetAfterIntro(float maxDuration = 3.5f)
        {
            float timer = 0;

            skipIntroZoom = false;

            while(true)
            {
                if ((PlayerCharacter.IntroAnimationComplete && skipIntroZoom) || timer > maxDuration)
                    break;

                yield return null;

                timer += Time.deltaTime;
            }
            
            PlayerCharacter.IntroAnimationComplete = true;
            ZoomReset();

            // The handle is cleared here so StateChange does not try to stop a coroutine that has
            // already finished.
            ZoomResetIntroCoroutine = null;
        }

        private void SetTutorialComplete()
        {
            // Reads CurrentLevel when the tutorial reports completion, so it records the tutorial
            // of whichever level is loaded at that moment.
            SaveGameManager.Active.SetTutorialComplete(CurrentLevel.levelTutorial);
        }

        public void LevelCompleted()
        {
            // Once the level is marked finished, GameUpdate only lets clicks skip animations.
            CurrentLevel.IsLevelFinished = true;

            // The zoom is reset only if the player's own zooming had enabled the zoom button; the
            // button is then disabled again.
            if (ui.ScreenHUD.BtnZoom.interactable)
            {
                ui.ZoomReset(false);
                ui.SetZoomButtonEnabled(false);
            }

            if (LevelMusicCoroutine != null)
            {
                StopCoroutine(LevelMusicCoroutine);
            }
            LevelMusicCoroutine = null;

            SetMoveMarkerAnimationTrigger("end");
        }

        /// <summary>
        /// Crossfades to track 1 immediately, to track 2 after timeBeforeNextTrackPlays, and to
        /// track 3 after twice that. The first track uses CurrentLevelTheme and the others use the
        /// argument; the only caller here passes CurrentLevelTheme.
        /// </summary>
        private IEnumerator PlayLevelMusic(FlipperLevelManager.LevelTheme worldTheme)
        {
            FlipperAudioManager audioManager = FlipperAudioManager.Instance;

            audioManager.CrossfadeNewMusic(CurrentLevelTheme, 1);

            yield return new WaitForSeconds(timeBeforeNextTrackPlays);

            audioManager.CrossfadeNewMusic(worldTheme, 2);

            yield return new WaitForSeconds(timeBeforeNextTrackPlays);

            audioManager.CrossfadeNewMusic(worldTheme, 3);
        }

        /// <summary>
        /// Returns the coroutine so callers can yield on it. The end action runs after the fade
        /// back in, not when this method returns.
        /// </summary>
        public Coroutine PlayCutscene(string cutscenePath, System.Action OnCutsceneEnd)
        {
            return StartCoroutine(PlayCutsceneCoroutine(cutscenePath, OnCutsceneEnd));
        }

        private IEnumerator PlayCutsceneCoroutine(string cutscenePath, System.Action OnCutsceneEndAction)
        {
            yield return StartCoroutine(UI.Instance.FadeInAndOut(fadeToBlack: true, stingSound: "MU_sting_neutral"));

            // The prefab is loaded from "Cutscenes/" + cutscenePath. If it is missing, the error
            // is logged and the end sequence runs straight away, so the caller's action still
            // runs.
            GameObject cutsceneObject = Resources.Load<GameObject>("Cutscenes/" + cutscenePath);

            if (cutsceneObject)
            {
                cutsceneObject = Instantiate(cutsceneObject);
                cutsceneObject.transform.SetParent(UI.Instance.transform, false);

                FlipperCutscene cutscene = cutsceneObject.GetComponent<FlipperCutscene>();

                // FoxWipe is hidden while the cutscene plays, and OnCutsceneEndCoroutine
                // re-enables it before fading back in.
                UI.Instance.FoxWipe.SetActive(false);
                cutscene.StartCutscene(OnCutsceneEnd, OnCutsceneEndAction);
            }
            else
            {
                Debug.LogError("Could not find cutscene at path " + cutscenePath);
                OnCutsceneEnd(OnCutsceneEndAction);
            }
        }

        private void OnCutsceneEnd(System.Action onEndAction)
        {
            StartCoroutine(OnCutsceneEndCoroutine(onEndAction));
        }

        private IEnumerator OnCutsceneEndCoroutine(System.Action onEndAction)
        {
            UI.Instance.FoxWipe.SetActive(true);

            yield return StartCoroutine(UI.Instance.FadeInAndOut(fadeToBlack: false));

            if (onEndAction != null)
            {
                onEndAction();
            }
        }

        public void RestorePlayerControl()
        {
            PlayerCharacter.StateChange(Character.CharacterState.IDLE);
        }

        public void PlayIntroCutscene()
        {
            // INVALID keeps SetCharacterDestinationFromInput from moving the character during the
            // cutscene. IntroCutsceneEnd puts the character back to IDLE.
            PlayerCharacter.StateChange(Character.CharacterState.INVALID);
            PlayCutscene("Intro/CutsceneIntro", IntroCutsceneEnd);
        }

        private void IntroCutsceneEnd()
        {
            RestorePlayerControl();

            if (!SaveGameManager.Active.GameIntroCutscenePlayed)
            {
                SaveGameManager.Active.GameIntroCutscenePlayed = true;
            }
        }

        /// <summary>
        /// Overridden with empty bodies that do not call the base versions, so the TorusBehaviour
        /// implementations do not run for this object.
        /// </summary>
        protected override void OnEnable() { }

        protected override void OnDisable() { }

        public enum GameState
        {
            /// <summary>
            /// UpdateScript passes input only in GAME, LEVELSELECT and WORLDSELECT, so LOADING and
            /// PARTYROOM receive none. StateChange has no entry actions for those two states.
            /// </summary>
            LOADING,
            /// <summary>Manager state that means we show the level selector.</summary>
            LEVELSELECT,
            WORLDSELECT,
            /// <summary>Manager state that meand we are playing the level.</summary>
            GAME,
            /// <summary>The party room state.</summary>
            PARTYROOM,
        }
    }
}
