/*
 * Art for a teleporter end tile. It is tinted with the colour of its teleporter index, and its
 * portal grows or shrinks with the number of powered start points kept in startPointsWithPower.
 * Initialisation colours the materials and particles, records the particles' full sizes and calls
 * UpdatePower(false), which clamps the count at 0 and hides the portal. During a teleport,
 * UpdateTeleportInProgress scales the particles and portal by the progress fraction.
 * ResetTeleportInProgress and TeleportCompleted then return the portal to idle size, or to zero
 * when nothing powers it.
 */
using UnityEngine;
using System.Collections;

namespace Briteto
{
    public class TeleporterEndTileArt : BaseTileArt
    {
        /// <summary>
        /// There are nine fixed colours for indices 0 to 8; GetColourFromIndex generates colours
        /// for other indices.
        /// </summary>
        public static readonly Color32[] PortalColours =
        {
            new Color32(94, 255, 222, 255),
            new Color32(255, 94, 94, 255),
            new Color32(255, 203, 126, 255),
            new Color32(144, 248, 166, 255),
            new Color32(180, 178, 240, 255),
            new Color32(122, 156, 255, 255),
            new Color32(253, 255, 105, 255),
            new Color32(255, 105, 195, 255),
            new Color32(167, 251, 255, 255),
        };

        public Renderer[] PortalColourRenderers;
        public Renderer[] BaseColourRenderers;

        public GameObject PortalObject;
        public ParticleSystem WarpInfluxParticles;
        public ParticleSystem WarpBubbleParticles;
        public ParticleSystem WarpIdleParticles;

        protected Material sharedPortalMaterial;
        private int teleportersConnected;
        /// <summary>
        /// This counts powered start points and never drops below 0.
        /// </summary>
        private int startPointsWithPower;
        private Vector3 initialPortalSize;
        private float largestInfluxSize;
        private float largestBubbleSize;

        protected override void Awake()
        {
            // The portal's authored scale is stored before it is hidden; idle size is this scale
            // times IDLE_PORTAL_SCALE (0.625).
            initialPortalSize = PortalObject.transform.localScale;
            PortalObject.transform.localScale = Vector3.zero;
        }

        public void InitialiseTeleporterEndTile(int TeleporterIndex)
        {
            Color32 colour = GetColourFromIndex(TeleporterIndex);
            teleportersConnected++;

            // Each group gets one tinted copy of a template material. The portal renderers use the
            // first renderer's shared material. The base renderers use the last material slot of
            // the first renderer, and only their last slot is replaced.
            TeleporterStartTileArt.MatchMaterialsToRenderers(PortalColourRenderers[0].sharedMaterial, PortalColourRenderers, colour);
            TeleporterStartTileArt.MatchMaterialArrayToRenderers(BaseColourRenderers[0].sharedMaterials[BaseColourRenderers[0].sharedMaterials.Length - 1], BaseColourRenderers, colour);
            
            WarpInfluxParticles.startColor = colour;
            WarpIdleParticles.startColor = colour;
            WarpBubbleParticles.startColor = colour;

            // The influx effect only plays during a teleport, starting from
            // UpdateTeleportInProgress.
            WarpInfluxParticles.Stop();

            
            // The sizes set in the inspector become the maximum reached at progress 1.
            largestInfluxSize = WarpInfluxParticles.startSize;
            largestBubbleSize = WarpBubbleParticles.startSize;

            UpdatePower(false);
        }

