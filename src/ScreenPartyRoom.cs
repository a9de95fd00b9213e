using UnityEngine;
using UnityEngine.UI;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Briteto
{
	public class ScreenPartyRoom : TorusBehaviour 
	{
		#region Public Inspector variables
		/// <summary>
		/// The Migration 'Quit Resort' button used to exit to the level select menu.
		/// </summary>
		public Button ButtonQuit;

		/// <summary>
		/// The 'Quit' button used within a level to exit back to the level select menu.
		/// </summary>
		public Button ButtonInGameQuit;

		/// <summary>
		/// The button to transition the player to the next, unaccessed level.
		/// </summary>
		public Button ButtonNext;

		/// <summary>
		/// The title of the Party Room play the player is currently in.
		/// </summary>
		public Text RoomTitle = null;
		#endregion Public Inspector variables


		#region Monobehaviour methods
		/// <summary>
		/// Add listeners to the buttons.
		/// </summary>
		void Start() 
		{
			ButtonQuit.onClick.AddListener(() => OnButtonQuitClicked());
			ButtonInGameQuit.onClick.AddListener(() => OnButtonQuitClicked());
		}
		#endregion Monobehaviour methods


		#region Public methods
		/// <summary>
		/// Initialises the party room screen, enabling or disabling the 'Next' and in-game 'Quit'
		/// button, and the menu/'Quit Resort' button, depending on whether this party room can
		/// be left.
		/// </summary>
		/// <param name="goToNextLevelOptionEnabled"> True if we are to allow the player movement to the next unlocked room or menu. </param>
		public void InitialisePartyRoomScreen(bool goToNextLevelOptionEnabled)
		{
			ButtonNext.gameObject.SetActive(goToNextLevelOptionEnabled);
			ButtonInGameQuit.gameObject.SetActive(goToNextLevelOptionEnabled);
			// The level select menu button is only accessible from the resort room
			ButtonQuit.gameObject.SetActive(!goToNextLevelOptionEnabled);
		}

		/// <summary>
		/// Called when player clicks 'Quit Resort' or 'Quit'.
		/// </summary>
		public void OnButtonQuitClicked()
		{
			// Disable buttons in order to stop double-clicking
			SetButtonsInteractable(false);

			// Go back to the level select menu
			FlipperManager.Instance.LoadLevelSelect();
		}

		/// <summary>
		/// Called when the player clicks the button to continue to the next available party room.
		/// </summary>
		public void OnButtonNextLevelClicked()
		{
			// Disable buttons in order to stop double-clicking
			SetButtonsInteractable(false);

			FlipperManager.Instance.LoadNextLevel();
		}
		#endregion Public methods


		#region BritetoBehaviour methods
		/// <summary>
		/// Re-enables the buttons and sets up the 'Next' button, which may first require an advertisement.
		/// </summary>
		protected override void OnEnable()
		{
			SetButtonsInteractable(true);

			ButtonNext.onClick.RemoveAllListeners();

			if (SaveGameManager.Active.DoesLevelRequireAdvertisementUnlock(FlipperManager.Instance.CurrentLevelTheme, FlipperManager.Instance.LevelNumber + 1))
			{
				ButtonNext.onClick.AddListener(() => TorusAds.Instance.ShowRewardedVideoAd(OnAdvertisementComplete));
			}
			else
			{
				ButtonNext.onClick.AddListener(() => OnButtonNextLevelClicked());
			}
		}

		protected override void OnDisable()
		{
		}
		#endregion BritetoBehaviour methods


		#region Conditional Quit method
		/// <summary>
		/// Handles the outcome from showing an advertisement, and then
		/// triggers the loading the next level.
		/// </summary>
		/// <param name="result">Result.</param>
		/// <param name="data">Data.</param>
		public void OnAdvertisementComplete(TorusAds.AdResult result, object data)
		{
			switch (result)
			{
				case TorusAds.AdResult.Finished:
				case TorusAds.AdResult.Unsupported:
					{
						if(result == TorusAds.AdResult.Unsupported)
						{
							TDebug.Log("Ads currently unsupported");
						}

						// Move the player to the next level onscreen, regardless of ad status.
						// Writing the future level data to the save data.
						StartCoroutine(UI.Instance.FadeInAndOut(true, string.Empty));

						// Give the player the next level
						int levelNumberToGive = FlipperManager.Instance.LevelNumber + 1;
						LevelSaveData levelData_ToGive = new LevelSaveData(levelNumberToGive, false, false, false, 999, 0, 0);
						SaveGameManager.Active.SaveLevelData(FlipperManager.Instance.CurrentLevelTheme, levelNumberToGive, levelData_ToGive, false);

						// Then perform the function tied to the button
						this.OnButtonNextLevelClicked();
					}
					break;
				default:
					{
						TDebug.LogError("Advertisement failed or skipped! What do we do?");
					}
					break;
			}
		}
		#endregion Conditional Quit method


		#region Private methods
		/// <summary>
		/// Enables or disables the 'Quit Resort', in-game 'Quit' and 'Next' buttons.
		/// </summary>
		/// <param name="interactable"> True if the buttons can be clicked. </param>
		private void SetButtonsInteractable(bool interactable)
		{
			ButtonQuit.interactable = interactable;
			ButtonInGameQuit.interactable = interactable;
			ButtonNext.interactable = interactable;
		}
		#endregion Private methods
	}
}
