/*
 * Shows a coin total in a text label and animates changes to it. SetCoins jumps straight to a
 * value, while AddCoins raises the target and runs a single coroutine that moves the shown number
 * each frame from where it stood toward that target. Every write to CurrentCoins also rewrites the
 * label. Awake caches the label's starting colour, RectTransform and anchored position for outside
 * use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
    public class ScreenCoinDisplay : MonoBehaviour
    {
        public Text coinText;
        public float coinSpeed;
        public Image background;
        public Vector2 postGameScreenPos;
        public Vector2 customisationScreenPos;

        public Color OriginalColour { get; private set; }
        public Vector2 OriginalCoinTextPos { get; private set; }
        public RectTransform CoinTextTransform { get; private set; }

        private Coroutine coinUpdateCoroutine;
        private int targetCoins;
        private int currentCoins;
        /// <summary>
        /// Interpolation fraction for the running count. It is 0 when a count starts and reaches 1
        /// when it ends; Lerp clamps anything above 1.
        /// </summary>
        private float coinTimer = 0;
        private int startingCoins;

        private int CurrentCoins
        {
            get { return currentCoins; }
            set
            {
                currentCoins = value;
                // Thousands separators with at least one digit, e.g. 1234567 shows as "1,234,567"
                // and 0 as "0".
                coinText.text = currentCoins.ToString("#,##0");
            }
        }

        public void Awake()
        {
            OriginalColour = coinText.color;
            CoinTextTransform = coinText.GetComponent<RectTransform>();
            OriginalCoinTextPos = CoinTextTransform.anchoredPosition;
        }

        public void OnDisable()
        {
            // Deactivation stops a running count; the next AddCoins starts a new one.
            coinUpdateCoroutine = null;
        }

        public void SetCoins(int numCoins)
        {
            CurrentCoins = numCoins;
            targetCoins = numCoins;
        }

        public void AddCoins(int numCoins)
        {
            // The count restarts from the number currently shown. E.g. if the label shows 150
            // while counting from 100 to 200, adding 50 animates from 150 to 250.
            targetCoins += numCoins;
            coinTimer = 0;
            startingCoins = CurrentCoins;

            // Only one coroutine runs at a time; a running one picks up the new target, start and
            // timer on its next frame.
            if (coinUpdateCoroutine == null)
            {
                coinUpdateCoroutine = StartCoroutine(UpdateCoinText());
            }
        }

        private IEnumerator UpdateCoinText()
        {
            while (CurrentCoins != targetCoins)
            {
                // coinSpeed is the fraction covered per second, so a value of 2 finishes any
                // amount in 0.5 s.
                coinTimer += coinSpeed * Time.deltaTime;
                // Flooring keeps intermediate values whole. Because Lerp returns exactly
                // targetCoins once the fraction reaches 1, the loop condition ends.
                CurrentCoins = Mathf.FloorToInt(Mathf.Lerp(startingCoins, targetCoins, coinTimer));
                yield return null;
            }

            coinUpdateCoroutine = null;
        }
    }
}
