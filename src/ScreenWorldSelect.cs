/*
 * Runs the world select screen, where the player steps through level themes one at a time. When
 * enabled it spawns one character per non-null world prefab and starts a coroutine that refreshes
 * the UI for the current theme and slides the buttons in from offscreen. Swipes and arrow buttons
 * step the theme without wrapping, save it, and redraw the purchase and play buttons, title,
 * colours and badge count from per-world arrays indexed by theme number. After the camera reaches
 * the world's midpoint, a coroutine repositions the player character. While displayCoroutine is
 * non-null, swipe input is ignored.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace Briteto
{
	[Serializable]
	public class ScreenWorldSelect : TorusBehaviour
	{
		/// <summary>
		/// The half width of a world select level
		/// </summary>
		public static float WORLD_SELECT_BASE_LEVEL_HALFWIDTH = 10f;

		/// <summary>
		/// The full width of the world select level
		/// </summary>
		public static float WORLD_SELECT_BASE_LEVEL_WIDTH = FlipperManager.WORLD_SELECT_ADDITIVE_LEVEL_OFFSET.x * 2f;
		
		/// <summary>
		/// The localisation code for ads being purchased
		/// </summary>
		private static string localisationCodeWorldPurchased = "hud_ads_disabled";
		
		/// <summary>
		/// The localisation code for ads not being purchased
		/// </summary>
		private static string localisationCodeWorldNotPurchased = "hud_ads_enabled";

		/// <summary>
		/// Local units below their resting place that the purchase, play and badge elements start
		/// from before sliding in. The arrows start offscreenBufferWidth to either side instead.
		/// </summary>
		private const float offscreenBuffer = 500f;
		private const float offscreenBufferWidth = 1000f;

		/// <summary>
		/// While false, the next camera arrival places the player beside the world midpoint instead
		/// of checking visibility. It is set true there, and nothing in this class sets it back.
		/// </summary>
		public bool WorldSelectCharacterPositioned { get; set; }

		/// <summary>
		/// Set true on every enable. If it is still true when the screen is disabled, the spawned
		/// world characters are destroyed, so clearing it first keeps them.
		/// </summary>
		public bool LeavingWorldSelect { get; set; }

		#region Public Components
		public Text numBadges;
		public Text worldText;
		public Text playGameText;
		public Text adsStatusText;
		public Text worldPriceText;
		public Text characterName;


		public RectTransform playText;

		public Button buttonPurchaseWorld;
		public Button buttonContinueWithTrailers;
		public Button buttonWorldTitle;

		public Transform nextWorldArrow;
		public Transform prevWorldArrow;
		public Transform badgesHolder;

		public Image titleBackground;
		public Gradient titleGradient;
		public Shadow titleShadow;
		public Text featuringText;

		public Gradient characterNameGradient;
		#endregion
		#region Public Data Fields

		/// <summary>
		/// All per-world arrays below are indexed by the theme's integer value, so each needs an
		/// entry for every theme that can be selected.
		/// </summary>
		public string[] characterLocalisationCodesPerWorld;
		public string[] featuringTextCodesPerWorld;
		public Sprite[] titleBackgroundsPerWorld;
		public Color32[] titleShadowColour;
		public Color32[] featuringTextColor;

		[HideInInspector]
		[SerializeField]
		public Color32[] titleGradientTopColours;
		[SerializeField]
		[HideInInspector]
		public Color32[] titleGradientBottomColours;

		[HideInInspector]
		[SerializeField]
		public Color32[] characterNameGradientTopColours;
		[SerializeField]
		[HideInInspector]
		public Color32[] characterNameGradientBottomColours;

		#endregion
		#region Private Variables

		/// <summary>
		/// The animator attached to this screen
		/// </summary>
		private Animator myAnimator;

		/// <summary>
		/// The world not purchased offset to the buttons parent
		/// </summary>
		private float xWorldNotPurchasedOffset;

		/// <summary>
		/// Cached in OnEnable, not Awake, so every method that uses it needs the screen to have
		/// been enabled first.
		/// </summary>
		private FlipperManager flipperManager;

		/// <summary>
		/// One slot per prefab in FlipperManager.worldCharacterPrefabs. A slot stays null where the
		/// prefab is null, and the whole array is null after CleanUpWorldCharacters.
		/// </summary>
		private GameObject[] worldCharacters;

		private Sprite playWithAdsBtnBackground;
		private Sprite playBtnBackground;
		private Vector3 playWithAdsAnchoredPos;

		private Button nextWorldButton;
		private Button prevWorldButton;
		/// <summary>
		/// Seconds left in which a release still counts as a swipe.
		/// </summary>
		private float swipeTimer;
		private Vector2 startTouchPos;
		#endregion

		#region Private Coroutine Variables

		/// <summary>
		/// The display coroutine holder
		/// Used to prevent input during Coroutines
		/// </summary>
		Coroutine displayCoroutine;
		#endregion
		
		#region MonoBehaviour Functions

		protected override void Awake()
		{
			// Captures the not-purchased look from the inspector layout. The purchased branch of
			// UpdateWorldSelect overwrites the sprite, text position and button x, so these must
			// be read before any update runs.
			playWithAdsBtnBackground = buttonContinueWithTrailers.GetComponent<Image>().sprite;
			playBtnBackground = buttonPurchaseWorld.GetComponent<Image>().sprite;

			playWithAdsAnchoredPos = playText.anchoredPosition;
			
			//assign values
			xWorldNotPurchasedOffset = buttonContinueWithTrailers.transform.localPosition.x;

			myAnimator = GetComponent<Animator>();
			nextWorldButton = nextWorldArrow.GetComponent<Button>();
			prevWorldButton = prevWorldArrow.GetComponent<Button>();

			if(null == myAnimator)
			{
				TDebug.LogError("No animator attached to ScreenWorldSelect! Title display won't work.");
			}
		}

		public override void UpdateScript()
		{
			UpdateSwipes();
		}
		
		protected override void OnEnable()
		{
			flipperManager = FlipperManager.Instance;

			// SetArrowButtonsInteractable also adds and removes this registration, which controls
			// whether UpdateSwipes runs.
			TorusBehaviourManager.AddUpdate(this);

			Display();

			LeavingWorldSelect = true;
		}
		
		protected override void OnDisable()
		{
			TorusBehaviourManager.RemoveUpdate(this);

			if (LeavingWorldSelect)
			{
				CleanUpWorldCharacters();
			}
			// Cleared so a press held across a disable cannot complete a swipe after the screen is
			// re-enabled.
			swipeTimer = 0f;
		}
		#endregion

		private void UpdateSwipes()
		{
			// Blocks swipes while DisplayWorldSelect is still sliding the buttons in.
			if (displayCoroutine != null)
			{
				return;
			}

			if (Input.GetMouseButtonDown(0))
			{
				// A press opens a window of UI.SWIPE_TIME seconds; a release after it runs out is
				// ignored.
				swipeTimer = UI.SWIPE_TIME;
				startTouchPos = Input.mousePosition;
			}

			if (swipeTimer > 0)
			{
				swipeTimer -= Time.deltaTime;

				if (Input.GetMouseButtonUp(0))
				{
					Vector2 endTouchPos = Input.mousePosition;
					// The end position relative to the start position
					Vector2 swipePos = endTouchPos - startTouchPos;
					// Only horizontal movement counts toward the swipe.
					swipePos.y = 0f;

					// The squared length is compared, so the threshold is in squared pixels. For
					// example, a 60-pixel drag gives 3600.
					if (swipePos.sqrMagnitude > UI.SWIPE_THRESHOLD)
					{
						// A rightward drag goes to the previous world and a leftward drag to the
						// next one. Invoking onClick runs the listeners even when the button is
						// not interactable.
						if (Vector2.Dot(swipePos, Vector2.right) > 0)
						{
							prevWorldButton.onClick.Invoke();
						}
						else
						{
							nextWorldButton.onClick.Invoke();
						}
					}
					// Cleared so a single release is handled only once.
					swipeTimer = 0f;
				}
			}
		}

		public void CreateWorldCharacters()
		{
			// Running it again is a no-op until CleanUpWorldCharacters empties the array.
			if (worldCharacters != null && worldCharacters.Length > 0)
			{
				//already created
				return;
			}

			float xPos = 0f;

			worldCharacters = new GameObject[flipperManager.worldCharacterPrefabs.Length];
			for (int i = 0; i < worldCharacters.Length; i++)
			{
				if (null == flipperManager.worldCharacterPrefabs[i])
				{
					continue;
				}

				worldCharacters[i] = Instantiate(flipperManager.worldCharacterPrefabs[i]);

				// Puts the character a quarter halfwidth right of its world's midpoint. For
				// example, i = 2 gives 10 + 2 × WIDTH + 2.5, which is 2.5 right of midpoint 10 + 2
				// × WIDTH.
				xPos = (WORLD_SELECT_BASE_LEVEL_HALFWIDTH + (i * WORLD_SELECT_BASE_LEVEL_WIDTH) + (WORLD_SELECT_BASE_LEVEL_HALFWIDTH / 4f));
				worldCharacters[i].transform.position = new Vector3(xPos, 3f, 1f);
				worldCharacters[i].transform.rotation = Quaternion.Euler(new Vector3(0f, 270f, 0f));
				worldCharacters[i].transform.localScale = new Vector3(-1f, 1f, 1f);
			}
		}

		public void CleanUpWorldCharacters()
		{
			// The null check in the loop condition makes this safe to call before creation or
			// twice in a row.
			for (int i = 0; worldCharacters != null && worldCharacters.Length > i; i++)
			{
				// Unity's null test skips slots whose prefab was null and objects that are already
				// destroyed.
				if (worldCharacters[i])
				{
					Destroy(worldCharacters[i]);
				}
			}
			worldCharacters = null;
		}

		public void IncrementWorldSelect(int increment = 1)
		{
			// Increment the level theme without wrapping
			int currentLevelTheme = (int)flipperManager.CurrentLevelTheme;
			currentLevelTheme += increment;
			// Rejects moves past either end. For example, theme 0 with increment -1 gives -1 and
			// logs a warning without changing anything.
			if (currentLevelTheme >= (int)FlipperLevelManager.LevelTheme.Count || currentLevelTheme < 0)
           	{
				TDebug.LogWarning ("We are no longer wrapping world select!");
				return;
			}
            FlipperAudioManager.Instance.PlaySound("UI_whoosh");

            // Stops every coroutine on this behaviour, including a pending fox teleport from the
            // previous step, so only the new world's teleport runs.
            StopAllCoroutines();
			UpdateWorldSelect(currentLevelTheme, false);
			// Save world selected
			PlayerPrefs.SetInt ("currentTheme", currentLevelTheme);
			PlayerPrefs.Save();

			FlipperBackgroundManager.Instance.ChangeToTheme(currentLevelTheme);
		}
		
		private void UpdateWorldSelect(int worldSelected, bool foxTeleportOnScreen)
		{
			//Update current world
			FlipperLevelManager.LevelTheme selectedLevelTheme = (FlipperLevelManager.LevelTheme) worldSelected;
			// The theme and LevelCount are set first because the badge total below multiplies
			// LevelCount.
			flipperManager.CurrentLevelTheme = selectedLevelTheme;
			flipperManager.LevelCount = flipperManager.CalculateNumberOfLevels(selectedLevelTheme);

            var saveWorldData = SaveGameManager.Active.WorldSaveData;
            // Save data may hold fewer worlds than there are themes. A missing entry counts as not
            // unlocked, with 0 badges.
            var hasSaveDataForWorld = saveWorldData != null && saveWorldData.Count > (int)selectedLevelTheme;

			if (hasSaveDataForWorld && SaveGameManager.Active.WorldSaveData[(int) selectedLevelTheme].worldUnlocked)
			{
				// World already purchased
				buttonPurchaseWorld.gameObject.SetActive(false);
				adsStatusText.text = HelperFunctions.Localise(localisationCodeWorldPurchased);
				buttonContinueWithTrailers.GetComponent<Image>().sprite = playBtnBackground;
				// In the unlocked branch the play button is centred at x = 0 and its text at (0,
				// 10). The else branch restores the positions captured in Awake.
				playText.anchoredPosition = new Vector3(0, 10, 0);

				Vector3 temp = buttonContinueWithTrailers.transform.localPosition;
				temp.x = 0f;
				buttonContinueWithTrailers.transform.localPosition = temp;
				buttonContinueWithTrailers.gameObject.SetActive(true);
			}
			else
			{
				// World not yet purchased
				buttonPurchaseWorld.gameObject.SetActive(true);
				adsStatusText.text = HelperFunctions.Localise(localisationCodeWorldNotPurchased);
				buttonContinueWithTrailers.GetComponent<Image>().sprite = playWithAdsBtnBackground;
				playText.anchoredPosition = playWithAdsAnchoredPos;

				worldPriceText.text = string.Empty;
				// The price text is emptied first, then handed to SetWorldPrice to fill for this
				// theme.
				FlipperIAPManager.Instance.SetWorldPrice(selectedLevelTheme, worldPriceText);

				Vector3 temp = buttonContinueWithTrailers.transform.localPosition;
				temp.x = xWorldNotPurchasedOffset;
				buttonContinueWithTrailers.transform.localPosition = temp;
			}

			// Enable World Character Prefab
			if (worldCharacters[worldSelected])
			{
				worldCharacters[worldSelected].SetActive(true);
			}

			//Update Position of camera
			Vector3 targetLocatorPosition = flipperManager.worldSelectCameraLocator.localPosition;
			// Midpoint of the selected world. For example, world 2 gives 10 + 2 ×
			// WORLD_SELECT_BASE_LEVEL_WIDTH. The camera locator moves here.
			float midPoint = WORLD_SELECT_BASE_LEVEL_HALFWIDTH + (WORLD_SELECT_BASE_LEVEL_WIDTH * worldSelected);
			targetLocatorPosition.x = midPoint;
			flipperManager.worldSelectCameraLocator.localPosition = targetLocatorPosition;

			//Move character
			Vector3 characterDestination = flipperManager.PlayerCharacter.transform.position;
			// The player's target is half a halfwidth (5) left of the midpoint, opposite the world
			// character, which sits 2.5 to the right.
			characterDestination.x = midPoint - (WORLD_SELECT_BASE_LEVEL_HALFWIDTH / 2f);

            var numBadgesAcquired = hasSaveDataForWorld ? SaveGameManager.Active.WorldSaveData[(int)selectedLevelTheme].GetNumberOfBadgesAcquired() : 0;

            //Update Level Progress Text
			numBadges.text = numBadgesAcquired + "/" + (flipperManager.LevelCount * ScreenPostGame.BADGE_COUNT);

			//Update Featuring Text
			featuringText.text = HelperFunctions.Localise(featuringTextCodesPerWorld[worldSelected]);
			featuringText.color = featuringTextColor[worldSelected];

			//Update World Title
			titleGradient.topColor = titleGradientTopColours[worldSelected];
			titleGradient.bottomColor = titleGradientBottomColours[worldSelected];
			titleShadow.effectColor = titleShadowColour[worldSelected];

			worldText.text = HelperFunctions.Localise(selectedLevelTheme.ToString(), "world_select_", string.Empty);
			characterName.text = HelperFunctions.Localise(characterLocalisationCodesPerWorld[worldSelected]);
			characterNameGradient.topColor = characterNameGradientTopColours[worldSelected];			
			characterNameGradient.bottomColor = characterNameGradientBottomColours[worldSelected];

			titleBackground.sprite = titleBackgroundsPerWorld[worldSelected];

			// The first theme shows the "learn" label instead of "play".
			if(selectedLevelTheme == FlipperLevelManager.LevelTheme.World_00)
			{
				playGameText.text = LocalisationManager.Get("hud_learn");
			}
			else
			{
				playGameText.text = LocalisationManager.Get("hud_play");
			}

			//Update Title
			DisplayWorldTitle(selectedLevelTheme);

			// Also recalculates arrow limits for the new theme and re-registers for updates.
			SetButtonsInteractable(true);

			StartCoroutine(TeleportFoxIfOffscreenOnCameraArrival(midPoint, characterDestination, foxTeleportOnScreen));
			
		}

		/// <summary>
		/// Called when the player requests to buy the world
		/// </summary>
		public void PurchaseWorld()
		{
			// Taps are ignored until IAP has initialised. On completion the callback redraws the
			// screen for the purchased theme.
			if(false == FlipperIAPManager.Instance.IAPInitialised)
			{
				return;
			}

			FlipperIAPManager.Instance.PurchaseWorld(flipperManager.CurrentLevelTheme, PurchaseWorldComplete);
		}

		/// <summary>
		/// Called when the purchase of a world completes
		/// </summary>
		/// <param name="theme">Level theme.</param>
		void PurchaseWorldComplete(FlipperLevelManager.LevelTheme theme)
		{
			// Refresh UI
			UpdateWorldSelect((int)theme, false);
		}

		public void EnterWorld()
		{
			UI.Instance.ScreenMenu.HideMenu();
			UI.Instance.ScreenMenu.ButtonMenu.gameObject.SetActive(false);
			// Disabling the buttons also unregisters updates, so neither taps nor swipes can
			// repeat while the level select loads.
			SetButtonsInteractable(false);

			flipperManager.LoadLevelSelect();
		}

		public void PlayGameIntroCutscene()
		{
			flipperManager.PlayIntroCutscene();
		}

		public void Display()
		{
			UI.Instance.ScreenMenu.ButtonMenu.gameObject.SetActive(true);

			// Without a current level, only the menu button is shown.
			if(flipperManager.CurrentLevel)
			{
				CreateWorldCharacters();
				// Stored so UpdateSwipes can block input; DisplayWorldSelect nulls it at its end.
				displayCoroutine = StartCoroutine(DisplayWorldSelect());

				// The game intro is asked for until it has played once (IntroCutsceneEnd sets the flag).
				if(!SaveGameManager.Active.GameIntroCutscenePlayed)
				{
					PlayGameIntroCutscene();
				}
			}
		}

		/// <summary>
		/// Sets the interactability of the world select buttons
		/// </summary>
		public void SetButtonsInteractable(bool interactable)
		{
			buttonPurchaseWorld.interactable = interactable;
			buttonContinueWithTrailers.interactable = interactable;
			// Requires the worldText object to carry a Button component.
			worldText.GetComponent<Button>().interactable = interactable;
			
			SetArrowButtonsInteractable(interactable);
		}

		/// <summary>
		/// Changes the arrow buttons interactability, taking into account which world we're allowed to go to next
		/// </summary>
		/// <param name="interactable">If set to <c>true</c> interactable.</param>
		private void SetArrowButtonsInteractable(bool interactable)
		{
			int currentWorld = (int) flipperManager.CurrentLevelTheme;
			// Next is allowed only below theme 3, independent of LevelTheme.Count. For example,
			// theme 3 disables next and theme 0 disables previous.
			bool canAccessNextWorld = currentWorld < 3;
			bool canAccessPrevWorld = currentWorld > 0;

			nextWorldButton.interactable = interactable ? canAccessNextWorld : false;
			prevWorldButton.interactable = interactable ? canAccessPrevWorld : false;

			// A disabled alpha of 0 hides an arrow at the end of the range. An alpha of 1 keeps an
			// in-range arrow visible while all buttons are temporarily disabled.
			nextWorldButton.colors = ChangeAlphaOfDisabledColourBlock(nextWorldButton.colors, canAccessNextWorld ? 1 : 0);
			prevWorldButton.colors = ChangeAlphaOfDisabledColourBlock(prevWorldButton.colors, canAccessPrevWorld ? 1 : 0);



			// Ties swipe handling to the arrows' state: no updates run while buttons are disabled.
			if(interactable)
			{
				TorusBehaviourManager.AddUpdate(this);
			}
			else
			{
				TorusBehaviourManager.RemoveUpdate(this);
			}
		}

		/// <summary>
		/// Changes the disabled color of a colour block's disable colour
		/// </summary>
		/// <returns>The new colour block.</returns>
		private ColorBlock ChangeAlphaOfDisabledColourBlock(ColorBlock colorBlock, float desiredAlpha)
		{
			// ColorBlock is a struct, so the changed copy is returned and must be assigned back,
			// as SetArrowButtonsInteractable does.
			Color newCol = colorBlock.disabledColor;
			newCol.a = desiredAlpha;
			colorBlock.disabledColor = newCol;
			return colorBlock;
		}
		
		/// <summary>
		/// Displays the world title with an Animation
		/// </summary>
		/// <param name="world">World.</param>
		private void DisplayWorldTitle(FlipperLevelManager.LevelTheme world)
		{
			if(null != myAnimator)
			{
				myAnimator.Play(world.ToString());
			}
		}
	
		/// <summary>
		/// Teleports the character to an offscreen position if they are offscreen after the camera arrives
		/// </summary>
		IEnumerator TeleportFoxIfOffscreenOnCameraArrival(float midPoint, Vector3 characterDestination, bool teleportFoxOnScreen)
		{
			// Wait for the camera to motor to a destination before checking position of player
			yield return StartCoroutine(flipperManager.smoothCamera.WaitCameraArrivesAtTarget(2f));

			Character playerCharacter = flipperManager.PlayerCharacter;
			// In viewport space 0 to 1 is on screen. The checks below allow a 0.1 margin on each
			// side.
			Vector3 characterViewportPoint = Camera.main.WorldToViewportPoint(playerCharacter.transform.position);

			// This local shadows the class constant. teleportFoxOnScreen true gives 10 - 4 = 6,
			// closer in; false gives 10 + 4 = 14.
			float offscreenBuffer = (WORLD_SELECT_BASE_LEVEL_HALFWIDTH + (teleportFoxOnScreen ? -(WORLD_SELECT_BASE_LEVEL_HALFWIDTH * 0.4f) : WORLD_SELECT_BASE_LEVEL_HALFWIDTH * 0.4f));

			yield return null;

			// On the first arrival the player is placed two cells left of the midpoint, and that
			// spot becomes the destination, so they stand still.
			if(false == WorldSelectCharacterPositioned)
			{
				WorldSelectCharacterPositioned = true;

				Vector2 teleportPosition = new Vector2(midPoint, 4f);
				teleportPosition = flipperManager.CurrentLevel.WorldPosToLevelArrayPos(teleportPosition) + Vector2.left * 2;
				playerCharacter.TeleportFoxToLocation(teleportPosition);

				characterDestination = flipperManager.CurrentLevel.LevelArrayToWorldPosition(teleportPosition);
			}
			else if (characterViewportPoint.x < -0.1f)
			{
				Vector2 teleportPosition = new Vector2(midPoint - offscreenBuffer, 4f);
				teleportPosition = flipperManager.CurrentLevel.WorldPosToLevelArrayPos(teleportPosition);
				playerCharacter.KillAllAnimations();
				playerCharacter.TeleportFoxToLocation(teleportPosition);
			}
			else if (characterViewportPoint.x > 1.1f)
			{
				Vector2 teleportPosition = new Vector2(midPoint + offscreenBuffer, 4f);
				teleportPosition = flipperManager.CurrentLevel.WorldPosToLevelArrayPos(teleportPosition);
				playerCharacter.KillAllAnimations();
				playerCharacter.TeleportFoxToLocation(teleportPosition);
				// A player right offscreen enters from the right. The destination shifts to
				// midpoint + 5 so they stop on that side of the world character.
				characterDestination.x += WORLD_SELECT_BASE_LEVEL_HALFWIDTH;
			}

			playerCharacter.SetEndDestination(characterDestination, false);

			FlipperLevelManager.LevelTheme theme = flipperManager.CurrentLevelTheme;
			// Leaves only the current theme's character active and hides the rest.
			for (int i = 0; i < worldCharacters.Length; i++)
			{
				if (worldCharacters[i] != null)
					worldCharacters[i].SetActive((theme == (FlipperLevelManager.LevelTheme) i));
			}
		}

		/// <summary>
		/// Displays the world select.
		/// </summary>
		/// <returns>The world select.</returns>
		IEnumerator DisplayWorldSelect()
		{
			// The first draw uses the closer teleport buffer.
			UpdateWorldSelect((int) flipperManager.CurrentLevelTheme, true);
			

			FlipperEffectManager.TransformData.TransitionType effectTransitionType = FlipperEffectManager.TransformData.TransitionType.Smooth;
			
			// Resting positions are read after UpdateWorldSelect, so the play button's x already
			// reflects the purchase state.
			Vector3 nextWorldBtnPosition = nextWorldArrow.localPosition;
			Vector3 prevWorldBtnPosition = prevWorldArrow.localPosition;
			Vector3 purchaseBtnPosition = buttonPurchaseWorld.transform.localPosition;
			Vector3 enterWorldBtnPosition = buttonContinueWithTrailers.transform.localPosition;
			Vector3 badgesPosition = badgesHolder.localPosition;

			nextWorldArrow.localPosition = new Vector3(offscreenBufferWidth, nextWorldBtnPosition.y);
			prevWorldArrow.localPosition = new Vector3(-offscreenBufferWidth, prevWorldBtnPosition.y);

			buttonPurchaseWorld.transform.localPosition = new Vector3(purchaseBtnPosition.x, -offscreenBuffer);
			buttonContinueWithTrailers.transform.localPosition = new Vector3(enterWorldBtnPosition.x, -offscreenBuffer);
			badgesHolder.localPosition = new Vector3(badgesPosition.x, -offscreenBuffer);

			// Holds the elements offscreen for half a second before they slide back.
			yield return new WaitForSeconds(0.5f);

			FlipperEffectManager.MoveTo(this, buttonPurchaseWorld.gameObject, purchaseBtnPosition, 0.15f, effectTransitionType, null, true);
			FlipperEffectManager.MoveTo(this, buttonContinueWithTrailers.gameObject, enterWorldBtnPosition, 0.15f, effectTransitionType, null, true, 0.1f);

			// Waits on the badge move before sliding the arrows in.
			yield return FlipperEffectManager.MoveTo(this, badgesHolder.gameObject, badgesPosition, 0.15f, effectTransitionType, null, true, 0.15f);

			FlipperEffectManager.MoveTo(this, nextWorldArrow.gameObject, nextWorldBtnPosition, 0.25f, effectTransitionType, null, true);
			FlipperEffectManager.MoveTo(this, prevWorldArrow.gameObject, prevWorldBtnPosition, 0.25f, effectTransitionType, null, true);
			
			// Clearing this re-enables swipe input.
			displayCoroutine = null;
		}
	
		public void OnDrag()
		{
			Debug.Log("Drag? ");
		}
	}
}
