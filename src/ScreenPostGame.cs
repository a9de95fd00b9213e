/*
 * Runs the end-of-level results screen as a coroutine-driven animation that the caller starts with
 * the previous and new save data for the level. PostGame compares the two records to sort each
 * badge into new, missing or earlier, then slides in titles, badges and bonus coin texts, bursts
 * coins toward the UI coin display and credits the total to the save. Only after that does it
 * enable the buttons and set presentObtained, adRequired and partyItem. Update and
 * OnNextButtonPressed read those fields to send the player to the party room, a rewarded ad or the
 * next level. A rate-us prompt is shown or skipped using a counter kept in the save data.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
public class ScreenPostGame : MonoBehaviour
{
	/// <summary>
	/// Values double as indices into the badge arrays and must keep the same order as the
	/// BADGE_INDEX constants: Goal 0, Coins 1, Par 2.
	/// </summary>
	private enum Badge
	{
		Goal,
		Coins,
		Par,
		Count
	}

	// If we want to reinclude the 'they didn't get all the badges'
	public enum BadgeState
	{
		Collected,
		NotCollected,
		AlreadyCollected
	}

	public GameObject titleLevel;
	public GameObject titleComplete;
	public GameObject titleTallyPanel;
	/// <summary>
	/// Start locations are where elements are placed before they animate; their end locations are
	/// read from the scene layout each time PostGame runs.
	/// </summary>
	public Vector3 titleLevelStartLocation;
	public Vector3 titleCompleteStartLocation;
	public Vector3 titleTallyPanelStartLocation;

	public Button BtnNext;
	public Button BtnQuit;
	public Button BtnRestart;
	public Button BtnPartyRoom;
	public Vector3 BtnNextStartLocation;
	public Vector3 BtnQuitStartLocation;
	public Vector3 BtnRestartStartLocation;
	public Vector3 BtnPartyRoomStartLocation;
	
	/// <summary>
	/// PostGame sizes its end-location arrays by this constant but loops over Badges.Length, so
	/// Badges should hold no more than three entries. BadgesText, BadgeStartLocations,
	/// BadgesParticles, BonusCoinsText and CoinTextStartLocations are indexed by the same badge
	/// index.
	/// </summary>
	public const int BADGE_COUNT = 3;
	const int BADGE_INDEX_GOAL = 0;
	const int BADGE_INDEX_COINS = 1;
	const int BADGE_INDEX_PAR = 2;
	public GameObject[] Badges;
	public Text[] BadgesText;
	public Vector3[] BadgeStartLocations;
	public ParticleSystem[] BadgesParticles;
	public ParticleSystem CoinsParticleBurst;
	public Text[] BonusCoinsText;
	public Vector3[] CoinTextStartLocations;
	
	/// <summary>
	/// A pool of coin objects for the burst; the number shown is capped at its length, and
	/// OnDisable deactivates them all.
	/// </summary>
	public GameObject[] BurstCoins;
	public static Vector3 PLAYER_DESTINATION = new Vector3(20.0f, 20.0f, -782.3f);	// Centre of toy shop bay window
	public static Vector3 PET_DESTINATION = new Vector3(27.0f, 12.0f, -780.0f);		// Centre of toy shop bay window
	/// <summary>
	/// Passed as the tangents of the Hermite spline that each burst coin follows to the coin
	/// display.
	/// </summary>
	public Vector3[] CoinCurveTangents = new Vector3[] { Vector3.up * 15.0f, Vector3.left };

	const FlipperEffectManager.TransformData.TransitionType TRANSITION_SMOOTH = FlipperEffectManager.TransformData.TransitionType.Smooth;
	const FlipperEffectManager.TransformData.TransitionType TRANSITION_EXPONENTIAL = FlipperEffectManager.TransformData.TransitionType.Exponential;

	public float coinTallyDelay = 0.5f;
	public float coinBurstRadius = 75.0f;
	/// <summary>
	/// Up to this many gained coins spawn one burst coin each. Above it, the spawn count is this
	/// value plus total / numGainedCoinsToSpawnOneCoin, so 250 gained gives 10 + 25 = 35, still
	/// capped by BurstCoins.Length.
	/// </summary>
	public int maxCoinsAtOneToOneRatio = 10;
	public int numGainedCoinsToSpawnOneCoin = 10;
	public int numGainedCoinsPerFlipUnderPar = 1;

	public RateThisApp rateThisAppController;

	private GameObject partyItem;
	/// <summary>
	/// True while PostGame is animating, which makes Update ignore clicks on the party item.
	/// </summary>
	private bool postGameDisplayRunning;
	/// <summary>
	/// Set when PostGame is given a party item box, so both the Next button and a click on the item
	/// go to the party room.
	/// </summary>
	private bool presentObtained;
	private bool adRequired;
	/// <summary>
	/// Mirrors the buttons' interactable state so clicks on partyItem, which is not a Button, are
	/// gated in the same way.
	/// </summary>
	private bool buttonsInteractable;

	/// <summary>
	/// Random.Range(0, 2) returns 0 or 1, which is formatted as "00" or "01" to build the
	/// localisation keys rateapp_00 and rateapp_01.
	/// </summary>
	const int NUMBER_OF_RATE_US_OPTIONS = 2;
	const float THANK_YOU_LINGER_DURATION = 5.0f;
	/// <summary>
	/// The prompt can appear only once the counter is greater than this, so at least 21 levels must
	/// pass between prompts.
	/// </summary>
	const int NUMBER_LEVELS_BETWEEN_RATE_US_PROMPT = 20;
	const bool IGNORE_RATE_US_ONCE_ONLY = false;

	/// <summary>
	/// Subscribes to the rating event once, then hides the screen until PostGame activates it.
	/// </summary>
	void Start()
	{
		this.rateThisAppController.onRated += this.RateUsCallback;
		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// The party item can be clicked only after the display has finished, while the buttons are
	/// enabled and a present was obtained.
	/// </summary>
	public void Update()
	{
		if (!postGameDisplayRunning)
		{
			if (Input.GetMouseButtonDown(0))
			{
				if (buttonsInteractable)
				{
					GameObject clickedObject = HelperFunctions.ObjectUnderClick();
					if (clickedObject)
					{
						if (clickedObject == partyItem)
						{
							if (presentObtained)
							{
								GoToPartyRoom();
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Destroys the party item handed to PostGame, hides the coin display only when the UI is
	/// active, and resets the burst coins so the next results screen starts with none showing.
	/// </summary>
	public void OnDisable()
	{
		if (partyItem != null)
		{
			Destroy(partyItem);
		}

		UI ui = UI.Instance;
		if (ui && ui.gameObject.activeInHierarchy)
		{
			ui.HideCoinDisplay();
		}

		for (int count = 0; count < this.BurstCoins.Length; ++count)
		{
			this.BurstCoins[count].SetActive(false);
		}
	}

	/// <summary>
	/// Must be started as a coroutine. A null partyItemBox means no present, which hides the party
	/// room button and routes Next to the ad or the next level.
	/// </summary>
	public IEnumerator PostGame(LevelSaveData previousSaveData, LevelSaveData thisSaveData, GameObject partyItemBox = null)
	{
		this.presentObtained = partyItemBox != null;
		this.postGameDisplayRunning = true;
		this.ResetText();
		UI ui = UI.Instance;
		gameObject.SetActive(true);
		ui.ScreenMenu.gameObject.SetActive(false);

		BadgeState[] results = CalculateResults(previousSaveData, thisSaveData);

		UpdateResultLabels(thisSaveData);

		// If we have beaten our par flips this time, or if we've just got our coin badge, then it's a good time to display the rate us prompt UI.
		bool displayRateUs = this.ShouldDisplayRateUsPrompt(results[BADGE_INDEX_COINS] == BadgeState.Collected || BadgeState.Collected == results[BADGE_INDEX_PAR]);
		this.rateThisAppController.gameObject.SetActive(displayRateUs);

		#region Record start and end locations
		// End positions are taken from the current layout before the elements are moved to their
		// start positions, so the scene layout decides where everything lands.
		Vector3 BtnNextEndLocation = BtnNext.transform.localPosition;
		Vector3 BtnQuitEndLocation = BtnQuit.transform.localPosition;
		Vector3 BtnRestartEndLocation = BtnRestart.transform.localPosition;
		Vector3 BtnPartyRoomEndLocation = BtnPartyRoom.transform.localPosition;

		Vector3 titleLevelEndLocation = titleLevel.transform.localPosition;
		Vector3 titleCompleteEndLocation = titleComplete.transform.localPosition;
		Vector3 titleTallyPanelEndLocation = titleTallyPanel.transform.localPosition;

		titleLevel.transform.localPosition = titleLevelStartLocation;
		titleComplete.transform.localPosition = titleCompleteStartLocation;
		titleTallyPanel.transform.localPosition = titleTallyPanelStartLocation;

		Vector3[] badgeEndLocations = new Vector3[BADGE_COUNT];
		Vector3[] coinTextEndLocations = new Vector3[BADGE_COUNT];
		// Hide badges that were not collected, clear text for badges that have been collected
		for (int count = 0; count < Badges.Length; ++count)
		{
			coinTextEndLocations[count] = BonusCoinsText[count].transform.localPosition;
			this.BonusCoinsText[count].transform.localPosition = CoinTextStartLocations[count];
			// New badges are moved to their start point so they can fly in, missing badges are
			// hidden, and badges collected earlier appear in place with no animation.
			switch (results[count])
			{
				case BadgeState.Collected:
					badgeEndLocations[count] = Badges[count].transform.localPosition;
					Badges[count].transform.localPosition = BadgeStartLocations[count];
					break;
				case BadgeState.NotCollected:
					badgeEndLocations[count] = Badges[count].transform.localPosition;
					Badges[count].SetActive(false);
					break;
				case BadgeState.AlreadyCollected:
					badgeEndLocations[count] = Badges[count].transform.localPosition;
					Badges[count].SetActive(true);
					break;
			}
		}
		
		BtnNext.transform.localPosition = BtnNextStartLocation;
		BtnQuit.transform.localPosition = BtnQuitStartLocation;
		BtnRestart.transform.localPosition = BtnRestartStartLocation;
		this.BtnPartyRoom.transform.localPosition = this.BtnPartyRoomStartLocation;
		this.BtnPartyRoom.gameObject.SetActive(this.presentObtained);

		// The rest position is read before the offset is applied; HideRateUsCoroutine slides the
		// prompt back down by the same (55, -110) offset.
		Vector2 rateUsEndLocation = this.rateThisAppController.GetComponent<RectTransform>().anchoredPosition;
		if (displayRateUs)
		{
			// Lower the rate-us prompt ui so that it can rise up into place.
			this.rateThisAppController.GetComponent<RectTransform>().anchoredPosition = rateUsEndLocation + new Vector2(55.0f, -110.0f);
		}
		#endregion Record start and end locations

		#region Badge and Coin Tally
		int totalCoinsGained = 0;
		ui.ShowCoinDisplay(false);

		// Shared by the title, badge, button and rate-us movements.
		float duration = 0.25f;

		float textBounceDuration = 0.15f;
		// Each title move is yielded, so the three titles slide in one after another.
		yield return FlipperEffectManager.MoveTo(this, this.titleLevel, titleLevelEndLocation, duration, TRANSITION_EXPONENTIAL, null, true, 0.0f);
		yield return FlipperEffectManager.MoveTo(this, this.titleComplete, titleCompleteEndLocation, duration, TRANSITION_EXPONENTIAL, null, true, 0.0f);
		yield return FlipperEffectManager.MoveTo(this, this.titleTallyPanel, titleTallyPanelEndLocation, duration, TRANSITION_EXPONENTIAL, null, true, 0.0f);

		int lastTotalCoinsGained = totalCoinsGained;
		// Positive only when fewer flips were used than par; zero or negative adds no par coins.
		int flipsUnderPar = FlipperManager.Instance.CurrentLevel.ParFlips - thisSaveData.FlipAmount;

		int soundIndex = 1;
		// Each index adds its own coins: the Coins index adds the coins collected, the Par index
		// adds the par coins, and a newly collected badge adds 100. For example, a new goal, 5
		// coins and a new par badge 3 flips under par give 100, 5 and 103, for a total of 208.
		for (int count = 0; count < this.Badges.Length; ++count)
		{
			if (count == (int)Badge.Coins)
			{
				totalCoinsGained += thisSaveData.CoinsCollected;
			}
			else if (count == (int)Badge.Par && 0 < flipsUnderPar)
			{
				totalCoinsGained += this.CalculateCoinsFromPar(flipsUnderPar);
			}

			// Badges that have been obtained previously, will animate no longer
			switch (results[count])
			{
				case BadgeState.Collected:
					{
						Badges[count].SetActive(true);
						totalCoinsGained += 100;
						// The move and bounces are not yielded and run together; only the wait
						// delays the particles until the badge lands.
						FlipperEffectManager.MoveTo(this, Badges[count], badgeEndLocations[count], duration, TRANSITION_EXPONENTIAL, null, true, 0.0f);
						FlipperEffectManager.Bounce(this, Badges[count], 2.0f, duration, TRANSITION_SMOOTH, duration);
						FlipperEffectManager.Bounce(this, this.BadgesText[count].gameObject, 1.5f, duration, TRANSITION_SMOOTH, duration);

						yield return new WaitForSeconds(duration);
						this.BadgesParticles[count].Play();
					}
					break;
			}

			// The goal text is always shown, even as "+0" when the goal was earned before; the
			// other texts appear only when their step added coins.
			if (lastTotalCoinsGained != totalCoinsGained || count == BADGE_INDEX_GOAL)
			{
				this.BonusCoinsText[count].gameObject.SetActive(true);
				int bonus = totalCoinsGained - lastTotalCoinsGained;

				string itemId = "Coins";
				if (count == (int)Badge.Goal)
				{
					itemId = "GoalBadge";
				}
				else if (count == (int)Badge.Par)
				{
					itemId = "ParBadge";
				}
				FlipperAnalytics.LogResourceEvent(FlipperAnalytics.ResourceFlowType.Source, bonus, FlipperAnalytics.ResourceItemType.LevelComplete, itemId, FlipperAnalytics.ResourceCurrency.Coins);

				this.BonusCoinsText[count].text = "+" + bonus.ToString();

				FlipperEffectManager.MoveTo(this, this.BonusCoinsText[count].gameObject, coinTextEndLocations[count], textBounceDuration, TRANSITION_SMOOTH, null, true, 0.0f);
				yield return FlipperEffectManager.Bounce(this, this.BonusCoinsText[count].gameObject, 1.1f, textBounceDuration, TRANSITION_SMOOTH, 0.0f);
				FlipperAudioManager.Instance.PlaySound("UI_medal_short", soundIndex++);
			}

			lastTotalCoinsGained = totalCoinsGained;
		}
		yield return new WaitForSeconds(this.coinTallyDelay);

		// With coins gained, the par and coins texts slide onto the goal text, which then shows
		// the grand total.
		if (0 < totalCoinsGained)
		{
			// Put total coins text in the coins text location
			Vector3 moveToLocalPos = this.BonusCoinsText[BADGE_INDEX_GOAL].transform.localPosition;
			FlipperEffectManager.MoveTo(this, this.BonusCoinsText[BADGE_INDEX_PAR].gameObject, moveToLocalPos, textBounceDuration, TRANSITION_SMOOTH, null, true, 0.0f);
			yield return FlipperEffectManager.MoveTo(this, this.BonusCoinsText[BADGE_INDEX_COINS].gameObject, moveToLocalPos, textBounceDuration, TRANSITION_SMOOTH, null, true, 0.05f);
			
			FlipperAudioManager.Instance.PlaySound("UI_medal_short", soundIndex++);
			// Starts at 1 so that the goal text, which now carries the total, stays visible.
			for (int count = 1; count < this.BonusCoinsText.Length; ++count)
			{
				this.BonusCoinsText[count].gameObject.SetActive(false);
				this.BonusCoinsText[count].transform.localPosition = coinTextEndLocations[count];
			}
			
			this.BonusCoinsText[BADGE_INDEX_GOAL].text = "+" + totalCoinsGained.ToString();
			
			yield return FlipperEffectManager.Bounce(this, this.BonusCoinsText[BADGE_INDEX_GOAL].gameObject, 1.5f, textBounceDuration, TRANSITION_SMOOTH, 0.0f);
			yield return new WaitForSeconds(this.coinTallyDelay - textBounceDuration);

			int coinsToUse = 0;
			if (totalCoinsGained > this.maxCoinsAtOneToOneRatio)
			{
				coinsToUse = this.maxCoinsAtOneToOneRatio;
				coinsToUse += Mathf.FloorToInt((float)totalCoinsGained / this.numGainedCoinsToSpawnOneCoin);
			}
			else
			{
				coinsToUse = totalCoinsGained;
			}
			coinsToUse = Mathf.Min(coinsToUse, this.BurstCoins.Length);

			// After the pop, the text is hidden and its scale is reset so the next results screen
			// starts at normal size.
			yield return FlipperEffectManager.ScaleTo(this, this.BonusCoinsText[BADGE_INDEX_GOAL].gameObject, 1.2f, 0.08f, TRANSITION_SMOOTH);

			this.BonusCoinsText[BADGE_INDEX_GOAL].gameObject.SetActive(false);
			this.BonusCoinsText[BADGE_INDEX_GOAL].transform.localScale = Vector3.one;

			this.CoinsParticleBurst.Play();
			Vector3 randomOffset = Vector3.zero;
			// Each coin starts at the centre and shoots to a random point within a square of side
			// 2 × coinBurstRadius.
			for (int count = 0; count < coinsToUse; ++count)
			{
				this.BurstCoins[count].transform.localPosition = Vector3.zero;
				this.BurstCoins[count].gameObject.SetActive(true);

				// Random firework burst type thing
				randomOffset.x = UnityEngine.Random.Range(-this.coinBurstRadius, this.coinBurstRadius);
				randomOffset.y = UnityEngine.Random.Range(-this.coinBurstRadius, this.coinBurstRadius);
				FlipperEffectManager.MoveTo(this, this.BurstCoins[count], randomOffset, 0.15f, FlipperEffectManager.TransformData.TransitionType.SquareRoot);
			}

			// The cascade sound plays when more than a quarter of the pool is in flight, and the
			// single sound plays for fewer.
			if (coinsToUse > this.BurstCoins.Length / 4)
			{
				FlipperAudioManager.Instance.PlaySound("UI_medal_cascade_short");
			}
			else if (coinsToUse > 0)
			{
				FlipperAudioManager.Instance.PlaySound("UI_medal_short");
			}
			
			yield return new WaitForSeconds(0.25f);

			Vector3 burstDestination = ui.CoinDisplay.transform.position;
			for (int count = 0; count < coinsToUse; ++count)
			{
				Vector3[] points = new Vector3[2];
				points[0] = this.BurstCoins[count].transform.position;
				points[1] = burstDestination;

				// Start times are staggered by 0.01 s per coin; CoinArrive hides each coin when it
				// reaches the display. The flights are not awaited.
				FlipperEffectManager.HermiteSpline(this, this.BurstCoins[count], points, this.CoinCurveTangents, 0.5f, CoinArrive, count * 0.01f);
			}
		}
		else
		{
			// With no coins gained, only the goal text can be active ("+0"); it slides back out
			// and is reset to its end position.
			for (int count = 0; count < this.BonusCoinsText.Length; ++count)
			{
				if (this.BonusCoinsText[count].gameObject.activeInHierarchy)
				{
					yield return FlipperEffectManager.MoveTo(this, this.BonusCoinsText[count].gameObject, CoinTextStartLocations[count], textBounceDuration, TRANSITION_SMOOTH, null, true, 0.0f);
					this.BonusCoinsText[count].gameObject.SetActive(false);
					this.BonusCoinsText[count].transform.localPosition = coinTextEndLocations[count];
				}
			}
		}
		
		// The save and the coin display are credited while the burst coins are still flying.
		SaveGameManager.Active.CurrentCoinAmount += totalCoinsGained;
		ui.CoinDisplay.AddCoins(totalCoinsGained);
		#endregion Badge and Coin Tally

		#region Show buttons and set up callbacks from buttons
		// The buttons slide in together without waiting, and Next keeps pulsing.
		BtnNext.transform.localScale = Vector3.one;
		FlipperEffectManager.MoveTo(this, BtnNext.gameObject, BtnNextEndLocation, duration, TRANSITION_EXPONENTIAL, null, true, 0.0f);
		FlipperEffectManager.Pulse(this, BtnNext.gameObject, 1.1f, 1.0f);

		FlipperEffectManager.MoveTo(this, BtnQuit.gameObject, BtnQuitEndLocation, duration, TRANSITION_EXPONENTIAL, null, true, 0.0f);
		FlipperEffectManager.MoveTo(this, BtnRestart.gameObject, BtnRestartEndLocation, duration, TRANSITION_EXPONENTIAL, null, true, 0.0f);
		FlipperEffectManager.MoveTo(this, BtnPartyRoom.gameObject, BtnPartyRoomEndLocation, duration, TRANSITION_EXPONENTIAL, null, true, 0.0f);

		if (displayRateUs)
		{
			string rateUsText = LocalisationManager.Get(string.Format("rateapp_{0}", UnityEngine.Random.Range(0, NUMBER_OF_RATE_US_OPTIONS).ToString("00")));
			this.rateThisAppController.title.text = rateUsText;

			FlipperAnalytics.LogEvent("RateUsPrompt:Shown");
			FlipperAnalytics.LogEvent(string.Format("RateUsPrompt:{0}:Shown", rateUsText));

			RectTransform rateUsTransform = this.rateThisAppController.GetComponent<RectTransform>();
			Vector2 startPos = rateUsTransform.anchoredPosition;

			// Moves the prompt from its lowered position up to the recorded rest position over the
			// same duration.
			TransitionManager.StartTransition(
				delegate(object newPos)
				{
					rateUsTransform.anchoredPosition = (Vector2)newPos;
				},
				new object[] { startPos, rateUsEndLocation },
				duration, TransitionCurve.LinearCurve);
		}

		if (partyItemBox != null)
		{
			// Stored only after the animation, which is when Update can react to clicks on it and
			// OnDisable will destroy it.
			this.partyItem = partyItemBox;
		}

		// Clearing first keeps repeated PostGame runs from stacking handlers on Next.
		BtnNext.onClick.RemoveAllListeners();
		BtnNext.onClick.AddListener(() => OnNextButtonPressed());
		// Checks whether the following level (LevelNumber + 1) is locked behind an ad.
		this.adRequired = SaveGameManager.Active.DoesLevelRequireAdvertisementUnlock(FlipperManager.Instance.CurrentLevelTheme, FlipperManager.Instance.LevelNumber + 1);
		#endregion Show buttons and set up callbacks from buttons

		this.postGameDisplayRunning = false;

		SetButtonsInteractable(true);
	}

	/// <summary>
	/// A missing previous record is treated as a fresh one with every flag false, so anything
	/// earned this run counts as Collected.
	/// </summary>
	BadgeState[] CalculateResults(LevelSaveData previousSaveData, LevelSaveData thisSaveData)
	{
		BadgeState[] results = new BadgeState[Badges.Length];

		if (previousSaveData == null)
		{
			previousSaveData = new LevelSaveData(thisSaveData.LevelNumber, false, false, false, 999, 0, 0);
		}

		results[(int)Badge.Goal] = GetResult(previousSaveData.LevelFinished, thisSaveData.LevelFinished);
		results[(int)Badge.Coins] = GetResult(previousSaveData.AllCoinsCollected, thisSaveData.AllCoinsCollected);
		results[(int)Badge.Par] = GetResult(previousSaveData.FlipParBeaten, thisSaveData.FlipParBeaten);

		return results;
	}

	/// <summary>
	/// A flag set in the previous record wins whatever this run did.
	/// </summary>
	BadgeState GetResult(bool previousData, bool thisData)
	{
		if (previousData)
		{
			return BadgeState.AlreadyCollected;
		}
		else
		{
			return thisData ? BadgeState.Collected : BadgeState.NotCollected;
		}
	}

	/// <summary>
	/// Fills labels such as "7/10" for coins collected out of the level's coins and "12/15" for
	/// flips used out of par.
	/// </summary>
	void UpdateResultLabels(LevelSaveData thisSaveData)
	{
		FlipperLevelManager currentLevel = FlipperManager.Instance.CurrentLevel;

		this.BadgesText[BADGE_INDEX_COINS].text = thisSaveData.CoinsCollected + "/" + currentLevel.InitialCoins;
		this.BadgesText[BADGE_INDEX_PAR].text = thisSaveData.FlipAmount + "/" + currentLevel.ParFlips;
	}

	void ResetText()
	{
		for (int count = 0; count < this.BonusCoinsText.Length; ++count)
		{
			GameObject bonusText = this.BonusCoinsText[count].gameObject;
			bonusText.SetActive(false);
		}
	}

	private void CoinArrive(GameObject obj)
	{
		obj.SetActive(false);
	}

	void SetButtonsInteractable(bool interactable)
	{
		this.buttonsInteractable = interactable;
		this.BtnNext.interactable = interactable;
		this.BtnQuit.interactable = interactable;
		this.BtnRestart.interactable = interactable;
		this.BtnPartyRoom.interactable = interactable;
	}

	/// <summary>
	/// A present takes priority over an ad unlock, and the next level loads directly only when
	/// neither applies.
	/// </summary>
	void OnNextButtonPressed()
	{
		if (presentObtained)
		{
			GoToPartyRoom();
		}
		else if (adRequired)
		{
			TorusAds.Instance.ShowRewardedVideoAd(OnAdvertisementComplete);
		}
		else
		{
			this.LoadNextLevel();
		}
	}

	/// <summary>
	/// Disables the buttons at once. Finished or Unsupported saves a new record for the next level
	/// number and loads it; any other result re-enables the buttons so the player can try again.
	/// </summary>
	void OnAdvertisementComplete(TorusAds.AdResult result, object data)
	{
		SetButtonsInteractable(false);
		switch (result)
		{
			case TorusAds.AdResult.Finished:
			case TorusAds.AdResult.Unsupported:
				{
					if (result == TorusAds.AdResult.Unsupported)
					{
						TDebug.Log("Ads currently unsupported");
					}

					StartCoroutine(UI.Instance.FadeInAndOut(true, string.Empty));

					int levelNumberToGive = FlipperManager.Instance.LevelNumber + 1;
					LevelSaveData levelData_ToGive = new LevelSaveData(levelNumberToGive, false, false, false, 999, 0, 0);
					SaveGameManager.Active.SaveLevelData(FlipperManager.Instance.CurrentLevelTheme, levelNumberToGive, levelData_ToGive, false);

					FlipperManager.Instance.LoadNextLevel();
				}
				break;
			default:
				{
					SetButtonsInteractable(true);
					TDebug.LogWarning("Could not complete advertisement! What do?");
				}
				break;
		}
	}

	/// <summary>
	/// Works through flips in batches of up to 10, and the multiplier halves after each batch with
	/// a floor of 0.1. For 25 flips: 10 × 1 = 10, 10 × 0.5 = 5, 5 × 0.25 = 1.25, which rounds to 1,
	/// giving 16. Mathf.RoundToInt rounds halves to even, so 2 flips at 0.25 give 0.
	/// </summary>
	int CalculateCoinsFromPar(int flipsUnderPar)
	{
		int flips = flipsUnderPar;
		int coins = 0;

		float coinCountModifier = 1.0f; // Each time we process a batch of coins, reduce the amount dynamically
		while(0 < flips)
		{
			int tempFlipCount = flips;
			// Count up to 10
			if (flips > 10)
			{
				tempFlipCount = 10;
			}
			// Calculate how many coins we get, in a diminishing loop
			tempFlipCount = Mathf.RoundToInt(tempFlipCount * coinCountModifier);
			coins += tempFlipCount;

			// Modify the value we use for the next batch
			coinCountModifier = Mathf.Clamp(coinCountModifier * 0.5f, 0.1f, 1.0f);

			// Each time we process the coins, reduce the number of remaining flips by 10.
			flips -= 10;
		}

		return coins;
	}

	/// <summary>
	/// Called once per PostGame. The counter goes up on every call and is reset to 0 only when the
	/// prompt is shown, which needs more than 20 levels, a new coin or par badge, and no earlier
	/// rating.
	/// </summary>
	bool ShouldDisplayRateUsPrompt(bool collectedNewParOrCoinBadge)
	{
		bool doRateUsPrompt = false;

		if (SaveGameManager.Active.NumberOfLevelsPlayedSinceRateUs > NUMBER_LEVELS_BETWEEN_RATE_US_PROMPT
			&& collectedNewParOrCoinBadge)
		{
			if (!SaveGameManager.Active.HasRatedApp)
			{
				doRateUsPrompt = true;
				SaveGameManager.Active.NumberOfLevelsPlayedSinceRateUs = 0;
			}
			else
			{
				SaveGameManager.Active.NumberOfLevelsPlayedSinceRateUs = SaveGameManager.Active.NumberOfLevelsPlayedSinceRateUs + 1;
			}
		}
		else
		{
			SaveGameManager.Active.NumberOfLevelsPlayedSinceRateUs = SaveGameManager.Active.NumberOfLevelsPlayedSinceRateUs + 1;
		}

		return doRateUsPrompt;
	}

	void RateUsCallback()
	{
		// The rated flag is saved so ShouldDisplayRateUsPrompt never shows the prompt again.
		// Analytics log the title text before HideRateUsCoroutine replaces it with the thank-you
		// text.
		this.rateThisAppController.buttonRate.interactable = false;
		SaveGameManager.Active.HasRatedApp = true;

		FlipperAnalytics.LogEvent("RateUsPrompt:Rated");
		FlipperAnalytics.LogEvent(string.Format("RateUsPrompt:{0}:Rated", this.rateThisAppController.title.text));

		StartCoroutine(HideRateUsCoroutine());
	}

	/// <summary>
	/// After the thank-you text has lingered, slides the prompt down, hides it and restores its
	/// position so that PostGame reads the original rest location next time.
	/// </summary>
	IEnumerator HideRateUsCoroutine()
	{
		this.rateThisAppController.title.text = HelperFunctions.Localise("hud_thankyou");
		yield return new WaitForSeconds(THANK_YOU_LINGER_DURATION);

		RectTransform rateTransform = this.rateThisAppController.GetComponent<RectTransform>();
		Vector2 startPos = rateTransform.anchoredPosition;
		Vector2 endPos = startPos + new Vector2(55.0f, -110.0f);

		yield return TransitionManager.StartTransition(
			delegate(object newPos)
			{
				rateTransform.anchoredPosition = (Vector2)newPos;
			},
			new object[] { startPos, endPos },
			0.25f, TransitionCurve.LinearCurve);

		this.rateThisAppController.gameObject.SetActive(false);
		rateTransform.anchoredPosition = startPos;
	}

	/// <summary>
	/// Each navigation method disables all buttons before loading, so a second press cannot start
	/// another load.
	/// </summary>
	public void LoadNextLevel()
	{
		SetButtonsInteractable(false);
		FlipperManager.Instance.LoadNextLevel();
	}
	
	public void RestartLevel()
	{
		SetButtonsInteractable(false);
		FlipperManager.Instance.ReStartLevel(false, "MU_sting_neutral");
	}

	public void GoToPartyRoom()
	{
		SetButtonsInteractable(false);
		UI.Instance.LoadPartyRoom(true, true);
	}

	public void LoadMenu()
	{
		SetButtonsInteractable(false);
		FlipperManager.Instance.LoadLevelSelect();
	}
}
}
