/*
 * Relays simple calls to other objects: the player character's cannon, an optional linked Animator
 * and ParticleSystem, the shared audio manager and the renderers under this object. Calls to the
 * linked components do nothing while their field is unset. Sound calls that get an AudioSource
 * back move it to this object's position and make it fully 3D.
 */
using UnityEngine;

namespace Briteto
{
    public class AnimEvent : MonoBehaviour
    {
        public Animator LinkedAnimator;
        public ParticleSystem LinkedParticles;

        public void CannonFire()
        {
            FlipperManager.Instance.PlayerCharacter.CannonFire();
        }

        public void SetLinkedAnimatorTrigger(string name)
        {
            if (LinkedAnimator != null)
            {
                LinkedAnimator.SetTrigger(name);
            }
        }

        public void SetLinkedAnimatorBool(string name, bool value)
        {
            if (LinkedAnimator != null)
            {
                LinkedAnimator.SetBool(name, value);
            }
        }

        public void SetLinkedAnimatorFloat(string name, float value)
        {
            if (LinkedAnimator != null)
            {
                LinkedAnimator.SetFloat(name, value);
            }
        }


        /// <summary>
        /// An emitAmount above zero emits that many particles at once; zero or the default -1
        /// starts the system's normal playback instead.
        /// </summary>
        public void PlayLinkedParticles(int emitAmount = -1)
        {
            if (LinkedParticles != null)
            {
                if (0 < emitAmount)
                {
                    LinkedParticles.Emit(emitAmount);
                }
                else
                {
                    LinkedParticles.Play();
                }
            }
        }

        public void PlaySound (string sound)
        {
            FlipperAudioManager.Instance.PlaySound(sound);
        }

        public void PlayHarpDeath ()
        {
            // Random.value lies between 0 and 1, so each of the two sounds plays on about half of
            // the calls.
            if (Random.value > 0.5f)
            {
                FlipperAudioManager.Instance.PlaySound("MU_sting_negative_long");
            }
            else
            {
                 FlipperAudioManager.Instance.PlaySound("VO_going2heaven");
            }
        }

        public void PlayPositionedSound(string sound)
        {
            AudioSource src = FlipperAudioManager.Instance.PlaySound(sound);
            // The implicit Unity bool check skips a source that is null or destroyed; spatialBlend
            // 1 makes it fully 3D, so moving it here makes the sound come from this object.
            if (src)
            {
                src.spatialBlend = 1f;
                src.transform.position = transform.position;
            }
        }

        public void Footstep()
        {
            AudioSource src = FlipperAudioManager.Instance.PlaySound("CHR_footstep_general");
            if (src)
            {
                src.spatialBlend = 1f;
                // A minDistance of 5 keeps the sound at full volume within 5 units before it
                // starts to fall off.
                src.minDistance = 5f;
                src.transform.position = transform.position;
            }
        }

        public void WingFlap()
        {
            AudioSource src = FlipperAudioManager.Instance.PlaySound("CHR_Bat_wing");
            if (src)
            {
                src.spatialBlend = 1f;
                src.minDistance = 5f;
                src.volume = .5f;

                src.transform.position = transform.position;
            }
        }

        /// <summary>
        /// Integer overload: 0 hides the renderers and any other value shows them.
        /// </summary>
        public void SetRendererVisible(int visible)
        {
            SetRendererVisible(visible == 0 ? false : true);
        }

        public void SetRendererVisible(bool visible)
        {
            // GetComponentsInChildren includes this object's own renderers, so the whole hierarchy
            // is toggled; inactive children are left out by default.
            Renderer[] rends = GetComponentsInChildren<Renderer>();

            if (rends != null)
            {
                for (int i = 0; i < rends.Length; i++)
                {
                    rends[i].enabled = visible;
                }
            }
        }

        public void DestroyThis()
        {
            // Destroys the whole GameObject, not just this component; Unity completes the destroy
            // at the end of the current frame.
            Destroy(gameObject);
        }
    }

}
