/*
 * Builds and runs the party room for the current level theme. Awake swaps UI screens, snaps the
 * main camera to the room and registers the room with FlipperManager. Start shows the unlocked
 * props and, when all are unlocked, switches to party mode with dancers, a disco ball and new
 * music. The player then arrives through UnlockNewItem, which opens a present and flies the new
 * prop home, or through PlayStandardEntrance, which runs the player in. Both end in the idea
 * sequence that shows the next locked prop in the speech bubble. itemToUnlock links these steps:
 * ShowProps keeps that prop hidden and the unlock animates it.
 */
using UnityEngine;
using System.Collections;


namespace Briteto {
	public class PartyRoom : TorusBehaviour {
		private const float playerScale = 4f;
		/// <summary>
		/// Both are compared with the normalised time of the player's current layer-0 animator
		/// state: the idea prop appears at 0.34 and is removed at 0.85.
		/// </summary>
		private const float NORMALISED_TIME_TO_SPAWN_THOUGHT = 0.34f;
		private const float NORMALISED_TIME_TO_REMOVE_THOUGHT = 0.85f;
		/// <summary>
		/// Used both as the bubble's settled scale after its 8.8 overshoot and as the distance at
		/// which the running entrance counts as arrived.
		/// </summary>
		private const float speechScale = 8f;

		public GameObject background;
		public PartyCharacter PartyMainCharacter;
		public ParticleSystem itemUnlockedParticles;
		public Transform playerLandAnchor;
		public GameObject[] PartyObjects;
		public PartyCharacter[] OtherPartyCharacters;
		public GameObject DiscoBall;
		public Transform foxSpeechBubble;

		private UI ui;
		private FlipperManager flipperManager;

		// Should be set in editor, and not changed during play, as we are caching them
		public GameObject[] partyProps = new GameObject[12];

		public float delayBeforePartyItemMovesToPlace = 2.0f;
		public float partyItemTravelDuration = 1.25f;
		public float splineMagnitude = 60.0f;

		private int itemToUnlock = -1;

		public bool IsFullParty {
			get { return showParty; }
		}

		protected override void Awake() {
			ui = UI.Instance;
			flipperManager = FlipperManager.Instance;
			ui.ScreenLevelSelect.gameObject.SetActive(false);
			ui.ScreenPartyRoom.gameObject.SetActive(true);
			StartCoroutine(ui.FadeInAndOut(false));

			Camera.main.transform.position = Vector3.zero;
			Camera.main.fieldOfView = 1.0f;
			flipperManager.PartyRoom = this;

			SmoothCameraFollow cam = Camera.main.GetComponent<SmoothCameraFollow>();
			cam.targetZoom = 0;
			cam.targetOffset = Vector3.zero;
			cam.UpdateTarget(GameObject.Find("PartyRoomCameraLoc").transform, true);
			cam.InstantlyMoveCameraToTarget();

			ui.ScreenMenu.gameObject.SetActive(false);
			foxSpeechBubble.localScale = Vector3.zero;

			// push the party room way off to hide it from the background render cam
			transform.position = new Vector3(0, 0, 1712f);
		}

		public void Start() {
			ShowProps();
		}

		private bool showParty = false;

		private void Update() {
			if(Input.GetMouseButtonDown(0)) {
				// Only the left button is handled; objects without a BasePartyItem are ignored,
				// and PartyItemTouched itself drops touches while an item is still playing.
				GameObject clickedObject = HelperFunctions.ObjectUnderClick();
				if(clickedObject) {
					// need a bona fide base class for each of our party items 
					BasePartyItem obj = clickedObject.GetComponent<BasePartyItem>();
					if(obj != null) {
						obj.PartyItemTouched();
					}
				}
			}
		}

