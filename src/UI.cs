#region Using Statements
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
#endregion

namespace Briteto
{
    /// <summary>
    /// Singleton-style controller: Awake builds every screen from Resources, parents each under
    /// this canvas or under canvasOverlay, and sets the draw order. Other classes reach it through
    /// Instance.
    /// </summary>
    public class UI : MonoBehaviour
    {
        /// <summary>
        /// Overwritten in Awake with the square of 5% of the screen width, so callers can compare
        /// it with a squared swipe distance without a square root. At 1500 px wide, 5% is 75 and
        /// the threshold is 5625.
        /// </summary>
        public static float SWIPE_THRESHOLD = 5625;
        public static float SWIPE_TIME = 0.4f;

        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        private bool loaded;

        public GameObject Menu;

        public FlipperManager flipperManager;

        /// <summary>
        /// The UI is scaled by Unity by this float (so we can use a value for the flipperManager.SelectOffset standard across devices)
        /// animations should therefore be scaled by this factor
        /// </summary>
        public float CanvasScaleFactor;

        /// <summary>
        /// Each screen property is assigned once in Awake and stays null until Awake has run.
        /// </summary>
        public ScreenMenu ScreenMenu { get; private set; }
        public ScreenLevelSelect ScreenLevelSelect { get; private set; }
        public ScreenWorldSelect ScreenWorldSelect { get; private set; }
        public ScreenHUD ScreenHUD { get; private set; }
        public ScreenPostGame ScreenPostGame { get; private set; }
        public ScreenCharacterCustomisation ScreenCharacterCustomisation { get; private set; }
        public ScreenPartyRoom ScreenPartyRoom { get; private set; }
        public ScreenCoinDisplay CoinDisplay { get; private set; }
        public ScreenPurchaseIAP ScreenPurchaseIAPDisplay { get; private set; }
        public ScreenMessages ScreenMessages { get; private set; }
        public ScreenPartyPack ScreenPartyPack { get; private set; }

        public Transform canvasOverlay;

        /// <summary>
        /// Whether the camera is currently zoomed out.
        /// </summary>
        public bool zoomedOut;
		public bool zoomedIn;

        public GameObject FoxWipe;

        private MonoBehaviour FoxWipeBehaviour;

        public float zoomOutMult = 4.5f;

        /// <summary>
        /// Set in Awake, so it must not be read before this component has awoken.
        /// </summary>
        public static UI Instance
        {
            get;
            set;
        }

