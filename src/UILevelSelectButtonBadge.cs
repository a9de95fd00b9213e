using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Briteto
{
    /// <summary>
    /// One completion badge on a level button. It handles mirrored positioning, earned or unearned
    /// icons, and a shine sweep across it.
    /// </summary>
    public class UILevelSelectButtonBadge : MonoBehaviour
    {
        /// <summary>
        /// Icon that represents "you have achieved this"
        /// </summary>
        public GameObject Icon;
        /// <summary>
        /// Icon to be rendered as a greyed-out "unearned" state
        /// </summary>
        public GameObject Shadow;
        public Image Shine;

        /// <summary>
        /// Offsets for positioning icons that are aligned with the right side of the button. Assumes Unity mirror's the X axis
        /// </summary>
        [SerializeField]
        private Vector2 alternativeAnchoredOffset = Vector2.zero;
        private Vector2 originalLocalPosition = Vector2.zero;
        private bool originalLocalPositionRecorded;
        
        private Coroutine shineCoroutine;
        private readonly Vector2 ShinePositionStart = new Vector2(-90f, 50f);
        private readonly Vector2 ShinePositionEnd = new Vector2(340f, -200f);

        public float shineAlpha = 0.84705883f;

        public RectTransform rectTransform
        {
            get
            {
                return transform as RectTransform;
            }
        }

        public void UpdatePosition(bool useDefault)
        {
            // The first call records the editor position; later calls reset to it before adding an
            // offset, so offsets never build up.
            if (!this.originalLocalPositionRecorded)
            {
                this.originalLocalPosition = transform.localPosition;
                this.originalLocalPositionRecorded = true;
            }
            else
            {
                this.rectTransform.localPosition = this.originalLocalPosition;
            }

            // Need to offset icons that are aligned with the right side.
            if (!useDefault)
            {
                // Added on top of the mirrored offset, 3.5 units up.
                this.rectTransform.anchoredPosition += alternativeAnchoredOffset + (Vector2.up * 3.5f);
            }

            StopShine();
            this.Shine.rectTransform.anchoredPosition = ShinePositionStart;

            Color currentShineColour = this.Shine.color;
            // Mirrored badges get half the shine alpha, about 0.42 with the default of 0.847.
            currentShineColour.a = useDefault ? shineAlpha : shineAlpha * 0.5f;
            this.Shine.color = currentShineColour;
        }

        public void UpdateIcon(bool iconVisible, bool shadowVisible)
        {
            // Earning requires the badge to be shown: a hidden shadow forces the icon off, and an
            // earned icon forces the shadow on. Icon on and shadow off never happens.
            if (!shadowVisible)
            {
                iconVisible = false;
            }

            if (iconVisible)
            {
                shadowVisible = true;
            }

            Icon.SetActive(iconVisible);
            Shadow.SetActive(shadowVisible);
        }

        public void ShowShine(float duration)
        {
            // Restarts the sweep from the start position instead of running two at once.
            StopShine();

            this.shineCoroutine =
                TransitionManager.StartTransition((object update) =>
                {
                    this.Shine.rectTransform.anchoredPosition = (Vector2)update;
                },
                new object[] { this.ShinePositionStart, this.ShinePositionEnd },
                duration, TransitionManager.TransitionSmooth, 1,
                onComplete: () =>
                {
                    // Cleared when the transition completes, so StopShine does not stop a
                    // transition that has already finished.
                    this.shineCoroutine = null;
                });
        }

        private void StopShine()
        {
            if (null != this.shineCoroutine)
            {
                TransitionManager.StopTransition(this.shineCoroutine);
                this.shineCoroutine = null;
            }
        }
    }
}