		void ShowProps() {
			showParty = true;
			DiscoBall.SetActive(false);

			// These are all characters that dance in place in the background, they need to be hidden by default
			for(int i = 0; i < OtherPartyCharacters.Length; ++i) {
				OtherPartyCharacters[i].gameObject.SetActive(false);
			}

			for(int i = 0; i < PartyObjects.Length; ++i) {
				PartyObjects[i].SetActive(false);
			}

			bool[] items = SaveGameManager.Active.GetPartyItemsUnlocked(flipperManager.CurrentLevelTheme);
			// A mismatch is only logged; a prop past the end of items counts as locked.
			if(partyProps.Length != items.Length) {
				// Example: eleven saved flags for twelve props logs this, leaves the twelfth prop
				// hidden and so keeps party mode off.
				TDebug.LogError("Lengths of saved party props does not match available party props!");
			}

			// The prop at itemToUnlock stays hidden for its unlock animation, but only if
			// UnlockNewItem ran before Start.
			for(int i = 0; i < partyProps.Length; ++i) {
				bool unlocked = i < items.Length && items[i];
				// check for a false member of the unlocked item list and if found turn off party mode
				if(!unlocked) {
					showParty = false;
				}

				// don't turn on any already unlocked props
				partyProps[i].SetActive(unlocked && i != itemToUnlock);
			}

			if(showParty) {
				PartyModeActivate();
			} else {
				FlipperAudioManager.Instance.CrossfadeNewMusic("MU_party_room_sloope_01");
			}
		}

		public Coroutine PlayStandardEntrance() {
			return StartCoroutine(PlayStandardEntranceCoroutine());
		}

		// runner comes on and then tees up a new idea
		private IEnumerator PlayStandardEntranceCoroutine() {
			Character player = flipperManager.PlayerCharacter;

			player.StateChange(Character.CharacterState.PARTYROOM, false);

			// make sure the back and forth of the animation syncs up
			yield return new WaitForEndOfFrame();

			Vector3 initialPlayerPosition = (playerLandAnchor.position + new Vector3(-20, 0, 0));
			Vector3 finalPlayerPosition = playerLandAnchor.position;

			player.transform.rotation = Quaternion.Euler(0, 90, 0);
			player.transform.localScale = new Vector3(playerScale, playerScale, playerScale);
			player.transform.position = initialPlayerPosition;
			player.Customisation.SetMaterialsFloatProperty("_Width", 0.25f);
			player.RemoveCurrentDestination();

			player.KillAllAnimations();
			player.animator.SetBool("run", true);
			player.animator.Play("Run");

			float duration = 0.0f;
			// The loop doesn't move the player; it waits for the run to bring it within 8 units of
			// the anchor. After 2.5 seconds it starts a new copy of this coroutine, which resets
			// the player to the start, and this copy ends.
			while(Vector3.Distance(player.transform.position, finalPlayerPosition) >= speechScale) {
				if(duration > 2.5f) {
					StartCoroutine(PlayStandardEntranceCoroutine());
					yield break;
				}
				yield return null;
				duration += Time.deltaTime;
			}

			player.animator.SetBool("run", false);
			player.animator.Play("RunStop");
			yield return new WaitForSeconds(0.8f);

			// A 0.5 second MoveTo closes the last gap so the player ends exactly on the anchor.
			yield return FlipperEffectManager.MoveTo(this, player.gameObject, finalPlayerPosition, 0.5f);

			StartCoroutine(PlayNextItemIdeaCoroutine());
		}

		public void UnlockNewItem(int levelIndex) {
			// Valid indices are 0 to partyProps.Length - 1; anything else, such as 12 with twelve
			// props, falls back to the standard entrance with nothing unlocked.
			itemToUnlock = WorldSaveData.GetPartyItemIndex(levelIndex);
			if(itemToUnlock < partyProps.Length && itemToUnlock >= 0) {
				StartCoroutine(UnlockedNewItemCoroutine());
			} else {
				itemToUnlock = -1;
				PlayStandardEntrance();
			}
		}

