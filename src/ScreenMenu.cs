/*
 * Drives the in-game options menu. Start wires each button to a handler, records the panel's
 * resting position and brings the music and SFX button sprites in line with the saved settings.
 * ShowMenu and HideMenu slide the panel between that resting position and PanelMenuPosition. Each
 * one checks isMenuVisible first, so a repeated Show or Hide does nothing.
 * SetQuitAndRestartEnabled picks which buttons appear for the current game state. The sound
 * handlers keep the button sprites, the local flags and the audio manager's toggles moving
 * together.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Briteto
{
	public class ScreenMenu : TorusBehaviour 
	{
		//contains all the options and controls for the in game menu
		bool isMenuVisible = false;

		//all the control buttons
		public Button ButtonMenu;
		public Button ButtonRestart;
		public Button ButtonRestoreTransactions;
		public Button ButtonCutscene;
		public Button ButtonMusic;
		public Button ButtonSFX;
		public Button ButtonCharacter;
		public Button ButtonQuit;
		public Button ButtonCredits;

		//state buttons
		bool sfxEnabled = true;
        /// <summary>
        /// Both flags start out matching the sprites the buttons are built with, which is why Start
        /// swaps a sprite only when the saved setting differs from this default.
        /// </summary>
        bool musicEnabled = true;

        //panel that shows and hides
		public GameObject PanelMenu;
		/// <summary>
		/// This is the open position of the panel. Its x is overwritten with the resting x before
		/// every slide, so only y and z change while the panel moves.
		/// </summary>
		public Vector3 PanelMenuPosition;
		private Vector3 panelMenuStartPosition;
		private Image ButtonMenuImage;
		
		void Start ()
		{
			ButtonMenuImage = ButtonMenu.GetComponentInChildren<Image>();
			
			ButtonMusic.onClick.RemoveAllListeners(); //prevents onClick persisting when playing in editor
			ButtonSFX.onClick.RemoveAllListeners(); //prevents onClick persisting when playing in editor

			//functionality for all the menu buttons
			ButtonMenu.onClick.AddListener( () => { OnToggleMenuClicked(); } );
			ButtonRestoreTransactions.onClick.AddListener( () => { OnRestoreTransactionsButtonClicked(); } );
			ButtonRestart.onClick.AddListener( () => { OnButtonRestartClicked(); } );
			ButtonCutscene.onClick.AddListener( () => { OnButtonCutsceneClicked(); } );
			ButtonMusic.onClick.AddListener( () => { OnButtonMusicClicked(); });
			ButtonSFX.onClick.AddListener( () => { OnButtonSFXClicked(); } );
			ButtonCharacter.onClick.AddListener(() => { UI.Instance.ShowCharacterCustomisation(); });
			ButtonQuit.onClick.AddListener( () => { OnLoadLevelSelectClicked(); } );
			ButtonCredits.onClick.AddListener( () => { OnLoadCreditsClicked(); } );

			// Captured once, before any slide has run, so HideMenu always has the closed position
			// to return to.
			panelMenuStartPosition = PanelMenu.transform.localPosition;
			
			//set default sound settings
			if(SaveGameManager.Active.SFX != sfxEnabled)
			{
				// Example: SFX is saved as off and the field is true. The sprites are swapped once
				// so the button shows its off image, and sfxEnabled becomes false. If the save
				// agrees with the field, nothing changes.
				SwapButtonSprites(ButtonSFX);
				sfxEnabled = SaveGameManager.Active.SFX;
			}
			if(SaveGameManager.Active.Music != musicEnabled)
			{
				SwapButtonSprites(ButtonMusic);
				musicEnabled = SaveGameManager.Active.Music;
			}
		}

		public void OnLoadLevelSelectClicked() 
		{
            // Note: Assumes the previous level was either LevelSelect or WorldSelect
            if ("World_Select" == FlipperManager.Instance.PreviousLevelName)
            {
                FlipperManager.Instance.LoadWorldSelect();
            }
            else
            {
                FlipperManager.Instance.LoadLevelSelect();
            }
            FlipperAudioManager.Instance.PlaySound("UI_click");
			HideMenu();
		}

		public void OnLoadCreditsClicked() 
		{
			FlipperManager.Instance.LoadCreditsLevel("MU_sting_neutral");
			FlipperAudioManager.Instance.PlaySound("UI_click");
			HideMenu();
		}

		//hide and show the options menu
		public void OnToggleMenuClicked() 
		{ 
			// Branching on the flag makes one button both open and close the menu. The click sound
			// plays in either case.
			if(!isMenuVisible) ShowMenu();
			else HideMenu();
			
			//play UI sound
			FlipperAudioManager.Instance.PlaySound("UI_click");
		}
		
		public void ShowMenu()
		{
			if(!isMenuVisible)
			{
				//animate menu appearing
				PanelMenuPosition.x = panelMenuStartPosition.x;
				// Slides the local position from the resting spot to PanelMenuPosition over 0.15 s
				// on the smooth curve. HideMenu runs the same pair of points in reverse.
				TransitionManager.StartTransition(
						(object pos) => 
						{
							PanelMenu.transform.localPosition = (Vector3)pos;
						},
						new object[] { panelMenuStartPosition,  PanelMenuPosition },
						0.15f,
						TransitionManager.TransitionSmooth);
				isMenuVisible = true;
				// The menu button is fully opaque while the menu is open and at half alpha (0.5)
				// once HideMenu runs, so its tint shows the menu's state.
				ButtonMenuImage.color = Color.white;
			}
		}
		
		public void HideMenu()
		{
			if(isMenuVisible)
			{
				//animate menu disappearing
				PanelMenuPosition.x = panelMenuStartPosition.x;
				TransitionManager.StartTransition(
						(object pos) => 
						{
							PanelMenu.transform.localPosition = (Vector3)pos;
						},
						new object[] { PanelMenuPosition, panelMenuStartPosition },
						0.15f,
						TransitionManager.TransitionSmooth);
				isMenuVisible = false;
				ButtonMenuImage.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
			}
		}

		/// <summary>
		/// Quit and Credits always end up in opposite states: passing true shows Quit and hides
		/// Credits, and false does the reverse. Restart's interactable follows the argument, but
		/// only the game state decides whether Restart, Cutscene and Restore are shown. Level
		/// select shows Cutscene, world select shows Restore, and any other state shows Restart.
		/// </summary>
		public void SetQuitAndRestartEnabled(bool enabled)
        {
			ButtonRestart.interactable = enabled;
            ButtonQuit.interactable = enabled;
            ButtonQuit.gameObject.SetActive(enabled);
            
			ButtonCredits.interactable = !enabled;
            ButtonCredits.gameObject.SetActive(!enabled);
			
			if(FlipperManager.Instance.State == FlipperManager.GameState.LEVELSELECT)
			{
				ButtonRestart.gameObject.SetActive(false);
				ButtonCutscene.gameObject.SetActive(true);
				ButtonRestoreTransactions.gameObject.SetActive(false);
			}
			else if(FlipperManager.Instance.State == FlipperManager.GameState.WORLDSELECT)
			{
				ButtonRestart.gameObject.SetActive(false);
				ButtonCutscene.gameObject.SetActive(false);
				ButtonRestoreTransactions.gameObject.SetActive(true);
			}
			else
			{
				ButtonRestart.gameObject.SetActive(true);
				ButtonCutscene.gameObject.SetActive(false);
				ButtonRestoreTransactions.gameObject.SetActive(false);
			}
		}
		
		public void OnButtonRestartClicked()
		{
			if(FlipperManager.Instance.State != FlipperManager.GameState.LEVELSELECT) // Can't restart when on level select screen!
			{
				FlipperAudioManager.Instance.PlaySound("UI_click");
				FlipperManager.Instance.ReStartLevel(true, "MU_sting_negative");
				HideMenu();
			}
		}

		public void OnButtonCutsceneClicked()
		{
			HideMenu();
			FlipperAudioManager.Instance.PlaySound("UI_click");
			UI.Instance.ScreenLevelSelect.PlayIntroCutscene();
		}

        public void OnButtonSFXClicked()
        {
            // The sprite is swapped unless the saved value differs from both sfxEnabled and the
            // audio manager's flag. Example: saved true, field true, manager false: the saved
            // value matches the field, so the sprite swaps before the toggle.
            bool playerPrefsSFXEnabled = SaveGameManager.Active.SFX;
            bool audioManagerSFXEnabled = FlipperAudioManager.Instance.playSFX;
            if (playerPrefsSFXEnabled == sfxEnabled || playerPrefsSFXEnabled == audioManagerSFXEnabled)
            {
                SwapButtonSprites(ButtonSFX);
            }
            // The field takes whatever ToggleSFX returns rather than being flipped locally, so it
            // follows the audio manager's real state.
            sfxEnabled = FlipperAudioManager.Instance.ToggleSFX(true);
            FlipperAudioManager.Instance.PlaySound("UI_click");
        }

        public void OnButtonMusicClicked()
        {
            FlipperAudioManager flipperAudioManager = FlipperAudioManager.Instance;
            bool playerPrefsMusicEnabled = SaveGameManager.Active.Music;
            bool audioManagerMusicEnabled = flipperAudioManager.playMusic;
            // Follows the same rule as the SFX handler: the sprite swaps unless the saved music
            // setting differs from both musicEnabled and the manager's playMusic.
            if (playerPrefsMusicEnabled == musicEnabled || playerPrefsMusicEnabled == audioManagerMusicEnabled)
            {
                SwapButtonSprites(ButtonMusic);
            }
            musicEnabled = flipperAudioManager.ToggleMusic(true);

            FlipperAudioManager.Instance.PlaySound("UI_click");
        }

		public void OnRestoreTransactionsButtonClicked()
		{
			// show a message saying you don't need to wait anymore
			TorusMessage tempMessage = new TorusMessage();
			tempMessage.heading = HelperFunctions.Localise("hud_restore_transactions_title");
			tempMessage.body = HelperFunctions.Localise("hud_restore_transactions");
			// Passing true shows the message straight away through the message screen's queue. The
			// retry below is started without waiting for the player to dismiss it.
			UI.Instance.ScreenMessages.AddOfflineMessages(tempMessage, true);
			
			FlipperIAPManager.Instance.RetryPendingTransactions();
			FlipperAudioManager.Instance.PlaySound("UI_click");
		}

        /// <summary>
        /// Exchanges the Image's current sprite with the button's disabledSprite, so a second call
        /// restores the original look. The new SpriteState sets only disabledSprite, so the
        /// button's other state sprites are left unset.
        /// </summary>
        public void SwapButtonSprites(Button button)
        {
            Sprite normalSprite = button.GetComponent<Image>().sprite;
            button.GetComponent<Image>().sprite = button.spriteState.disabledSprite;
            button.spriteState = new SpriteState() { disabledSprite = normalSprite };
        }

        public void SetCharacterCustomisationEnabled(bool value)
        {
            ButtonCharacter.interactable = value;
        }


        #region Overrides

        /// <summary>
        /// Both overrides are empty and do not call the TorusBehaviour implementations.
        /// </summary>
        protected override void OnEnable()
        {
            // Do Nothing
        }

        protected override void OnDisable()
        {
            // Do Nothing
        }

        #endregion
    }
}
