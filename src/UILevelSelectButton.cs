/*
 * Drives one level button on the level select screen. RefreshDisplay picks the text colour,
 * background sprite and badge placement from State, the completion flags, whether an ad is offered
 * and the parity of LevelIndex. The button keeps a single click listener, swapped between
 * LoadLevel and a supplied ad action. Awake has to run before SetToViewAd is called, since it
 * fetches the Button and points the click at LoadLevel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Briteto
{
    public class UILevelSelectButton : MonoBehaviour
    {
        #region Class Constants

        private const float ON_DOWN_SCALE = 0.9f;
        private const float ON_CLICK_BOUNCE_SCALE = 1.25f;
        private const float SCALING_DURATION = 0.1f;
        private const float BOUNCE_DURATION = 0.15f;

        public Text LevelText;
        public Image ButtonBackgroundImage;
        public Image PresentAvailableImage;
        public Image ViewAdImage;

        /// <summary>
        /// The index amongst all platformer levels (0 - n).  To be used for level number text and sending to the LoadLevel function (which
        /// increments it for the level preference.)
        /// </summary>
        public int LevelIndex;

        public AvailableState State;

        // Completion steps info
        public bool LevelCompleted;
        public bool CoinsCollected;
        public bool ParBeaten;

        // Completion steps info
        public UILevelSelectButtonBadge LevelCompleteBadge;
        public UILevelSelectButtonBadge CoinsCollectedBadge;
        public UILevelSelectButtonBadge ParBeatenBadge;

        [SerializeField]
        private Sprite[] backgroundUnlockedSprites;

        [SerializeField]
        private Sprite[] backgroundPerfectSprites;

        [SerializeField]
        private Sprite[] backgroundLockedSprites;

        private readonly Color PerfectTextColor = new Color(211.0f / 255.0f, 254.0f / 255.0f, 1f, 1f);
        private readonly Color AvailableTextColor = new Color(234.0f / 255.0f, 1f, 220.0f / 255.0f, 1f);
        private readonly Color LockedTextColor = new Color(221.0f / 255.0f, 202.0f / 255.0f, 251.0f / 255.0f, 1f);

        #endregion

        private Button button;
        [SerializeField]
        public Button Button { get { return button; } }

        // Use this for initialization
        public void Awake()
        {
            if (null == button)
            {
                button = GetComponent<Button>();
            }

            SetToViewAd(false, LoadLevel);
        }

        public void RefreshDisplay()
        {
            // Even indices use sprite 0 with start-aligned badges; odd indices use sprite 1 with
            // mirrored placement. For example, index 5 gives 1, so the badges get their
            // alternative offset and the present icon is flipped on X. Each sprite array needs at
            // least two entries.
            int backgroundIndex = LevelIndex % 2;
            bool alignedToStart = 0 == backgroundIndex;
            // Badges show only for unlocked or perfect levels that are not offering an ad. When
            // they are hidden, UpdateIcon also hides any earned icon.
            bool completionIconsVisible = AvailableState.Locked != State && !ViewAdImage.enabled;

            LevelCompleteBadge.UpdatePosition(alignedToStart);
            LevelCompleteBadge.UpdateIcon(LevelCompleted, completionIconsVisible);

            CoinsCollectedBadge.UpdatePosition(alignedToStart);
            CoinsCollectedBadge.UpdateIcon(CoinsCollected, completionIconsVisible);

            ParBeatenBadge.UpdatePosition(alignedToStart);
            ParBeatenBadge.UpdateIcon(ParBeaten, completionIconsVisible);

			// A button offering an ad always looks unlocked, whatever State holds, because this
			// check comes before the Locked branch.
			if (ViewAdImage.enabled || State == AvailableState.Unlocked)
            {
                LevelText.color = AvailableTextColor;
                ButtonBackgroundImage.sprite = backgroundUnlockedSprites[backgroundIndex];
            }
            else if (AvailableState.Locked == State)
            {
                LevelText.color = LockedTextColor;
                ButtonBackgroundImage.sprite = backgroundLockedSprites[backgroundIndex];
            }
            else if (AvailableState.Perfect == State)
            {
                LevelText.color = PerfectTextColor;
                ButtonBackgroundImage.sprite = backgroundPerfectSprites[backgroundIndex];
			}

            // The text shadow is switched off only for locked levels, so ad buttons on locked
            // levels keep it off too.
            LevelText.GetComponent<Shadow>().enabled = AvailableState.Locked != State;

            // Update the icons position.
            PresentAvailableImage.transform.localScale = alignedToStart ? Vector3.one : new Vector3(-1, 1, 1);
        }

        public void LoadLevel()
        {
            FlipperManager flipperManager = FlipperManager.Instance;
            // No new load starts while one is in progress, but the screen's buttons are still
            // disabled below either way.
            if (!flipperManager.LoadingLevel)
            {
                // LevelIndex is zero-based, so the manager receives the one-based level number,
                // e.g. index 0 loads level 1.
                flipperManager.LoadPlatformerLevel(LevelIndex + 1, true, "MU_sting_neutral");
            }

            UI.Instance.ScreenLevelSelect.SetButtonsInteractable(false);
        }

        public void SetPresentAvailable(bool available)
        {
            PresentAvailableImage.gameObject.SetActive(available);
        }

        public void SetToViewAd(bool enabled, UnityAction onClick)
        {
            ViewAdImage.enabled = enabled;

            // Clearing first keeps exactly one listener, so repeated calls replace the action
            // instead of stacking it.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(onClick);
        }

        public enum AvailableState
        {
            Locked,
            Unlocked,
            Perfect,
        }
    }
}