        private void Awake()
        {
            // Depends on Screen.width at startup, so a later resolution change does not update the
            // threshold.
            SWIPE_THRESHOLD = Mathf.Pow(Screen.width * 0.05f, 2);

            // Set before the screens are instantiated, so any screen Awake that reads UI.Instance
            // during Instantiate already finds this object.
            Instance = this;

            // Instanciate the different screens, and add them as children to this GameObject.

            // Menu Screen

            ScreenMenu = GameObject.Instantiate(Resources.Load<GameObject>("Screens/ScreenMenu")).GetComponent<ScreenMenu>();
            ScreenMenu.transform.SetParent(this.transform, false);
            ScreenMenu.transform.localScale = Vector3.one;
            ScreenMenu.transform.localPosition = Vector3.zero;
            ScreenMenu.gameObject.SetActive(false);

            // Level Select Screen

            ScreenLevelSelect = GameObject.Instantiate(Resources.Load<GameObject>("Screens/ScreenLevelSelect")).GetComponent<ScreenLevelSelect>();
            // Unlike the other screens, this SetParent keeps world position and scale. The
            // localScale and localPosition lines after it reset those values.
            ScreenLevelSelect.transform.SetParent(this.transform);
            ScreenLevelSelect.transform.localScale = Vector3.one;
            ScreenLevelSelect.transform.localPosition = Vector3.zero;
            ScreenLevelSelect.gameObject.SetActive(false);

            // World Select Screen

            ScreenWorldSelect = GameObject.Instantiate(Resources.Load<GameObject>("Screens/ScreenWorldSelect")).GetComponent<ScreenWorldSelect>();
            ScreenWorldSelect.transform.SetParent(this.transform, false);
            ScreenWorldSelect.transform.localScale = Vector3.one;
            ScreenWorldSelect.transform.localPosition = Vector3.zero;
            ScreenWorldSelect.gameObject.SetActive(false);

            // HUD Screen

            ScreenHUD = GameObject.Instantiate(Resources.Load<GameObject>("Screens/ScreenHUD")).GetComponent<ScreenHUD>();
            ScreenHUD.transform.SetParent(this.transform, false);
            ScreenHUD.transform.localScale = Vector3.one;
            ScreenHUD.transform.localPosition = Vector3.zero;
            ScreenHUD.gameObject.SetActive(false);


            // Coin Display
            CoinDisplay = GameObject.Instantiate(Resources.Load<GameObject>("Screens/CoinDisplay")).GetComponent<ScreenCoinDisplay>();
            // The coin display, purchase screen, party pack and ads go under canvasOverlay, not
            // this canvas, so they draw above all the screens parented here.
            CoinDisplay.transform.SetParent(canvasOverlay, false);
            CoinDisplay.gameObject.SetActive(false);
            // Put on the UIOverlay layer so it renders in the overlay's layer rather than this
            // canvas's layer.
            HelperFunctions.SetLayerRecursively(CoinDisplay.gameObject, "UIOverlay");

			// Post game
            ScreenPostGame = GameObject.Instantiate(Resources.Load<GameObject>("Screens/ScreenPostGame")).GetComponent<ScreenPostGame>();
            ScreenPostGame.transform.SetParent(this.transform, false);
            ScreenPostGame.transform.localScale = Vector3.one;
            // The post game screen is left active here, unlike the other screens.
            ScreenPostGame.transform.localPosition = Vector3.zero;

            // Screen character customisation.
            ScreenCharacterCustomisation = GameObject.Instantiate(Resources.Load<GameObject>("Screens/ScreenCharacterCustomisation")).GetComponent<ScreenCharacterCustomisation>();
            ScreenCharacterCustomisation.transform.SetParent(this.transform, false);
            ScreenCharacterCustomisation.transform.localScale = Vector3.one;
            ScreenCharacterCustomisation.transform.localPosition = Vector3.zero;
            // Item sets are loaded while the object is still active, before it is hidden on the
            // next line.
            ScreenCharacterCustomisation.LoadItemSets();
            ScreenCharacterCustomisation.gameObject.SetActive(false);

            // Party room.
            ScreenPartyRoom = GameObject.Instantiate(Resources.Load<GameObject>("Screens/ScreenPartyRoom")).GetComponent<ScreenPartyRoom>();
            ScreenPartyRoom.transform.SetParent(this.transform, false);
            ScreenPartyRoom.transform.localScale = Vector3.one;
            ScreenPartyRoom.transform.localPosition = Vector3.zero;
            ScreenPartyRoom.gameObject.SetActive(false);

            // Purchase screen
            ScreenPurchaseIAPDisplay = GameObject.Instantiate(Resources.Load<GameObject>("Screens/ScreenPurchaseIAP")).GetComponent<ScreenPurchaseIAP>();
            ScreenPurchaseIAPDisplay.transform.SetParent(canvasOverlay, false);
            ScreenPurchaseIAPDisplay.gameObject.SetActive(false);

            ScreenMessages = GameObject.Instantiate(Resources.Load<GameObject>("Screens/ScreenMessages")).GetComponent<ScreenMessages>();
            ScreenMessages.transform.SetParent(this.transform, false);
            // The messages screen starts active, unlike the other screens.
            ScreenMessages.gameObject.SetActive(true);

            ScreenPartyPack = GameObject.Instantiate(Resources.Load<GameObject>("Screens/ScreenPartyPack")).GetComponent<ScreenPartyPack>();
            ScreenPartyPack.transform.SetParent(canvasOverlay, false);
            ScreenPartyPack.gameObject.SetActive(false);

            // Load the ads prefab
            GameObject flipperAds = GameObject.Instantiate(Resources.Load<GameObject>("Managers/FlipperAds"));
            flipperAds.transform.SetParent(canvasOverlay, false);

            // Read after all children are added. Animations that move things across screens
            // multiply by this value so offsets look the same on every resolution.
            CanvasScaleFactor = this.gameObject.GetComponent<CanvasScaler>().scaleFactor;

            // Sets the order of rendering - we want the main menu to be on top, because it's partly see through, and there's stuff in the background we wouldn't expect to see.
            ScreenMenu.transform.SetAsLastSibling();
            // SetAsLastSibling puts each call's object last, so the final order from back to front
            // ends with menu, messages, purchase screen and FoxWipe. The wipe always covers
            // everything else on this canvas.
            ScreenMessages.transform.SetAsLastSibling();
            ScreenPurchaseIAPDisplay.transform.SetAsLastSibling();
            FoxWipe.transform.SetAsLastSibling();

            // Gives the wipe a separate coroutine host, so FadeInAndOut can stop its own scale
            // tween with StopAllCoroutines without stopping this object's coroutines.
            FoxWipeBehaviour = FoxWipe.AddComponent<TorusDebugging>();

            // canvasOverlay is kept across scene loads separately, because screens parented to it
            // are not children of this object.
            GameObject.DontDestroyOnLoad(canvasOverlay.gameObject);
            GameObject.DontDestroyOnLoad(this);
        }

