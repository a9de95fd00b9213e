using UnityEngine;
using System;

namespace Briteto
{
    public class FlipperCutscene : MonoBehaviour
    {

        /// <summary>
        /// The end callback receives the action passed to StartCutscene, so the receiver decides
        /// when to run it.
        /// </summary>
        public delegate void OnCutsceneEnd(System.Action onEnd);

        public Animator animator;

        /// <summary>
        /// The name of the cutscene animation
        /// </summary>
        [SerializeField]
        string cutsceneAnimName = string.Empty;

        /// <summary>
        /// Function to call back when this cutscene ends
        /// </summary>
        OnCutsceneEnd onEnd;

        /// <summary>
        /// Action to call back when we end this cutscene
        /// </summary>
        Action onEndAction;

        /// <summary>
        /// How far our skip text is offset from the finger
        /// </summary>
        private const float SKIP_TEXT_OFFSET_MAG = 35f;

        /// <summary>
        /// Time we have to hold the finger down before skipping the cutscene
        /// </summary>
        public const float CUTSCENE_SKIP_TIME = 0.75f;

        /// <summary>
        /// Skip text / finger icon
        /// </summary>
        SkipFingerDisplay skipDisplay;

        /// <summary>
        /// Cache our animator
        /// </summary>
        public void Awake()
        {
            animator = GetComponent<Animator>();
            // The skip display lives on the overlay canvas and calls EndCutscene once the hold
            // time of CUTSCENE_SKIP_TIME seconds has passed.
            skipDisplay = SkipFingerDisplay.Create(UI.Instance.canvasOverlay, CUTSCENE_SKIP_TIME, EndCutscene);
        }

        /// <summary>
        /// Destroy our skip display
        /// </summary>
        public void OnDestroy()
        {
            // The display is not a child of this object, so it has to be destroyed separately.
            Destroy(skipDisplay.gameObject);
        }

        /// <summary>
        /// Ends this cutscene
        /// </summary>
        public void EndCutscene()
        {
            if (null != onEnd)
            {
                // Runs only when StartCutscene was called beforehand; the object is destroyed
                // whether or not it was.
                onEnd(onEndAction);
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Used to start our cutscene
        /// </summary>
        public void StartCutscene(OnCutsceneEnd OnCutsceneEnd, System.Action OnCutsceneEndAction)
        {
            this.onEnd = OnCutsceneEnd;
            this.onEndAction = OnCutsceneEndAction;

            animator.Play(cutsceneAnimName);
        }
    }
}
