/*
 * Shows a two-digit counter by scrolling the x texture offset of one ones renderer and one tens
 * renderer, 0.1 per step. When Animate reaches 0 it plays a break animation, error particles and a
 * shake. A swirl ring spins from Start.
 */
using System.Collections;
using UnityEngine;

namespace Briteto
{
    public class PlatformCounterTileArt : BaseTileArt
    {
        public GameObject OnesDigitObject;
        public GameObject TensDigitObject;
        public ParticleSystem ErrorParticles;
        public Animation CounterAnimation;

        public GameObject SwirlRing;

        private void Start()
        {
            FlipperEffectManager.SpinZ(this, SwirlRing, 30.0f, FlipperEffectManager.TransformData.TransitionType.Linear);
        }

        public void Animate(int count)
        {
            this.Invoke("IncrementOnes", .01f);

            if (count % 10 == 9)
            {
                this.Invoke("IncrementTens", .01f);
            }

            if (count == 0)
            {
                // Stops every coroutine this component runs before starting the depleted effect.
                StopAllCoroutines();
                StartCoroutine(this.CountDepletedCoroutine());
            }
        }

        protected IEnumerator CountDepletedCoroutine()
        {
            this.CounterAnimation.Play("break");
            this.ErrorParticles.Play();
            yield return FlipperEffectManager.Shake(this, this.gameObject, .1f, .25f);
        }

        public void MoveDigitUVs(GameObject tile, float amount)
        {
            Renderer r = tile.GetComponent<Renderer>();
            Vector2 offset = r.material.mainTextureOffset;
            offset.x += amount;
            r.material.mainTextureOffset = offset;
        }

        public void InitialiseDigits(int count)
        {
            // Negates the count, and the C# remainder keeps the dividend's sign. Count 23 gives
            // -23, ones -3 and tens (-23 + 3) / 10 = -2, so the offsets shift by -0.3 and -0.2.
            int count_i = 0 - count;

            int ones = count_i % 10;
            int tens = (count_i - ones) / 10;

            this.MoveDigitUVs(this.OnesDigitObject, ones * .1f);
            this.MoveDigitUVs(this.TensDigitObject, tens * .1f);
        }

        private void IncrementOnes()
        {
            // Adds to the current offset, so each step is relative to the last one.
            this.MoveDigitUVs(this.OnesDigitObject, .1f);
        }

        private void IncrementTens()
        {
            this.MoveDigitUVs(this.TensDigitObject, .1f);
        }
    }
}
