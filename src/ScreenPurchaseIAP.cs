/*
 * Presents a modal overlay while an in-app purchase is processed and reports its outcome.
 * ShowPurchaseScreen fills in the product name, fades and scales the popup in, then starts a
 * 30-second timeout. HidePurchaseScreen is called with the result or by that timeout and swaps the
 * heading and icon. On success it fades out after two seconds; otherwise it shows a button and
 * waits up to 30 seconds, or until the button is pressed, before fading out. The spin and scale
 * effects are handed a separate component added in Awake, and their coroutines are stopped through
 * that component in ResetProgressIndicator and AnimateScreenOut.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
	// Briteto standalone script which handles presenting user's with
	// an on screen alert state of processing, failed, skipped or succeded after
	// handing off purchase processing to FlipperIAPManager callbacks
	public class ScreenPurchaseIAP : TorusBehaviour
	{
		public Text HeadingText;
		public Text BodyText;

		public Button ButtonFailed;
		public Text ButtonFailedText;

		public Image BackgroundOverlay;
		public Image ProgressIndicator;
		public GameObject MessagePopupObject;

		public Sprite LoadingSprite;
		public Sprite TickSprite;
		public Sprite CrossSprite;
		public Sprite RestorePurchasesSprite;

		string defaultPurchaseText;
		Color backgroundColour;
		Color loadingColour;
		Vector3 initialMessageScale;
		MonoBehaviour spinProgressIndicatorBehaviour;
		string displayName;
		Coroutine timeOutCoroutine;
		/// <summary>
		/// Set by the failure button and polled each frame by SkipFailedScreenOutDelayCoroutine to
		/// cut its wait short.
		/// </summary>
		bool skipFailedDelay;
		
		protected override void Awake()
		{
			ButtonFailed.onClick.AddListener(()=>{ OnSkipButtonClicked(); });
			
			backgroundColour = BackgroundOverlay.color;
			loadingColour = ProgressIndicator.color;
			initialMessageScale = MessagePopupObject.transform.localScale;
			// Added at runtime to host the indicator and popup effects, apart from this screen's
			// own coroutines.
			spinProgressIndicatorBehaviour = ProgressIndicator.gameObject.AddComponent<TorusDebugging>();
		}

		public Coroutine ShowPurchaseScreen(string productID)
		{
			gameObject.SetActive(true);
			ButtonFailed.gameObject.SetActive(false);
			skipFailedDelay = false;

			defaultPurchaseText = LocalisationManager.Get("iap_purchasing");
			displayName = FlipperIAPManager.GetPurchaseDisplayName(productID);

			HeadingText.text = defaultPurchaseText;
			BodyText.text = displayName;

			ProgressIndicator.sprite = LoadingSprite;
			ProgressIndicator.color = loadingColour;
			ProgressIndicator.fillAmount = 0.75f;

			// Cancels any earlier show or hide sequence, including a pending timeout, before
			// starting a fresh one.
			StopAllCoroutines();
			return StartCoroutine(AnimateScreenIn(1.0f));
		}

		IEnumerator AnimateScreenIn(float duration = 1)
		{
			// Starts from the overlay's captured colour with alpha zero and the popup at zero
			// scale, then fades the overlay to full over duration.
			Color invisibleColor = backgroundColour;
			invisibleColor.a = 0.0f;
			MessagePopupObject.transform.localScale = Vector3.zero;
			BackgroundOverlay.color = invisibleColor;

			TransitionManager.StartTransition(
				(System.Object color) => {
					BackgroundOverlay.color = (Color)color;
				},
				new object[] { invisibleColor, backgroundColour },
				duration,
				TransitionManager.TransitionSmooth,
				1
			);
			
			FlipperEffectManager.SpinZ(spinProgressIndicatorBehaviour, ProgressIndicator.gameObject, 1.0f, FlipperEffectManager.TransformData.TransitionType.Linear);

			// With duration 1 the popup waits 0.5 s, grows for 0.25 s and bounces for 0.25 s; the
			// timeout starts only after this sequence.
			yield return new WaitForSeconds(duration * 0.5f);
			yield return FlipperEffectManager.ScaleTo(spinProgressIndicatorBehaviour, MessagePopupObject, initialMessageScale, duration * 0.25f, FlipperEffectManager.TransformData.TransitionType.Exponential);
			yield return FlipperEffectManager.Bounce(spinProgressIndicatorBehaviour, MessagePopupObject, 1.3f, duration * 0.25f, FlipperEffectManager.TransformData.TransitionType.Smooth);

			timeOutCoroutine = StartCoroutine(PurchaseTimeOut(30.0f));
		}

		IEnumerator PurchaseTimeOut(float duration = 30)
		{
			yield return new WaitForSeconds(duration);
			// Passes a message in place of a product id; HidePurchaseScreen does not read that
			// argument.
			HidePurchaseScreen("Connection Timed Out", IAPManager.PaymentResult.Failed);
		}
		
		public void HidePurchaseScreen(string productID, IAPManager.PaymentResult result)
		{
			// Refuses to report a result once the screen has already been deactivated.
			if (!gameObject.activeSelf)
			{
				TDebug.LogWarning("Cannot hide an already hidden iap purchase screen!");
				return;
			}

			string HeadingString = LocalisationManager.Get("hud_purchase") + " ";
			string BodyString = displayName;

			ProgressIndicator.color = Color.white;
			ProgressIndicator.fillAmount = 1;

			string LocalisedTranslateResult = "";
			// ValidationTimeOut is reported as failed but adds a second body line;
			// PurchasingDisabled and any unlisted result share the plain failed text.
			switch (result)
			{
			case IAPManager.PaymentResult.Succeeded:
				LocalisedTranslateResult = LocalisationManager.Get("iap_succeed");
				break;
			case IAPManager.PaymentResult.PurchasingDisabled:
				LocalisedTranslateResult = LocalisationManager.Get("iap_failed");
				break;
			case IAPManager.PaymentResult.Cancelled:
				LocalisedTranslateResult = LocalisationManager.Get("iap_cancelled");
				break;
			case IAPManager.PaymentResult.ValidationTimeOut:
				LocalisedTranslateResult = LocalisationManager.Get("iap_failed");
				BodyString += "\n" + LocalisationManager.Get("iap_validation_failed");
				break;
			default:
				LocalisedTranslateResult = LocalisationManager.Get("iap_failed");
				break;
			}

			HeadingString += LocalisedTranslateResult;
			HeadingText.text = HeadingString;
			BodyText.text = BodyString;

			if (timeOutCoroutine != null) 
			{
				StopCoroutine(timeOutCoroutine);
				timeOutCoroutine = null;
			}

			// Also ends AnimateScreenIn if the result arrives mid-animation, so no timeout is
			// started afterwards.
			StopAllCoroutines();

			if (result == IAPManager.PaymentResult.Succeeded)
			{
				ProgressIndicator.sprite = TickSprite;
				StartCoroutine(AnimateScreenOut(true, 2.0f));
			}
			else
			{
				ButtonFailedText.text = LocalisationManager.Get("iap_failed_button");
				ButtonFailed.gameObject.SetActive(true);

				if (result == IAPManager.PaymentResult.ValidationTimeOut)
				{
					// Validation timeouts keep the loading colour with the restore icon, while
					// other failures show a white cross.
					ProgressIndicator.color = loadingColour;
					ProgressIndicator.sprite = RestorePurchasesSprite;
				}
				else
				{
					ProgressIndicator.sprite = CrossSprite;
				}

				StartCoroutine(SkipFailedScreenOutDelayCoroutine(30.0f));
			}
		}

		IEnumerator SkipFailedScreenOutDelayCoroutine(float duration)
		{
			// Stops the spin, squares the icon and bounces it once before the wait begins.
			ResetProgressIndicator(true);

			float timer = 0.0f;
			while (timer < duration)
			{
				if (skipFailedDelay)
				{
					break;
				}

				yield return null;
				timer += Time.deltaTime;
			}

			// Runs with no delay, since the failure message has already been on screen for the
			// wait.
			StartCoroutine(AnimateScreenOut(false, 0.0f));
		}

		IEnumerator AnimateScreenOut(bool succeeded, float delay = 2.0f, float duration = 1.0f)
		{
			// On success this resets and bounces the indicator; on failure the bounce already
			// happened in the skip coroutine.
			ResetProgressIndicator(succeeded);

			yield return new WaitForSeconds(delay);

			Color invisibleColor = backgroundColour;
			invisibleColor.a = 0.0f;

			BackgroundOverlay.color = backgroundColour;
			TransitionManager.StartTransition(
				(System.Object color) => {
					BackgroundOverlay.color = (Color)color;
				},
				new object[] { backgroundColour, invisibleColor },
				duration,
				TransitionManager.TransitionSmooth,
				1
			);
			
			yield return FlipperEffectManager.ScaleTo(spinProgressIndicatorBehaviour, MessagePopupObject, Vector3.zero, duration * 0.5f, FlipperEffectManager.TransformData.TransitionType.Exponential);
			
			// Halts any effect still running on the helper component before the whole screen is
			// deactivated.
			spinProgressIndicatorBehaviour.StopAllCoroutines();
			gameObject.SetActive(false);
		}
		
		Coroutine ResetProgressIndicator(bool bounce)
		{
			spinProgressIndicatorBehaviour.StopAllCoroutines();
			ProgressIndicator.rectTransform.localEulerAngles = Vector3.zero;
			return bounce ? FlipperEffectManager.Bounce(spinProgressIndicatorBehaviour, ProgressIndicator.gameObject, 1.3f, 0.25f, FlipperEffectManager.TransformData.TransitionType.Smooth) : null;
		}

		void OnSkipButtonClicked()
		{
			skipFailedDelay = true;
		}

		protected override void OnEnable()
		{
		}

		protected override void OnDisable()
		{
		}
	}
}
