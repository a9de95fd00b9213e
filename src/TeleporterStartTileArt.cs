/*
 * Art for a teleporter start tile, tinted with the same index colour as its end tile. UpdatePower
 * switches on and off object sets, scales the portal to idle size or zero, and flashes an
 * off-screen object while unpowered. During a teleport, UpdateTeleportInProgress presses the
 * button animator and grows the portal and particles. TeleportToEndPointEffect then shrinks the
 * player character into the portal, moves it to the end tile with a trail, and grows it back. It
 * ends by releasing the button and stopping the influx, which a successful ResetTeleportInProgress
 * leaves alone. The static helpers give renderers a tinted copy of a template material.
 */
using UnityEngine;
using System.Collections;

namespace Briteto
{
    public class TeleporterStartTileArt : BaseTileArt
    {
        /// <summary>
        /// The idle portal size as a fraction of full scale. The end tile uses it too.
        /// </summary>
        public const float IDLE_PORTAL_SCALE = 0.625f;
        /// <summary>
        /// These are seconds per tile of travel; the travel code divides the distance by 2, the
        /// tile size BaseTile uses. For example, 10 units is 5 tiles, which takes 0.75 s.
        /// </summary>
        const float DURATION_PER_TILE_DISTANCE = 0.15f;
        const float SCALE_DURATION = 0.15f;

        public GameObject[] OnObjects;
        public GameObject[] OffObjects;
        public Renderer[] PortalColourRenderers;
        public Renderer[] PortalTileRenderers;
        public Renderer[] ScrollingTextRenderers;

        public GameObject PortalObject;
        public ParticleSystem WarpInfluxParticles;
        public ParticleSystem WarpBubbleParticles;
        public ParticleSystem WarpIdleParticles;
        public ParticleSystem TeleportTrailParticles;
        public TrailRenderer TeleportTrailRenderer;
        public GameObject OffScreen;
        public Animator ButtonPressAnimator;

        protected Material sharedPortalMaterial;

        private float largestInfluxSize;
        private float largestBubbleSize;

        public void InitialiseTeleporterStart(int TeleporterIndex)
        {
            Color32 colour = TeleporterEndTileArt.GetColourFromIndex(TeleporterIndex);

            MatchMaterialsToRenderers(PortalColourRenderers[0].sharedMaterial, PortalColourRenderers, colour);
            MatchMaterialsToRenderers(PortalTileRenderers[0].sharedMaterial, PortalTileRenderers, colour);
            MatchMaterialsToRenderers(ScrollingTextRenderers[0].sharedMaterial, ScrollingTextRenderers, colour);

            WarpInfluxParticles.startColor = colour;
            WarpIdleParticles.startColor = colour;
            WarpBubbleParticles.startColor = colour;
            TeleportTrailParticles.startColor = colour;

            WarpInfluxParticles.Stop();

            largestInfluxSize = WarpInfluxParticles.startSize;
            largestBubbleSize = WarpBubbleParticles.startSize;

            // The portal starts hidden, and UpdatePower brings it up to idle size.
            PortalObject.transform.localScale = Vector3.zero;
        }

        /// <summary>
        /// Every renderer in the array receives the same new Material, so each call makes one
        /// instance. The default colour is transparent black (0, 0, 0, 0).
        /// </summary>
        public static void MatchMaterialsToRenderers(Material originalSharedMaterial, Renderer[] renderers, Color newColor = new Color())
        {
            Material m = new Material(originalSharedMaterial);
            m.color = newColor;
            for (int iii = 0; iii < renderers.Length; ++iii)
            {
                renderers[iii].material = m;
            }
        }

        /// <summary>
        /// Only the last material slot of each renderer changes. The array is assigned back because
        /// Renderer.materials returns a copy.
        /// </summary>
        public static void MatchMaterialArrayToRenderers(Material originalSharedMaterial, Renderer[] renderers, Color newColor = new Color())
        {
            Material m = new Material(originalSharedMaterial);
            m.color = newColor;
            for (int iii = 0; iii < renderers.Length; ++iii)
            {
                Material[] newMaterials = renderers[iii].materials;
                newMaterials[newMaterials.Length - 1] = m;
                renderers[iii].materials = newMaterials;
            }
        }


        public void UpdateTeleportInProgress(float percentComplete)
        {
            ButtonPressAnimator.SetBool("buttonPressed", true);

            WarpInfluxParticles.startSize = Mathf.Lerp(0f, largestInfluxSize, percentComplete);
            // The bubble size follows the square of the progress, so at 0.5 the influx is half
            // size and the bubble a quarter.
            WarpBubbleParticles.startSize = Mathf.Lerp(0f, largestBubbleSize, Mathf.Pow(percentComplete, 2));

            if (!WarpInfluxParticles.isPlaying)
            {
                WarpInfluxParticles.Play(true);
            }

            // Here the portal scales from 0.625 to 1 in absolute terms, not relative to an
            // authored scale.
            PortalObject.transform.localScale = Vector3.Lerp(Vector3.one * (IDLE_PORTAL_SCALE), Vector3.one, percentComplete);
        }

        public void ResetTeleportInProgress(bool didTeleport)
        {
            // The portal always goes back to idle scale. The button and influx are only released
            // when the teleport did not happen, since a successful teleport releases the button at
            // the end of its effect (both of them).
            FlipperEffectManager.ScaleTo(this, PortalObject, Vector3.one * IDLE_PORTAL_SCALE, 0.25f, FlipperEffectManager.TransformData.TransitionType.Smooth);
            
            if (!didTeleport)
            {
                ButtonPressAnimator.SetBool("buttonPressed", false);
                WarpInfluxParticles.Stop();
            }
        }

