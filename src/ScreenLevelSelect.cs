/*
 * Drives a paged level-select screen. It builds a fixed pool of level buttons split into 5-by-3
 * grid pages, and each time a world is shown it fills them from save data: finished levels are
 * unlocked, plus a limited run of unplayed ones, some of which are marked for a rewarded-ad
 * unlock. Paging happens through the Next and Prev buttons or horizontal swipes, using a
 * slide-and-fade coroutine that blocks further paging through isTransitioning. Entering the screen
 * flies the current page's buttons in from offscreen, after which a looping coroutine wobbles
 * random buttons and shines or sparks their badges until the buttons are made non-interactable. A
 * world intro cutscene can replace that entry: it hides the UI, plays character and camera
 * animation, and hands back to the same fly-in when it ends or is skipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Briteto
{
    public class ScreenLevelSelect : TorusBehaviour
    {
        public const int LEVELS_WITHOUT_ADS = 3;
        /// <summary>
        /// Matches the 5-column, 3-row grid built in InitialiseLevelSelectButtons, and is also used
        /// as the particle cap so each badge effect can hold one particle per visible button.
        /// </summary>
        private const int LEVELS_PER_PAGE = 15;
        /// <summary>
        /// Starting budget of open-but-unfinished levels in UpdateLevelSelect; once it runs out,
        /// later unplayed levels are shown locked.
        /// </summary>
        private const int AVAILABLE_UNCOMPLETE_LEVELS = 3;
        private const FlipperEffectManager.TransformData.TransitionType TRANSITION_SMOOTH = FlipperEffectManager.TransformData.TransitionType.Smooth;

        private const string UI_CUTSCENE_NAME_FORMAT = "Cutscenes/{0}/IntroUICutscene_{0}";

        /// <summary>
        /// Local position given to a page when it is built and whenever UpdateLevelSelect selects
        /// it.
        /// </summary>
        private static Vector3 PAGE_START_LOCAL_POSITION = new Vector3(0, 32, 0);

        public Button ButtonLevelSelectNext;
        public Button ButtonLevelSelectPrev;
        public Button ButtonPartyRoom;
        public Button ButtonWorldSelectLogo;
        public Button ResetProfileButton;
        public GameObject LevelSelectButtonPrefab;
        public GameObject[] LevelSelectPages;

        public RectTransform worldSelect;
        public Sprite[] worldBackgrounds;

        public ParticleSystem LevelUncompletedBadgeParticleEffect;
        public ParticleSystem CoinsUncollectedBadgeParticleEffect;
        public ParticleSystem ParUnbeatenBadgeParticleEffect;

        public Image worldBackground;
        public Text WorldTitle;
        public Gradient worldTitleGradient;
        public Shadow worldTitleShadow;

        /// <summary>
        /// Zero-based page index; the button fly-in, offscreen move, badge animation and paging all
        /// act on this page's buttons only.
        /// </summary>
        private int levelSelectCurrentPage;
        /// <summary>
        /// Set while a page slide or the entry fly-in runs, so IncrementLevelSelect ignores page
        /// requests until it finishes.
        /// </summary>
        private bool isTransitioning;
        /// <summary>
        /// One entry per level slot across all pages, indexed by zero-based level index, so slot i
        /// lives on page i / 15.
        /// </summary>
        private UILevelSelectButton[] levelSelectButtons;
        /// <summary>
        /// Resting positions captured in Awake; SetButtonsOffscreen moves the buttons away from
        /// them and ShowLevelSelectCoroutine moves them back.
        /// </summary>
        private Vector3 nextPageBtnPos;
        private Vector3 prevPageBtnPos;
        private Vector2 worldSelectBtnPos;
        /// <summary>
        /// Resting local positions of the first page's 15 buttons, reused as fly-in targets for
        /// whichever page is current because every page has the same layout.
        /// </summary>
        private Vector3[] buttonPositions = new Vector3[LEVELS_PER_PAGE];
        private GameObject worldCharacter;
        /// <summary>
        /// Vertical stagger between alternating buttons: odd slots sit at +heightJitter and even
        /// slots at -heightJitter.
        /// </summary>
        public float heightJitter = 1f;
        /// <summary>
        /// Offset along x from the player where CreateWorldCharacter places the world character.
        /// </summary>
        public float worldCharacterDistanceFromPlayer = 14f;

        /// <summary>
        /// Non-null while an intro cutscene runs; PlayIntroCutscene won't start another until
        /// EndIntroCutscene clears it.
        /// </summary>
        Coroutine introCoroutine;
        /// <summary>
        /// Handle for the looping badge animation, so StopAnimatingButtons can halt it.
        /// </summary>
        Coroutine animateButtonCoroutine;

        SkipFingerDisplay skipCutsceneDisplay;
        GameObject[] cutsceneChatBubbles;

        /// <summary>
        /// Every Button under this screen, collected once in Awake, hidden for the intro cutscene
        /// and shown again afterwards.
        /// </summary>
        Button[] childButtons;

        TutorialHand tutorialHand;

        /// <summary>
        /// Set true on every OnEnable; OnDisable destroys the world character only while this is
        /// still true, so a caller that clears it before disabling the screen keeps the character.
        /// </summary>
        public bool LeavingLevelSelect { get; set; }

        /// <summary>
        /// Press position and remaining time window for the swipe UpdateSwipes is currently
        /// tracking.
        /// </summary>
        Vector2 startTouchPos;
        float swipeTimer;

        /// <summary>
        /// Builds the button pool before reading any positions, because buttonPositions is copied
        /// from levelSelectButtons.
        /// </summary>
        public void Awake()
        {
            // A zero anchored position and size delta make the rect exactly fill its anchor area.
            GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            GetComponent<RectTransform>().sizeDelta = Vector2.zero;

            InitialiseLevelSelectButtons();

            nextPageBtnPos = ButtonLevelSelectNext.transform.localPosition;
            prevPageBtnPos = ButtonLevelSelectPrev.transform.localPosition;

            worldSelectBtnPos = worldSelect.GetComponent<RectTransform>().anchoredPosition;

            LevelUncompletedBadgeParticleEffect.maxParticles = LEVELS_PER_PAGE;
            CoinsUncollectedBadgeParticleEffect.maxParticles = LEVELS_PER_PAGE;
            ParUnbeatenBadgeParticleEffect.maxParticles = LEVELS_PER_PAGE;

            for (int i = 0; i < LEVELS_PER_PAGE; i++)
            {
                buttonPositions[i] = levelSelectButtons[i].transform.localPosition;
            }

            // Pressing the party room button marks it as used and starts loading the party room.
            ButtonPartyRoom.onClick.AddListener(delegate
            {
                LoadPartyRoom();
            });

            childButtons = GetComponentsInChildren<Button>();

            // The tutorial hand pointing at the party room button appears only until that button
            // has been pressed once, which LoadPartyRoom records in the save.
            if (!SaveGameManager.Active.PartyRoomButtonPressed)
            {
                GameObject hand = Resources.Load<GameObject>(Tutorial.RESOURCES_PATH_TO_HAND);

                if (hand)
                {
                    hand = Instantiate(hand);
                    hand.transform.SetParent(ButtonPartyRoom.transform, true);
                    // Divides by the UI root's scale so the hand keeps its prefab scale after
                    // being parented inside the scaled UI.
                    float scale = hand.transform.localScale.x / UI.Instance.transform.localScale.x;
                    hand.transform.localScale = new Vector3(scale, scale, scale);
                    HelperFunctions.SetLayerRecursively(hand, "3DUI");
                    tutorialHand = hand.GetComponent<TutorialHand>();
                    // DestroyTutorialHand is passed to the tutorial as its callback.
                    tutorialHand.StartTapTutorial(Vector3.zero, DestroyTutorialHand);
                    
                    hand.transform.localPosition = Vector3.zero;
                }
            }
        }

        public override void UpdateScript()
        {
            UpdateSwipes();
        }

        /// <summary>
        /// A swipe counts only if the press is released within UI.SWIPE_TIME and the squared length
        /// of the horizontal travel exceeds UI.SWIPE_THRESHOLD; vertical travel is discarded. A
        /// rightward swipe invokes the Prev button's click handlers, otherwise Next's, and only
        /// while that button is interactable, so swipes are ignored during transitions just like
        /// clicks.
        /// </summary>
        void UpdateSwipes()
        {
            if (Input.GetMouseButtonDown(0))
            {
                swipeTimer = UI.SWIPE_TIME;
                startTouchPos = Input.mousePosition;
            }

            if (swipeTimer > 0)
            {
                swipeTimer -= Time.deltaTime;

                if (Input.GetMouseButtonUp(0))
                {
                    Vector2 dist = (Vector2)Input.mousePosition - startTouchPos;
                    dist.y = 0;

                    if (dist.sqrMagnitude > UI.SWIPE_THRESHOLD)
                    {
                        if (Vector2.Dot(dist, Vector2.right) > 0 && ButtonLevelSelectPrev.interactable)
                        {
                            ButtonLevelSelectPrev.onClick.Invoke();
                        }
                        else if (ButtonLevelSelectNext.interactable)
                        {
                            ButtonLevelSelectNext.onClick.Invoke();
                        }
                    }

                    // Tracking ends on any release inside the window, so one press can trigger at
                    // most one page change.
                    swipeTimer = 0;
                }
            }
        }

        /// <summary>
        /// Removes the hand and clears the field, so later null checks such as the one in
        /// LoadPartyRoom skip it.
        /// </summary>
        void DestroyTutorialHand()
        {
            if (null != tutorialHand)
            {
                Destroy(tutorialHand.gameObject);
            }
            tutorialHand = null;
        }

        /// <summary>
        /// Marks the party room as discovered, which stops the tutorial hand from being created on
        /// later Awakes, and locks this screen's buttons while the party room loads.
        /// </summary>
        void LoadPartyRoom()
        {
            SaveGameManager.Active.PartyRoomButtonPressed = true;

            if (null != tutorialHand)
            {
                tutorialHand.EndTutorial();
            }

            SetButtonsInteractable(false);

            UI.Instance.LoadPartyRoom(false, false);
        }

        private void InitialiseLevelSelectButtons()
        {
            // Fixed pool of 60 slots, giving 60 / 15 = 4 pages; UpdateLevelSelect hides slots past
            // the current world's level count.
            int numLevels = 60;
            levelSelectButtons = new UILevelSelectButton[numLevels];

            int numPages = (int)Mathf.Ceil(numLevels / LEVELS_PER_PAGE);
            LevelSelectPages = new GameObject[numPages];

            float sizeScale = 0.9f;

            // With the 0.9 scale, cells are 117.9 by 144.9 units.
            float buttonWidth = 131f * sizeScale;
            float buttonHeight = 161f * sizeScale;
            float layoutSpacingX = 10f;
            float layoutSpacingY = 10;
            float positionY = 0;

            for (int pageIndex = 0; pageIndex < numPages; pageIndex++)
            {
                this.LevelSelectPages[pageIndex] = new GameObject();
                this.LevelSelectPages[pageIndex].name = "LevelSelectPage_" + pageIndex;
                this.LevelSelectPages[pageIndex].transform.SetParent(transform);
                // Moves each page to the first sibling slot, so it renders behind the screen's
                // other children such as the paging buttons.
                LevelSelectPages[pageIndex].transform.SetSiblingIndex(0);
                LevelSelectPages[pageIndex].transform.localScale = Vector3.one;
                LevelSelectPages[pageIndex].layer = gameObject.layer;

                GridLayoutGroup grid = LevelSelectPages[pageIndex].AddComponent<GridLayoutGroup>();
                // The CanvasGroup lets FadeLevelSelectInOut and UpdateLevelSelect fade and lock a
                // whole page at once.
                LevelSelectPages[pageIndex].AddComponent<CanvasGroup>();

                grid.cellSize = new Vector2(buttonWidth, buttonHeight);
                grid.spacing = new Vector2(layoutSpacingX, layoutSpacingY);
                grid.startAxis = GridLayoutGroup.Axis.Horizontal;

                RectTransform rt = grid.GetComponent<RectTransform>();
                // Sized for exactly 5 columns and 3 rows: 5 × 117.9 + 4 × 10 = 629.5 wide and 3 ×
                // 144.9 + 2 × 10 = 454.7 high, so the grid wraps to a new row after every fifth
                // button.
                rt.sizeDelta = new Vector2(5 * buttonWidth + 4 * layoutSpacingX, 3 * buttonHeight + 2 * layoutSpacingY);
                rt.localPosition = PAGE_START_LOCAL_POSITION;
                for (int buttonIndex = 0; buttonIndex < LEVELS_PER_PAGE; buttonIndex++)
                {
                    // Global zero-based level index: slot 3 on page 2 is 2 × 15 + 3 = 33, labelled
                    // "34".
                    int btnIndex = pageIndex * LEVELS_PER_PAGE + buttonIndex;
                    if (btnIndex >= numLevels)
                    {
                        break;
                    }

                    GameObject buttonObject = Instantiate(LevelSelectButtonPrefab);
                    UILevelSelectButton levelButton = buttonObject.GetComponentInChildren<UILevelSelectButton>();
                    levelSelectButtons[btnIndex] = levelButton;

                    // Alternates the inner button up and down; with the default heightJitter of 1,
                    // slots 0, 2 and 4 sit at -1 and slots 1, 3 and 5 at +1.
                    positionY = (buttonIndex % 2 == 1) ? heightJitter : -heightJitter;
                    levelButton.LevelIndex = btnIndex;
                    levelButton.LevelText.text = (btnIndex + 1).ToString();
                    levelButton.transform.localPosition = new Vector3(0, positionY, 0);

                    buttonObject.transform.SetParent(this.LevelSelectPages[pageIndex].transform);
                    buttonObject.name = "levelSelectButton_" + btnIndex;
                    buttonObject.transform.localScale = Vector3.one;
                }
                // Pages start hidden; UpdateLevelSelect or ShowLevelSelectCoroutine activates the
                // one to show.
                this.LevelSelectPages[pageIndex].SetActive(false);
            }
        }
        
        /// <summary>
        /// Walks every slot in order. It hides slots past FlipperManager's level count and sets
        /// each visible button's state, badges and ad prompt from save data for the given theme,
        /// then makes the selected page visible and fully opaque. Unlocking works on a running
        /// budget: unplayed levels open while the budget lasts, and both those levels and
        /// saved-but-unfinished ones use it up. Example with 10 levels where levels 1 to 5 are
        /// finished and 6 onward have no data: 6, 7 and 8 unlock (budget 3 down to 0), and 9 and 10
        /// are locked.
        /// </summary>
        public void UpdateLevelSelect(FlipperLevelManager.LevelTheme theme, int startingPage = 0)
        {
            UI.Instance.ScreenMenu.ButtonMenu.gameObject.SetActive(true);

            int numLevelSelectPages = LevelSelectPages.Length;

            // The party room and the present markers are unavailable in the World_00 theme.
            bool partyRoomAvailable = theme != FlipperLevelManager.LevelTheme.World_00;
            ButtonPartyRoom.gameObject.SetActive(partyRoomAvailable);

            // World loaded should be available...
            bool makeAvailable = true;
            // The starting page is passed through HelperFunctions.WrapInt with the pool's page
            // count, and is forced to 0 below when the world fits on one page.
            levelSelectCurrentPage = HelperFunctions.WrapInt(startingPage, 0, numLevelSelectPages);

            // See how many levels this world has
            int levelCount = FlipperManager.Instance.LevelCount;
            int levelsUncompleteAvailable = AVAILABLE_UNCOMPLETE_LEVELS;
            for (int pageIndex = 0; pageIndex < numLevelSelectPages; pageIndex++)
            {
                for (int levelSelectIndex = 0; levelSelectIndex < LEVELS_PER_PAGE; levelSelectIndex++)
                {
                    int levelIndex = pageIndex * LEVELS_PER_PAGE + levelSelectIndex;

                    // Relies on the pool having a slot for every index across all pages.
                    UILevelSelectButton curButton = levelSelectButtons[levelIndex];

                    // Turn off buttons for levels that don't exist
                    if (levelIndex >= levelCount)
                    {
                        curButton.gameObject.SetActive(false);
                        continue;
                    }
                    else if (!curButton.gameObject.activeSelf)
                    {
                        curButton.gameObject.SetActive(true);
                    }

                    // Query level data
                    LevelSaveData levelData = SaveGameManager.Active.GetLevelData(theme, levelIndex + 1);

                    {
                        // Turn off Ads view
                        if (curButton.ViewAdImage.enabled)
                        {
                            // Restores the normal load-level click, so a level whose ad unlock was
                            // just granted loses its ad prompt on refresh.
                            curButton.SetToViewAd(false, curButton.LoadLevel);
                        }
                        
                        // Levels with saved data are unlocked whatever makeAvailable says.
                        if (null != levelData)
                        {
                            // Level data has been found, so one has been completed.
                            if (levelData.LevelFinished && levelData.AllCoinsCollected && levelData.FlipParBeaten)
                            {
                                // All parts of the level have been completed, show a complete check icon
                                curButton.State = UILevelSelectButton.AvailableState.Perfect;
                            }
                            else
                            {
                                // Level has been completed, but show part of the level has not been.
                                curButton.State = UILevelSelectButton.AvailableState.Unlocked;

                                // If this button has not been specifcally completed, take an uncomplete slot away
                                if (!levelData.LevelFinished && (--levelsUncompleteAvailable <= 0))
                                {
                                    makeAvailable = false;
                                }
                            }
                        }
                        // Level has not been played, but should be available
                        else if (makeAvailable)
                        {
                            curButton.State = UILevelSelectButton.AvailableState.Unlocked;
                            // The decrement happens before the ad check, so an ad-gated level
                            // still uses up one of the open slots.
                            if (--levelsUncompleteAvailable <= 0)
                            {
                                makeAvailable = false;
                            }

                            // Should this level require an advertisement unlock?
                            if (SaveGameManager.Active.DoesLevelRequireAdvertisementUnlock(theme, levelIndex + 1))
                            {
                                // levelIndex is declared inside the loop body, so each closure
                                // captures its own value; that zero-based index reaches
                                // OnLevelUnlockAdvertisementComplete as the ad's data.
                                curButton.SetToViewAd(true, delegate ()
                                {
                                    TorusAds.Instance.ShowRewardedVideoAd(OnLevelUnlockAdvertisementComplete, levelIndex);
                                });
                            }
                        }
                        else
                        {
                            curButton.State = UILevelSelectButton.AvailableState.Locked;
                        }

                        if (null == levelData)
                        {
                            // If there is no level data, pretend we saved the level data as not completed to save null reference errors
                            levelData = new LevelSaveData(levelIndex, false, false, false, 999, 0, 0);
                        }

                        // Unsaved levels reach this point with the placeholder record, so all
                        // three badge flags show as not achieved.
                        curButton.LevelCompleted = levelData.LevelFinished;
                        curButton.CoinsCollected = levelData.AllCoinsCollected;
                        curButton.ParBeaten = levelData.FlipParBeaten;
                        curButton.RefreshDisplay();

                        // Slots 4, 9 and 14 of a page form the right-hand column; their present
                        // marker shows while the party room exists and the level is unfinished.
                        if (levelSelectIndex % 5 == 4)
                        {
                            curButton.SetPresentAvailable(partyRoomAvailable && !levelData.LevelFinished);
                        }
                    }
                }

                // Every page but the first is hidden here; the selected page is reactivated below.
                if (pageIndex > 0)
                {
                    LevelSelectPages[pageIndex].SetActive(false);
                }
            }
            // With at most one page of levels, paging is hidden and the page is forced to 0, so
            // the lookup below always hits page 0.
            if (levelCount <= LEVELS_PER_PAGE)
            {
                ButtonLevelSelectNext.gameObject.SetActive(false);
                ButtonLevelSelectPrev.gameObject.SetActive(false);

                // Ensure no crushes if levelCount is less than the amount for one page
                levelSelectCurrentPage = 0;
            }
            else
            {
                ButtonLevelSelectNext.gameObject.SetActive(true);
                ButtonLevelSelectPrev.gameObject.SetActive(true);
            }

            // Alpha and interactability are reset because a page that was slid out earlier was
            // left at alpha 0 and non-interactable.
            GameObject selectedLevelSelectPage = LevelSelectPages[levelSelectCurrentPage];
            CanvasGroup cg = selectedLevelSelectPage.GetComponent<CanvasGroup>();
            cg.alpha = 1;
            cg.interactable = true;
            selectedLevelSelectPage.transform.localPosition = PAGE_START_LOCAL_POSITION;
            selectedLevelSelectPage.SetActive(true);
        }

        /// <summary>
        /// The page count here comes from the world's real level count: for example, 40 levels
        /// gives ceil(40 / 15.0) = 3 pages, so wrapping skips the empty fourth page of the pool. A
        /// positive step slides the pages leftward and a negative one rightward.
        /// </summary>
        public void IncrementLevelSelect(int increment = 1)
        {
            if (isTransitioning)
            {
                return;
            }

            // Get the max number of level select screens needed
            FlipperManager manager = FlipperManager.Instance;
            int maxLevelsSelectPages = (int)(Mathf.Ceil(manager.LevelCount / (float)LEVELS_PER_PAGE));

            // No need to do anything if we have no other page to go to
            if (maxLevelsSelectPages <= 1)
            {
                return;
            }

            int oldLevelSelectCurrentPage = levelSelectCurrentPage;
            levelSelectCurrentPage += increment;

            // Wrap
            levelSelectCurrentPage = HelperFunctions.WrapInt(levelSelectCurrentPage, 0, maxLevelsSelectPages);

            if (increment > 0)
            {
                StartCoroutine(FadeLevelSelectInOut(0.25f, oldLevelSelectCurrentPage, levelSelectCurrentPage, true));
            }
            else
            {
                StartCoroutine(FadeLevelSelectInOut(0.25f, oldLevelSelectCurrentPage, levelSelectCurrentPage, false));
            }

            FlipperAudioManager.Instance.PlaySound("UI_click");
        }

        /// <summary>
        /// Slides the outgoing page toward xOffset while the incoming page travels from -xOffset to
        /// x 0, crossfading the alphas by deltaTime / fadeTime per frame. With isLeft and a
        /// fadeTime of 0.25, xOffset is -830, so the old page moves from 0 to about -830 while the
        /// new one comes from +830 to 0 over roughly a quarter second. When the outgoing alpha
        /// reaches 0, the outgoing page is deactivated and all buttons are re-enabled, which also
        /// restarts the badge animation for the new page.
        /// </summary>
        public IEnumerator FadeLevelSelectInOut(float fadeTime, int fadeOutIndex, int fadeInIndex, bool isLeft)
        {
            // Toggle whether the links are active or not whilst the two screens are transitioning
            SetButtonsInteractable(false);
            isTransitioning = true;

            // local vars
            float startTime = Time.time;
            float xOffset = 830;
            if (isLeft)
            {
                xOffset *= -1;
            }

            LevelSelectPages[fadeInIndex].SetActive(true);
            CanvasGroup canvasGroupIn = LevelSelectPages[fadeInIndex].GetComponent<CanvasGroup>();
            CanvasGroup canvasGroupOut = LevelSelectPages[fadeOutIndex].GetComponent<CanvasGroup>();

            // Start in faded state
            canvasGroupIn.alpha = 0;
            canvasGroupIn.gameObject.SetActive(true);

            // Make sure we don't interract with both screens
            canvasGroupIn.interactable = false;
            canvasGroupOut.interactable = false;

            Vector3 pos = canvasGroupOut.transform.localPosition;

            // Offset the canvas group to be off to the side by xOffset
            Vector3 StartPosIn = new Vector3(-xOffset, 24, 0);
            canvasGroupIn.transform.localPosition = StartPosIn;
            Vector3 posIn = StartPosIn;

            // Fade the canvases out
            while (canvasGroupOut.alpha > 0)
            {
                // Position uses elapsed time while alpha uses per-frame steps; both reach their
                // ends after about fadeTime.
                float lerp = (Time.time - startTime) / fadeTime;
                canvasGroupOut.alpha -= Time.deltaTime / fadeTime;
                canvasGroupIn.alpha += Time.deltaTime / fadeTime;

                pos.x = lerp * xOffset;
                canvasGroupOut.transform.localPosition = pos;

                // Equals -xOffset × (1 - lerp): at lerp 0 the incoming page sits at -xOffset, and
                // at lerp 1 it sits at 0.
                posIn.x = -(xOffset + lerp * -xOffset);
                canvasGroupIn.transform.localPosition = posIn;

                yield return null;
            }

            // Reset its position so that it is in the right location for next time it is shown
            canvasGroupIn.transform.localPosition = new Vector3(0, 24, 0);

            // Toggle canvas group interactability
            canvasGroupIn.interactable = true;
            // The outgoing page keeps alpha 0; UpdateLevelSelect or the next fade sets it again
            // before the page is shown.
            canvasGroupOut.gameObject.SetActive(false);
            isTransitioning = false;
            SetButtonsInteractable(true);
        }

        /// <summary>
        /// Clears the profile and all PlayerPrefs, then rebuilds the buttons on the current page so
        /// they show the empty save.
        /// </summary>
        public void ResetProfile()
        {
            // Reset save data
            SaveGameManager.ResetCurrentProfile();

            // Call Unity reset as some values like VC are saved in player prefs
            PlayerPrefs.DeleteAll();

            // Refresh button displays
            UpdateLevelSelect(FlipperManager.Instance.CurrentLevelTheme, levelSelectCurrentPage);
        }

        /// <summary>
        /// Replaces any existing world character with a fresh instance of the current theme's
        /// prefab. The instance is parented to the current level and placed
        /// worldCharacterDistanceFromPlayer units along x and one unit along z from the player. Its
        /// x scale is negated to mirror it, and its CharacterBrain component is disabled. A theme
        /// with no prefab leaves no character.
        /// </summary>
        private void CreateWorldCharacter()
        {
            if (worldCharacter)
            {
                Destroy(worldCharacter);
            }

            // The prefab array is indexed by the theme's enum value.
            GameObject worldCharacterPrefab = FlipperManager.Instance.worldCharacterPrefabs[(int)FlipperManager.Instance.CurrentLevelTheme];
            if (null == worldCharacterPrefab)
            {
                return;
            }

            worldCharacter = Instantiate(worldCharacterPrefab);
            Vector3 worldCharacterScale = worldCharacter.transform.localScale;
            worldCharacterScale.x *= -1;
            worldCharacter.transform.SetParent(FlipperManager.Instance.CurrentLevel.transform);
            worldCharacter.transform.position = FlipperManager.Instance.PlayerCharacter.transform.position + new Vector3(worldCharacterDistanceFromPlayer, 0, 1);
            worldCharacter.transform.rotation = Quaternion.Euler(new Vector3(0, 270, 0));
            worldCharacter.transform.localScale = worldCharacterScale;
            worldCharacter.GetComponent<CharacterBrain>().enabled = false;
        }

        /// <summary>
        /// Registering with TorusBehaviourManager is what makes UpdateScript, and so swipe
        /// handling, run while the screen is enabled.
        /// </summary>
        protected override void OnEnable()
        {
            TorusBehaviourManager.AddUpdate(this);

            LeavingLevelSelect = true;
        }

        protected override void OnDisable()
        {
            // Disabling also stops the badge coroutine, clears its particles and drops any
            // half-tracked swipe.
            if (LeavingLevelSelect && worldCharacter)
            {
                Destroy(worldCharacter);
            }

            StopAnimatingButtons();
            TorusBehaviourManager.RemoveUpdate(this);

            swipeTimer = 0;
        }

        /// <summary>
        /// Locks the screen and hides the menu button before handing over to FlipperManager's world
        /// select.
        /// </summary>
        public void LoadWorldSelect()
        {
            UI.Instance.ScreenMenu.HideMenu();
            UI.Instance.ScreenMenu.ButtonMenu.gameObject.SetActive(false);
            SetButtonsInteractable(false);
            FlipperManager.Instance.LoadWorldSelect();
        }

        /// <summary>
        /// Makes sure the world character exists, then runs the fly-in.
        /// </summary>
        public void ShowLevelSelect()
        {
            UI.Instance.ScreenMenu.ButtonMenu.gameObject.SetActive(true);

            if (null == worldCharacter)
            {
                CreateWorldCharacter();
            }

            StartCoroutine(ShowLevelSelectCoroutine());
        }

        /// <summary>
        /// Shows only the current page and applies the world's background, localised title and
        /// title colours by theme index. It then flies the UI in: everything is pushed offscreen,
        /// and after 0.5 s the page's buttons return in reverse slot order, followed by the paging
        /// buttons and the world select button. isTransitioning stays set throughout, so paging
        /// can't start mid-animation.
        /// </summary>
        private IEnumerator ShowLevelSelectCoroutine()
        {
            GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            GetComponent<RectTransform>().sizeDelta = Vector2.zero;

            for (int i = 0; i < LevelSelectPages.Length; i++)
            {
                LevelSelectPages[i].SetActive(i == levelSelectCurrentPage);
            }

            int worldSelected = (int)FlipperManager.Instance.CurrentLevelTheme;
            ScreenWorldSelect ws = UI.Instance.ScreenWorldSelect;
            worldBackground.sprite = worldBackgrounds[worldSelected];
            WorldTitle.text = HelperFunctions.Localise(FlipperManager.Instance.CurrentLevelTheme.ToString(), "world_select_", string.Empty);
            worldTitleGradient.topColor = ws.titleGradientTopColours[worldSelected];
            worldTitleGradient.bottomColor = ws.titleGradientBottomColours[worldSelected];
            worldTitleShadow.effectColor = ws.titleShadowColour[worldSelected];

            // Theme index 2 gets a smaller title font than the other themes.
            if (2 == worldSelected)
            {
                WorldTitle.fontSize = 104;
            }
            else
            {
                WorldTitle.fontSize = 125;
            }

            isTransitioning = true;
            SetButtonsOffscreen();

            yield return new WaitForSeconds(0.5f);

            float delay = 0.03f;
            int btnPosIndex = LEVELS_PER_PAGE - 1;
            // Walks from the page's last slot to its first; slot 14 starts after 0.03 s and slot 0
            // after 0.45 s, and each takes 0.15 s to reach its Awake position.
            for (int i = LEVELS_PER_PAGE * (levelSelectCurrentPage + 1) - 1; i >= LEVELS_PER_PAGE * levelSelectCurrentPage; i--)
            {
                FlipperEffectManager.MoveTo(this, levelSelectButtons[i].gameObject, buttonPositions[btnPosIndex], 0.15f, FlipperEffectManager.TransformData.TransitionType.Smooth, null, true, delay * (LEVELS_PER_PAGE - btnPosIndex));
                btnPosIndex--;
            }

            FlipperEffectManager.MoveTo(this, ButtonLevelSelectNext.gameObject, nextPageBtnPos, 0.25f, FlipperEffectManager.TransformData.TransitionType.Smooth, null, true, 0);
            // Waits on the Prev button's move, which starts 0.05 s later and so finishes after the
            // Next button's.
            yield return FlipperEffectManager.MoveTo(this, ButtonLevelSelectPrev.gameObject, prevPageBtnPos, 0.25f, FlipperEffectManager.TransformData.TransitionType.Smooth, null, true, 0.05f);

            // Slides the world select button from its offscreen position back to the one saved in
            // Awake over 0.25 s; the coroutine does not wait for this.
            TransitionManager.StartTransition(delegate(object position) {
                worldSelect.anchoredPosition = (Vector2)position;
            }, new object[] { worldSelect.anchoredPosition, worldSelectBtnPos }, 0.25f, TransitionCurve.LinearCurve);

            isTransitioning = false;
            SetButtonsInteractable(true);
        }

        /// <summary>
        /// Level buttons become interactable only if they are unlocked. Turning buttons on also
        /// restarts the random badge animation; turning them off stops it and clears its particles.
        /// </summary>
        public void SetButtonsInteractable(bool interactable)
        {
            ButtonLevelSelectNext.interactable = interactable;
            ButtonLevelSelectPrev.interactable = interactable;
            ButtonPartyRoom.interactable = interactable;

            worldSelect.GetComponent<Button>().interactable = interactable;
            ButtonWorldSelectLogo.interactable = interactable;

            foreach (UILevelSelectButton li in levelSelectButtons)
            {
                li.Button.interactable = interactable ? li.State != UILevelSelectButton.AvailableState.Locked : false;
            }

            if (interactable)
            {
                AnimateButtons();
            }
            else
            {
                StopAnimatingButtons();
            }
        }

        /// <summary>
        /// Zeroes the lifetime of every live particle and writes the particles back, so existing
        /// particles expire instead of playing out.
        /// </summary>
        private static void StopParticleSystem(ParticleSystem particleSystem)
        {
            int numParticles = particleSystem.particleCount;
            ParticleSystem.Particle[] liveParticles = new ParticleSystem.Particle[numParticles];
            particleSystem.GetParticles(liveParticles);

            for (int i = 0; i < numParticles; i++)
            {
                liveParticles[i].lifetime = 0.0f;
            }

            particleSystem.SetParticles(liveParticles, numParticles);
        }

        /// <summary>
        /// Can be called repeatedly, because the coroutine handle is cleared after stopping.
        /// </summary>
        private void StopAnimatingButtons()
        {
            StopParticleSystem(LevelUncompletedBadgeParticleEffect);
            StopParticleSystem(CoinsUncollectedBadgeParticleEffect);
            StopParticleSystem(ParUnbeatenBadgeParticleEffect);

            if (null != animateButtonCoroutine)
            {
                StopCoroutine(animateButtonCoroutine);
                animateButtonCoroutine = null;
            }
        }

        /// <summary>
        /// Stops any running cycle first, so only one animation coroutine runs at a time.
        /// </summary>
        public void AnimateButtons()
        {
            StopAnimatingButtons();

            animateButtonCoroutine = StartCoroutine(AnimateRandomButtons());
        }

        /// <summary>
        /// Candidates are the current page's unlocked buttons plus every right-column button, which
        /// can still wobble its present marker while locked. Each round picks candidates in random
        /// order without repeats, waiting 10 to 15 s before each pick, then refills; it loops until
        /// StopAnimatingButtons ends it. An unlocked button wobbles its number. An ad button then
        /// pulses its ad badge; otherwise its three badges play 0.3 s apart, each shining and
        /// scaling 1 to 1.4 to 1 if earned, or emitting one particle at its shadow if not.
        /// </summary>
        IEnumerator AnimateRandomButtons()
        {
            List<UILevelSelectButton> currentPageButtons = new List<UILevelSelectButton>();

            int curPageStartIndex = LEVELS_PER_PAGE * levelSelectCurrentPage;
            for (int i = curPageStartIndex; i < curPageStartIndex + LEVELS_PER_PAGE; i++)
            {
                UILevelSelectButton button = levelSelectButtons[i];
                // LevelIndex % 5 equals the column because a page holds 15 slots, a multiple of 5.
                if (button.State == UILevelSelectButton.AvailableState.Locked && button.LevelIndex % 5 != 4)
                {
                    continue;
                }

                currentPageButtons.Add(button);
            }

            yield return null;

            object[] badgeScales = new object[] { 1f, 1.4f, 1f };
            float transitionTime = 1.4f;
            float shineTime = 2f;
            float animationDelay = 0.3f;
            Vector2 delayMinMax = new Vector2(10, 15);

            int previousIndex = -1;
            while (true)
            {
                List<int> indices = new List<int>();
                for (int i = 0; i < currentPageButtons.Count; i++)
                {
                    indices.Add(i);
                }
                do
                {
                    yield return new WaitForSeconds(UnityEngine.Random.Range(delayMinMax.x, delayMinMax.y));

                    int randomIndexIndex;
                    int index = -1;
                    do
                    {
                        // index into indices
                        randomIndexIndex = UnityEngine.Random.Range(0, indices.Count - 1);
                        // actual value at indices
                        index = indices[randomIndexIndex];
                    } while (index == previousIndex);

                    // Kept across refills, so the first pick of a new round is rejected if it
                    // matches the last pick of the previous round.
                    previousIndex = index;

                    UILevelSelectButton button = currentPageButtons[index];
                    // Removing by position limits each candidate to one pick per round.
                    indices.RemoveAt(randomIndexIndex);

                    bool isLocked = UILevelSelectButton.AvailableState.Locked == button.State;

                    if (!isLocked)
                    {
                        // Wobble the text
                        Transform textTransform = button.LevelText.transform;

                        // The number swings through ±10 degrees twice over 1.4 + 0.3 × 4 = 2.6 s,
                        // ending at 0.
                        TransitionManager.StartTransition(delegate (object value)
                        {
                            textTransform.localEulerAngles = Vector3.forward * (float)value;
                        }, 
                        new object[] { textTransform.localEulerAngles.z, 0f, -10f, 0f, 10f, 0f, -10f, 0f, 10f, 0f },
                        transitionTime + animationDelay * 4f, 
                        TransitionManager.TransitionSmooth);
                    }

                    if (button.LevelIndex % 5 == 4)
                    {
                        Transform presentTransform = button.PresentAvailableImage.transform;
                        // The present marker rocks through ±5 degrees over the same 2.6 s.
                        TransitionManager.StartTransition(delegate (object value)
                        {
                            presentTransform.localEulerAngles = Vector3.forward * (float)value;
                        }, 
                        new object[] { presentTransform.localEulerAngles.z, 0f, 5f, 0f, -5f, 0f, 5f, 0f, -5f, 0f },
                        transitionTime + animationDelay * 4f,
                        TransitionManager.TransitionSmooth);
                    }

                    // Leave some space during the wobbles
                    yield return new WaitForSeconds(animationDelay);

                    // Show the Ad badge is an advertisement unlock
                    if (button.ViewAdImage.enabled)
                    {
                        // Pulse the scale between 1 and 0.8
                        Transform viewAdTransform = button.ViewAdImage.transform;
                        // The ad badge pulses three times between scale 1 and 0.8 over 1.4 + 0.3 ×
                        // 2 = 2.0 s, and the loop waits 0.9 s before moving on.
                        TransitionManager.StartTransition(delegate (object value)
                        {
                            viewAdTransform.localScale = Vector3.one * (float)value;
                        },
                        new object[] { viewAdTransform.localScale.x, 1f, 0.8f, 1f, 0.8f, 1f, 0.8f, 1f },
                        transitionTime + animationDelay * 2f, 
                        TransitionManager.TransitionSmooth);

                        yield return new WaitForSeconds(animationDelay * 3f);
                    }
                    else if (!isLocked)
                    {
                        // Show celebration effect on completion badge
                        if (button.LevelCompleted)
                        {
                            button.LevelCompleteBadge.ShowShine(shineTime);

                            Transform iconTransform = button.LevelCompleteBadge.Icon.transform;

                            TransitionManager.StartTransition(delegate (object value)
                            {
                                iconTransform.localScale = Vector3.one * (float)value;
                            },
                            badgeScales,
                            transitionTime,
                            TransitionManager.TransitionExponential);
                        }
                        else
                        {
                            // An unfinished level gets a single particle from the shared effect,
                            // moved to this badge before emitting.
                            LevelUncompletedBadgeParticleEffect.transform.position = button.LevelCompleteBadge.Shadow.transform.position;
                            LevelUncompletedBadgeParticleEffect.Emit(1);
                        }

                        yield return new WaitForSeconds(animationDelay);

                        // Show celebration effect on coins collected badge
                        if (button.CoinsCollected)
                        {
                            button.CoinsCollectedBadge.ShowShine(shineTime);

                            Transform iconTransform = button.CoinsCollectedBadge.Icon.transform;

                            TransitionManager.StartTransition(delegate (object value)
                            {
                                iconTransform.localScale = Vector3.one * (float)value;
                            },
                            badgeScales,
                            transitionTime,
                            TransitionManager.TransitionSmooth);
                        }
                        else
                        {
                            CoinsUncollectedBadgeParticleEffect.transform.position = button.CoinsCollectedBadge.Shadow.transform.position;
                            CoinsUncollectedBadgeParticleEffect.Emit(1);
                        }

                        yield return new WaitForSeconds(animationDelay);

                        // Show celebration effect on FLIP par badge
                        if (button.ParBeaten)
                        {
                            button.ParBeatenBadge.ShowShine(shineTime);

                            Transform iconTransform = button.ParBeatenBadge.Icon.transform;

                            TransitionManager.StartTransition(delegate (object value)
                            {
                                iconTransform.localScale = Vector3.one * (float)value;
                            },
                            badgeScales,
                            transitionTime,
                            TransitionManager.TransitionExponential);
                        }
                        else
                        {
                            ParUnbeatenBadgeParticleEffect.transform.position = button.ParBeatenBadge.Shadow.transform.position;
                            ParUnbeatenBadgeParticleEffect.Emit(1);
                        }

                        yield return new WaitForSeconds(animationDelay);
                    }
                } while (indices.Count > 0);
            }
        }

        /// <summary>
        /// Finished and Unsupported both grant the unlock. The screen fades, and the level index is
        /// taken from the ad's data (an int or a UILevelSelectButton), or else from the save's
        /// available-level count. A placeholder unfinished record is saved for level index + 1, the
        /// buttons are refreshed, and that level is loaded. Example: the ad for button "5" passes
        /// 4, so level 5 gets a save record and level 5 loads. Any other result only re-enables
        /// this screen's buttons.
        /// </summary>
        public void OnLevelUnlockAdvertisementComplete(TorusAds.AdResult result, object data)
        {
            switch (result)
            {
                case TorusAds.AdResult.Finished:
                case TorusAds.AdResult.Unsupported:
                    {
                        if (result == TorusAds.AdResult.Unsupported)
                        {
                            TDebug.Log("Ads currently unsupported");
                        }

                        UI.Instance.StartCoroutine(UI.Instance.FadeInAndOut(true, "", 0));

                        FlipperManager manager = FlipperManager.Instance;
                        FlipperLevelManager.LevelTheme theme = manager.CurrentLevelTheme;

                        int levelIndex = -1;
                        if (null != data)
                        {
                            if (data is int)
                            {
                                levelIndex = (int)data;
                            }
                            else
                            {
                                UILevelSelectButton levelSelectButton = data as UILevelSelectButton;
                                if (null != levelSelectButton) {
                                    levelIndex = levelSelectButton.LevelIndex;
                                }
                            }
                        }

                        if (-1 == levelIndex)
                        {
                            Debug.LogWarning("Unable to obtain newlyUnlockedLevel. Was the data attached to the ShowAd function? Basing unlocked level on save data.");
                            levelIndex = SaveGameManager.Active.GetNumLevelsAvailable(theme);
                        }

                        // Saving a record, even an unfinished one, is what UpdateLevelSelect
                        // treats as unlocked.
                        if (levelIndex <= manager.CalculateNumberOfLevels(theme))
                        {
                            // Set level data to complete with no stars and no par
                            SaveGameManager.Active.SaveLevelData(theme, levelIndex + 1, new LevelSaveData(levelIndex, false, false, false, 999, 0, 0));

                            // Reload level select so it is unlocked
                            UpdateLevelSelect(theme, levelSelectCurrentPage);
                        }
                        else
                        {
                            TDebug.Log("Our level count is greater than our number of levels for this world?");
                        }

                        // Load adverisement unlocked level in
                        int newLevelIndex = levelIndex + 1;
                        // Loads the level whether or not the record was saved.
                        manager.LoadPlatformerLevel(newLevelIndex, true, "MU_sting_neutral");
                    }
                    break;

                default:
                    {
                        SetButtonsInteractable(true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Does nothing for a theme without a world character prefab, and never starts a second
        /// intro while one is running.
        /// </summary>
        public void PlayIntroCutscene()
        {
            if (null == FlipperManager.Instance.worldCharacterPrefabs[(int)FlipperManager.Instance.CurrentLevelTheme])
            {
                return;
            }

            if (introCoroutine == null)
            {
                introCoroutine = StartCoroutine(PlayIntroCoroutine());
            }
        }

        /// <summary>
        /// Covers the screen, hides the menu and level-select UI, and stages the player at the
        /// level start beside the world character. It then plays the chat bubble animations, the
        /// camera's world intro and both characters' intro animation before fading back in. It
        /// waits until either character leaves its LevelSelectIntro state, then runs
        /// EndIntroCutscene; the skip display's callback is SkipIntro. If either Animator is
        /// missing, it only fades back in.
        /// </summary>
        private IEnumerator PlayIntroCoroutine()
        {
            UI ui = UI.Instance;
            Character playerCharacter = FlipperManager.Instance.PlayerCharacter;
            FlipperLevelManager.LevelTheme worldTheme = FlipperManager.Instance.CurrentLevelTheme;

            ui.ScreenMenu.SetCharacterCustomisationEnabled(false);

            // Waits for the fade to cover the screen before anything is moved.
            yield return StartCoroutine(ui.FadeInAndOut(true, "", 0.5f));
            ui.ScreenMenu.gameObject.SetActive(false);

            if (null == worldCharacter)
            {
                CreateWorldCharacter();
            }

            Animator playerCharacterAnimator = playerCharacter.GetComponent<Animator>();
            Animator worldCharacterAnimator = null != worldCharacter ? worldCharacter.GetComponent<Animator>() : null;

            if (null == worldCharacterAnimator || null == playerCharacterAnimator)
            {
                ui.StartCoroutine(ui.FadeInAndOut(false, "", 0.5f));
                yield break;
            }

            playerCharacter.StateChange(Character.CharacterState.INVALID);
            playerCharacterAnimator.Play("Idle_01");

            // Move character to intro start point
            playerCharacter.TeleportFoxToLocation(FlipperManager.Instance.CurrentLevel.StartLocation);
            playerCharacter.transform.localRotation = Quaternion.Euler(0, 90, 0);
            playerCharacter.transform.localScale = Vector3.one;
            Vector3 worldCharacterLocalPos = worldCharacter.transform.localPosition;
            // The world character's z goes from 1 to 0 for the cutscene; EndIntroCutscene restores
            // 1.
            worldCharacterLocalPos.z = 0;
            worldCharacter.transform.localPosition = worldCharacterLocalPos;

            foreach (Button btn in childButtons)
            {
                btn.gameObject.SetActive(false);
            }
            playerCharacterAnimator.SetBool("skipAnims", true);
            WorldTitle.transform.parent.gameObject.SetActive(false);
            SetButtonsOffscreen();

            skipCutsceneDisplay = SkipFingerDisplay.Create(ui.transform, 0.75f, SkipIntro);
            playerCharacterAnimator.SetBool("skipAnims", false);

            List<Animation> chatBubbleAnimations = new List<Animation>();
            // Every GameObject in the theme's Cutscenes resources folder is instantiated. Only
            // those with an Animation are staged at the player and played, but all of them are
            // destroyed in EndIntroCutscene.
            cutsceneChatBubbles = Resources.LoadAll<GameObject>(string.Format("Cutscenes/{0}", worldTheme.ToString()));
            if (cutsceneChatBubbles != null)
            {
                for (int i = 0; i < cutsceneChatBubbles.Length; i++)
                {
                    if (null == cutsceneChatBubbles[i])
                    {
                        continue;
                    }
                    cutsceneChatBubbles[i] = Instantiate(cutsceneChatBubbles[i]);
                    if (null != cutsceneChatBubbles[i].GetComponent<Animation>())
                    {
                        chatBubbleAnimations.Add(cutsceneChatBubbles[i].GetComponent<Animation>());
                        int animationIndex = chatBubbleAnimations.Count - 1;
                        chatBubbleAnimations[animationIndex].Stop();
                        chatBubbleAnimations[animationIndex].transform.position = playerCharacter.transform.position;
                        chatBubbleAnimations[animationIndex].transform.localPosition += new Vector3(0, 0, 0);
                        chatBubbleAnimations[animationIndex].transform.rotation = Quaternion.Euler(0, 90, 0);
                    }
                }
            }

            Camera.main.GetComponent<SmoothCameraFollow>().PlayWorldIntroCutscene(worldTheme);

            //Play the cutsceneChatBubble
            for (int i = 0; i < chatBubbleAnimations.Count; i++)
            {
                chatBubbleAnimations[i].Play();
            }

            // The triggers are set only after both Animators report being initialised.
            while (!playerCharacterAnimator.isInitialized
                || !worldCharacterAnimator.isInitialized)
            {
                yield return null;
            }

            // Ensure the animations trigger...
            playerCharacterAnimator.SetTrigger("levelSelectIntro");
            worldCharacterAnimator.SetTrigger("levelSelectIntro");
            // Unmirrors the world character for the intro; EndIntroCutscene restores the negative
            // x scale.
            worldCharacter.transform.localScale = Vector3.one;

            yield return StartCoroutine(ui.FadeInAndOut(false, "", 0.5f));

            // The loop exits as soon as either character is no longer in LevelSelectIntro.
            while (playerCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("LevelSelectIntro")
                 && worldCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("LevelSelectIntro"))
            {
                yield return null;
            }

            yield return StartCoroutine(EndIntroCutscene());
        }

        /// <summary>
        /// Stops the intro coroutine, fires skipIntro on both characters, and ends the cutscene the
        /// same way a full run does. introCoroutine stays set until that ending finishes, so
        /// PlayIntroCutscene can't restart in between.
        /// </summary>
        private void SkipIntro()
        {
            // Stop intro coroutine, and play the skip animation
            if (introCoroutine != null)
            {
                StopCoroutine(introCoroutine);
            }
            FlipperManager.Instance.PlayerCharacter.GetComponent<Animator>().SetTrigger("skipIntro");
            worldCharacter.GetComponent<Animator>().SetTrigger("skipIntro");

            StartCoroutine(EndIntroCutscene());
        }

        /// <summary>
        /// Tears down the skip display and chat bubbles, restores the camera, menu and player
        /// control, and records the intro as played for the current world. It then puts the world
        /// character back to its mirrored scale and z of 1, reshows the UI, and runs the normal
        /// fly-in before clearing introCoroutine.
        /// </summary>
        private IEnumerator EndIntroCutscene()
        {
            if (null != skipCutsceneDisplay)
            {
                Destroy(skipCutsceneDisplay.gameObject);
            }

            if (cutsceneChatBubbles != null)
            {
                for (int i = 0; i < cutsceneChatBubbles.Length; i++)
                {
                    Destroy(cutsceneChatBubbles[i]);
                }
                cutsceneChatBubbles = null;
            }

            Camera.main.GetComponent<SmoothCameraFollow>().FinishCameraAnimation();
            UI ui = UI.Instance;
            ui.ZoomMenuSelect(false);
            ui.ScreenMenu.gameObject.SetActive(true);
            ui.ScreenMenu.SetCharacterCustomisationEnabled(true);

            SaveGameManager.Active.SetWorldIntroPlayed(FlipperManager.Instance.CurrentLevelTheme, true);
            FlipperManager.Instance.RestorePlayerControl();

            // Reset positions...
            if (worldCharacter)
            {
                worldCharacter.transform.localScale = new Vector3(-1, 1, 1);
                Vector3 worldCharacterLocalPos = worldCharacter.transform.localPosition;
                worldCharacterLocalPos.z = 1;
                worldCharacter.transform.localPosition = worldCharacterLocalPos;
            }

            foreach (Button btn in childButtons)
            {
                btn.gameObject.SetActive(true);
            }
            WorldTitle.transform.parent.gameObject.SetActive(true);

            yield return StartCoroutine(ShowLevelSelectCoroutine());

            introCoroutine = null;
            yield break;
        }

        /// <summary>
        /// Pushes the current page's buttons to y 1000, the Next and Prev buttons to x +1000 and
        /// -1000, and the world select button to y -1000, keeping their other coordinates;
        /// ShowLevelSelectCoroutine later moves them back to the positions saved in Awake.
        /// </summary>
        private void SetButtonsOffscreen()
        {
            float yOffscreen = 1000.0f;
            // set level selects offscreen
            for (int buttonIndex = levelSelectCurrentPage * LEVELS_PER_PAGE; buttonIndex < (levelSelectCurrentPage + 1) * LEVELS_PER_PAGE; buttonIndex++)
            {
                Vector3 pos = levelSelectButtons[buttonIndex].transform.localPosition;
                pos.y = yOffscreen;
                levelSelectButtons[buttonIndex].transform.localPosition = pos;
            }

            ButtonLevelSelectNext.transform.localPosition = new Vector3(yOffscreen, nextPageBtnPos.y, nextPageBtnPos.z);
            ButtonLevelSelectPrev.transform.localPosition = new Vector3(-yOffscreen, prevPageBtnPos.y, prevPageBtnPos.z);

            worldSelect.GetComponent<RectTransform>().anchoredPosition = new Vector2(worldSelectBtnPos.x, -yOffscreen);
        }

        /// <summary>
        /// Integer division gives a zero-based page: levels 1 to 15 map to page 0, and level 16
        /// maps to (16 - 1) / 15 = 1.
        /// </summary>
        public static int GetPageNumberFromLevelNumber(int levelNumber)
        {
            return (int)Mathf.Ceil((levelNumber - 1) / LEVELS_PER_PAGE);
        }
    }
}