		private IEnumerator UnlockedNewItemCoroutine() {
			// Unlike the standard entrance, the player is placed straight on the anchor and plays
			// a landing while the present opens.
			Vector3 playerPosition = playerLandAnchor.position;
			Character player = flipperManager.PlayerCharacter;

			player.StateChange(Character.CharacterState.PARTYROOM, false);

			player.transform.rotation = Quaternion.Euler(0, 90, 0);
			player.transform.localScale = new Vector3(playerScale, playerScale, playerScale);
			player.transform.position = playerPosition;
			player.Customisation.SetMaterialsFloatProperty("_Width", 0.25f);

			GameObject presentBox = Instantiate(Resources.Load("Props/PartyItem") as GameObject);
			presentBox.transform.parent = transform;
            

            playerPosition.z += 2f;

            presentBox.transform.position = playerPosition;
			presentBox.transform.rotation = Quaternion.Euler(0, 90, 0);
			presentBox.transform.localScale = new Vector3(playerScale, playerScale, playerScale);

			Animator presentBoxAnimator = presentBox.GetComponent<Animator>();

			// Play Player Landing and Present Opening
			player.animator.Play("Land02");
			presentBoxAnimator.SetTrigger("Open");

			Transform visualPositionTransform = presentBox.transform;
			ObjectData partyBoxData = presentBox.GetComponent<ObjectData>();
			// The first ObjectData entry, when it is a GameObject, is used as the box's visible
			// position, so the prop appears there rather than at the box root.
			if(partyBoxData && partyBoxData.data[0] as GameObject != null) {
				visualPositionTransform = (partyBoxData.data[0] as GameObject).transform;
			} else {
				TDebug.LogWarning("Party box has no Object Data component, cannot get the transform of the box that is moved through animation. Using base transform instead.");
			}

			AnimatorStateInfo stateInfo;
			// The check runs after a yield, so at least one frame passes; the loop ends once the
			// box animator's layer-0 normalised time reaches 1.
			do {
				yield return null;
				stateInfo = presentBoxAnimator.GetCurrentAnimatorStateInfo(0);
			} while(stateInfo.normalizedTime < 1.0f);

			presentBox.SetActive(false);

			Transform partyPropToUnlock = partyProps[itemToUnlock].transform;
			Collider partyPropCollider = partyPropToUnlock.GetComponent<Collider>();
			if(null != partyPropCollider) {
				// The collider stays off during the flight so the prop can't be touched;
				// OnSplineMoveEnd turns it back on.
				partyPropCollider.enabled = false;
			}

			Vector3 originalPropPosition = partyPropToUnlock.position;
			Vector3 originalLocalScale = partyPropToUnlock.localScale;

			partyPropToUnlock.position = visualPositionTransform.position;
			// The prop starts at the box's visible position at zero scale; ScaleTo grows it back
			// to its saved scale in 0.25 seconds while the spline carries it home.
			partyPropToUnlock.localScale = Vector3.zero;
			partyPropToUnlock.gameObject.SetActive(true);

			if(itemUnlockedParticles != null) {
				itemUnlockedParticles.transform.position = partyPropToUnlock.position;
				itemUnlockedParticles.Play();
			}

			FlipperEffectManager.WiggleZ(this, partyPropToUnlock.gameObject, 5, partyItemTravelDuration * 0.8f, FlipperEffectManager.TransformData.TransitionType.Linear);
			FlipperEffectManager.ScaleTo(this, partyPropToUnlock.gameObject, originalLocalScale, 0.25f, FlipperEffectManager.TransformData.TransitionType.Linear);
			Destroy(presentBox);

			yield return HermiteSplinePropToBasePosition(partyPropToUnlock, originalPropPosition, partyItemTravelDuration, partyPropCollider);

			// The idea search starts just after the prop that was unlocked; clearing itemToUnlock
			// afterwards lets later ShowProps calls treat that prop like any other unlocked prop.
			StartCoroutine(PlayNextItemIdeaCoroutine(itemToUnlock + 1));
			itemToUnlock = -1;
		}