        // Use this for initialization
        void Start()
        {
            // A FlipperManager assigned in the Inspector takes priority; the singleton is the
            // fallback. Start runs after every Awake, so Instance is set by then.
            if (flipperManager == null)
            {
                flipperManager = FlipperManager.Instance;
            }
        }

        public void LoadLevel(string type)
        {
            this.Menu.SetActive(false);
            // The type argument is not used.
            flipperManager.ReStartLevel(false, "MU_sting_negative");
        }

        public void EnableLevelSelect()
        {
            flipperManager.smoothCamera.BackgroundScale = Vector3.one;

            // The page key uses flipperManager.CurrentLevelTheme, but the theme itself comes from
            // the stored "currentTheme" pref. The two must agree, or the page is restored for the
            // wrong theme. Both default to 0 when unset.
            ScreenLevelSelect.UpdateLevelSelect((FlipperLevelManager.LevelTheme)PlayerPrefs.GetInt("currentTheme", 0),
                PlayerPrefs.GetInt(flipperManager.CurrentLevelTheme + "_currentLevelPage", 0));

            ScreenLevelSelect.gameObject.SetActive(true);
            ScreenWorldSelect.gameObject.SetActive(false);
        }

        public void EnableWorldSelect()
        {
            flipperManager.smoothCamera.BackgroundScale = Vector3.one;

            ScreenLevelSelect.gameObject.SetActive(false);
            ScreenWorldSelect.gameObject.SetActive(true);
        }

        /// <summary>
        /// Waits one frame at a time until the current level has been cleared, and only then loads
        /// level select. The wait is endless if CurrentLevel never becomes null.
        /// </summary>
        public IEnumerator LoadLevelCoroutine()
        {
            while (null != flipperManager.CurrentLevel)
            {
                yield return null;
            }
            flipperManager.LoadLevelSelect();
        }

        public void SetZoomButtonEnabled(bool enabled)
        {
            this.ScreenHUD.SetZoomButtonEnabled(enabled);
        }

