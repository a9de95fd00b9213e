/*
 * Static helpers shared by the tile art classes. They move a particle system or an animated object
 * to world depth -1.5 and start it. They can stop a particle system after one frame through a
 * coroutine hosted on a MonoBehaviour the caller passes in. They also reparent an object before
 * scheduling its destruction.
 */
using System.Collections;
using UnityEngine;

namespace Briteto
{
    public class BaseTileArt : TorusBehaviour
    {
        /// <summary>
        /// Empty override, so TorusBehaviour's own OnEnable is not called for tile art that does
        /// not override it again.
        /// </summary>
        protected override void OnEnable()
        {
            /* Empty for placeholder */
        }

        protected override void OnDisable()
        {
            /* Empty for placeholder */
        }

        public static void RepositionAndPlayParticles(MonoBehaviour parent, ParticleSystem particleSystem, bool stopNextFrame = false)
        {
            if (particleSystem == null)
            {
                return;
            }

            Vector3 nextPosition = particleSystem.transform.position;
            nextPosition.z = -1.5f;
            particleSystem.transform.position = nextPosition;
            particleSystem.Play();

            if (stopNextFrame)
            {
                // The coroutine runs on parent, so parent must be an active component. Stopping
                // after one frame shows only what was emitted in that first frame, and those
                // particles live out their lifetime because Stop by default only ends emission.
                parent.StartCoroutine(BurstPlayParticlesCoroutine(particleSystem));
            }
        }

        protected static IEnumerator BurstPlayParticlesCoroutine(ParticleSystem particleSystem)
        {
            yield return null; //wait for next frame
            particleSystem.Stop();
        }

        public static void UnParentAndDeleteObject(ref GameObject obj, ref Transform targetTransform, float timeToDeath = 5f)
        {
            if (obj == null)
            {
                return;
            }
            // Reparenting under targetTransform lets obj stay alive if its old parent is
            // destroyed, until Destroy removes it timeToDeath seconds later.
            obj.transform.parent = targetTransform.transform;
            Destroy(obj, timeToDeath);
        }

        public static void RepositionAndPlayAnimation(MonoBehaviour parent, GameObject animationObj, bool stopNextFrame = false)
        {
            if (animationObj == null)
            {
                return;
            }

            animationObj.SetActive(true);

            Vector3 nextPosition = animationObj.transform.position;
            nextPosition.z = -1.5f;
            animationObj.transform.position = nextPosition;
            // Triggers "explode" on the first Animator found on animationObj or its children,
            // after the object has been activated above.
            animationObj.GetComponentInChildren<Animator>().SetTrigger("explode");
        }
    }
}
