/*
 * Keeps one world's saved progress: its theme, a record per level, party-item unlocks and
 * unlock/intro flags. SaveLevel is the write path: it may set a party item, grows the level list
 * on demand, then merges the new result into the stored record, so repeated saves never lose an
 * achievement. Reads and counts use the same list and allow it to be null or to hold null gaps.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace Briteto
{

	[Serializable]
	public class WorldSaveData
	{	
		[field:SerializeField]
		public FlipperLevelManager.LevelTheme WorldTheme { get ; private set; }

		[field:SerializeField]
		public List<LevelSaveData> LevelSaveData { get; private set; }
		
		[SerializeField]
		public bool[] PartyItemsUnlocked;

	    public bool worldUnlocked;

		public bool worldIntroPlayed;

		public WorldSaveData(int themeIndex, List<LevelSaveData> levelSaveData = null)
		{
			// Twelve party-item slots are created whatever the theme; indices come from
			// GetPartyItemIndex.
			PartyItemsUnlocked = new bool[12];
			this.WorldTheme = (FlipperLevelManager.LevelTheme)themeIndex;
			this.LevelSaveData = levelSaveData;
		}

		public LevelSaveData GetLevelData(int levelNumber)
		{
			// Level numbers are 1-based, so level 1 reads slot 0; a number past the end returns
			// null, as does a padding gap.
			if (LevelSaveData != null && --levelNumber < LevelSaveData.Count) return LevelSaveData[levelNumber];
			else return null;
		}

		public void SaveLevel(int levelNumber, LevelSaveData saveData, bool partyItemUnlocked)
		{
			if(partyItemUnlocked == true)
			PartyItemsUnlocked[GetPartyItemIndex(levelNumber)] = true;

			--levelNumber;
			// Makes sure the list and this slot exist so the merge below never meets a null entry.
			InitialiseLevelSaveData(levelNumber);
			LevelSaveData[levelNumber].UpdateLevelSaveData(saveData);
		}

		void InitialiseLevelSaveData (int index)
		{
			if (LevelSaveData == null)
			{
				LevelSaveData = new List<LevelSaveData>();
			}
			// Pads with nulls up to the index; saving level 4 into an empty list adds four entries
			// and leaves slots 0 to 2 null.
			while(index >= LevelSaveData.Count)
			{
				LevelSaveData.Add(null);
			}
			if(LevelSaveData[index] == null)
			{
				// The new record stores the zero-based index as its LevelNumber.
				LevelSaveData[index] = new LevelSaveData(index);
			}
		}

		public int GetNumberOfBadgesAcquired()
		{
			// Each level can give up to three badges: all coins, flip par beaten and finished.
			int numberOfBadges = 0;
			if(LevelSaveData != null)
			{
				foreach(var levelSaveData in LevelSaveData)
				{
					if(levelSaveData != null)
					{
						if(levelSaveData.AllCoinsCollected == true)
						{
							numberOfBadges ++;
						}
						if(levelSaveData.FlipParBeaten == true)
						{
							numberOfBadges ++;
						}
						if(levelSaveData.LevelFinished == true)
						{
							numberOfBadges ++;
						}
					}
					
				}
			}
			return numberOfBadges;
		}

		public int GetLevelSaveDataCount(bool onlyAvailable)
		{
			int levelCount = 0;
			if(LevelSaveData != null)
			{
				levelCount = LevelSaveData.Count;
				// Null padding slots are skipped when only available levels are counted.
				if(onlyAvailable == true)
				{
					int availableLevelCount = 0;
					for (int i = 0; i < levelCount; i++)
					{
						if(LevelSaveData[i] != null) availableLevelCount++;
					}
					levelCount = availableLevelCount;
				}

			}

			return levelCount;
		}

		public bool[] GetPartyItemsUnlocked()
		{
			return PartyItemsUnlocked;
		}

		public static int GetPartyItemIndex(int levelNumber, float partyItemInterval = 5f)
		{
			// Level 10 gives 10/5-1 = 1, level 5 gives 0, and levels below 5 give -1, which is
			// clamped to 0.
			int partyItemIndex = (int)(levelNumber / partyItemInterval) -1;
			if(partyItemIndex < 0) 
				partyItemIndex = 0;

			return partyItemIndex;
		}
		
	}
	
	[Serializable]
	public class LevelSaveData
	{
		[field:SerializeField]
		public int LevelNumber { get; private set; }

		[field:SerializeField]
		public bool LevelFinished { get; private set; }

		[field:SerializeField]
		public bool FlipParBeaten { get; private set; }

		[field:SerializeField]
		public bool AllCoinsCollected { get; private set; }

		[field:SerializeField]
		public int FlipAmount { get; set;}

		[field:SerializeField]
		public int CoinsCollected { get; set;}


		[field:SerializeField]
		public int TimesFinished { get; private set;}


		public LevelSaveData(int levelNumber, bool levelFinished = false, bool flipParBeaten = false, bool allCoinsCollected = false, int flipAmount = 999, int coinsCollected = 0, int timesFinished = 0)
		{
			this.LevelNumber = levelNumber;
			this.LevelFinished = levelFinished;
			this.FlipParBeaten = flipParBeaten;
			this.AllCoinsCollected = allCoinsCollected;
			// The default of 999 flips is high, so the first real result lowers it in
			// UpdateLevelSaveData.
			this.FlipAmount = flipAmount;
			this.CoinsCollected = coinsCollected;
			this.TimesFinished = timesFinished;
		}

		public void UpdateLevelSaveData(LevelSaveData newSaveData)
		{
			// Achievement flags latch: once true they stay true.
			LevelFinished = LevelFinished == true ? true : newSaveData.LevelFinished;
			FlipParBeaten = FlipParBeaten == true ? true : newSaveData.FlipParBeaten;
			AllCoinsCollected = AllCoinsCollected == true ? true : newSaveData.AllCoinsCollected;
			// Keeps the fewest flips and the most coins seen across saves.
			FlipAmount = FlipAmount > newSaveData.FlipAmount ? newSaveData.FlipAmount : FlipAmount;
			CoinsCollected = CoinsCollected < newSaveData.CoinsCollected ? newSaveData.CoinsCollected : CoinsCollected;
			// Counts every merge, whether or not the new result finished the level.
			TimesFinished ++;
		}
	}

	public class ObjectData : MonoBehaviour 
	{
		[SerializeField]
		public UnityEngine.Object[] data;

	}
}