		IEnumerator PlayNextItemIdeaCoroutine(int nextItem = -1) {
			bool itemFound = false;
			bool[] unlockedProps = SaveGameManager.Active.GetPartyItemsUnlocked(flipperManager.CurrentLevelTheme);
			// The search wraps around the saved flags from nextItem and takes the first locked
			// one: starting at 5 with only prop 2 locked among twelve, it checks 5 to 11, then 0,
			// 1 and 2. With all unlocked, no idea plays.
			nextItem = (nextItem < 0) ? 0 : nextItem;

			for(int i = 0; i < unlockedProps.Length; ++i) {
				int checkItem = (nextItem + i) % unlockedProps.Length;
				if(!unlockedProps[checkItem]) {
					itemFound = true;
					nextItem = checkItem;
					break;
				}
			}

			if(!itemFound) {
				// no new items to bring fourth
				yield break;
			}

			Character player = flipperManager.PlayerCharacter;
			Animator playerAnimator = player.animator;
			playerAnimator.SetTrigger("partyItemIdea");

			yield return new WaitForSeconds(0.5f);

			while(playerAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < NORMALISED_TIME_TO_SPAWN_THOUGHT) {
				yield return null;
			}

			GameObject nextPartyProp = partyProps[nextItem];
			Vector3 propOriginalScale = nextPartyProp.transform.localScale;
			Vector3 propOriginalPosition = nextPartyProp.transform.localPosition;
			Vector3 propPosition = foxSpeechBubble.position;
			BoxCollider propCollider = nextPartyProp.GetComponent<BoxCollider>();
			Renderer speechBubbleRenderer = foxSpeechBubble.GetComponentInChildren<Renderer>();

			// figure out how high to put the item based on size and offset so it looks more like a thought bubble
			float yPosOffset = (propCollider.size.y * nextPartyProp.transform.localScale.y) / 0.9f;
			propPosition.y = propPosition.y - yPosOffset;
			propPosition.z -= 2;

			// asset scales don't draw the whole size so we normalise by a little bit
			nextPartyProp.transform.position = propPosition;
			nextPartyProp.transform.localScale = Vector3.zero;
			propCollider.enabled = false;
			nextPartyProp.SetActive(true);

			FlipperEffectManager.ScaleTo(this, foxSpeechBubble.gameObject, 8.8f, 0.2f, FlipperEffectManager.TransformData.TransitionType.Linear);
			yield return FlipperEffectManager.ScaleTo(this, nextPartyProp, propOriginalScale * 1.1f, 0.15f, FlipperEffectManager.TransformData.TransitionType.Linear, null, 0.05f);
			// The collider is turned on so its bounds can be measured, since a disabled collider
			// reports empty bounds.
			propCollider.enabled = true;

			// scaling the prop dynamically here to fit into the speech bubble
			float bubbleHeight = speechBubbleRenderer.bounds.max.y - speechBubbleRenderer.bounds.min.y;
			float propHeight = propCollider.bounds.max.y - propCollider.bounds.min.y;
			// Props are shrunk to fit but never enlarged: a bubble 4 high with a prop 6 high gives
			// 0.67, a prop 3 high gives 1, and zero height keeps 1. The prop is measured at its
			// 1.1 overshoot.
			float propScale = (propHeight) > 0.0f ? Mathf.Min(1.0f, bubbleHeight / propHeight) : 1.0f;
			nextPartyProp.transform.localScale = propOriginalScale * propScale;

			// scaling the prop dynamically to fit on the speech
			Vector3 offset = speechBubbleRenderer.bounds.center - propCollider.transform.TransformPoint(propCollider.center);
			// Only the vertical gap between bubble centre and prop centre is kept, scaled by
			// propScale to match the shrunk prop.
			offset.z = 0;
			offset.x = 0;
			offset.y *= propScale;

			// Scale goes back to the overshoot so the next ScaleTo animates from 1.1 down to the
			// fitted scale while MoveTo centres the prop.
			nextPartyProp.transform.localScale = propOriginalScale * 1.1f;
			propCollider.enabled = false;
			FlipperEffectManager.ScaleTo(this, nextPartyProp, propOriginalScale * propScale, 0.1f, FlipperEffectManager.TransformData.TransitionType.Linear);
			FlipperEffectManager.MoveTo(this, nextPartyProp, nextPartyProp.transform.position + offset, 0.1f, FlipperEffectManager.TransformData.TransitionType.Linear);

			yield return FlipperEffectManager.ScaleTo(this, foxSpeechBubble.gameObject, speechScale, 0.1f, FlipperEffectManager.TransformData.TransitionType.Linear);


			while(playerAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < NORMALISED_TIME_TO_REMOVE_THOUGHT) {
				yield return null;
			}

			FlipperEffectManager.ScaleTo(this, nextPartyProp, 0, 0.1f, FlipperEffectManager.TransformData.TransitionType.Linear);
			yield return FlipperEffectManager.ScaleTo(this, foxSpeechBubble.gameObject, 0, 0.2f, FlipperEffectManager.TransformData.TransitionType.Linear, null, 0.05f);

			// The prop is hidden again with its collider, local position and scale restored,
			// leaving the locked prop as ShowProps set it.
			nextPartyProp.SetActive(false);
			propCollider.enabled = true;
			nextPartyProp.transform.localPosition = propOriginalPosition;
			nextPartyProp.transform.localScale = propOriginalScale;
		}

