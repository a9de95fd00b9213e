/*
 * Drives a two-digit flip counter from four copies of one digit prefab: a back and a front copy
 * for the ones, and the same for the tens. Start builds the copies and gathers eight number
 * renderers per digit, and InitialiseDigits and Animate need those arrays and animators filled.
 * Digits change by scrolling those renderers' texture offsets in x, 0.1 per step, while flip
 * triggers play the animation. Animate advances the ones on every call, advances the tens when the
 * count ends in 9, and triggers "break" at 0.
 */
using System.Collections;
using UnityEngine;

namespace Briteto
{
    public class CounterTileArt : BaseTileArt
    {
        public GameObject CounterDigitPrefab;

        public GameObject BackOnes;
        public GameObject BackTens;
        public GameObject FrontOnes;
        public GameObject FrontTens;

        private Animator frontOnesAnimator;
        private Animator frontTensAnimator;
        private Animator backOnesAnimator;
        private Animator backTensAnimator;

        /// <summary>
        /// Eight number objects per digit: FrontNumber1/2 and BackNumber1/2 from both the back and
        /// the front copy. All of them get the same shift, so their order here does not change the
        /// result.
        /// </summary>
        private GameObject[] OnesNumbers = new GameObject[8];
        private GameObject[] TensNumbers = new GameObject[8];        

        public void Start()
        {
            GameObject backOnes = Instantiate(CounterDigitPrefab);
            backOnes.transform.parent = BackOnes.transform;
            HelperFunctions.ResetLocalTransform(backOnes.transform);
            // Only the back copies get their local rotation zeroed here; the front copies keep
            // what ResetLocalTransform leaves.
            backOnes.transform.localEulerAngles = new Vector3(0, 0, 0);
            backOnesAnimator = backOnes.GetComponentInChildren<Animator>();

            GameObject backTens = Instantiate(CounterDigitPrefab);
            backTens.transform.parent = BackTens.transform;
            HelperFunctions.ResetLocalTransform(backTens.transform);
            backTens.transform.localEulerAngles = new Vector3(0, 0, 0);
            backTensAnimator = backTens.GetComponentInChildren<Animator>();

            GameObject frontOnes = Instantiate(CounterDigitPrefab);
            frontOnes.transform.parent = FrontOnes.transform;
            HelperFunctions.ResetLocalTransform(frontOnes.transform);
            this.frontOnesAnimator = frontOnes.GetComponentInChildren<Animator>();

            GameObject frontTens = Instantiate(CounterDigitPrefab);
            frontTens.transform.parent = FrontTens.transform;
            HelperFunctions.ResetLocalTransform(frontTens.transform);
            this.frontTensAnimator = frontTens.GetComponentInChildren<Animator>();

            // Puts this tile art at its parent's origin once the digits are attached.
            transform.localPosition = Vector3.zero;

            this.OnesNumbers[0] = HelperFunctions.SearchHierarchyForBone(backOnes.transform, "FrontNumber1").gameObject;
            this.OnesNumbers[1] = HelperFunctions.SearchHierarchyForBone(backOnes.transform, "FrontNumber2").gameObject;
            this.OnesNumbers[2] = HelperFunctions.SearchHierarchyForBone(frontOnes.transform, "FrontNumber1").gameObject;
            this.OnesNumbers[3] = HelperFunctions.SearchHierarchyForBone(frontOnes.transform, "FrontNumber2").gameObject;
            this.OnesNumbers[4] = HelperFunctions.SearchHierarchyForBone(backOnes.transform, "BackNumber1").gameObject;
            this.OnesNumbers[5] = HelperFunctions.SearchHierarchyForBone(backOnes.transform, "BackNumber2").gameObject;
            this.OnesNumbers[6] = HelperFunctions.SearchHierarchyForBone(frontOnes.transform, "BackNumber1").gameObject;
            this.OnesNumbers[7] = HelperFunctions.SearchHierarchyForBone(frontOnes.transform, "BackNumber2").gameObject;

            this.TensNumbers[0] = HelperFunctions.SearchHierarchyForBone(backTens.transform, "FrontNumber1").gameObject;
            this.TensNumbers[1] = HelperFunctions.SearchHierarchyForBone(backTens.transform, "FrontNumber2").gameObject;
            this.TensNumbers[2] = HelperFunctions.SearchHierarchyForBone(frontTens.transform, "FrontNumber1").gameObject;
            this.TensNumbers[3] = HelperFunctions.SearchHierarchyForBone(frontTens.transform, "FrontNumber2").gameObject;
            this.TensNumbers[4] = HelperFunctions.SearchHierarchyForBone(backTens.transform, "BackNumber1").gameObject;
            this.TensNumbers[5] = HelperFunctions.SearchHierarchyForBone(backTens.transform, "BackNumber2").gameObject;
            this.TensNumbers[6] = HelperFunctions.SearchHierarchyForBone(frontTens.transform, "BackNumber1").gameObject;
            this.TensNumbers[7] = HelperFunctions.SearchHierarchyForBone(frontTens.transform, "BackNumber2").gameObject;
        }