        /// <summary>
        /// If the camera is zoomed in: When the user presses the Zoom button in the UI, after a bit of player input, zoom out to see the whole map.
        /// If the camera is zoomed out: When the user presses the Zoom button in the UI, after a bit of player input, zoom back in so we can see the player.
        /// </summary>
        public void OnZoomButtonClicked()
        {
            FlipperAudioManager.Instance.PlaySound("UI_click");
            // Passing false leaves the background at its current scale, so it eases toward the new
            // BackgroundScale instead of snapping.
            ZoomReset(false);
        }


        /// <summary>
        /// Zooms into the character and recentres the camera on them.
        /// </summary>
        public void ZoomInToCharacter()
        {
            ZoomInToCharacter(Vector3.zero, 0f);
        }

        /// <summary>
        /// Zooms into the character and recentres the camera on them.
        /// </summary>
        public void ZoomInToCharacter(Vector3 offset, float targetZoomOffset = 0f, bool moveInstantly = false, bool changeBackgroundScale = true)
        {
            Camera camera = Camera.main;
            // Every zoom path sets the field of view to 1, so the view depends on the camera's
            // distance (targetZoom), not its field of view.
            camera.fieldOfView = 1f;

            // The camera target sits one unit above the character, plus the caller's offset.
            Vector3 newPos = new Vector3(0, 1, 0) + offset;
            flipperManager.PlayerCharacter.CameraTarget.transform.localPosition = newPos;

            SmoothCameraFollow cameraFollow = Camera.main.GetComponent<SmoothCameraFollow>();
            cameraFollow.targetZoom = -172f + targetZoomOffset;
            cameraFollow.UpdateTarget(flipperManager.PlayerCharacter.CameraTarget, moveInstantly);

            cameraFollow.BackgroundLocation = new Vector3(0, 0, 655);

            // This zoomed-in path still sets zoomedOut to true, the same as ZoomOut and
            // ZoomMenuSelect.
            zoomedOut = true;
        }

        public void ZoomReset()
        {
            ZoomReset(true);
        }

        public void ZoomReset(bool snapScale)
        {
            SmoothCameraFollow cameraFollow = Camera.main.GetComponent<SmoothCameraFollow>();
            cameraFollow.targetZoom = -792f;
            cameraFollow.UpdateTarget(flipperManager.PlayerCharacter.transform);

            // The background scale comes from the larger of the level midpoint's x and y, divided
            // by zoomOutMult. For a midpoint of (9, 4.5) and 4.5, scale = 9 / 4.5 = 2. This throws
            // if CurrentLevel is null.
            float scale = Mathf.Max(flipperManager.CurrentLevel.midPosition.transform.localPosition.x, flipperManager.CurrentLevel.midPosition.transform.localPosition.y) / zoomOutMult;
            cameraFollow.BackgroundScale = scale * Vector3.one;
            if (snapScale)
            {
                // Snaps the background to scale 1 now, while BackgroundScale above stays the
                // target it will move toward.
                cameraFollow.Background.transform.localScale = Vector3.one;
            }

            cameraFollow.BackgroundLocation = new Vector3(0, 0, 655);

            cameraFollow.targetOffset = Vector3.zero;
            Camera.main.fieldOfView = 1f;

            zoomedOut = false;
            this.ScreenHUD.SetZoomButtonEnabled(false);
        }

        private void ZoomOut()
        {

            SmoothCameraFollow cameraFollow = Camera.main.GetComponent<SmoothCameraFollow>();

            // Set the target position, centre of the map, zoomed out, so we can see the whole thing.
            float scale = Mathf.Max(flipperManager.CurrentLevel.midPosition.transform.localPosition.x, flipperManager.CurrentLevel.midPosition.transform.localPosition.y) / zoomOutMult;
            // The zoom distance grows with level size. With scale 2, targetZoom is -1400, against
            // a fixed -792 for the reset view.
            cameraFollow.targetZoom = -700 * scale;
            cameraFollow.UpdateTarget(flipperManager.CurrentLevel.midPosition.transform);
            cameraFollow.BackgroundScale = scale * Vector3.one;

            cameraFollow.BackgroundLocation = new Vector3(0, 0, 655);

            zoomedOut = true;
        }