		Coroutine HermiteSplinePropToBasePosition(Transform partyProp, Vector3 destinationPosition, float duration, Collider propColliderToEnableOnCompletion) {
			Vector3[] points = new Vector3[] {
				partyProp.position,
				destinationPosition
			};

			Vector3[] tangents = new Vector3[2];
			Vector3 between = destinationPosition - partyProp.position;
			// The two cross products give a tangent at right angles to the travel, in the vertical
			// plane through it. Example: travel (10, 0, 0) gives (0, 0, 10), then (0, 100, 0),
			// scaled to (0, 60, 0); the end tangent is its negative, so the path arcs upward in
			// x-y once z is zeroed. Purely vertical or zero travel gives zero tangents.
			Vector3 cross = Vector3.Cross(between, Vector3.up);

			tangents[0] = Vector3.Cross(cross, between).normalized * splineMagnitude;
			tangents[1] = -tangents[0];

			tangents[0].z = 0;
			tangents[1].z = 0;

			return FlipperEffectManager.HermiteSpline(this, partyProp.gameObject, points, tangents, duration, OnSplineMoveEnd);
		}

		void OnSplineMoveEnd(GameObject partyProp) {
			Collider collider = partyProp.GetComponent<Collider>();
			if(collider) {
				collider.enabled = true;
			}
		}

		void PartyModeActivate() {
			// Activate and animate all props in the main part
			for(int i = 0; i < partyProps.Length; ++i) {
				BasePartyItem item = partyProps[i].GetComponent<BasePartyItem>();
				if(item != null) {
					// PartyCompleteAction starts each item without a timeout, so bounce and wobble
					// items loop until they are stopped.
					item.PartyCompleteAction();
				}
			}

			for(int i = 0; i < PartyObjects.Length; ++i) {
				PartyObjects[i].SetActive(true);
			}

			for(int i = 0; i < OtherPartyCharacters.Length; ++i) {
				OtherPartyCharacters[i].gameObject.SetActive(true);
				OtherPartyCharacters[i].DanceTheNightAway();
			}

			PartyMainCharacter.DanceTheNightAway();

			flipperManager.PlayerCharacter.animator.SetBool("dance", true);
			Vector3 originalPosition = DiscoBall.transform.position;

			DiscoBall.transform.position = originalPosition + new Vector3(0, 10, 0);
			DiscoBall.SetActive(true);

			FlipperEffectManager.MoveTo(this, DiscoBall, originalPosition, 1.0f, FlipperEffectManager.TransformData.TransitionType.SquareRoot);
			// change the theme music
			FlipperAudioManager.Instance.CrossfadeNewMusic("MU_party_room_sloope_02");
		}

		protected override void OnEnable() {

		}

		protected override void OnDisable() {
			// This ends any entrance, unlock or idea sequence midway, and the reset lets a later
			// ShowProps show every unlocked prop.
			StopAllCoroutines();

			itemToUnlock = -1;
		}
	}
}
