/*
 * Shows a purchase confirmation panel for a customisation item. Display fills in the price,
 * parents a supplied preview object under a rotating anchor, pushes the panel sideways by one and
 * a half widths and slides it back into place. Hide slides the panel out, destroys the preview and
 * deactivates the panel. The resting position is captured on each Display and restored at the end
 * of Hide, and the buttons respond only after the slide-in has finished.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Briteto
{
	public class ScreenPurchaseConfirmation : MonoBehaviour
	{
		public Text costText;
		public Image coinSprite;

		public Transform itemPreviewAnchor;
		public float itemRotationSpeed = 60f;

		public Button[] screenButtons;

		private bool itemRotationEnabled;
		private Transform itemPreviewObject;
		
		private Transform myTransform;
		private float displayOffset;
		private Vector3 displayLocalPosition;

		public void Awake()
		{
			myTransform = transform;
			// Off-screen shift used by both slides; a panel 400 wide is pushed 600 to the side.
			displayOffset = myTransform.GetComponent<RectTransform>().GetWidth() * 1.5f;
		}
		
		public void LateUpdate()
		{
			// The preview must exist and rotation must have been requested; spinning the anchor
			// turns the parented preview with it at itemRotationSpeed degrees per second.
			if (itemPreviewObject && itemRotationEnabled)
			{
				itemPreviewAnchor.Rotate(Vector3.up, itemRotationSpeed * Time.deltaTime);
			}
		}

		public void Display(GameObject previewObject, CharacterCustomisationCategory itemCategory, int coinCost, string realMoneyStoreId, bool rotatePreview, Vector2 itemDisplayLocalPosition)
		{
			// Captured before the offset below is added, so this is where the slide-in ends and
			// what Hide restores.
			displayLocalPosition = myTransform.localPosition;

			itemPreviewAnchor.transform.rotation = Quaternion.identity; // reset rotation on first spawn

			// With no store id the price is a coin amount with the coin icon; otherwise the text
			// is cleared and FlipperIAPManager fills it with the store price.
			if (realMoneyStoreId == string.Empty)
			{
				SetCostText(coinCost.ToString(), true);
			}
			else
			{
				coinSprite.enabled = false;
				costText.text = string.Empty;
				FlipperIAPManager.Instance.SetPrice(realMoneyStoreId, costText);
			}
			
			// Instantiate item preview
			if (previewObject)
			{
				itemPreviewObject = previewObject.transform;
				previewObject.transform.SetParent(itemPreviewAnchor, false);
				HelperFunctions.SetLayerRecursively(previewObject, "UIOverlay");
	
				previewObject.transform.localPosition += (Vector3)itemDisplayLocalPosition;

				if (itemCategory == CharacterCustomisationCategory.Pet)
				{
					Pet petComponent = previewObject.GetComponent<Pet>();
					if (petComponent)
					{
						petComponent.HoldPos = true;
					}
				}
			}
			else // Fallback default behaviour
			{
				itemPreviewObject = null; // ensures rotation doesn't occur
			}

			// Enable panel
			myTransform.localPosition += new Vector3(displayOffset, 0.0f, 0.0f);

			// Only the first button depends on the coin balance, and it is compared with coinCost
			// whichever price branch was taken.
			if (SaveGameManager.Active.CurrentCoinAmount >= coinCost)
			{
				screenButtons [0].interactable = true;
			}
			else 
			{
				screenButtons [0].interactable = false;
			}

			this.itemRotationEnabled = rotatePreview;
			
			gameObject.SetActive(true);
			
			StartCoroutine(DisplayPurchaseConfirmationCoroutine());
		}
		
		public void Hide()
		{
			SetScreenButtonsEnabled(false);
			StartCoroutine(HidePurchaseConfirmationCoroutine());
		}
		
		private void SetCostText(string coinCost, bool enableCoinSprite)
		{
			coinSprite.enabled = enableCoinSprite;
			costText.text = coinCost;
		}

		public void SetScreenButtonsEnabled(bool enabled)
		{
			if (screenButtons == null)
			{
				return;
			}

			for (int i = 0; i < screenButtons.Length; ++i)
			{
				screenButtons[i].enabled = enabled;
			}
		}

		private IEnumerator DisplayPurchaseConfirmationCoroutine()
		{
			yield return FlipperEffectManager.MoveTo(this, gameObject, displayLocalPosition, 0.15f,
				FlipperEffectManager.TransformData.TransitionType.Smooth);

			SetScreenButtonsEnabled(true);
		}

		private IEnumerator HidePurchaseConfirmationCoroutine()
		{
			yield return FlipperEffectManager.MoveTo(this, gameObject, new Vector3(displayOffset, 0, 0),
				0.15f, FlipperEffectManager.TransformData.TransitionType.Smooth);

			if (itemPreviewObject) // Destroy item preview
			{
				Destroy(itemPreviewObject.gameObject);
			}
			
			gameObject.SetActive(false);

			myTransform.localPosition = displayLocalPosition;
		}
	}
}