        public void ZoomMenuSelect(bool zoomInstantly = true)
        {
            SmoothCameraFollow cameraFollow = Camera.main.GetComponent<SmoothCameraFollow>();
            cameraFollow.targetZoom = -672f;
            Camera.main.fieldOfView = 1f;
            cameraFollow.targetOffset = Vector3.zero;
            // The camera anchor is the world select locator only in WORLDSELECT state; every other
            // state uses the level select locator.
            cameraFollow.UpdateTarget(flipperManager.State == FlipperManager.GameState.WORLDSELECT ? flipperManager.worldSelectCameraLocator.transform : flipperManager.levelSelectCameraLocator.transform);
            cameraFollow.BackgroundScale = Vector3.one;
            cameraFollow.BackgroundLocation = new Vector3(0, 0, 655f);

            if (zoomInstantly)
            {
                cameraFollow.InstantlyMoveCameraToTarget();
            }

            zoomedOut = true;
        }

        /// <summary>
        /// Screen wipe done by scaling FoxWipe between 0.1 and 12. Fading to black grows it over
        /// the screen; fading back shrinks it. This must be started with StartCoroutine.
        /// </summary>
        public IEnumerator FadeInAndOut(bool fadeToBlack = true, string stingSound = "MU_sting_neutral", float duration = 0.5f)
        {
            if (fadeToBlack)
            {
                // The wipe is already at or near full size, so it is kept on and returned early
                // with no sound or tween. This stops a second fade to black from restarting from
                // 0.1 and flashing the scene underneath.
                if (FoxWipe.transform.localScale.x > 9.9f)
                {
                    FoxWipe.SetActive(true);
                    yield break;
                }
            }

            // Stops any wipe tween still running, so two scale tweens never fight over FoxWipe.
            FoxWipeBehaviour.StopAllCoroutines();

            // Pass an empty string to wipe without playing a sound.
            if (string.Empty != stingSound)
            {
                FlipperAudioManager.Instance.PlaySound(stingSound);
            }
            
            FoxWipe.SetActive(true);

            float start = 0.1f;
            float end = 12f;

            FlipperEffectManager.TransformData.TransitionType transType = FlipperEffectManager.TransformData.TransitionType.Exponential;

            if (!fadeToBlack)
            {
                start = 12f;
                end = 0.1f;

                // The two directions use different easing curves: Exponential going in, SquareRoot
                // coming out.
                transType = FlipperEffectManager.TransformData.TransitionType.SquareRoot;
            }

            FoxWipe.transform.localScale = start * Vector3.one;
            FoxWipe.SetActive(true);
            yield return FlipperEffectManager.ScaleTo(FoxWipeBehaviour, FoxWipe, end, duration, transType);
            // The wipe stays active after a fade to black, so the screen remains covered until a
            // matching fade out runs.
            FoxWipe.SetActive(fadeToBlack);
        }

        #region Party Room

        public void LoadPartyRoom(bool goToNextLevelOptionEnabled, bool playNewItemSequence)
        {
            StartCoroutine(PartyRoomCoroutine(goToNextLevelOptionEnabled, playNewItemSequence));
        }

