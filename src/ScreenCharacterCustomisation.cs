using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace Briteto
{
	/// <summary>
	/// This controller displays the character customisation screen, sets new items for the player
	/// and keeps track of player items.
	/// </summary>
	[System.Serializable()]
	public class ScreenCharacterCustomisation : MonoBehaviour
	{
		#region Serialized variables		
		/// <summary>
		/// Configuration data for item selection screens.
		/// </summary>
		public CharacterCustomisationCategoryData[] CharacterCustomisationData;
		
		/// <summary>
		/// Reference to the canvas object that holds the customisation items.
		/// </summary>
		public RectTransform ItemsParent;
		
		/// <summary>
		/// Item previews are placed relative to this object.
		/// </summary>
		public Transform ItemsAnchor;
		
		/// <summary>
		/// All customisation items are moved here when they should be hidden.
		/// </summary>
		public Transform InactiveItemsParent;
		
		/// <summary>
		/// Serves as the offset position for the character customisation items.
		/// </summary>
		public Transform CharacterAnchorPoint;

		/// <summary>
		/// Serves as the offset position for the pet customisation item.
		/// </summary>
		public Transform PetAnchorPoint;

		/// <summary>
		/// Graphic which highlights the currently selected category.
		/// </summary>
		public RectTransform CategorySelectionHighlight;

		/// <summary>
		/// Buttons for the different character change categories.
		/// </summary>
		public Transform[] customisationCategoryButtons = new Transform[(int)CharacterCustomisationCategory.Count];
		
		/// <summary>
		/// Prefab object for each item button.
		/// </summary>
		public GameObject CustomisationItemButtonPrefab;
		
		/// <summary>
		/// Manages resetting changes back to none when leaving the screen.
		/// </summary>
		public UnityEngine.UI.Button backButton;

		/// <summary>
		/// Permits scrolling the items list.
		/// </summary>
		public ScrollRect itemButtonsScrollRect;

		/// <summary>
		/// The confirmation screen for a purchasing a cosmetic item.
		/// </summary>
		public ScreenPurchaseConfirmation purchaseConfirmationScreen;

		/// <summary>
		/// The player character to change.
		/// </summary>
		public GameObject playerPreviewPrefab;
		
		/// <summary>
		/// Horizontal layout group for the buttons that switch item category.
		/// </summary>
		public RectTransform categoriesSidebarParent;
		
		/// <summary>
		/// Parent transform containing the contextual background elements for the main
		/// item list section.
		/// </summary>
		public RectTransform itemsBackgroundParent;

		/// <summary>
		/// Graphic for the customisation screen title.
		/// </summary>
		public RectTransform titleParent;

		/// <summary>
		/// The button to quit the customisation screen.
		/// </summary>
		public RectTransform quitBtnParent;
		
		public RectTransform buttonsParent;
		public StaticWorldPosition activeBtnsStaticWorldPos;
		public UnityEngine.UI.Text coinAmountText;

		public GameObject partyPackPreviewObject;
		#endregion
		
		#region consts
		private const int NumColumns = 2;
		private const int NumRows = 5;
		private const int MinRows = 1;
		private const int ItemsPerPage = NumColumns * NumRows;

		private const int NUM_PARTY_PACK_ITEMS = 1;

		private const float OffscreenBuffer = 300f;
		private const float ButtonAppearanceDelay = 0.03f;
		private const float IgnoreChangeItemTime = 5f;
		
		private const string CharacterAnimatorStateName = "CharacterCustomise";
		private const string HatChangeTriggerName = "ChangeHat";
		private const string ShoeChangeTriggerName = "ChangeShoes";
		private const string ScarfChangeTriggerName = "ChangeScarf";

		private const string MAIN_TEXTURE_MATERIAL_PROPERTY_NAME = "_MainTex";

		private const string PRODUCT_ID_PARTY_PACK = "torus.flipper.partypack";

		private const CharacterCustomisationCategory InitialSelectedCategory = CharacterCustomisationCategory.Count;
		private const bool SortItemSetsByUnlocked = true;
		private const bool SortIndividualItemsByUnlocked = true;
		#endregion
		
		private CharacterCustomisationItemSets characterCustomisationSets;
		private List<GameObject> customisationItemButtons = new List<GameObject>();
		private string[] originalCustomisationOptions = new string[(int)CharacterCustomisationCategory.Count];
		private System.Collections.Generic.Queue<CustomisationItemSet> customisationItemSets;
		private Queue<GameObject> itemPreviews = new Queue<GameObject>();
		private Queue<GameObject> partyPackPreviews = new Queue<GameObject>();
		private int currentCategory;
		private string itemSetPurchasing = string.Empty;
		
		private Character player;
		private CharacterCustomisation playerCustomisation;
		private int screenLocks = 0;
		private int buttonsMoving = 0;
		private float ignoreChangeItemTimer = 0f;
		private UI uiInstance;
		private bool initialised = false;
		private FlipperManager flipperManager;
		private float uiInverseScale = 1f; //If the UI has scalar this object also will
		public float xButtonSpace = 120f;
		public float yButtonSpace = 120f;
		private MonoBehaviour itemSetPreviewParent;

		public float purchaseConfirmScreenItemScale = 4f;
		public Vector3 itemSetPetOffset = new Vector3(-1f, 1f, 1f);
		public Color notEnoughCoinsColour = Color.red;
		public float notEnoughCoinsShakeIntensity = 7f;
		public float notEnoughCoinsEffectDuration = 0.35f;
		private Coroutine createItemSetPreviewsCoroutine = null;
		private int partyPackCoinCost = 6000;
		
		// Making these readonly to be explicit
		public CharacterCustomisationItemSets CustomisationSets { get { return characterCustomisationSets; } }
		public bool ScreenLocked { get { return screenLocks > 0; } }

		protected void Start ()
		{
			// Start can also be called directly from DisplayCharacterCustomisation. This guard
			// keeps the set-up from running twice.
			if(initialised)
				return;

			uiInstance = UI.Instance;
			flipperManager = FlipperManager.Instance;
			player = flipperManager.PlayerCharacter;
			playerCustomisation = player.Customisation;

			// Move the purchase confirmation onto the same canvas as the menu canvas
			Transform purchaseConfirmTransform = purchaseConfirmationScreen.transform;
			purchaseConfirmTransform.SetParent(uiInstance.canvasOverlay, true);
			Vector3 purchaseConfirmLocalPos = purchaseConfirmTransform.localPosition;
			// Zeroing local z after reparenting keeps the confirmation screen on the canvas plane.
			// Because world position is kept, the z offset from the old parent would otherwise
			// remain.
			purchaseConfirmLocalPos.z = 0f;
			purchaseConfirmTransform.localPosition = purchaseConfirmLocalPos;
			purchaseConfirmationScreen.gameObject.SetActive(false);
			// Used throughout to cancel the UI root's scale, so that world-space preview objects
			// keep a consistent size inside scaled UI.
			uiInverseScale = 1f / uiInstance.transform.localScale.x;
			
			// Set up the back button to hide character customisation screen and show the character select screen
			backButton.onClick.AddListener(() =>
			{
				uiInstance.HideCharacterCustomisation(true);
			});
			
			LoadItemSets();
			
			// Item set previews are built on a separate host object, so StopAllCoroutines calls on
			// this screen (category changes, hiding) do not cancel preview creation partway.
			var itemSetParentObj = new GameObject("Item Set Previews");
			itemSetPreviewParent = itemSetParentObj.AddComponent<TorusDebugging>();
			initialised = true;
		}

		protected void Update()
		{
            ignoreChangeItemTimer -= Time.deltaTime;
		}

		/// <summary>
		/// Begin showing the character customisation screen and initialising the UI.
		/// </summary>
		public void DisplayCharacterCustomisation()
		{
			Start();
			
			SetScreenParentsEnabled(false);
			// A fresh display clears any lock counts left over from an interrupted hide or
			// transition.
			screenLocks = 0;
			ResetButtonPositionsOffscreen();
			// InitialSelectedCategory is Count, which is the item set tab, so
			// customisationCategoryButtons needs Count+1 entries for this index to be valid.
			CategorySelectionHighlight.transform.position = customisationCategoryButtons[(int)InitialSelectedCategory].transform.position;
			for (int i = 0, iCount = (int)CharacterCustomisationCategory.Count; i < iCount; i++)
			{
				originalCustomisationOptions[i] = string.Empty;
			}
			
			SetItemButtonsEnabled(false);
			SetCategoryButtonsEnabled(false);
			SetScrollingEnabled (false);

			createItemSetPreviewsCoroutine = itemSetPreviewParent.StartCoroutine(CreateItemSetPreviews());
			StartCoroutine(DisplayCustomisationScreenCoroutine());
		}
		
		/// <summary>
		/// Begin hiding the character customisation screen.
		/// </summary>
		public void HideCharacterCustomisation()
		{
			//Ignore if the screen isn't actually showing.
			if(!categoriesSidebarParent.gameObject.activeSelf)
			{
				this.gameObject.SetActive(false);
				return;
			}

			//Cancel the purchase screen if it's still active.
			if(purchaseConfirmationScreen.gameObject.activeInHierarchy)
			{
				PurchaseCancel();
			}

			//Release the pet
			Pet pet = flipperManager.playerPet;
			if(pet)
			{
				pet.moveToPosFast = false;
				pet.HoldPos = false;
				pet.GetDestination();
			}

			StopAllCoroutines();
			playerCustomisation.Save();
			
			SetItemButtonsInteractable(false);
			SetCategoryButtonsEnabled(false);
			SetScrollingEnabled (false);
			uiInstance.HideCoinDisplay();
			StartCoroutine(HideCustomisationScreenCoroutine());
		}

		/// <summary>
		/// Gets the number of customisation sets the player has not unlocked yet.
		/// </summary>
		/// <returns>The number of locked customisation sets.</returns>
		public int GetNumberOfLockedCustomisationSets()
		{
			int numLockedItemSets = 0;
			foreach (KeyValuePair<string, CharacterCustomisationItemSet> pair in this.characterCustomisationSets) {
				if (!SaveGameManager.Active.Collectables.IsItemSetUnlocked(pair.Value.itemSetName, false)) {
					numLockedItemSets++;
				}
			}
			return numLockedItemSets;
		}

		public CharacterCustomisationItemSet[] GetAvailableCustomisationSets(bool includeDeluxeItemSets = false)
		{
			var availableCustomisations = new List<CharacterCustomisationItemSet>();
			var collectablesSaveData = SaveGameManager.Active.Collectables;
			foreach (KeyValuePair<string, CharacterCustomisationItemSet> pair in this.characterCustomisationSets) {
				if (!collectablesSaveData.IsItemSetUnlocked(pair.Value.itemSetName, false)) {
					if (includeDeluxeItemSets || !pair.Value.deluxeSet) {
						availableCustomisations.Add(pair.Value);
					}
				}
			}
			return availableCustomisations.ToArray();
		}
		
		/// <summary>
		/// Sets the character customisation category.
		/// </summary>
		/// <param name="categoryIndex">Category index.</param>
		public void SetCategory(int categoryIndex)
		{
			if(currentCategory != categoryIndex)
			{
				StopAllCoroutines();
				ResetButtonPositionsOffscreen();
				
				StartCoroutine(ShowCategoryCoroutine(categoryIndex));
			}
		}
		
		/// <summary>
		/// Sets the character customisation category. Ignores checks against the current category being valid.
		/// </summary>
		/// <param name="categoryIndex">Category index.</param>
		private void ForceSetCategory(int categoryIndex)
		{
			StopAllCoroutines();
			ResetButtonPositionsOffscreen();
			StartCoroutine(ShowCategoryCoroutine(categoryIndex));
		}

		/// <summary>
		/// Sets a character customisation item.
		/// </summary>
		/// <param name="itemData">Item data.</param>
		public void SetNewItem(CharacterCustomisationItem itemData)
		{
			StartCoroutine(SetNewItemCoroutine(itemData));
		}
		
		/// <summary>
		/// Coroutine that applies a new customisation item.
		/// </summary>
		/// <returns>The new item coroutine.</returns>
		/// <param name="itemData">Item data.</param>
		IEnumerator SetNewItemCoroutine(CharacterCustomisationItem itemData)
		{
			string itemName = itemData ? itemData.prefabName : "None";
			int catIndex = currentCategory;

			// The "(Clone)" suffix Unity adds to instantiated objects is stripped so the equipped
			// instance's name can be compared with the prefab name held in the item data.
			string oldItemName = playerCustomisation.CurrentCustomisationItems[catIndex] ? playerCustomisation.CurrentCustomisationItems[catIndex].name.Replace("(Clone)", string.Empty) : "None";
			// True when removing an equipped item ("None" over something else), or when switching
			// to a different item whose set is unlocked. Choosing the item already worn, or a
			// locked item, does nothing. The unlock check only runs when the name is not "None",
			// so itemData is not read when it is null.
			bool shouldChangeItem = ("None" == itemName && oldItemName != itemName || oldItemName != itemName && SaveGameManager.Active.Collectables.IsItemSetUnlocked(itemData.itemSetName, false));
			
			if(shouldChangeItem)
			{
				//Play a smoke animation over the area used by the player cosmetic {but don't add it to the player model)
				if(currentCategory == (int)CharacterCustomisationCategory.Scarf)
				{
					GameObject hideEffect = Resources.Load<GameObject>("CharacterCustomisation/VerticalPoof02");
					hideEffect = Instantiate(hideEffect);
					hideEffect.transform.position = player.transform.position + Vector3.up * 0.75f + Vector3.back * 3;
					FlipperAudioManager.Instance.PlaySound("OBJ_explosion_puff");
					yield return new WaitForSeconds(0.06f);
				}
				else
				{
					GameObject hideEffect = Resources.Load<GameObject>("CharacterCustomisation/SmallPoof01");
					hideEffect = Instantiate(hideEffect);
					switch(currentCategory)
					{
						case (int)CharacterCustomisationCategory.Hat:
							hideEffect.transform.position = player.TransformHat.position;
						break;
						
						case (int)CharacterCustomisationCategory.Scarf:
							hideEffect.transform.position = player.TransformScarf.position;
						break;
						
						case (int)CharacterCustomisationCategory.Shoes:
							Vector3 rightFoot = player.TransformRightFoot.position;
							Vector3 leftFoot = player.TransformLeftFoot.position;
							hideEffect.transform.position = rightFoot + (leftFoot - rightFoot) / 2;
						break;

						case (int)CharacterCustomisationCategory.Pet:
							Vector3 screenPointPetAnchor = flipperManager.UiCamera.WorldToScreenPoint(PetAnchorPoint.position);
							Vector3 petAnchorPos = Camera.main.ScreenToWorldPoint( screenPointPetAnchor );
							petAnchorPos.z = player.transform.position.z - 3;
							hideEffect.transform.position = petAnchorPos;
							break;
					}
					
					if (null != hideEffect)
					{
						hideEffect.transform.position += Vector3.back * 3;
						FlipperAudioManager.Instance.PlaySound("OBJ_explosion_puff");
						yield return new WaitForSeconds(0.1f); //Need to wait a tiny bit before updating the item to hide the similar items dissapearing
					}
				}
				
				PlayItemChangeAnimation((CharacterCustomisationCategory)currentCategory, player.animator);
				FlipperAudioManager.Instance.PlaySound("MU_sting_ui_positive");
				SetItem(itemName);
			}
		}
		
		/// <summary>
		/// Sets a character customisation item set.  The set will be unlocked if not already unlocked via IAP.
		/// </summary>
		/// <param name="itemSetName">Item set name.</param>
		private void SetNewItemSet(string itemSetName)
		{
			if (SaveGameManager.Active.Collectables.IsItemSetUnlocked(itemSetName, false)) {
				StartCoroutine(ChangeItemSetWithEffect(itemSetName));
			} else {
				// A set bought while an earlier purchase is still pending overwrites
				// itemSetPurchasing, so the earlier callback will look up this newer set.
				if (string.Empty != itemSetPurchasing) {
                    TDebug.LogWarning(string.Format("Still purchasing {0}", itemSetPurchasing));
				}
				itemSetPurchasing = itemSetName;
				// unlock that item through an in-app purchase
				var productId = characterCustomisationSets[itemSetName].appStoreProductId;
				FlipperIAPManager.Instance.PurchaseCustomisationItem(productId, ItemSetPurchasedCallback);
			}
		}
		
		public void PurchasePartyPack()
		{
			// If there are not enough coins, the coin display is reset to its original colour and
			// position before flashing and shaking. Without the reset, repeated taps would stack
			// the effects.
			if (partyPackCoinCost > SaveGameManager.Active.CurrentCoinAmount)
			{
				FlipperAudioManager.Instance.PlaySound ("MU_sting_ui_negative", 2);
				uiInstance.CoinDisplay.coinText.color = uiInstance.CoinDisplay.OriginalColour;
				uiInstance.CoinDisplay.CoinTextTransform.anchoredPosition = uiInstance.CoinDisplay.OriginalCoinTextPos;
				uiInstance.CoinDisplay.StopAllCoroutines();
				FlipperEffectManager.GlowText(uiInstance.CoinDisplay,
				                              uiInstance.CoinDisplay.coinText,
				                              notEnoughCoinsColour,
				                              notEnoughCoinsEffectDuration,
				                              1, 0f);
				FlipperEffectManager.Shake (uiInstance.CoinDisplay,
				                            uiInstance.CoinDisplay.coinText.gameObject, 
				                            notEnoughCoinsShakeIntensity,
				                            notEnoughCoinsEffectDuration, true);
				return;
			}

			// Coins are taken from both the display and the save data. The available sets exclude
			// deluxe ones because the default argument is false.
			uiInstance.CoinDisplay.AddCoins(-partyPackCoinCost);
			SaveGameManager.Active.CurrentCoinAmount -= partyPackCoinCost;
			var itemSetsAvailable = GetAvailableCustomisationSets();
			UnlockPartyPack(itemSetsAvailable);
		}

		public void ItemSetPurchasedCallback(bool success)
		{
			if (success) {
				// The set is read through itemSetPurchasing, so this field must still name the
				// bought set when the callback arrives.
				UnlockPartyPack(new CharacterCustomisationItemSet[] { characterCustomisationSets[this.itemSetPurchasing] });
			} else {
                TDebug.LogWarning("ItemSetPurchasedCallback returned a purchase failure.");
			}
			itemSetPurchasing = string.Empty;
		}
		
		public void RealMoneyPurchaseComplete(bool success)
		{
			purchaseConfirmationScreen.SetScreenButtonsEnabled(true);
			this.backButton.interactable = true;
			// This releases a screen lock that is expected to have been taken when the real money
			// purchase began.
			screenLocks--;
			
			if(success)
			{
				//Set the new item to be permanent
				SaveGameManager.Active.Collectables.SetItemSetLockState(this.itemSetPurchasing, true);
				HidePurchaseConfirmation();
				StartCoroutine(ShowCategoryCoroutine(currentCategory));
			}
		}
		
		/// <summary>
		/// Cancel changes to the current character customisation item selection.
		/// </summary>
		public void PurchaseCancel()
		{
			SetItem (originalCustomisationOptions[currentCategory]);
			HidePurchaseConfirmation();
		}
		
		/// <summary>
		/// Coroutine that shows the character customisation screen.
		/// </summary>
		/// <returns>The customisation screen coroutine.</returns>
		IEnumerator DisplayCustomisationScreenCoroutine()
		{
			//Enter customisation state
			while (player.State != Character.CharacterState.IDLE)
			{
				if (!player.CanCustomise)
				{
					uiInstance.HideCharacterCustomisation(false);
					yield break;
				}
				yield return null;
			}
			
			player.StateChange(Character.CharacterState.CHARACTERCUSTOMISATION);
			if (player.transform.forward.x < 0.0f)
			{
				player.animator.SetTrigger("turnAround");
			}
			
			//Activate screen containers
			SetScreenParentsEnabled (true);
			
			//Start player customisaiton pose
			StartCoroutine (FramePlayerCoroutine ());
			
			//Move in background parent containers
			Vector3 categorySidebarPosition = categoriesSidebarParent.localPosition;
			Vector3 foregroundPosition = itemsBackgroundParent.localPosition;
			Vector3 quitPosition = quitBtnParent.localPosition;
			Vector3 titlePosition = titleParent.localPosition;
			
			// The panels are pushed offscreen, then slid back to the positions recorded above,
			// giving a staggered entrance.
			categoriesSidebarParent.localPosition +=  new Vector3(600, 0, 0);
			itemsBackgroundParent.localPosition += new Vector3(600, 0, 0);
			quitBtnParent.localPosition += new Vector3(0, -OffscreenBuffer, 0);
			titleParent.localPosition += new Vector3(0, OffscreenBuffer, 0);
			
			FlipperEffectManager.MoveTo(this, categoriesSidebarParent.gameObject, categorySidebarPosition, 0.25f, FlipperEffectManager.TransformData.TransitionType.Smooth, null, true, 0f);
			FlipperEffectManager.MoveTo(this, itemsBackgroundParent.gameObject, foregroundPosition, 0.25f, FlipperEffectManager.TransformData.TransitionType.Smooth, null, true, 0.15f);
			FlipperEffectManager.MoveTo(this, quitBtnParent.gameObject, quitPosition, 0.25f, FlipperEffectManager.TransformData.TransitionType.Smooth, null, true, 0.25f);
			yield return FlipperEffectManager.MoveTo(this, titleParent.gameObject, titlePosition, 0.25f, FlipperEffectManager.TransformData.TransitionType.Smooth, null, true, 0.3f);
			
			//Show the coin count
            uiInstance.ShowCoinDisplay(true);
			
			//Reset the sliding level button container to use the correct anchor and scale.
			activeBtnsStaticWorldPos.staticTransformPosition = buttonsParent;
			
			//Wait for the screen to finish transition movements.
			while (ScreenLocked)
			{
				yield return new WaitForEndOfFrame();
			}
			
			//Enable the buttons.
			SetItemButtonsEnabled(true);
			SetCategoryButtonsEnabled(true);
			SetScrollingEnabled (true);
			
			//Ready for animation editing!
			player.animator.SetBool(CharacterAnimatorStateName, true);
			StartCoroutine(ShowCategoryCoroutine(((int)CharacterCustomisationCategory.Count), 0f));
		}
			
		private IEnumerator CreateItemSetPreviews()
		{
			if (null == customisationItemSets)
			{
				customisationItemSets = new Queue<CustomisationItemSet>();
				var itemSetPreviewParentTransform = itemSetPreviewParent.transform;
				foreach (var itemSet in characterCustomisationSets.Values)
				{
					var customisationItemSet = new CustomisationItemSet(itemSet);
					itemSetPreviewParent.StartCoroutine(customisationItemSet.Load(Instantiate(playerPreviewPrefab), itemSetPetOffset, previewObject => {
						previewObject.transform.SetParent(itemSetPreviewParentTransform);
					}));
					customisationItemSets.Enqueue(customisationItemSet);
					yield return null;
				}
				createItemSetPreviewsCoroutine = null;
			}
		}
		
		IEnumerator HideCustomisationScreenCoroutine()
		{
			// Waits for any item change or camera framing in progress to finish before leaving the
			// customisation state.
			while (ScreenLocked)
			{
				yield return null;
			}
			player.StateChange(Character.CharacterState.IDLE);
			
			Vector3 categoryPosition = categoriesSidebarParent.localPosition;
			Vector3 foregroundPosition = itemsBackgroundParent.localPosition;
			Vector3 quitPosition = quitBtnParent.localPosition;
			Vector3 titlePosition = titleParent.localPosition;
			
			FlipperEffectManager.MoveTo(this, quitBtnParent.gameObject,
			                            quitPosition + new Vector3(0, -OffscreenBuffer, 0),
			                            0.25f,
			                            FlipperEffectManager.TransformData.TransitionType.Smooth, null, true, 0f);
			FlipperEffectManager.MoveTo(this, titleParent.gameObject,
			                            titlePosition + new Vector3(0, OffscreenBuffer, 0),
			                            0.25f,
			                            FlipperEffectManager.TransformData.TransitionType.Smooth, null, true, 0.1f);
			FlipperEffectManager.MoveTo(this, itemsBackgroundParent.gameObject,
			                            foregroundPosition + new Vector3(900, 0, 0),
			                            0.25f,
			                            FlipperEffectManager.TransformData.TransitionType.Smooth, null, true, 0.15f);
            
			if (flipperManager.State == FlipperManager.GameState.WORLDSELECT || flipperManager.State == FlipperManager.GameState.LEVELSELECT)
			{
				uiInstance.ZoomMenuSelect(false);
			}
			else
			{
				uiInstance.ZoomReset(false);
			}
			player.animator.SetBool(CharacterAnimatorStateName, false);
			yield return FlipperEffectManager.MoveTo(this, categoriesSidebarParent.gameObject,
			                                         categoryPosition + new Vector3(900, 0, 0),
			                                         0.25f,
			                                         FlipperEffectManager.TransformData.TransitionType.Smooth, null, true, 0.22f);
			
			// Previews are cleared before the screen object is deactivated, so that item set
			// previews are returned to their own parent and hidden.
			CleanUpObjectPreviews();
			
            
            this.gameObject.SetActive(false);
			
			//Set the positions back for next time
			categoriesSidebarParent.localPosition = categoryPosition;
			itemsBackgroundParent.localPosition = foregroundPosition;
			quitBtnParent.localPosition = quitPosition;
			titleParent.localPosition = titlePosition;
		}
		
		IEnumerator FramePlayerCoroutine()
		{
			// Holds a screen lock until the camera has framed the character and the pet has been
			// sent to its anchor.
			screenLocks++;
			
			// wait for the player to have facing the right way before we zoom the camera
			var flipperCharacter = flipperManager.PlayerCharacter;
			// A localScale.x of -1 means the character is still mirrored from facing left, after
			// the turnAround trigger.
			while (flipperCharacter.transform.localScale.x == -1.0f) {
				yield return null;
			}
			
			SmoothCameraFollow smoothCamFollow = Camera.main.GetComponent<SmoothCameraFollow>();
			Vector3 characterAnchorOffset = new Vector3(-1.07f, -1.191f, 0f); //The offset position of the character anchor.
			Vector3 customisingCameraOffset = characterAnchorOffset + new Vector3(1.0f, 1.4f, 1.0f);
			
			//This only needs to keep it's scale when the screen is displaying in the world select or level select screen
			bool keepBackgroundScale = (flipperManager.State == FlipperManager.GameState.WORLDSELECT || flipperManager.State == FlipperManager.GameState.LEVELSELECT);
			
			uiInstance.ZoomInToCharacter(customisingCameraOffset, 0f, false, !keepBackgroundScale);
			yield return StartCoroutine(smoothCamFollow.WaitCameraArrivesAtTarget(0.2f));
			
			Pet pet = flipperManager.playerPet;
			if(pet)
			{
				// The pet anchor is a UI element. It is projected from the UI camera to screen
				// space and back through the main camera to get a world position.
				Vector3 screenPointPetAnchor = flipperManager.UiCamera.WorldToScreenPoint( PetAnchorPoint.position );
				Vector3 petAnchorPos = Camera.main.ScreenToWorldPoint( screenPointPetAnchor );
				pet.SetDestination(petAnchorPos, false, OnPetArrivalAtAnchor, true);
			}
			
			screenLocks--;
		}
		
		/// <summary>
		/// Assign positions and character customisation items to customisation buttons.
		/// If starting customisation from another screen, hide everything except
		/// the selected category.  Then re-show the other customisation categories.
		/// </summary>
		/// <param name="category">Category index.</param>
		/// <param name="transitionTime">Transition time.</param>
		IEnumerator ShowCategoryCoroutine(int category, float transitionTime = 0.15f)
		{
			currentCategory = category;
			// Resetting the timer lets the first item change in a new category play its animation
			// right away.
			this.ignoreChangeItemTimer = 0f;
			
			FlipperEffectManager.MoveTo(this, CategorySelectionHighlight.gameObject,
			                            customisationCategoryButtons[category].transform.position,
			                            transitionTime, FlipperEffectManager.TransformData.TransitionType.Exponential,
			                            null, false, 0f);
			// Count is used as the index of the item set tab. It shows every loaded set plus the
			// party pack button, which sits at index 0.
			int numCustomisationItems = (category < (int)CharacterCustomisationCategory.Count) ? CharacterCustomisationData[category].numItems : (characterCustomisationSets.Count + NUM_PARTY_PACK_ITEMS);

			//Create button copies until the needed number of buttons is reached
			GameObject btn = null;
			// Buttons are pooled and only ever added, never destroyed. Each new one is created a
			// frame apart to spread the cost of instantiating.
			while (this.customisationItemButtons.Count < numCustomisationItems)
			{
				btn = Instantiate(CustomisationItemButtonPrefab, new Vector3(1000, 1000, 0), Quaternion.identity);
				
				if(btn == null)
					Debug.LogError("Failed to create customisation button!");

				else
				{
					btn.transform.SetParent(InactiveItemsParent, false);
					customisationItemButtons.Add(btn);
				}	
				yield return null;
			}
			if (category < (int)CharacterCustomisationCategory.Count)
			{
				// Page 0 is always shown, so items start at index 0 of the category's item names.
				yield return StartCoroutine (DisplayPageButtons ((CharacterCustomisationCategory)category, 0, numCustomisationItems));
			}
			else
			{
				yield return StartCoroutine (DisplayItemSets (numCustomisationItems));
			}
		}
		
		IEnumerator DisplayPageButtons (CharacterCustomisationCategory category, int page, int numButtonsNeeded)
		{
			CleanUpObjectPreviews();
			ResetButtonPositionsOffscreen();
			
			//Set up the buttons to use the selected category
			float buttonHeight = 0f;
			float itemInverseScale = 1f;
			int itemIndexStart = ItemsPerPage * page;
			string[] categoryItemNames = CharacterCustomisationData[(int)category].itemNames;
			UnityEngine.UI.Button button = null;
			ObjectData btnData = null;
			var unlockedCustomisationItems = new Queue<CustomisationItem>();
			var lockedCustomisationItems = new Queue<CustomisationItem>();
			GameObject itemPreview = null;
			UnityEngine.UI.Image coinSprite = null;
			UnityEngine.UI.Text btnText = null;
			CharacterCustomisationItem itemData = null;

			buttonsMoving = 0;

			// The None items are easy to load - they don't have a customisation object
			//FS-15645 - Make sure the list is in sorted order
			int loadingItems = 0;
			// "None" entries need no resource, so they count as unlocked straight away. Every
			// other entry is loaded asynchronously and sorted into the unlocked or locked queue
			// when it finishes. The queues therefore hold unlocked items first.
			for (int i = 0, itemIndex = itemIndexStart; i < numButtonsNeeded; ++i, ++itemIndex)
			{
				var customisationItem = new CustomisationItem(itemIndex,  categoryItemNames[itemIndex]);
				customisationItem.Unlocked = ("None" == customisationItem.Name);
				
				if("None" == customisationItem.Name)
				{
					unlockedCustomisationItems.Enqueue(customisationItem);
				}
				else
				{
					++loadingItems;
					// 15548 - Check if the item is unlocked and sort accordingly
					StartCoroutine(customisationItem.Load(HelperFunctions.GetCustomisationCategoryResourcesPath(category) + categoryItemNames[itemIndexStart + i], (loadedCustomisationItem) => {
						bool itemUnlocked = false;
						if (null != loadedCustomisationItem.Data)
						{
							itemUnlocked = SaveGameManager.Active.Collectables.IsItemSetUnlocked(loadedCustomisationItem.Data.itemSetName, false);
						}
						if (itemUnlocked) {
							unlockedCustomisationItems.Enqueue(loadedCustomisationItem);
						} else {
							lockedCustomisationItems.Enqueue(loadedCustomisationItem);
						}
						--loadingItems;
					}));
				}
			}
			// Waits for every asynchronous load callback to run, so both queues are complete
			// before the buttons are filled.
			while (loadingItems > 0)
			{
				yield return null;
			}

			// Spawn, but do not show, the categorised items
			//Add new btn preview and character customisation item
			for(int i = 0, itemIndex = itemIndexStart; i < numButtonsNeeded; ++i, ++itemIndex)
			{
				button = customisationItemButtons[i].GetComponent<UnityEngine.UI.Button>();
				if(button == null)
				{
					Debug.LogWarning("Button created at index " + i + " does not have a Button component! Skipping");
					continue;
				}
				
				button.interactable = true;

				btnData = button.GetComponent<ObjectData>();
				coinSprite = (UnityEngine.UI.Image)btnData.data[2];
				coinSprite.enabled = false;
				buttonHeight = Mathf.Max(buttonHeight, button.GetComponent<RectTransform>().GetHeight());
				
				((UnityEngine.UI.Text)btnData.data[0]).enabled = false;
				((UnityEngine.UI.Text)btnData.data[3]).enabled = false;
				// Unlocked items are assigned first, then locked ones. The two queues together
				// hold exactly numButtonsNeeded entries, so the locked dequeue does not run empty.
				CustomisationItem customisationItem = (0 < unlockedCustomisationItems.Count) ? unlockedCustomisationItems.Dequeue() : lockedCustomisationItems.Dequeue();
				
				//See if we need to create a button
				if(customisationItem.Item)
				{
					itemData = customisationItem.Data;
					if(!itemData)
					{
						continue;
					}
					
					//If the item set is available to use, set the item preview data
					if(SaveGameManager.Active.Collectables.IsItemSetUnlocked(itemData.itemSetName, false))
					{
						//Instantiate a copy for editable button previews
						if(itemData.previewMesh)
						{
							itemPreview = Instantiate(itemData.previewMesh);
						}
						else
						{
							itemPreview = Instantiate(customisationItem.Item);
						}
						
						itemPreviews.Enqueue(itemPreview);
						
						itemPreview.transform.SetParent(button.transform, false);
						
						//Apply an inverse scale to all objects that would have been scaled up to make
						//them in line with the UI's inverse scale from the main camera.
						itemInverseScale = (itemData.previewItemScale * uiInverseScale);
						
						//Also set the prefab name, because the item can still be equipped without a direct reference to
						//the itemData
						itemData.prefabName = customisationItem.Name;
						
						//Adjust positions to account for the inverse scale of the UI elements
						itemData.previewItemPositionOffset.z = -5f * uiInverseScale;
						
						//For custom objects, assign proper materials from seralised customisation data
						if (null != itemData.objectData && 0 < itemData.objectData.Length) {
							HelperFunctions.ApplyMaterialsToPreviewItem(itemPreview, itemData);
						}
						
						//Move into position and scale
						PositionPreviewObject(itemPreview,
						                      itemIndex,
						                      new Vector3(itemInverseScale, itemInverseScale, itemInverseScale),
						                      itemPreview.transform.localPosition + itemData.previewItemPositionOffset,
						                      Quaternion.Euler(itemData.previewItemRotation));
						// Pet previews are held in place, otherwise they would wander away from
						// their button.
						if (itemPreview.GetComponent<Pet>()) {
							itemPreview.GetComponent<Pet>().HoldPos = true;
						}
					}
					else
					{
						//Disable the button
						button.interactable = false;
						
						btnText = (UnityEngine.UI.Text)btnData.data[3];
						btnText.enabled = true;
					}
				}
				else if (customisationItem.Name == "None")
				{
					btnText = (UnityEngine.UI.Text)btnData.data[0];
					if (null != btnText)
					{
						btnText.enabled = true;
						btnText.text = HelperFunctions.Localise("hud_none");
					}
				}
				else
				{
					Debug.LogError("Could not find resource for " + customisationItem.Name + ". Does it exist in " + HelperFunctions.GetCustomisationCategoryResourcesPath(category) + "?");
					continue;
				}
				
				SetCustomisationBtnListener(button, itemData);
				AlignButton (button, itemIndex, (Transform)btnData.data[1]);
				yield return new WaitForSeconds(ButtonAppearanceDelay);
			}

			// Reparenting into the scroll content before every move has finished would freeze a
			// button partway. Each AlignButton call adds one to buttonsMoving and each arrival
			// callback removes one.
			while (buttonsMoving > 0)
			{
				yield return new WaitForEndOfFrame(); //Wait for all buttons to move into position
			}
			ParentButtons(numButtonsNeeded, buttonHeight);
		}
			
		private IEnumerator DisplayItemSets(int numButtonsNeeded)
		{
			CleanUpObjectPreviews();
			ResetButtonPositionsOffscreen();
				
			//Set up the buttons to use a single category
			float itemSetHeight = 0f;
			float itemInverseScale = 1f;
			UnityEngine.UI.Button btn = null;
			ObjectData btnData = null;
			UnityEngine.UI.Image coinSprite = null;
			UnityEngine.UI.Text btnText = null;

			//Assign party pack button first because it is special.
			buttonsMoving = 0;
			StartCoroutine(SetUpPartyPackPreview(customisationItemButtons[0].GetComponent<UnityEngine.UI.Button>(), 0));

			//If it is time to wait for the sets to load, wait.
			while (customisationItemSets == null)
			{
				yield return new WaitForEndOfFrame();
			}

			//reload item sets info that can be reused...
			this.customisationItemSets.ToList().ForEach(itemSet => itemSet.Refresh());

			//sort the item sets...
			var unlockedItemSets = new List<CustomisationItemSet>();
			var lockedItemSets = new List<CustomisationItemSet>();
			foreach (var itemSet in this.customisationItemSets) {
				if (itemSet.Unlocked) {
					unlockedItemSets.Add(itemSet);
				} else {
					lockedItemSets.Add(itemSet);
				}
			}

			//then assign them to their respective buttons 
			int i = 1; //Start at 1 because the first button is a special party pack preview
			// Unlocked sets are listed before locked ones, keeping the relative order from the
			// queue.
			foreach (var customisationItemSet in unlockedItemSets.Concat(lockedItemSets)) {
				if(customisationItemSet.Preview == null)
				{
					Debug.LogError("ScreenCharacterCustomisation - No previewObject assigned to " + customisationItemSet.Data.itemSetName + ". Please call CreateItemSetPreviews()!");
					yield break;
				}
				
				//Retrieve button at index
				btn = customisationItemButtons[i].GetComponent<UnityEngine.UI.Button>();
				btnData = btn.GetComponent<ObjectData>();
				coinSprite = (UnityEngine.UI.Image)btnData.data[2];
				coinSprite.enabled = false;
				btnText = (UnityEngine.UI.Text)btnData.data[0];
				btnText.enabled = false;
				((UnityEngine.UI.Text)btnData.data[3]).enabled = false;

				if(!btn)
				{
					Debug.LogError("ScreenCharacterCustomisation - Missing button at index " + i + ". Must have a minimum of " + numButtonsNeeded + " customisation buttons");
					break;
				}
				
				btn.interactable = true;
				
				itemInverseScale = (2f * uiInverseScale); //Scale up 2x makes them more visible for buddy selection
				
				SetCustomisationBtnListener(btn, customisationItemSet.Data.itemSetName);

				GameObject previewObject = customisationItemSet.Preview;
				
				//Apply the btn preview as a child and find which is the correct 'inactive btn preview' to replace

				previewObject.transform.SetParent(btn.transform, false);

				//Move the fox into position and scale
				PositionPreviewObject(previewObject,
				                      i,
				                      new Vector3(itemInverseScale, itemInverseScale, itemInverseScale),
				                      previewObject.transform.localPosition,
				                      Quaternion.identity);
				
				btnData = btn.gameObject.GetComponent<ObjectData>();
				itemSetHeight = Mathf.Max(itemSetHeight, btn.GetComponent<RectTransform>().GetHeight());

				// If the preview has not finished loading, this flag is stored and applied when
				// Load completes.
				customisationItemSet.Showing = true;
				
				AlignButton(btn, i, (Transform)btnData.data[1]);
				++i;
				yield return new WaitForSeconds(ButtonAppearanceDelay);
			}

			while (buttonsMoving > 0)
			{
				yield return new WaitForEndOfFrame(); //Wait for all buttons to move into position
			}
			
			ParentButtons(numButtonsNeeded, itemSetHeight);
		}
		
		private void SetItem(string itemName)
		{
			screenLocks++;
			
			playerCustomisation.SetCharacterCustomisationItem((CharacterCustomisationCategory)currentCategory, itemName, true);
			if (currentCategory == (int)CharacterCustomisationCategory.Pet) {
				UpdatePlayerPet();
			}
			
			screenLocks--;
		}
		
		/// <summary>
		/// Displays the purchase confirmation screen.
		/// </summary>
		/// <param name="itemData">Item data.</param>
		private void DisplayPurchaseConfirmation(CharacterCustomisationItem itemData)
		{
			//Configure the position and apply correct scaling based on the type of mesh
			//being used for the itemset
			bool enableItemRotation = false;
			GameObject purchaseItemPreview = null;
			if(itemData.previewMesh)
			{
				enableItemRotation = (currentCategory != (int)CharacterCustomisationCategory.Pet && currentCategory != (int)CharacterCustomisationCategory.Scarf);
				purchaseItemPreview = Instantiate(itemData.previewMesh);
				purchaseItemPreview.transform.localScale = new Vector3(uiInverseScale, uiInverseScale, uiInverseScale) * purchaseConfirmScreenItemScale;
				purchaseItemPreview.transform.rotation = Quaternion.Euler(itemData.previewItemRotation);					
				
				//Apply the original materials to the new version
				if (null != itemData.objectData && 0 < itemData.objectData.Length) {
					HelperFunctions.ApplyMaterialsToPreviewItem(purchaseItemPreview, itemData);
				}
			}
			else
			{
				Debug.LogError(itemData.name + " has no preview mesh!");
			}
			
			//Disable buttons.
			SetItemButtonsEnabled(false);
			SetCategoryButtonsEnabled(false);
			this.SetScrollingEnabled(false);
			purchaseConfirmationScreen.Display(purchaseItemPreview, (CharacterCustomisationCategory)currentCategory,
			                                   itemData.coinCost, itemData.realMoneyStoreId,
			                                   enableItemRotation, itemData.purchaseConfirmationPositionOffset);
		}

		private void HidePurchaseConfirmation()
		{
			//Re-enable buttons.
			SetItemButtonsEnabled(true);
			SetCategoryButtonsEnabled(true);
			this.SetScrollingEnabled(true);
			// Sets itemSetPurchasing to null, while the other paths reset it to an empty string.
			// SetNewItemSet compares it against string.Empty.
			itemSetPurchasing = null;
			purchaseConfirmationScreen.Hide();
		}

		private void ButtonArrivedAtPositionCallback(GameObject gameObject)
		{
			// The argument decrements buttonsMoving in place, and the result is clamped at zero. A
			// late arrival callback after ResetButtonPositionsOffscreen has zeroed the counter
			// therefore cannot push it negative and stall the wait loops.
			this.buttonsMoving = Mathf.Max(buttonsMoving -= 1, 0);
		}
		
		/// <summary>
		/// Makes the button equip the given customisation item when clicked.
		/// </summary>
		/// <param name="btn">Button object.</param>
		/// <param name="itemData">Item data.</param>
		private void SetCustomisationBtnListener(UnityEngine.UI.Button btn, CharacterCustomisationItem itemData)
		{
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(() =>
			{
				SetNewItem(itemData);
			});
		}
		
		private void SetCustomisationBtnListener(UnityEngine.UI.Button btn, string itemSet)
		{
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(() =>
			{
				SetNewItemSet(itemSet);
			});
		}
		
		private void SetPartyPackCustomisationBtnListener(UnityEngine.UI.Button btn)
		{
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(() =>
			{
				PurchasePartyPack();
			});
		}
		
		/// <summary>
		/// Player pet arrives at the anchor.
		/// </summary>
		/// <param name="pet">Pet object.</param>
		private void OnPetArrivalAtAnchor(Pet pet)
		{
			pet.HoldPos = true;
			pet.moveToPosFast = false;
			pet.SetXFacing(true);
		}

		/// <summary>
		/// Destroys the item previews, so long as they have been created.
		/// </summary>
		private void CleanUpObjectPreviews()
		{
			while (itemPreviews.Count > 0) {
				Destroy( itemPreviews.Dequeue() );
			}
			
			foreach (GameObject item in this.partyPackPreviews) {
				item.SetActive(false);
			}

			if(customisationItemSets != null)
			{
				var itemSetPreviewParentTransform = this.itemSetPreviewParent.transform;
				foreach (CustomisationItemSet itemSet in customisationItemSets)
				{
					// Previews that are still loading are not reparented here. Showing is still
					// set to false, and that value is applied when loading ends.
					if ((null != itemSet.Preview) && itemSet.Loaded) {
						itemSet.Preview.transform.SetParent(itemSetPreviewParentTransform);
					}
					itemSet.Showing = false;
				}
			}
		}

		/// <summary>
		/// Reset all buttons to be offscreen.
		/// </summary>
		private void ResetButtonPositionsOffscreen()
		{
			float xPos = 0f;
			for (int i = 0; i < customisationItemButtons.Count; ++i)
			{
				xPos = xButtonSpace * (i % NumColumns) * uiInverseScale;
				customisationItemButtons[i].transform.SetParent(InactiveItemsParent, false);
				customisationItemButtons[i].transform.localPosition = new Vector3(xPos, 0, 0);
			}
		}
		
		/// <summary>
		/// Enable or disable the customisation item buttons.
		/// </summary>
		/// <param name="enabled">If set to <c>true</c> enabled.</param>
		private void SetItemButtonsEnabled(bool enabled)
		{
			foreach(GameObject btn in customisationItemButtons)
			{
				btn.GetComponent<UnityEngine.UI.Button>().enabled = enabled;
			}
		}
		
		/// <summary>
		/// Enable or disable the customisation item button interaction.
		/// </summary>
		/// <param name="interactable">If set to <c>true</c> interactable.</param>
		private void SetItemButtonsInteractable(bool interactable)
		{
			foreach(GameObject btn in customisationItemButtons)
			{
				btn.GetComponent<UnityEngine.UI.Button>().interactable = interactable;
			}
		}
		
		/// <summary>
		/// Enables the category tab buttons.
		/// </summary>
		/// <param name="enabled">If set to <c>true</c> enabled.</param>
		private void SetCategoryButtonsEnabled(bool enabled)
		{
			foreach(Transform category in customisationCategoryButtons)
			{
				category.GetComponent<UnityEngine.UI.Button>().enabled = enabled;
			}
		}
		
		private void SetScrollingEnabled(bool enabled)
		{
			this.itemButtonsScrollRect.enabled = enabled;
		}
		
		/// <summary>
		/// Enables the screen containers.  These are hidden by default to avoid cluttering the character
		/// select screen UI.  They should be enabled as the tile has finished moving (otherwise the
		/// UI will not appear - the widths are pixel based, so won't be appropriate if the screen is
		/// not at it's full resolution size.
		/// </summary>
		/// <param name="enabled">If set to <c>true</c> enabled.</param>
		private void SetScreenParentsEnabled(bool enabled)
		{
			categoriesSidebarParent.gameObject.SetActive(enabled);
			quitBtnParent.gameObject.SetActive(enabled);
			titleParent.gameObject.SetActive(enabled);
		}
		
		/// <summary>
		/// Has the player play an animation.
		/// </summary>
		/// <param name="itemCategory">Item category.</param>
		/// <param name="characterAnimator">Character animator.</param>
		private void PlayItemChangeAnimation(CharacterCustomisationCategory itemCategory, Animator characterAnimator)
		{
			//Ignore if we just added or removed an item within the X second time window
			if(this.ignoreChangeItemTimer > 0f)
			{
				return;
			}
			
			// After one change animation, further ones are suppressed for IgnoreChangeItemTime (5
			// seconds), counted down in Update.
			this.ignoreChangeItemTimer = IgnoreChangeItemTime;
			
			if(characterAnimator == null)
			{
				TDebug.LogWarning("Character animator is null! Can't play item change anim");
				return;
			}
			
			switch(itemCategory)
			{
				case CharacterCustomisationCategory.Hat:
					// The trigger is not set again while that state is already playing, so the
					// animation does not restart.
					if(!characterAnimator.GetCurrentAnimatorStateInfo(0).IsName(HatChangeTriggerName))
					{
                        this.player.RestartIdleAnimationTime(0f);
						characterAnimator.SetTrigger(HatChangeTriggerName);
					}
					return;
					
				case CharacterCustomisationCategory.Scarf:
					if(!characterAnimator.GetCurrentAnimatorStateInfo(0).IsName(ScarfChangeTriggerName))
					{
                        this.player.RestartIdleAnimationTime(0f);
						characterAnimator.SetTrigger(ScarfChangeTriggerName);
					}
					return;
					
				case CharacterCustomisationCategory.Shoes:
					if(!characterAnimator.GetCurrentAnimatorStateInfo(0).IsName(ShoeChangeTriggerName))
					{
                        this.player.RestartIdleAnimationTime(0f);
						characterAnimator.SetTrigger(ShoeChangeTriggerName);
					}
					return;
			}
		}

		public void LoadItemSets()
		{
			TextAsset characterCustomisationSetsJson = Resources.Load("CharacterCustomisation/ItemSets") as TextAsset;
			if (characterCustomisationSetsJson) {
				this.characterCustomisationSets = FlipperSerializer.DeserializePolymorphism<CharacterCustomisationItemSets>(characterCustomisationSetsJson.bytes, false);
			}
		}
		
		/// <summary>
		/// Creates the item set previews, by instantiating a player prefab, customisation UI specific.
		/// </summary>
		/// <returns>The item set previews coroutine.</returns>
		private IEnumerator CreateItemSetPreviewFox(int itemIndex, CharacterCustomisationItemSet itemSet, UnityEngine.UI.Text buttonText,
		                                            Transform parent, System.Action<int, CharacterCustomisationItemSet, GameObject,
		                                            UnityEngine.UI.Text> completeCallback)
		{
			GameObject foxObject = Instantiate(playerPreviewPrefab);
			foxObject.transform.SetParent(parent);
			foxObject.name = itemSet.itemSetName + "_preview";
			
			CharacterCustomisation customisation = foxObject.GetComponent<CharacterCustomisation>();
			
			string[] itemSetNames = itemSet.setItemNames;
			CharacterCustomisationCategory[] categories = itemSet.itemCategories;
			int numNames = itemSetNames.Length;
			for (int i = 0; i < numNames; ++i)
			{
				customisation.SetCharacterCustomisationItem(categories[i], itemSetNames[i], false);
				yield return null;
			}
			
			// SetCharacterCustomisationItem may load asynchronously. The pet item is only read
			// after IsLoading clears.
			while (customisation.IsLoading)
			{
				yield return null;
			}
			
			//The set should have a pet
			GameObject newItemObj = (GameObject)customisation.CurrentCustomisationItems[(int)CharacterCustomisationCategory.Pet];
			if (null != newItemObj)
			{
				//Let's get its 2D position closer to the player's
				Vector3 petAnchorlocalPos = itemSetPetOffset;
				Pet pet = newItemObj.GetComponent<Pet>();
				newItemObj.transform.SetParent(foxObject.transform, false);
				newItemObj.transform.localPosition = petAnchorlocalPos;
				newItemObj.transform.localRotation = Quaternion.identity;
				pet.HoldPos = true;
			}
			
			if (null != completeCallback)
			{
				completeCallback(itemIndex, itemSet, foxObject, buttonText);
			}
		}
		
		/// <summary>
		/// Updates the player pet's transform.
		/// </summary>
		private void UpdatePlayerPet()
		{
			// playerPet is cleared first, so it stays null when the new pet item is "None".
			flipperManager.playerPet = null;
			GameObject newItemObj = (GameObject)playerCustomisation.CurrentCustomisationItems[(int)CharacterCustomisationCategory.Pet];
			if (null != newItemObj)
			{
				//Let's get its 2D position closer to the player's
				Vector3 screenPointPetAnchor = flipperManager.UiCamera.WorldToScreenPoint( PetAnchorPoint.position );
				Vector3 petAnchorPos = Camera.main.ScreenToWorldPoint( screenPointPetAnchor );
				// Fixed z places the pet in front of the character's depth.
				petAnchorPos.z = -2.0f;
				
				Pet pet = newItemObj.GetComponent<Pet>();
				newItemObj.transform.position = petAnchorPos;
				pet.HoldPos = true;
				flipperManager.playerPet = pet;
			}
		}
		
		/// <summary>
		/// Moves a customisation button into position, using the btnIndex to
		/// determine it's anchor position.
		/// </summary>
		/// <param name="button">Button.</param>
		/// <param name="btnIndex">Btn index.</param>
		/// <param name="btnBackground">Btn background.</param>
		private void AlignButton(UnityEngine.UI.Button button, int btnIndex, Transform btnBackground)
		{
			//Calculate the location of the anchor point
			int row = Mathf.FloorToInt(btnIndex / NumColumns);
			// This alternates the background flip in a checkerboard. With 2 columns, index 0 (row
			// 0, column 0) is not flipped and index 1 is. Index 2 (row 1, column 0) is flipped and
			// index 3 is not.
			bool reverseBtnBackground = (row % 2 == 1) ? (btnIndex % NumColumns == 0) : (btnIndex % NumColumns == 1);
			btnBackground.localRotation = Quaternion.Euler(0, 0, (reverseBtnBackground ? 180 : 0));
			
			// Anchor positions are computed in world space from ItemsAnchor, then converted into
			// InactiveItemsParent's local space, because the buttons are children of that parent
			// while they move.
			float x = ItemsAnchor.position.x + (xButtonSpace * (btnIndex % NumColumns));
			float y = ItemsAnchor.position.y - (yButtonSpace * row);
			Vector3 btnAnchor = InactiveItemsParent.InverseTransformPoint(x, y, ItemsAnchor.position.z);
			++buttonsMoving;
			FlipperEffectManager.MoveTo(this, customisationItemButtons[btnIndex], btnAnchor, 0.25f,
			                            FlipperEffectManager.TransformData.TransitionType.Exponential,
			                            ButtonArrivedAtPositionCallback, true, 0f);
		}
		
		/// <summary>
		/// Moves an object to the correct position.
		/// </summary>
		/// <param name="previewObject">Preview object.</param>
		/// <param name="itemIndex">Item index.</param>
		/// <param name="localScale">Local scale.</param>
		/// <param name="localPosition">Local position.</param>
		/// <param name="rotation">Rotation.</param>
		/// <param name="layerID">Layer I.</param>
		private void PositionPreviewObject(GameObject previewObject, int itemIndex, Vector3 localScale, Vector3 localPosition, Quaternion rotation, string layerID = "3DUI")
		{
			previewObject.transform.localScale = localScale;
			previewObject.transform.rotation = rotation;
			previewObject.transform.localPosition = localPosition;
			
			//Set the layer so the these objects aren't ignored by the UI's Camera.main
			HelperFunctions.SetLayerRecursively(previewObject, layerID);
		}

		private IEnumerator SetUpPartyPackPreview(UnityEngine.UI.Button button, int itemIndex)
		{
			float itemInverseScale = (2f * uiInverseScale); //Scale up 2x makes them more visible for buddy selection

			//Retrieve a party pack from the pile.
			GameObject partyPack = ((0 < partyPackPreviews.Count) ? partyPackPreviews.Dequeue() : Instantiate(partyPackPreviewObject));
			partyPackPreviews.Enqueue(partyPack);
			partyPack.SetActive(true);
			partyPack.transform.SetParent(button.transform, false);

			//Retrieve its settings.
			ObjectData btnData = button.GetComponent<ObjectData>();
			((UnityEngine.UI.Text)btnData.data[3]).enabled = false;
			// The party pack is offered only while at least one set that a pack can hold (not a
			// deluxe one) is still locked.
			bool partyPackAvailable = GetAvailableCustomisationSets().Length > 0; //has at least something to reveal
			StartCoroutine(SetPartyPackAvailability(partyPack, button, btnData, partyPackAvailable));

			//Position it correctly...
			Vector3 partyPackPosition = partyPackAvailable ? new Vector3(0f, -45f, 0f) : Vector3.zero;
			PositionPreviewObject(partyPack, itemIndex, new Vector3(itemInverseScale, itemInverseScale, itemInverseScale),
			                      partyPackPosition,
			                      Quaternion.identity);

			AlignButton (button, itemIndex, (Transform)btnData.data[1]);

			yield break;
		}

		private IEnumerator SetPartyPackAvailability(GameObject partyPack, UnityEngine.UI.Button button, ObjectData btnData, bool available)
		{
			var btnText = (UnityEngine.UI.Text)btnData.data[0];
			btnText.enabled = true;

			if (available) {
				if (!(button.interactable)) {
					button.interactable = true;
				}
				SetPartyPackCustomisationBtnListener(button);
				((UnityEngine.UI.Image)btnData.data[2]).enabled = true;
				// The cost is formatted with group separators, for example 6000 becomes "6,000".
				btnText.text = partyPackCoinCost.ToString("#,###");
			} else {
				button.onClick.RemoveAllListeners();
				button.interactable = false;
				((UnityEngine.UI.Image)btnData.data[2]).enabled = false;

				btnText.text = HelperFunctions.Localise("iap_unavailable");
				if (partyPack) {
					//Turn all of the items grey.
					Renderer[] previewRenderers = partyPack.GetComponentsInChildren<Renderer>();
					for (int i = 0; i < previewRenderers.Length; i++) {
						previewRenderers[i].material.SetColor("_Color", Color.grey);
					}
					
					//Ensure no animations are playing
					Animator partyPackAnimator = partyPack.GetComponentInChildren<Animator>();
					if (partyPackAnimator)
					{
						// Resets the animator to the first frame of Idle and waits one frame
						// before stopping, so the pack freezes in a neutral pose.
						partyPackAnimator.Play("Idle", 0, 0f);
						yield return null;
						partyPackAnimator.Stop();
					}
					
					//Move it down a bit.
					partyPack.transform.localPosition += new Vector3(0f, -25f, 0f);
				}
			}
		}

		private void ParentButtons(int numButtons, float buttonHeight)
		{
			// Float division rounds up a partial last row, so 11 buttons need 6 rows. MinRows
			// keeps at least one row when there are no buttons.
			int numRows = Mathf.Max(MinRows, Mathf.CeilToInt(numButtons / (float)NumColumns));
			// Example: 11 buttons in 2 columns give 6 rows. With a 100 button height and 120
			// spacing, the height is 100*7 + 120*6 = 1420. The extra row of button height leaves
			// padding.
			float itemsListHeight = (buttonHeight * (numRows + 1)) + (yButtonSpace * numRows);
			ItemsParent.SetHeight(itemsListHeight);
			ItemsParent.position = ItemsAnchor.position;
			
			//Adjust the position of the content with respect to the height of each button
			Vector3 newPos = ItemsParent.localPosition;
			// Shifts the content so the top of the list lines up under the anchor instead of being
			// centred. The 2.1 factor is a visual tuning value.
			newPos.y = (-itemsListHeight / 2f) + ((buttonHeight + yButtonSpace) * 2.1f); //These numbers are based on a position that looks right
			ItemsParent.localPosition = newPos;
			
			//Move each item into place
			for(int i = 0; i < numButtons; ++i)
			{
				// Buttons are reparented with worldPositionStays true, so they keep the positions
				// AlignButton moved them to. Only the first numButtons are moved, and any extra
				// pooled buttons stay inactive.
				customisationItemButtons[i].transform.SetParent(ItemsParent, true);
			}
		}

		private void OnPartyPackScreenClose(string itemSetPurchased)
		{
			//Disable party packs during end screen.
			var cnt = 0;
			// Once no locked sets remain, the party pack button is switched to its unavailable
			// state as soon as the reveal screen closes.
			if (GetNumberOfLockedCustomisationSets() <= 0) {
				UnityEngine.UI.Button btn = null;
				ObjectData btnData = null;
				Transform btnTransform = null;
				GameObject partyPack = null;
				for ( ; cnt < NUM_PARTY_PACK_ITEMS; cnt++) {
					btn = customisationItemButtons[cnt].GetComponent<UnityEngine.UI.Button>();
					btnData = btn.GetComponent<ObjectData>();
					btnTransform = btn.transform;
					for (var j = 0; j < btnTransform.childCount; j++) {
						// The pack preview is found among the button's children by comparing its
						// name, without the clone suffix, with the prefab name.
						if (partyPackPreviewObject.name.CompareTo(btnTransform.GetChild(j).name.Replace("(Clone)", string.Empty)) == 0) {
							partyPack = btnTransform.GetChild(j).gameObject;
							break;
						}
					}
					StartCoroutine(SetPartyPackAvailability(partyPack, btn, btnData, false));
					partyPack.transform.localPosition = Vector3.zero;
				}
			}

			//Refresh the sets we have currently unlocked.
			ForceSetCategory((int)CharacterCustomisationCategory.Count);

			uiInstance.ScreenPartyPack.gameObject.SetActive(false);

			StartCoroutine(ChangeItemSetWithEffect(itemSetPurchased));
		}

		private IEnumerator ChangeItemSetWithEffect(string itemSetName)
		{
			GameObject hideEffect = Resources.Load<GameObject>("CharacterCustomisation/VerticalPoof01");
			hideEffect = Instantiate(hideEffect);
			hideEffect.transform.position = player.transform.position + new Vector3(0, .75f, -3f);
			FlipperAudioManager.Instance.PlaySound("OBJ_explosion_puff");
			// The short delay lets the smoke effect cover the character before the set swaps.
			yield return new WaitForSeconds(.055f);
			playerCustomisation.EquipItemSet(this.characterCustomisationSets[itemSetName]);
			UpdatePlayerPet();
		}

		private void UnlockPartyPack(CharacterCustomisationItemSet[] availableItemSets)
		{
			// Random.Range with int bounds excludes the upper bound, so the index falls in
			// 0..Length-1. An empty array has no valid index, so callers must pass at least one
			// set.
			var selectedItemSet = availableItemSets[UnityEngine.Random.Range(0, availableItemSets.Length)];
			UnlockSelectedPartyItem(selectedItemSet);
		}
		
		private void UnlockSelectedPartyItem(CharacterCustomisationItemSet selectedItemSet)
		{
			//Unlock the item set
			SaveGameManager.Active.Collectables.SetItemSetLockState(selectedItemSet.itemSetName, true);

			uiInstance.ScreenPartyPack.gameObject.SetActive(true);
			uiInstance.ScreenPartyPack.Display(selectedItemSet, OnPartyPackScreenClose);
		}
		
		private class CustomisationItem
		{
			public readonly int Index;
			public readonly string Name;
			public GameObject Item = null;
			public CharacterCustomisationItem Data = null;
			public bool Unlocked = false;
			
			public CustomisationItem(int index, string name)
			{
				this.Index = index;
				this.Name = name;
			}
			
			/// <summary>
			/// The callback always runs, even when the load fails, so the caller's count of pending
			/// loads still reaches zero. Data is null in that case.
			/// </summary>
			public IEnumerator Load(string resourcePath, System.Action<CustomisationItem> completeCallback)
			{
				var resourceRequest = Resources.LoadAsync<GameObject>(resourcePath);
				yield return resourceRequest;
				this.Item = resourceRequest.asset as GameObject;
				if (null != this.Item) {
					this.Data = this.Item.GetComponent<CharacterCustomisationItem>();
				} else {
					Debug.LogError("Failed to load " + this.Name + ". Does " + resourcePath + " exist?");
				}
				
				if (null == this.Data)
				{
					Debug.LogError(this.Index + " does not have a CharacterCustomisationItem component! Please add one.", this.Item);
				}
				
				if (null != completeCallback)
				{
					completeCallback(this);
				}
			}
		}
		
		private class CustomisationItemSet
		{
			public readonly CharacterCustomisationItemSet Data;
			public bool Unlocked;
			
			bool showing;
			
			public CustomisationItemSet(CharacterCustomisationItemSet itemSet)
			{
				this.Data = itemSet;
				this.Preview = null;
				this.Unlocked = SaveGameManager.Active.Collectables.IsItemSetUnlocked(itemSet.itemSetName, false);
				this.Loaded = false;
			}
			
			public GameObject Preview { get; private set; }
			public bool Loaded { get; private set; }
			/// <summary>
			/// Showing can be set before the preview loads. The value is stored and applied once
			/// Loaded is true.
			/// </summary>
			public bool Showing
			{
				set
				{
					showing = value;
					if (Loaded) {
						Preview.SetActive(showing);
					}
				}
			}

			public void Refresh()
			{
				this.Unlocked = SaveGameManager.Active.Collectables.IsItemSetUnlocked(Data.itemSetName, false);
			}
			
			public IEnumerator Load(GameObject previewObject, Vector3 petOffset, System.Action<GameObject> completeCallback = null)
			{
				this.Preview = previewObject;
				previewObject.name = this.Data.itemSetName + "_preview";
				
				var customisation = previewObject.GetComponent<CharacterCustomisation>();
				
				string[] itemSetNames = Data.setItemNames;
				CharacterCustomisationCategory[] categories = Data.itemCategories;
				int numNames = itemSetNames.Length;
				for (int i = 0; i < numNames; ++i)
				{
					customisation.SetCharacterCustomisationItem(categories[i], itemSetNames[i], false);
					yield return null;
				}
				
				//Wait for the set to finish loading
				while (customisation.IsLoading)
				{
					yield return null;
				}
				
				//The set should have a pet because itemset previews should be whole sets
				GameObject newItemObj = (GameObject)customisation.CurrentCustomisationItems[(int)CharacterCustomisationCategory.Pet];
				if (null != newItemObj)
				{
					//Let's get its 2D position closer to the player's
					Vector3 petAnchorlocalPos = petOffset;
					Pet pet = newItemObj.GetComponent<Pet>();
					newItemObj.transform.SetParent(previewObject.transform, false);
					newItemObj.transform.localPosition = petAnchorlocalPos;
					newItemObj.transform.localRotation = Quaternion.identity;
					pet.HoldPos = true;
				}
				
				Loaded = true;
				// Applies any Showing value set while the preview was still loading.
				this.Showing = showing;

				
				if (null != completeCallback)
				{
					completeCallback(previewObject);
				}
			}
		}
	}
}