        /// <summary>
        /// The sequence runs on the given behaviour, or on this one when none is given, and every
        /// effect inside it is started on that same behaviour.
        /// </summary>
        public Coroutine TeleportToEndPointEffect(TeleporterEndTile endTile, Character playerCharacter, MonoBehaviour targetBehaviour)
        {
            if(targetBehaviour == null)
            {
                targetBehaviour = this;
            }

            return targetBehaviour.StartCoroutine(TeleportToEndPointEffectCoroutine(endTile, playerCharacter, targetBehaviour));
        }

        IEnumerator TeleportToEndPointEffectCoroutine(TeleporterEndTile endTile, Character playerCharacter, MonoBehaviour targetBehaviour)
        {
            Vector3 initialCharacterScale = playerCharacter.transform.localScale;

            // Travel time grows with the number of tiles between the portal and the end tile.
            float distanceDuration = (DURATION_PER_TILE_DISTANCE) * (Vector3.Distance(PortalObject.transform.position, endTile.transform.position) / 2);

            float initialTrailRendererTime = TeleportTrailRenderer.time;

            Vector3 zInfrontDistance = new Vector3(0, 0, -2f);

            // Both the start and end points take the character's own z, so the character moves
            // only in its current plane.
            Vector3 StartTeleportPosition = PortalObject.transform.position;
            StartTeleportPosition.z = playerCharacter.transform.position.z;
            Vector3 EndTeleportPosition = endTile.transform.position;
            EndTeleportPosition.z = playerCharacter.transform.position.z;

            TeleportTrailParticles.Play();
            TeleportTrailParticles.enableEmission = true;
            // The trail is kept 2 units toward negative z from the path.
            TeleportTrailParticles.transform.position = StartTeleportPosition + zInfrontDistance;

            TeleportTrailRenderer.time = 0;
            TeleportTrailRenderer.time = initialTrailRendererTime;

            // The shrink is not awaited; it runs alongside the 0.15 s move to the portal centre,
            // so both finish together.
            FlipperEffectManager.ScaleTo(
                targetBehaviour,
                playerCharacter.gameObject,
                Vector3.zero,
                SCALE_DURATION,
                FlipperEffectManager.TransformData.TransitionType.Exponential
                );
            yield return FlipperEffectManager.MoveTo(
                targetBehaviour,
                playerCharacter.gameObject,
                StartTeleportPosition,
                SCALE_DURATION,
                FlipperEffectManager.TransformData.TransitionType.Smooth
                );

            // The character's travel is not awaited. The trail's move with the same duration is
            // awaited, so the next step starts when both arrive.
            FlipperEffectManager.MoveTo(
                targetBehaviour,
                playerCharacter.gameObject,
                EndTeleportPosition,
                distanceDuration,
                FlipperEffectManager.TransformData.TransitionType.Exponential
                );

            yield return FlipperEffectManager.MoveTo(
                targetBehaviour,
                TeleportTrailParticles.gameObject,
                EndTeleportPosition + zInfrontDistance,
                distanceDuration,
                FlipperEffectManager.TransformData.TransitionType.Exponential
                );

            // The character drops one unit below the end tile over 0.15 s while the awaited 0.15 s
            // regrow runs.
            FlipperEffectManager.MoveTo(
                targetBehaviour,
                playerCharacter.gameObject,
                EndTeleportPosition + Vector3.down,
                0.15f,
                FlipperEffectManager.TransformData.TransitionType.SquareRoot
                );

            yield return FlipperEffectManager.ScaleTo(
                targetBehaviour,
                playerCharacter.gameObject,
                initialCharacterScale,
                SCALE_DURATION,
                FlipperEffectManager.TransformData.TransitionType.Linear
                );

            TeleportTrailParticles.Stop();
            TeleportTrailParticles.enableEmission = false;
            ButtonPressAnimator.SetBool("buttonPressed", false);
            WarpInfluxParticles.Stop();
        }

        /// <summary>
        /// StopAllCoroutines ends the flash loop from an earlier unpowered state, as well as any
        /// effect started on this component, including a teleport sequence that runs here.
        /// </summary>
        public void UpdatePower(bool hasPower)
        {
            ToggleObjectsActive(OnObjects, hasPower);
            ToggleObjectsActive(OffObjects, !hasPower);
            StopAllCoroutines();
            if (hasPower)
            {
                FlipperEffectManager.ScaleTo(this, PortalObject, Vector3.one * (IDLE_PORTAL_SCALE), 1.0f, FlipperEffectManager.TransformData.TransitionType.Smooth);
            }
            else
            {
                // While unpowered, OffScreen toggles at an interval picked once per call, between
                // 0.75 and 1 s.
                StartCoroutine(FlashObject(OffScreen, UnityEngine.Random.Range(0.75f, 1.0f)));
                FlipperEffectManager.ScaleTo(this, PortalObject, Vector3.zero, 1.0f, FlipperEffectManager.TransformData.TransitionType.Smooth);
            }
        }

        private void ToggleObjectsActive(GameObject[] objects, bool enable)
        {
            for (int i = 0; i < objects.Length; ++i)
            {
                objects[i].SetActive(enable);
            }
        }

        /// <summary>
        /// This loop never exits by itself; it runs until StopAllCoroutines or the destruction of
        /// this object ends it.
        /// </summary>
        protected IEnumerator FlashObject(GameObject flashObject, float delay = 1.0f)
        {
            while (true)
            {
                flashObject.SetActive(!flashObject.activeSelf);
                yield return new WaitForSeconds(delay);
            }
        }
    }
}
