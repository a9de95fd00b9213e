/*
 * Plays the party-pack unlock sequence in stages. Display fades in the background and drops the
 * pack into place, then enables the component so that Update watches for a click on the pack. That
 * click disables the component again and runs OpenPartyPack, which plays the opening animation and
 * spawns a preview of each item in the set. The previews fly along curves to their category
 * anchors. The next click sends them to the player anchors, shrinks and destroys them, and passes
 * the set's name to the callback given to Display.
 */
using Prime31;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
	public class ScreenPartyPack : MonoBehaviour
	{
		/// <summary>
		/// Both anchor arrays are indexed by the category enum's integer value, so every category
		/// an item set uses needs a slot in each array.
		/// </summary>
		[SerializeField]
		public RectTransform[] itemAnchorPoints = new RectTransform[5];
		[SerializeField]
		public RectTransform[] playerItemAnchorPoints = new RectTransform[5];
		
		public float fadeDuration = 0.5f;
		public float packTravelDuration = 1.0f;
		public float itemTravelDuration = 1.0f;
		public float splineTangentMagnitude = 25.0f;
		public float itemHideDuration = 0.25f;
		public float itemHideDelayIncrement = 0.1f;
		public float backgroundRotationSpeed = 10.0f;
		public GameObject partyPackItem;
		public Image background;
		public GameObject backgroundEffect;
		public ParticleSystem[] openParticleEffects;
		public int openPackParticleEmitCount = 100;

		private Color backgroundColor;
		private Vector3 packPosition;
		/// <summary>
		/// Holds the reciprocal of the UI root's x scale; for example, a root scale of 2 gives 0.5.
		/// Item scales and wobble sizes are multiplied by it to cancel the root's scaling.
		/// </summary>
		private Vector3 uiInverseScale;

		private CharacterCustomisationItemSet itemSetToUnlock;
        /// <summary>
        /// Holds the preview objects for the current set, one slot per item. A slot stays null
        /// where the item's prefab failed to load.
        /// </summary>
        private GameObject[] setItems;

		public delegate void PartyPackDeliveredCallback(string itemSetPurchased);
		private PartyPackDeliveredCallback onScreenClose;

		public RectTransform rectTransform { get; private set; }

		public void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
			// The colour and pack position are captured once here and serve as the targets of
			// every later fade and drop.
			backgroundColor = background.color;
			packPosition = partyPackItem.transform.localPosition;
			// The component stays disabled until the pack has landed, so Update cannot start the
			// opening early.
			this.enabled = false;
		}

		public void Update()
		{
			if (Input.GetMouseButtonDown(0))
			{
				var clickedObject = HelperFunctions.ObjectUnderClickUIOverlay();
				// The component disables itself on the first hit, so a single click opens the pack
				// only once.
				if (clickedObject == partyPackItem)
				{
					StartCoroutine(OpenPartyPack());
					this.enabled = false;
				}
			}
		}
		
		public void Display(CharacterCustomisationItemSet unlockedItemSet, PartyPackDeliveredCallback onClose)
		{
			this.enabled = false;
            this.onScreenClose = onClose;
            backgroundEffect.SetActive(false);
			StartCoroutine(DisplayCoroutine(unlockedItemSet));
		}
		
		private IEnumerator DisplayCoroutine(CharacterCustomisationItemSet unlockedItemSet)
		{
			Color colorStart = backgroundColor;
			colorStart.a = 0;
			background.color = colorStart;
			uiInverseScale = Vector3.one * (1.0f / UI.Instance.transform.localScale.x);
			Vector3 newPos = packPosition;
			// The pack starts one screen-height above its resting y and falls back down to it.
			newPos.y = rectTransform.GetHeight() * 1.0f;
			partyPackItem.transform.localPosition = newPos;
			partyPackItem.SetActive(true);
			Animator partyPackAnimator = partyPackItem.GetComponent<Animator>();
			itemSetToUnlock = unlockedItemSet;
			// Yielding on the transition waits for the fade to finish before the pack starts to
			// drop.
			yield return TransitionManager.StartTransition(
				(object color) => { background.color = (Color)color; },
				new object[] { colorStart, backgroundColor },
				fadeDuration,
				TransitionManager.TransitionSmooth);
			backgroundEffect.SetActive(true);
			backgroundEffect.GetComponent<RectTransform>().localScale = Vector3.zero;
            FlipperEffectManager.ScaleTo(this,
					backgroundEffect, Vector3.one,
					0.15f,
					FlipperEffectManager.TransformData.TransitionType.Linear);
			FlipperAudioManager.Instance.PlaySound("CHR_fall");
			yield return TransitionManager.StartTransition(
				(object position) => { partyPackItem.transform.localPosition = (Vector3)position; },
				new object[] { newPos, packPosition },
				packTravelDuration,
				TransitionManager.TransitionExponential);

            FlipperAudioManager.Instance.PlaySound("OBJ_impact_PaddedMedium");
			partyPackAnimator.Play("PartyPackIdle");
			this.enabled = true;
		}
		
		private IEnumerator OpenPartyPack()
		{
			Animator partyPackAnimator = partyPackItem.GetComponent<Animator>();
            // Restarts the opening animation from time 0. The loop below waits until the animator
            // has left any transition, is in the OpenPartyPack state and has played it through
            // (normalizedTime at least 1).
            partyPackAnimator.Play("OpenPartyPack", 0, 0.0f);
			FlipperAudioManager.Instance.PlaySound("MU_sting_positive_long", 4);

			// wait for animation to complete
			while (partyPackAnimator.IsInTransition(0) ||
					!partyPackAnimator.GetCurrentAnimatorStateInfo(0).IsName("OpenPartyPack") ||
					partyPackAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
			{
				yield return null;
			}

			partyPackItem.SetActive(false);
			for (int i = 0; i < openParticleEffects.Length; ++i)
			{
				openParticleEffects[i].Emit(openPackParticleEmitCount);
			}

			string[] itemNames = itemSetToUnlock.setItemNames;
			CharacterCustomisationCategory[] categories = itemSetToUnlock.itemCategories;
			// If the two arrays differ in length, the shorter one sets the count; for example, 4
			// names and 3 categories show 3 items.
			int count = Mathf.Min(itemNames.Length, categories.Length);
			if (setItems != null)
			{
				CleanUpArray(ref setItems);
			}
			setItems = new GameObject[count];
			for(int i = 0; i < count; ++i)
			{
				GameObject itemObj = Resources.Load<GameObject>(HelperFunctions.GetCustomisationCategoryResourcesPath(categories[i]) + itemNames[i]);
				if (itemObj == null)
				{
					Debug.LogError("Could not find item with name " + itemNames[i]);
					// Skipping leaves a null slot, which HideScreenCoroutine passes over.
					continue;
				}

				CharacterCustomisationItem itemData = itemObj.GetComponent<CharacterCustomisationItem>();
				if (itemData.previewMesh)
				{
					itemObj = Instantiate(itemData.previewMesh); 
				}
				else
				{
					itemObj = Instantiate(itemObj);
				}

				// Parenting without keeping the world position places the item relative to this
				// screen. Zero scale hides it until ScaleTo grows it.
				itemObj.transform.SetParent(transform, false);
				itemObj.transform.localScale = Vector3.zero;
				itemObj.transform.rotation = Quaternion.Euler(itemData.previewItemRotation);
				HelperFunctions.SetLayerRecursively(itemObj, "UIOverlay");
				if (itemObj.GetComponent<Pet>() != null)
					itemObj.GetComponent<Pet>().HoldPos = true;
				if (itemData.objectData != null && itemData.objectData.Length > 0)
					HelperFunctions.ApplyMaterialsToPreviewItem(itemObj, itemData);

				// The flight runs from the item's spawn point to the anchor for its category, with
				// both points in world space.
				Vector3[] movePoints = {
					transform.TransformPoint(itemObj.transform.localPosition),
					transform.TransformPoint(itemAnchorPoints[(int)categories[i]].localPosition)
				};
				Vector3[] tangents;
				CalculatePointTangents(movePoints, splineTangentMagnitude, out tangents);
                FlipperEffectManager.ScaleTo(
						this,
						itemObj, itemData.previewItemScale * uiInverseScale,
						itemTravelDuration / 2.0f,
						FlipperEffectManager.TransformData.TransitionType.Exponential);
				FlipperEffectManager.HermiteSpline(
						this,
						itemObj,
						movePoints,
						tangents,
						itemTravelDuration,
						WobbleOnArrive);

				setItems[i] = itemObj;
				// Launches are staggered over one travel time: with a 1 s travel and 4 items, a
				// new item leaves every 0.25 s. With zero items the loop never runs, so the
				// division is never reached.
				yield return new WaitForSeconds(itemTravelDuration / count);
			}
			// Waiting one more full travel time lets the last item land before a click is
			// accepted.
			yield return new WaitForSeconds(itemTravelDuration);
			StartCoroutine(WaitForClick(HideScreen));
		}
		
		private IEnumerator WaitForClick(Action onClick)
		{
			while (!Input.GetMouseButtonDown(0))
			{
				yield return null;
			}
			onClick();
		}

        private void HideScreen()
        {
            StartCoroutine(HideScreenCoroutine());
        }
		
		private IEnumerator HideScreenCoroutine()
		{
			Color colorEnd = backgroundColor;
			colorEnd.a = 0;
            backgroundEffect.SetActive(false);
			TransitionManager.StartTransition(
				(object color) => { background.color = (Color)color; },
				new object[] { backgroundColor, colorEnd },
				fadeDuration,
				TransitionManager.TransitionSmooth);
			for (int i = 0; i < setItems.Length; ++i)
			{
				if (setItems[i] == null)
					continue;
				Vector3[] transitionPoints = {
					transform.TransformPoint(setItems[i].transform.localPosition),
					transform.TransformPoint(playerItemAnchorPoints[(int)itemSetToUnlock.itemCategories[i]].localPosition)
				};
				// Tangents pointing up and then down give each item an arc toward its player
				// anchor.
				Vector3[] tangents = { Vector3.up, -Vector3.up};
				FlipperEffectManager.HermiteSpline(
						this,
						setItems[i], transitionPoints, tangents,
						itemHideDuration,
						delay:i * itemHideDelayIncrement);
                // Item i starts after i times itemHideDelayIncrement, and DestroyObject removes it
                // once its shrink ends.
                FlipperEffectManager.ScaleTo(this,
						setItems[i], 0.0f, itemHideDuration,
						FlipperEffectManager.TransformData.TransitionType.Exponential,
						DestroyObject,
						i * itemHideDelayIncrement);
			}
            // Example: with 5 items, a 0.1 increment and a 0.25 duration, the wait is (0.5 + 0.25)
            // / 1.5 = 0.5 s. The last item finishes at 0.4 + 0.25 = 0.65 s, so the callback fires
            // and CleanUpArray destroys items still in flight.
            yield return new WaitForSeconds((setItems.Length * itemHideDelayIncrement + itemHideDuration) / 1.5f);
            if (onScreenClose != null)
                onScreenClose(itemSetToUnlock.itemSetName);
			CleanUpArray(ref setItems);
			this.enabled = false;
		}

		private void DestroyObject(GameObject obj)
		{
			Destroy(obj);
		}

		private void WobbleOnArrive(GameObject obj)
		{
			float scale = uiInverseScale.x;
			FlipperEffectManager.Wobble(this, obj, 0.5f, 3.0f, 0.1f * scale, 0.3f * scale);
		}
		
		/// <summary>
		/// Destroys every entry and sets the caller's field to null through ref.
		/// </summary>
		private void CleanUpArray(ref GameObject[] items)
		{
			for (int i = 0; i < items.Length; ++i)
			{
				Destroy(items[i]);
			}
			items = null;
		}

		/// <summary>
		/// The start tangent keeps only the horizontal part of the path and the end tangent only
		/// the vertical part, each scaled by tangentMagnitude. For example, direction (2, 3, 0)
		/// with 25 gives (50, 0, 0) and (0, 75, 0), so items leave sideways and arrive moving
		/// vertically. The points array must hold at least two entries.
		/// </summary>
		private void CalculatePointTangents(Vector3[] points, float tangentMagnitude, out Vector3[] tangents)
		{
			Vector3 dir = points[1] - points[0];
			Vector3 firstPointTangent;
			Vector3 secondPointTangent;

			float dot = Vector3.Dot(dir, Vector3.right);
			firstPointTangent = Vector3.right * (dot * tangentMagnitude); 

			dot = Vector3.Dot(dir, Vector3.up);
			secondPointTangent = Vector3.up * (dot * tangentMagnitude); 
			tangents = new Vector3[] { firstPointTangent, secondPointTangent };
		}

		/// <summary>
		/// Rotates the background effect about its forward axis by backgroundRotationSpeed degrees
		/// per second, every frame, until the coroutine is stopped.
		/// </summary>
		private IEnumerator BackgroundRotation()
		{
			while (true)
			{
				backgroundEffect.transform.Rotate(Vector3.forward, backgroundRotationSpeed * Time.deltaTime);
				yield return null;
			}
		}
	}
}
