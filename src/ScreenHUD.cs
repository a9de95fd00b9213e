/*
 * Drives the in-game HUD. Awake publishes the static Instance and wires the zoom button and the
 * flip and coin panel buttons; other methods then update the flip and coin counters. The zoom
 * button slides between its layout position and a spot shifted right by btnZoomDisabledOffset, and
 * its interactable flag records which state it is in. Each panel button toggles its own tutorial
 * panel and closes the other one, and a later mouse press toggles the opened panel again. The
 * flash methods fade a CanvasGroup up and back down. They track the outer coroutine and the
 * current TransitionManager handle per panel, so a repeated flash cancels the one still running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
    public class ScreenHUD : MonoBehaviour
    {
        #region Editor Variables
        public Button ButtonMenu;
        public Button ButtonRestart;
        public Text TextFlipsLeft;
        public Text TextTimeLeft;
        public Text TextCoinsLeft;
        public Transform coinPos;
        public Button BtnZoom;
        public Button BtnNextLevel;
        public Image FlipPanel;
        public Image CoinPanel;
        public CanvasGroup FlipPanelFlashGroup;
        public CanvasGroup CoinPanelFlashGroup;
        public Text debugLevelNumber;
        #endregion

        #region Instantiated GameObjects
        public GameObject HUDFlipTutePanel;
        public GameObject HUDCoinTutePanel;
        public GameObject HUDTuteFlips;
        public GameObject HUDTuteCoins;
        #endregion

        #region Private Variables
        enum FlashUIType
        {
            Coin,
            Flip,
            Count
        }

        /// <summary>
        /// Horizontal distance the zoom button is pushed away from its layout position while
        /// disabled.
        /// </summary>
        [SerializeField] private float btnZoomDisabledOffset = 300f;
        private Vector3 btnZoomStartPos;
        private Vector3 btnZoomOffsetPos;

        /// <summary>
        /// One slot per FlashUIType, sized by Count (2), holding the transition currently fading
        /// that panel so a restarted flash can stop it.
        /// </summary>
        private Coroutine[] transitionManagerCoroutines = new Coroutine[(int)FlashUIType.Count];
        private Coroutine flashFlipCoroutine;
        private Coroutine flashCoinCoroutine;

        private RectTransform zoomBtnRectTransform;
        #endregion

        #region Monobehaviour Callbacks
        private void Awake()
        {
            // Whichever HUD runs Awake last becomes the static Instance.
            Instance = this;
            zoomBtnRectTransform = BtnZoom.GetComponent<RectTransform>();
            BtnZoom.onClick.AddListener(() => { UI.Instance.OnZoomButtonClicked(); });
            btnZoomStartPos = zoomBtnRectTransform.anchoredPosition;
            btnZoomOffsetPos = BtnZoom.transform.localPosition + new Vector3(btnZoomDisabledOffset, 0, 0);

            // The button starts pushed aside and non-interactable, so the first
            // SetZoomButtonEnabled(true) slides it into place.
            zoomBtnRectTransform.anchoredPosition = btnZoomOffsetPos;
            BtnZoom.interactable = false;

            // FlipPanel and CoinPanel must each carry a Button component for these listeners to
            // attach.
            FlipPanel.gameObject.GetComponent<Button>().onClick.AddListener(delegate { OnHUDFlipPanelClicked(); });
            CoinPanel.gameObject.GetComponent<Button>().onClick.AddListener(delegate { OnHUDCoinPanelClicked(); });

            debugLevelNumber.gameObject.SetActive(false);
            BtnNextLevel.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            // Zeroed on each enable so a flash interrupted by deactivation does not leave its
            // overlay partly visible.
            FlipPanelFlashGroup.alpha = 0;
            CoinPanelFlashGroup.alpha = 0;
        }

        private void Update()
        {
        }
        #endregion

        #region Getters and Setters
        public static ScreenHUD Instance { get; set; }
        #endregion

        #region Public Methods
        public void OnHUDFlipPanelClicked()
        {
            if (!HUDFlipTutePanel.activeInHierarchy)
            {
                HUDFlipTutePanel.SetActive(true);
                // The tap coroutine calls this same method on the next mouse press, which takes
                // the else branch and closes the panel.
                StartCoroutine(ClosePanelOnTap(() => { OnHUDFlipPanelClicked(); }));
            }
            else
            {
                HUDFlipTutePanel.SetActive(false);

            }

            // Runs in both branches, so opening or closing the flip panel always hides the coin
            // panel.
            HUDCoinTutePanel.SetActive(false);
        }

        public void OnHUDCoinPanelClicked()
        {
            if (!HUDCoinTutePanel.activeInHierarchy)
            {
                HUDCoinTutePanel.SetActive(true);
                StartCoroutine(ClosePanelOnTap(() => { OnHUDCoinPanelClicked(); }));
            }
            else
            {
                HUDCoinTutePanel.SetActive(false);
            }

            HUDFlipTutePanel.SetActive(false);
        }

        public void OnNextLevelButtonClicked()
        {
            FlipperAudioManager.Instance.PlaySound("UI_click");
            FlipperManager.Instance.LoadNextLevel();
        }

        public void SetZoomButtonEnabled(bool enabled)
        {
            // When the button is already in the requested state, nothing happens, so a slide
            // already in progress is not restarted.
            if (BtnZoom.interactable == enabled)
            {
                return;
            }

            Vector2 targetPos = enabled ? btnZoomStartPos : btnZoomOffsetPos;

            // The button only slides while the HUD is active; otherwise it is placed at the target
            // at once.
            if (gameObject.activeInHierarchy)
            {
                // Slides from the current anchored position to the target over 0.2 s. The callback
                // receives each interpolated value boxed and casts it back to Vector2.
                TransitionManager.StartTransition(((pos) =>
                {
                    zoomBtnRectTransform.anchoredPosition = (Vector2)pos;
                }), new object[] { zoomBtnRectTransform.anchoredPosition, targetPos }, 0.2f, TransitionManager.TransitionSmooth);
            }
            else
            {
                zoomBtnRectTransform.anchoredPosition = targetPos;
            }
            
            // Set last because the early-return check above uses this flag as the record of the
            // button's state.
            BtnZoom.interactable = enabled;
        }

        public void UpdateCoinsCollected(int remainingCoins)
        {
            TextCoinsLeft.text = remainingCoins.ToString();
        }

        public void UpdateFlipUntilPar(int flipsLeft)
        {
            TextFlipsLeft.text = flipsLeft.ToString();

            if (flipsLeft <= -100)
            {
                TextFlipsLeft.text += " ";
            }
        }

        public Coroutine FlashCoinCounter()
        {
            int pos = (int)FlashUIType.Coin;

            // Cancels both the outer coroutine and the fade it was running; stopping only the
            // outer one would leave the fade still writing alpha.
            if (flashCoinCoroutine != null)
            {
                StopCoroutine(flashCoinCoroutine);
                TransitionManager.StopTransition(transitionManagerCoroutines[pos]);
            }

            // Returned so callers can yield until the flash finishes.
            flashCoinCoroutine = StartCoroutine(FadeInAndOutImageTransition(CoinPanelFlashGroup, pos));

            return flashCoinCoroutine;
        }

        public Coroutine FlashParCounter()
        {
            int pos = (int)FlashUIType.Flip;

            if (flashFlipCoroutine != null)
            {
                StopCoroutine(flashFlipCoroutine);
                TransitionManager.StopTransition(transitionManagerCoroutines[pos]);
            }

            flashFlipCoroutine = StartCoroutine(FadeInAndOutImageTransition(FlipPanelFlashGroup, pos));

            return flashFlipCoroutine;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Activates the group, fades it to fadeInAlphaAmount, then fades it to fadeOutAlphaAmount
        /// and deactivates it. With the defaults it rises to 0.9 over 0.1 s and falls to 0 over 0.5
        /// s.
        /// </summary>
        private IEnumerator FadeInAndOutImageTransition(CanvasGroup canvasGroup, int transitionGroup, float fadeInDuration = 0.1f, float fadeOutDuration = 0.5f, float fadeInAlphaAmount = 0.9f, float fadeOutAlphaAmount = 0.0f)
        {
            canvasGroup.gameObject.SetActive(true);

            // The fade starts from the current alpha, so a restarted flash continues smoothly from
            // wherever the cancelled one stopped.
            transitionManagerCoroutines[transitionGroup] = TransitionManager.StartTransition(((alpha) =>
            {
                canvasGroup.alpha = (float)alpha;
            }), new object[] { canvasGroup.alpha, fadeInAlphaAmount }, fadeInDuration, TransitionCurve.SineCurve_EaseIn);
            yield return transitionManagerCoroutines[transitionGroup];

            // The start alpha is read when the fade-in finishes, so this fade begins from the
            // value the fade-in actually reached.
            transitionManagerCoroutines[transitionGroup] = TransitionManager.StartTransition(((alpha) =>
            {
                canvasGroup.alpha = (float)alpha;
            }), new object[] { canvasGroup.alpha, fadeOutAlphaAmount }, fadeOutDuration, TransitionCurve.SineCurve_EaseOut);
            yield return transitionManagerCoroutines[transitionGroup];

            canvasGroup.gameObject.SetActive(false);
        }

        /// <summary>
        /// Tweens a graphic's colour from its current value to targetColor over duration along the
        /// given curve.
        /// </summary>
        private IEnumerator FadeImageTransition(MaskableGraphic uiObject, Color targetColor, float duration, AnimationCurve curveType)
        {
            yield return TransitionManager.StartTransition(((color) =>
            {
                uiObject.color = (Color)color;
            }), new object[] { uiObject.color, targetColor }, duration, curveType);
        }
        
        /// <summary>
        /// Checks once per frame for a primary mouse button press, runs onTap once when it sees
        /// one, and then ends.
        /// </summary>
        private IEnumerator ClosePanelOnTap(Action onTap)
        {
            while (true)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    if (onTap != null)
                    {
                        onTap();
                    }
                    break;
                }
                yield return null;
            }
        }
        #endregion
    }
}
