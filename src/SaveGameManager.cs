/*
 * Keeps player profiles in a static array and writes the active one to SaveData<index>.save under
 * Application.persistentDataPath. Initialise must run first. It allocates the array and loads
 * existing files, and it leaves no profile active until SetActiveProfile picks a slot, which
 * creates a default Profile if the slot is empty. Profile setters and mutators raise IsDirty. The
 * manager's LateUpdate clears the flag and saves the active profile with encryption, at most once
 * per frame. CollectablesSaveData marks dirty through SaveGameManager.Active rather than through
 * its owning profile.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace Briteto {
	public class SaveGameManager : TorusBehaviour {
		/// <summary>
		/// With one slot, 0 is the only index that activates a profile.
		/// </summary>
		public const int MaxProfiles = 1;
		public static int ActiveProfileIndex { get; private set; }
		public static Profile[] Profiles { get; set; }

		public static Profile Active {
			get {
				if (null == Profiles) {
					Debug.Log ("You probably changed code while in play mode?");
				}
				// Before Initialise, ActiveProfileIndex is still 0 and Profiles is null, so this
				// logs and then throws. An index of -1 returns null.
				return ActiveProfileIndex >= 0? Profiles[ActiveProfileIndex]: null;
			}
		}

		public static void Initialise () {
			Profiles = new Profile[MaxProfiles];
			LoadAll ();
			// -1 means no profile is active, so LateUpdate saves nothing until a slot is chosen.
			ActiveProfileIndex = -1;
		}
		
		public static void SetActiveProfile (int profileIndex) {
			// An out-of-range index deactivates instead of throwing: SetActiveProfile(1) leaves
			// the index at -1.
			if (profileIndex >= 0 && profileIndex < MaxProfiles) {
				ActiveProfileIndex = profileIndex;
				if (Active == null) {
					Create ();
				}
			} else {
				ActiveProfileIndex = -1;
			}
		}

		private void LateUpdate () {
			Profile activeProfile = Active;
			if (activeProfile != null && activeProfile.IsDirty) {
				// The flag is cleared before saving, so any change made during the save is kept
				// for the next frame.
				activeProfile.IsDirty = false;
				Save (true);
			}
		}

		public static void Save (bool useEncryption = false) {
			// Profile 0 goes to SaveData0.save, and File.Create replaces any existing file.
			string path = Application.persistentDataPath + "/SaveData" + ActiveProfileIndex + ".save";
			FileStream file = File.Create (path);
			FlipperSerializer.SerializeToFileWithPolyMorphism (Active, file, useEncryption);
			file.Close ();
		}

		/// <summary>
		/// Requires a valid ActiveProfileIndex. The Profile constructor and the Music and SFX
		/// setters all raise IsDirty, so a new profile is written on the next LateUpdate.
		/// </summary>
		static void Create () {
			Profiles [ActiveProfileIndex] = new Profile ();

			Profiles [ActiveProfileIndex].Music = true;
			Profiles [ActiveProfileIndex].SFX = true;

			Profiles [ActiveProfileIndex].CurrentCoinAmount = 0;
			Profiles [ActiveProfileIndex].Collectables = new CollectablesSaveData ();
		}

		public static void DeleteCurrent () {
			Delete (ActiveProfileIndex);
		}

		static void Delete (int profileIndex) {
			if (profileIndex < MaxProfiles) {
				string path = Application.persistentDataPath + "/SaveData" + profileIndex + ".save";
				if (File.Exists (path)) {
					File.Delete (path);
				}
				// Once the slot is emptied, Active returns null until Create or SetActiveProfile
				// fills it again.
				Profiles [profileIndex] = null;
			}
		}

		static void LoadAll () {
			for (int i = 0; i < MaxProfiles; i++) {
				string path = Application.persistentDataPath + "/SaveData" + i + ".save";
				if (File.Exists (path)) {
					FileStream file = File.Open (path, FileMode.Open);
					// need to wrap this in a try  catch block for any failiures from user editing 
					// the save data and obfuscating the required values
					Profile profile = null;
					// Decryption is always requested, matching the encrypted writes from
					// LateUpdate.
					try {
						byte[] loadedBytes = FlipperSerializer.GetByteArrayFromFileStream(file);
						profile = FlipperSerializer.DeserializePolymorphism<Profile>(loadedBytes, true);
					}
					catch(System.Exception exception) {
						TDebug.Log(exception.ToString());
						profile = null;
					}

					file.Close ();
					if (profile != null) {
						// Loading alone should not cause a write-back, so the flag starts cleared.
						profile.IsDirty = false;
						Profiles [i] = profile;
					}
				}
			}
		}

		public static void ResetCurrentProfile () {
			//	The vital part of resetting your profile.
			DeleteCurrent ();
			// Create reuses the same index, so this needs an active profile.
			Create ();
		}

		protected override void OnEnable () {

		}

		protected override void OnDisable () {

		}
	}

	/// <summary>
	/// All persisted state of one player. Private fields sit behind setters that raise IsDirty, and
	/// per-world data lives in WorldSaveData, indexed by the integer value of LevelTheme.
	/// </summary>
	[System.Serializable]
	public class Profile {
		/// <summary>
		/// Kept out of serialization, so it exists only in memory.
		/// </summary>
		[System.NonSerialized]
		public bool IsDirty;

		private int currentCoinAmount;
		private bool music, sfx;
		private bool gameIntroPlayed;
		private bool partyRoomButtonPressed;
		private bool hasRatedApp;
		private int numberOfLevelsPlayedSinceRateUs;

		/// <summary>
		/// Both lists may be null. SetWorldUnlocked then creates WorldSaveData entries up to
		/// World_00.
		/// </summary>
		public Profile (List<Tutorial.eTutorial> completeTutorials = null, List<WorldSaveData> worldSaveData = null) {
			CompleteTutorials = completeTutorials;
			WorldSaveData = worldSaveData;

			// Default unlock first world
			SetWorldUnlocked (FlipperLevelManager.LevelTheme.World_00, true);
		}

		public int CurrentCoinAmount {
			get{ return currentCoinAmount; }
			set{ currentCoinAmount = value; IsDirty = true; }
		}

		public CollectablesSaveData Collectables { get; set; }
		public List<Tutorial.eTutorial> CompleteTutorials { get; private set; }
		public List<WorldSaveData> WorldSaveData { get; private set; }

		public bool Music {
			get { 
				return music;
			} 

			set {
				music = value;
				IsDirty = true;
			}
		}

		public bool SFX {
			get { 
				return sfx;
			} 

			set {
				sfx = value;
				IsDirty = true;
			}
		}

		public bool GameIntroCutscenePlayed {
			get { 
				return gameIntroPlayed;
			} 
			
			set {
				gameIntroPlayed = value;
				IsDirty = true;
			}
		}

		public bool PartyRoomButtonPressed {
			get { 
				return partyRoomButtonPressed;
			}

			set {
				partyRoomButtonPressed = value;
				IsDirty = true;
			}
		}

		public bool HasRatedApp {
			get {
				return hasRatedApp;
			}
			set {
				hasRatedApp = value;
				IsDirty = true;
			}
		}

		public int NumberOfLevelsPlayedSinceRateUs {
			get {
				return numberOfLevelsPlayedSinceRateUs;
			}
			set {
				numberOfLevelsPlayedSinceRateUs = value;
				IsDirty = true;
			}
		}

		/// <summary>
		/// Returns null for a world with no entry yet.
		/// </summary>
		public LevelSaveData GetLevelData (FlipperLevelManager.LevelTheme worldTheme, int levelNumber) {
			int worldThemeNum = (int)worldTheme;

			if (WorldSaveData != null && WorldSaveData.Count > worldThemeNum) {
				return WorldSaveData [worldThemeNum].GetLevelData (levelNumber);
			}
			return null;
		}

		public void SaveLevelData (FlipperLevelManager.LevelTheme worldTheme, int levelNumber, LevelSaveData saveData, bool partyItemUnlocked = false) {
			IsDirty = true;
			int worldThemeNum = (int)worldTheme;
			// Grows the list so the world's index exists before writing.
			InitialiseWorldSaveData (worldThemeNum);
			WorldSaveData [worldThemeNum].SaveLevel (levelNumber, saveData, partyItemUnlocked);
		}

		public void SetTutorialComplete (Tutorial.eTutorial completeTutorial) {
			if (CompleteTutorials == null) {
				CompleteTutorials = new List<Tutorial.eTutorial> ();
			}

			bool isSet = true;
			// The loop stops at the first match. A duplicate is neither added nor marks the
			// profile dirty.
			for (int i = 0; i < CompleteTutorials.Count && isSet; i++) {//Compare two eTutorials
				isSet = !(CompleteTutorials [i] == completeTutorial);//If System.Enums are equal isSet = false;
			}

			if (isSet) {
				CompleteTutorials.Add (completeTutorial);
				IsDirty = true;
			}
		}

		public void SetWorldUnlocked (FlipperLevelManager.LevelTheme worldTheme, bool worldUnlocked) {
			IsDirty = true;

			int worldNum = (int)worldTheme;
			InitialiseWorldSaveData (worldNum);

			WorldSaveData [worldNum].worldUnlocked = worldUnlocked;
		}

		public bool GetWorldIntroPlayed (FlipperLevelManager.LevelTheme worldTheme) {
			int worldNum = (int)worldTheme;
			return WorldSaveData == null || WorldSaveData.Count <= worldNum ? false : WorldSaveData [worldNum].worldIntroPlayed;
		}

		public void SetWorldIntroPlayed (FlipperLevelManager.LevelTheme worldTheme, bool played) {
			IsDirty = true;
			int worldNum = (int)worldTheme;
			InitialiseWorldSaveData (worldNum);
			Briteto.SaveGameManager.Active.WorldSaveData [worldNum].worldIntroPlayed = played;
		}

		public bool IsWorldPurchased (FlipperLevelManager.LevelTheme worldTheme) {
			int worldThemeNum = (int)worldTheme;

			// "Purchased" is read from the worldUnlocked flag. A world without an entry counts as
			// not purchased.
			return WorldSaveData != null && worldThemeNum < WorldSaveData.Count && WorldSaveData [worldThemeNum].worldUnlocked;
		}

		public int GetNumLevelsAvailable (FlipperLevelManager.LevelTheme worldTheme) {
			int worldThemeNum = (int)worldTheme;
			return WorldSaveData != null && worldThemeNum < WorldSaveData.Count ? WorldSaveData [(int)worldTheme].GetLevelSaveDataCount (true) : 0;
		}

		public bool IsLevelComplete (FlipperLevelManager.LevelTheme worldTheme, int levelIndex) {
			bool levelFinished = false;
			LevelSaveData data = GetLevelData (worldTheme, levelIndex);

			if (data != null) {
				levelFinished = data.LevelFinished;
			}

			return levelFinished;
		}

		public bool DoesLevelRequireAdvertisementUnlock (FlipperLevelManager.LevelTheme worldTheme, int levelIndex) {
			bool requiresUnlock = true;

			//Due to level 3 being 1/3 the levels and being the first advertisement lock out.
			if (levelIndex <= 3 || GetLevelData (worldTheme, levelIndex) != null || IsWorldPurchased (worldTheme)) {
				requiresUnlock = false;
			} 

			return requiresUnlock;
		}

		public bool[] GetPartyItemsUnlocked (FlipperLevelManager.LevelTheme worldTheme) {
			int worldThemeNum = (int)worldTheme;

			if (WorldSaveData != null && WorldSaveData.Count > worldThemeNum) {
				return WorldSaveData [worldThemeNum].GetPartyItemsUnlocked ();
			} 

			// A world without an entry reports 12 locked party items.
			return new bool[12];
		}

		// If the save data array is smaller than the index, instantiate intermediate save datas up to required index!!
		private void InitialiseWorldSaveData (int index) {
			if (WorldSaveData == null) {
				WorldSaveData = new List<WorldSaveData> ();
			}

			while (index >= WorldSaveData.Count) {
				WorldSaveData.Add (new WorldSaveData (WorldSaveData.Count));
			}
		}
	}

	/// <summary>
	/// Equipped cosmetic slots and a set-name to unlocked map. The defaults are five slots with the
	/// first and last empty, and set_001 unlocked.
	/// </summary>
	[System.Serializable]
	public class CollectablesSaveData {
		public CollectablesSaveData () {
			//Setup default Equipped items
			EquippedItems = new string[] {
				string.Empty, //default to "None" for Head item
				"Shoes01",
				"Scarf01",
				"AlphaFox",
				string.Empty

			};

			//Setup default item locks
			itemUnlocks = new Dictionary<string, bool> ();
			// During construction this marks whatever profile is active as dirty, if any.
			SetItemSetLockState("set_001", true);//Unlock the first set by default!

		}

		public string[] EquippedItems { get; set; }

		public Dictionary<string, bool> itemUnlocks;

		public bool IsItemSetUnlocked (string setName, bool defaultValue = false) {
			bool isUnlocked = defaultValue;
			//Check if the dictionary has an key for "setname" with a value set to a bool
			if (!itemUnlocks.TryGetValue (setName, out isUnlocked)) {
				//failure means !dictionary (setname) && isUnlocked = defaultvalue
				//Due to the lack of dictionary entry, we will want to add in if the default value gets passed in
				//you can actively decide to pass different stuff around when testing things to have the dictionary behave differently
				itemUnlocks.Add (setName, defaultValue);

				isUnlocked = defaultValue;
			}

			return isUnlocked;
		}

		public void SetItemSetLockState (string setName, bool unlockState) {
			//Add "setname" to dictionary with bool where true means "unlocked" and false means "locked"
			if (!itemUnlocks.ContainsKey (setName)) {
				itemUnlocks.Add (setName, unlockState);
			} else {
				itemUnlocks [setName] = unlockState;
			}

			// This marks the active profile, which may differ from the profile that owns this
			// object.
			if (SaveGameManager.Active != null) {
				SaveGameManager.Active.IsDirty = true;
			}
		}
	}
}
