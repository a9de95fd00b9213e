/*
 * Plays a collectable tile's pickup and removal effects. Pickup boosts the idle particles and
 * fires an animator trigger. Removal detaches both particle systems to the level's PropHolder,
 * where they are destroyed after five seconds, and then scales the tile to zero.
 */
using System.Collections;
using UnityEngine;

namespace Briteto
{
    public class CollectableTileArt : BaseTileArt
    {
        public ParticleSystem CollectableParticles;
        public ParticleSystem DestroyParticles;
        public Animator animator;

        public void PlayCollectedAnimation()
        {
            if (CollectableParticles != null)
            {
                // Multiplies the current values, so each further call compounds them: two calls
                // give 225 times the emission rate and 2.25 times the start size.
                CollectableParticles.emissionRate *= 15f;
                CollectableParticles.startSize *= 1.5f;
            }

            if(animator != null)
            {
                animator.SetTrigger("pickup");
            }
        }

        public IEnumerator ShrinkAndBurstTile(float duration, float delay = 0f)
        {
            if (CollectableParticles != null)
            {
                CollectableParticles.Stop();
                Transform propTransform = FlipperManager.Instance.CurrentLevel.PropHolder.transform;
                GameObject particlesObj = CollectableParticles.gameObject;
                // Moved out before the tile shrinks, so the scale-to-zero below does not shrink
                // the particles along with the tile.
                UnParentAndDeleteObject(ref particlesObj, ref propTransform);
            }

            yield return new WaitForSeconds(delay);

            if (DestroyParticles != null)
            {
                DestroyParticles.Play();
                Transform propTransform = FlipperManager.Instance.CurrentLevel.PropHolder.transform;
                GameObject particlesObj = DestroyParticles.gameObject;
                Vector3 posOffset = particlesObj.transform.position;
                // Pushes the burst 5 units toward negative z before detaching it, so it keeps that
                // depth after it leaves the tile.
                posOffset.z += -5f;
                particlesObj.transform.position = posOffset;
                UnParentAndDeleteObject(ref particlesObj, ref propTransform);
            }

            // The coroutine ends only once the scale to zero over duration has finished.
            yield return FlipperEffectManager.ScaleTo(this, this.gameObject, 0f, duration, FlipperEffectManager.TransformData.TransitionType.Smooth);
        }
    }
}