        /// <summary>
        /// For example, two powered start points raise the count to 2. One losing power leaves 1,
        /// and the portal stays at idle size. Both losing power reaches 0, which shrinks it. Losing
        /// power while the count stays above 0 leaves running coroutines untouched.
        /// </summary>
        public void UpdatePower(bool hasPower)
        {
            if (hasPower)
            {
                startPointsWithPower++;
                StopAllCoroutines();
                FlipperEffectManager.ScaleTo(this, PortalObject, initialPortalSize * TeleporterStartTileArt.IDLE_PORTAL_SCALE, 1.0f, FlipperEffectManager.TransformData.TransitionType.Smooth);
            }
            else
            {
                // The call from initialisation takes the count from 0 to −1, which is clamped back
                // to 0, and the portal then shrinks.
                startPointsWithPower--;
                if (startPointsWithPower <= 0)
                {
                    startPointsWithPower = 0;
                    StopAllCoroutines();
                    FlipperEffectManager.ScaleTo(this, PortalObject, Vector3.zero, 1.0f, FlipperEffectManager.TransformData.TransitionType.Smooth);
                }
            }
        }

        public void UpdateTeleportInProgress(float percentComplete)
        {
            // On the first call of a teleport, both systems are moved onto the tile and started.
            // The bubble is placed 2 units toward negative z.
            if(!WarpInfluxParticles.isPlaying)
            {
                WarpInfluxParticles.transform.position = this.transform.position;
                WarpInfluxParticles.Play();
                WarpBubbleParticles.transform.position = this.transform.position + new Vector3(0, 0, -2);
                WarpBubbleParticles.Play();
            }

            // At progress 0.5, both particle sizes are half their recorded maximum.
            WarpInfluxParticles.startSize = Mathf.Lerp(0f, largestInfluxSize, percentComplete);
            WarpBubbleParticles.startSize = Mathf.Lerp(0f, largestBubbleSize, percentComplete);

            // The portal grows from idle size (0.625 of authored scale) at progress 0 to full
            // authored scale at 1.
            PortalObject.transform.localScale = Vector3.Lerp(initialPortalSize * TeleporterStartTileArt.IDLE_PORTAL_SCALE, initialPortalSize, percentComplete);
        }

        public void ResetTeleportInProgress(bool didTeleport)
        {
            StartCoroutine(TeleportResetCoroutine(didTeleport));
        }

        IEnumerator TeleportResetCoroutine(bool didTeleport, float duration = 0.25f)
        {
            // After a successful teleport, the particles are left running; TeleportCompleted
            // resets them later through this same coroutine.
            if (didTeleport)
            {
                yield break;
            }

            WarpInfluxParticles.Stop();
            WarpBubbleParticles.Stop();
            // The portal goes back to zero when no start point powers it, and to idle size
            // otherwise.
            Vector3 portalScale = (startPointsWithPower <= 0) ? Vector3.zero : initialPortalSize * TeleporterStartTileArt.IDLE_PORTAL_SCALE;
            yield return FlipperEffectManager.ScaleTo(this, PortalObject, portalScale, duration, FlipperEffectManager.TransformData.TransitionType.Smooth);
        }

        public void TeleportCompleted()
        {
            StartCoroutine(TeleportCompleteCoroutine(0.5f));
        }


        IEnumerator TeleportCompleteCoroutine(float duration = 0.5f)
        {
            // The influx speed is passed the values start, four times start, and start again over
            // the duration.
            TransitionManager.StartTransition(
                delegate(object speed)
                {
                    WarpInfluxParticles.startSpeed = (float)speed;
                },
                new object[] { WarpInfluxParticles.startSpeed, WarpInfluxParticles.startSpeed * 4, WarpInfluxParticles.startSpeed },
                duration,
                TransitionManager.TransitionSmooth
            );
            // The bounce is awaited first, and the reset then runs with the same 0.5 s duration.
            yield return FlipperEffectManager.Bounce(this, PortalObject, 1.3f, duration);
            yield return StartCoroutine(TeleportResetCoroutine(false, duration));
        }

        public static Color32 GetColourFromIndex(int teleporterIndex)
        {
            if (teleporterIndex >= 0 && teleporterIndex < PortalColours.Length)
            {
                return PortalColours[teleporterIndex];
            }
            // A generator of its own, seeded by the index, gives each index one colour and leaves
            // Unity's global generator alone.
            System.Random random = new System.Random(teleporterIndex);
            return new Color((float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble());
        }
    }
}