        public IEnumerator UpdateOrientation(bool hasMovedVertically)
        {
            yield return new WaitForSeconds(0.125f);
            yield return new WaitForEndOfFrame();

            // After a vertical move, the parents of the FrontOnes and BackOnes anchors turn a
            // further 180 degrees about z. Each call adds to the current angle, so two vertical
            // moves bring them back to where they started.
            if (hasMovedVertically == true)
            {
                Vector3 rot = this.FrontOnes.transform.parent.transform.localEulerAngles;
                rot.z += 180;
                this.FrontOnes.transform.parent.transform.localEulerAngles = rot;

                rot = this.BackOnes.transform.parent.transform.localEulerAngles;
                rot.z += 180;
                this.BackOnes.transform.parent.transform.localEulerAngles = rot;
            }
        }

        public void Animate(int count)
        {
            // Invoke finds IncrementOnes and IncrementTens by name, so renaming either method
            // means changing these strings too. The texture shifts 0.01 seconds after the flip
            // animations start.
            this.Invoke("IncrementOnes", .01f);
            this.frontOnesAnimator.SetTrigger("flip");
            this.backOnesAnimator.SetTrigger("flip");

            // The tens also step when count ends in 9: Animate(19) or Animate(9) shifts both digit
            // sets by 0.1.
            if (count % 10 == 9)
            {
                this.Invoke("IncrementTens", .01f);
                this.frontTensAnimator.SetTrigger("flip");
                this.backTensAnimator.SetTrigger("flip");
            }

            if (count == 0)
            {
                // Uses the Animator on this object itself, not one of the digit copies.
                GetComponent<Animator>().SetTrigger("break");
            }
        }

        public void MoveDigitUVs(GameObject[] tiles, float amount)
        {
            for (int index = 0; index < tiles.Length; ++index)
            {
                // Reading material gives each renderer its own material instance, so shifting
                // these digits leaves other objects that use the same material unchanged.
                Renderer r = tiles[index].GetComponent<Renderer>();
                Vector2 offset = r.material.mainTextureOffset;
                // Adds to the current offset rather than setting it, so every shift is relative to
                // the last one.
                offset.x += amount;
                r.material.mainTextureOffset = offset;
            }
        }

        /// <summary>
        /// Sets the start offset from the count, e.g. count 5 gives 99-16=83, so the ones shift 0.3
        /// and the tens 0.8. The tens are taken from one more, so they change between a count
        /// ending in 0 and one ending in 9, as Animate's do: count 9 gives 79, ones 0.9, tens 0.8.
        /// </summary>
        public void InitialiseDigits(int count)
        {
            // Adding 11 before subtracting from 99 makes count 0 give 88, so ones shift 0.8 and
            // tens shift (88 + 1) / 10 = 8, which is 0.8.
            count += 11;
            int count_i = 99 - count;

            int ones = count_i % 10;
            int tens = (count_i + 1) / 10;

            // These shifts add to whatever offsets the materials already hold, so calling
            // InitialiseDigits twice shifts the digits twice.
            this.MoveDigitUVs(this.OnesNumbers, ones * .1f);
            this.MoveDigitUVs(this.TensNumbers, tens * .1f);

            this.frontOnesAnimator.SetTrigger("flip");
            this.backOnesAnimator.SetTrigger("flip");
            this.backTensAnimator.SetTrigger("flip");
            this.frontTensAnimator.SetTrigger("flip");
        }

        private void IncrementOnes()
        {
            this.MoveDigitUVs(this.OnesNumbers, .1f);
        }

        private void IncrementTens()
        {
            this.MoveDigitUVs(this.TensNumbers, .1f);
        }
    }
}