        /// <summary>
        /// Shows the Coin Display at the coin display position for its relevant screen, sliding up from below.
        /// 
        /// Exposed publically because it's called as an animation event.
        /// </summary>
        /// <param name="customisationScreen"></param>
        public void ShowCoinDisplay(bool customisationScreen)
        {
            CoinDisplay.SetCoins(SaveGameManager.Active.CurrentCoinAmount);
            RectTransform coinDisplayRectTrans = CoinDisplay.GetComponent<RectTransform>();
            coinDisplayRectTrans.anchoredPosition = customisationScreen ? CoinDisplay.customisationScreenPos : CoinDisplay.postGameScreenPos;
            CoinDisplay.background.enabled = customisationScreen;

            Vector2 finalPos = coinDisplayRectTrans.anchoredPosition;
            // Starts the display 64 units above its final position, and the tween moves it back
            // down to the screen's stored position in 0.25 s.
            coinDisplayRectTrans.anchoredPosition += new Vector2(0f, 64f);
            CoinDisplay.gameObject.SetActive(true);

            TransitionManager.StartTransition((object position) =>
            {
                coinDisplayRectTrans.anchoredPosition = (Vector2)position;
            },
             new object[] { coinDisplayRectTrans.anchoredPosition, finalPos },
            0.25f, TransitionCurve.LinearCurve);
        }

        /// <summary>
        /// Hides the Coin Display, sliding it down below the screen.
        /// </summary>
        public void HideCoinDisplay()
        {
            StartCoroutine(HideCoinDisplayCoroutine());
        }

        private IEnumerator HideCoinDisplayCoroutine()
        {
            RectTransform coinDisplayRectTrans = CoinDisplay.GetComponent<RectTransform>();
            Vector2 originalPos = coinDisplayRectTrans.anchoredPosition;
            // Moves it 64 units up from where it is now, which is the same offset ShowCoinDisplay
            // starts from.
            Vector2 moveToPos = originalPos + new Vector2(0, 64);
            yield return TransitionManager.StartTransition((object position) =>
            {
                coinDisplayRectTrans.anchoredPosition = (Vector2)position;
            },
            new object[] { coinDisplayRectTrans.anchoredPosition, moveToPos },
            0.25f, TransitionCurve.LinearCurve);

            // Runs only after the 0.25 s transition has finished, because the transition's
            // coroutine is yielded.
            CoinDisplay.gameObject.SetActive(false);
            // Save off the anchoredPosition before it is made inactive so it will change to the right position next time it's activated.
            coinDisplayRectTrans.anchoredPosition = originalPos;
        }

        /// <summary>
        /// The state change and screen swap wait 0.5 s, which is the default duration of
        /// FadeInAndOut, so they happen while the wipe covers the screen.
        /// </summary>
        public IEnumerator PartyRoomCoroutine(bool goToNextLevelOptionEnabled, bool playNewItemSequence)
        {
            StartCoroutine(UI.Instance.FadeInAndOut());

            yield return new WaitForSeconds(0.5f);

            FlipperManager.Instance.StateChange(FlipperManager.GameState.PARTYROOM);
            Camera.main.GetComponent<SmoothCameraFollow>().Background.SetActive(false);

            foreach (ParticleSystem cannonParticle in flipperManager.cannonParticles)
            {
                cannonParticle.Stop();
                cannonParticle.Clear();
            }

            ScreenPostGame.gameObject.SetActive(false);

            // The prefab path is built from the theme, as PartyRooms/<theme>_PartyRoom. If it is
            // missing, req.asset is null and the cast or Instantiate below fails.
            var req = Resources.LoadAsync("PartyRooms/" + flipperManager.CurrentLevelTheme + "_PartyRoom");
            yield return req;

            GameObject obj = (GameObject)GameObject.Instantiate(req.asset);
            flipperManager.PartyRoom = obj.GetComponent<PartyRoom>();

            // The screen is initialised only after flipperManager.PartyRoom has been assigned.
            Instance.ScreenPartyRoom.InitialisePartyRoomScreen(goToNextLevelOptionEnabled);

            if (playNewItemSequence)
            {
                flipperManager.PartyRoom.UnlockNewItem(flipperManager.LevelNumber);
            }
            else
            {
                flipperManager.PartyRoom.PlayStandardEntrance();
            }
        }

