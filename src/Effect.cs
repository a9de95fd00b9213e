/*
 * A pooled particle effect driven by EffectManager. InitialiseToPool parks an inactive instance
 * under its pool object and records the group and pool names used to return it. Play starts every
 * emitter in ParticleEmitters, optionally after placing the effect at a point or attaching it to a
 * transform that it then follows in LateUpdate. IsFinished reports when no emitter is alive, and
 * KillAndReset puts the instance back in its parked state.
 */
namespace Briteto
{
    using UnityEngine;

    /// <summary>
    /// Effect is the base class for all particles.
    /// Each effect holds a reference to the its instance pool.
    /// </summary>
    public class Effect : MonoBehaviour
    {
        public string GroupName { get; private set; }

        public string PoolName { get; private set; }

        /// <summary>
        /// Number of copies EffectManager makes of this prefab when its group is added; 0 leaves
        /// the pool with no instances.
        /// </summary>
        public int PoolInstances;

        public ParticleSystem[] ParticleEmitters;

        private Transform originalParent;

        private Transform CachedTransform;

        private Transform attachedTransform;

        private Vector3 attachedOffset;

        private bool attachedOffsetIsLocalSpace;

        public void Awake()
        {
            this.CachedTransform = this.transform;

            // playOnAwake is switched off so that emitters start only through Play, after the
            // effect has been positioned.
            for (int i = 0; i < this.ParticleEmitters.Length; ++i)
            {
                if (this.ParticleEmitters[i].playOnAwake)
                {
                    Debug.Log("Particle systems controlled by EffectManager can not be set to play on awake.");
                    this.ParticleEmitters[i].playOnAwake = false;
                }
            }
        }

        /// <summary>
        /// Stores the poolName for itself locally, setting this prevents the effect after finishing 
        /// manager to being able to derive its own pool location. 
        /// All individual instances will be children of the pool prefab (not the prefab itself).
        /// </summary>
        /// 
        /// <param name="originalParent">The transform the Effect is parented to while pooled.</param>
        /// <param name="groupName">The name of the group this Effect belongs to.</param>
        /// <param name="effectName">The name of the pool this Effect belongs to.</param>
        public void InitialiseToPool(Transform originalParent, string groupName, string effectName)
        {
            this.gameObject.SetActive(false);
            this.PoolName = effectName;
            this.GroupName = groupName;
            this.originalParent = originalParent;
            this.CachedTransform.SetParent(originalParent);
        }

        public void Play()
        {
            for (int i = 0; i < this.ParticleEmitters.Length; ++i)
            {
                this.ParticleEmitters[i].Play();
            }
        }

        public void PlayAtPosition(Vector3 position)
        {
            this.CachedTransform.position = position;
            this.Play();
        }

        public void PlayAttached(Transform transform)
        {
            PlayAttached(transform, Vector3.zero, false);
        }

        /// <summary>
        /// When localSpaceOffset is true, the offset is added to localPosition, in the space of the
        /// effect's own parent (its pool object), after the world position has been copied from the
        /// target.
        /// </summary>
        public void PlayAttached(Transform transform, Vector3 vectorOffset, bool localSpaceOffset = false)
        {
            this.attachedTransform = transform;
            this.attachedOffset = vectorOffset;
            this.attachedOffsetIsLocalSpace = localSpaceOffset;
            this.UpdateEffectPosition();
            this.Play();
        }

        /// <summary>
        /// IsAlive includes child particle systems by default; null entries are skipped, and an
        /// effect with no emitters counts as finished.
        /// </summary>
        public bool IsFinished()
        {
            for (int i = 0; i < this.ParticleEmitters.Length; ++i)
            {
                if (this.ParticleEmitters[i] != null)
                {
                    if (this.ParticleEmitters[i].IsAlive())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private void UpdateEffectPosition()
        {
            if (this.attachedTransform != null)
            {
                this.CachedTransform.rotation = this.attachedTransform.rotation;
                this.CachedTransform.position = this.attachedTransform.position;
                
                if(attachedOffsetIsLocalSpace)
                {
                    this.CachedTransform.localPosition += this.attachedOffset;
                }
                else
                {
                    this.CachedTransform.position += this.attachedOffset;
                }

                // Copies the target's world scale into the effect's local scale.
                this.CachedTransform.localScale = this.attachedTransform.lossyScale;
            }
        }

        /// <summary>
        /// Runs after Update, so the effect follows where the target ended up this frame.
        /// </summary>
        private void LateUpdate()
        {
            this.UpdateEffectPosition();
        }

        /// <summary>
        /// Stop(true) stops child systems too. Without immediately, live particles play out and the
        /// effect keeps following its target; with it, particles are cleared and the target is
        /// dropped.
        /// </summary>
        public void Stop(bool immediately = false)
        {
            for (int i = 0; i < this.ParticleEmitters.Length; ++i)
            {
                this.ParticleEmitters[i].Stop(true);

                if (immediately)
                {
                    this.ParticleEmitters[i].Clear(true);
                    this.attachedTransform = null;
                }
            }
        }

        /// <summary>
        /// Leaves the instance as InitialiseToPool set it: under its pool object, at the world
        /// origin with zero local rotation and unit scale, and inactive.
        /// </summary>
        public void KillAndReset()
        {
            this.Stop(true);
            if (this.CachedTransform.parent != originalParent)
            {
                this.CachedTransform.SetParent(originalParent);
            }
            
            this.CachedTransform.position = Vector3.zero;
            this.CachedTransform.localEulerAngles = Vector3.zero;
            this.CachedTransform.localScale = Vector3.one;

            this.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
        }

        /// <summary>
        /// A looping effect does not finish on its own, so a release that waits on IsFinished waits
        /// until Stop is called.
        /// </summary>
        public bool IsLoopingEffect()
        {
            for (int i = 0; i < ParticleEmitters.Length; ++i)
            {
                if (ParticleEmitters[i].loop)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
