/*
 * Shows a hold-to-skip indicator at the pointer. Create loads the prefab from Resources, parents
 * it, stores the hold time and callback, and hides it. Each frame a press resets the indicator and
 * shows it. Holding fills the image by elapsed/timeUntilSkip, follows the pointer and fires onSkip
 * once the hold exceeds that time. A release hides it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
	public class SkipFingerDisplay : MonoBehaviour
	{
		private static string RESOURCES_LOCATION = "Cutscenes/CutsceneSkipDisplay";
		public RectTransform RectTransform { get; private set; }

		public Text skipText;

		[HideInInspector]
		public float timeUntilSkip;

		[HideInInspector]
		public float skipTimer;

		public System.Action onSkip;

		private Image skipDisplayImage;

		RectTransform canvasTransform;
		Camera uiCamera;

		public static SkipFingerDisplay Create(Transform parent, float skipTime, System.Action onSkip)
		{
			// Returns null for a missing callback, so callers must check the result.
			if(null == onSkip)
			{
				TDebug.LogWarning("No onSkip action given to skipFingerDisplay. Returning Null");
				return null;
			}

			SkipFingerDisplay skipDisplay = Instantiate(Resources.Load<GameObject>(RESOURCES_LOCATION)).GetComponent<SkipFingerDisplay>();
			skipDisplay.transform.SetParent(parent, false);
			skipDisplay.timeUntilSkip = skipTime;
			skipDisplay.onSkip = onSkip;
			skipDisplay.SetVisible(false);

			return skipDisplay;
		}

		public void Awake()
		{
			RectTransform = GetComponent<RectTransform>();
			skipDisplayImage = GetComponent<Image>();
			if (!skipText)
			{

				skipText = GetComponentInChildren<Text>();
			}

			// Needs UI.Instance and FlipperManager.Instance to exist when this component wakes.
			canvasTransform = UI.Instance.transform as RectTransform;
			uiCamera = FlipperManager.Instance.UiCamera;
		}

		public void Update()
		{
			if(Input.GetMouseButtonDown(0))
			{
				skipTimer = 0f;
				ResetDisplay();

				SetVisible(true);
				// The press frame returns early, so timing starts on the next frame.
				return;
			}

            if (Input.GetMouseButton(0))
			{
				skipTimer += Time.deltaTime;
                UpdateDisplay (skipTimer / timeUntilSkip);
                if (skipTimer > timeUntilSkip) {
                    onSkip.Invoke();
                    // Restarts the count, so a continued hold fires again. For example, with 1.5
                    // seconds it fires at about 1.5 and then about 3.
                    skipTimer = 0f;
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                    SetVisible(false);
            }
		}

        public Vector2 UpdateDisplay(float lerpAmount)
		{
			// Lerp clamps to 0–1, so the fill stops at full even when the ratio exceeds 1.
			skipDisplayImage.fillAmount = Mathf.Lerp(0f, 1f, lerpAmount);
			
			Vector2 position;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasTransform, Input.mousePosition, uiCamera, out position);

			RectTransform.anchoredPosition = position;
			return position;
		}

		public void ResetDisplay()
		{
			UpdateDisplay(0f);
			PositionSkipText(Input.mousePosition);
		}

		private void PositionSkipText(Vector2 screenPos)
		{
			RectTransform skipTextRT = skipText.GetComponent<RectTransform>();

			
			TextAnchor newAlignment = skipText.alignment;
			Vector2 pivot = Vector2.zero;
			
			// Keeps the label toward the screen centre. A pointer in the top-right quarter sets
			// pivot (1, 1) at anchor (1, 0), so the label hangs below the indicator and extends
			// left.
			bool onRight = (screenPos.x > Screen.width / 2);
			pivot.x = onRight ? 1 : 0;
			
			if (screenPos.y > Screen.height / 2) {
				pivot.y = 1f;
				newAlignment = onRight ? TextAnchor.UpperLeft : TextAnchor.UpperRight;
			}
			else {
				pivot.y = 0f;
				newAlignment = onRight ? TextAnchor.LowerLeft : TextAnchor.LowerRight;
			}
			
			// The layout is only rewritten when the pointer's screen quarter changes.
			if (newAlignment != skipText.alignment) {
				skipText.alignment = newAlignment;
				skipTextRT.pivot = pivot;

				switch (skipText.alignment) {
				case TextAnchor.LowerRight:
					skipTextRT.anchorMin = new Vector2(0, 1) ;
					break;
				case TextAnchor.LowerLeft:
					skipTextRT.anchorMin = new Vector2(1, 1) ;
					break;
				case TextAnchor.UpperRight:
					skipTextRT.anchorMin = new Vector2(0, 0) ;
					break;
				case TextAnchor.UpperLeft:
					skipTextRT.anchorMin = new Vector2(1, 0) ;
					break;
				default:
						break;
				}
				
				// A single-point anchor, so anchoredPosition zero puts the pivot exactly on that
				// corner.
				skipTextRT.anchorMax = skipTextRT.anchorMin;
				skipTextRT.anchoredPosition = Vector2.zero;
			}
		}
	
		private void SetVisible(bool visible)
		{
			skipDisplayImage.enabled = visible;
			skipText.enabled = visible;
		}
	}
}