        // Wasn't sure where to put this - it's called when exiting the HUD, Customisation and Party Room Screens to ensure
        // they're definitely off so we can turn on the level select / world select screens with no overlap if we need to.
        public void TurnOffAllMenus()
        {
            //(If they're already off, this doesn't do anything.)

            if (ScreenPostGame.gameObject.activeSelf)
            {
                ScreenPostGame.gameObject.SetActive(false);
            }

            if (ScreenPartyRoom.gameObject.activeSelf)
            {
                ScreenPartyRoom.gameObject.SetActive(false);
            }

            if (ScreenHUD.gameObject.activeSelf)
            {
                ScreenHUD.gameObject.SetActive(false);
            }

            if (ScreenLevelSelect.gameObject.activeSelf)
            {
                ScreenLevelSelect.gameObject.SetActive(false);
            }

            if (ScreenWorldSelect.gameObject.activeSelf)
            {
                ScreenWorldSelect.gameObject.SetActive(false);
            }
        }

        #endregion

        #region Character Customisation

        /// <summary>
        /// Loads the character customisation screen
        /// As well as the relevant game objects behind it for generating the character and the camera
        /// </summary>
        public void ShowCharacterCustomisation()
        {
            FlipperAudioManager.Instance.PlaySound("UI_click");

            // Lock player controls
            flipperManager.PlayerControlLock++;
            // Clears the player's move destination so the character does not keep walking behind
            // the screen.
            flipperManager.PlayerCharacter.FinalDestinationTile = null;

            // Hide Menu, inc. the navigation arrows on the Level Select screen
            this.ScreenMenu.HideMenu();
            this.ScreenMenu.ButtonMenu.gameObject.SetActive(false);
            // Resets the leaving flags so a level or world select exit that was in progress does
            // not carry on while customisation is open.
            this.ScreenLevelSelect.LeavingLevelSelect = false;
            this.ScreenWorldSelect.LeavingWorldSelect = false;

            //Show character customisation
            ScreenCharacterCustomisation.gameObject.SetActive(true);
            ScreenHUD.gameObject.SetActive(false);
            ScreenCharacterCustomisation.DisplayCharacterCustomisation();

            switch (flipperManager.State)
            {
                case FlipperManager.GameState.LEVELSELECT:
                    // Hide level select screen - it'll be shown under the character customisation screen later
                    this.ScreenLevelSelect.gameObject.SetActive(false);
                    break;
                case FlipperManager.GameState.WORLDSELECT:
                    this.ScreenWorldSelect.gameObject.SetActive(false);
                    break;
            }
        }

        public void HideCharacterCustomisation(bool playSound = true)
        {
            // Enable character controls
            if (playSound)
            {
                // The click sound plays even when the lock below cancels the hide.
                FlipperAudioManager.Instance.PlaySound("UI_click");
            }

            // Prevent hiding the customisation screen during animations.
            if (this.ScreenCharacterCustomisation.ScreenLocked)
            {
                // Returns before the control lock is decremented, so an ignored hide does not
                // unbalance PlayerControlLock.
                return;
            }

            flipperManager.PlayerControlLock--;

            this.ScreenCharacterCustomisation.HideCharacterCustomisation();

            switch (flipperManager.State)
            {
                case FlipperManager.GameState.LEVELSELECT:
                    // Show the Level Select screen once more, I hope the animations are done, as this is our only opportunity...
                    this.ScreenMenu.ShowMenu();
                    this.ScreenLevelSelect.gameObject.SetActive(true);
                    this.ScreenLevelSelect.AnimateButtons();
                    break;
                case FlipperManager.GameState.WORLDSELECT:
                    this.ScreenWorldSelect.gameObject.SetActive(true);
                    break;
                case FlipperManager.GameState.GAME:
                    this.ScreenHUD.gameObject.SetActive(true);
                    break;
            }

            this.ScreenMenu.ButtonMenu.gameObject.SetActive(true);
            // The menu is shown in the LEVELSELECT branch above, but always ends hidden here, with
            // only its button left visible.
            this.ScreenMenu.HideMenu();
        }
        #endregion
    }
}
