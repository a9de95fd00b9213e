/*
 * Stone tile art that shows one crack stage per remaining use and later breaks into physics
 * pieces. Awake holds the pieces still as kinematic bodies. UpdateStoneCracks shows the stage for
 * a 1-based use count, shakes the tile and can play particles. DestroyTile and
 * DestroyTileInstantly each run only once per object, guarded by a shared flag. Both detach
 * particle objects to the level's prop holder and hand over to DestroyPieces. DestroyPieces
 * releases each piece after a delay that grows with its height, pushes it with a random force, and
 * deletes it after it falls out of view or times out. UpdateOrientation turns the crack stages
 * upside down after a vertical move.
 */
using UnityEngine;
using System.Collections;

namespace Briteto
{
    public class StoneTileArt : BaseTileArt
    {
        public const float DESTROY_TILE_DURATION = 1.5f;
        /// <summary>
        /// This is 1.425 s, the delay given to the highest piece, so the last piece starts falling
        /// 0.075 s before the 1.5 s destroy shake ends.
        /// </summary>
        public const float DESTRUCTION_DURATION = DESTROY_TILE_DURATION - 0.075f;

        public GameObject[] CrackStages;
        public GameObject CrackStagesGroup;
        public Rigidbody[] DestructiblePieces;
        public ParticleSystem CrumbleParticles;
        public ParticleSystem DustParticles;
        public ParticleSystem GemParticles;
        public string onDestroySoundName = string.Empty;
        public string crumbleSoundName = string.Empty;

        /// <summary>
        /// These are world-space heights of each piece's renderer bounds centre, indexed like
        /// DestructiblePieces. Only CalculateYMinMax fills them, and only DestroyTile calls it.
        /// </summary>
        float[] yPositions;
        float minY;
        float maxY;
        float yDifference;
        /// <summary>
        /// This is a one-shot guard; nothing in the class sets it back to false.
        /// </summary>
        bool destroyed;

        protected override void Awake()
        {
            destroyed = false;
            for (int i = 0; i < DestructiblePieces.Length; ++i)
            {
                // Kinematic pieces ignore physics until DestroyPieceCoroutine releases them.
                DestructiblePieces[i].isKinematic = true;
            }
        }

        public void InitialiseStoneArt(int usesLeft)
        {
            UpdateStoneCracks(usesLeft, false);
        }

        /// <summary>
        /// newIndex arrives as a 1-based count. For example, 3 becomes index 2, so only
        /// CrackStages[2] is active. A value of 0, or any value larger than the number of stages,
        /// leaves every stage hidden.
        /// </summary>
        public void UpdateStoneCracks(int newIndex, bool playParticles = true)
        {
            newIndex--;

            // The short shake runs on every call, including the first one from InitialiseStoneArt.
            FlipperEffectManager.Shake(
                this,
                gameObject,
                0.1f,
                0.2f
            );

            if (playParticles)
            {
                RepositionAndPlayParticles(this, CrumbleParticles, true);
                RepositionAndPlayParticles(this, DustParticles, true);
                RepositionAndPlayParticles(this, GemParticles, true);

                // The crumble sound plays only when a sound name is set; an empty name skips it.
                if ((string.Empty != crumbleSoundName))
                {
                    FlipperAudioManager.Instance.PlaySound(crumbleSoundName);
                }
            }

            for (int i = 0; i < CrackStages.Length; ++i)
            {
                CrackStages[i].SetActive(i == newIndex);
            }
        }

        public void UpdateOrientation(bool hasMovedVertically)
        {
            StartCoroutine(UpdateOrientationCoroutine(hasMovedVertically));
        }

        /// <summary>
        /// Horizontal moves change nothing. A vertical move waits 0.125 s and then the end of the
        /// frame, and turns the crack group 180° about z, so two vertical moves cancel out.
        /// </summary>
        public IEnumerator UpdateOrientationCoroutine(bool hasMovedVertically)
        {
            if (false == hasMovedVertically)
            {
                yield break;
            }

            yield return new WaitForSeconds(0.125f);
            yield return new WaitForEndOfFrame();
            Vector3 rot = CrackStagesGroup.transform.localEulerAngles;
            rot.z += 180f;
            CrackStagesGroup.transform.localEulerAngles = rot;
        }

        /// <summary>
        /// The instant variant has no long shake and no height measurement, and it only uses the
        /// dust particles. Every piece is released at once, with the push direction scaled by
        /// forceMultiplier.
        /// </summary>
        public void DestroyTileInstantly(Vector2 directionModifier, float forceMultiplier, float angleModifier)
        {
            if (destroyed)
            {
                return;
            }
            destroyed = true;
            directionModifier *= forceMultiplier;


            if ((string.Empty != onDestroySoundName))
            {
                FlipperAudioManager.Instance.PlaySound(onDestroySoundName);
            }

            RepositionAndPlayParticles(this, DustParticles, true);

            Transform PropHolder = FlipperManager.Instance.CurrentLevel.PropHolder.transform;
            // The ternary yields null when no dust system is assigned, instead of reading
            // .gameObject from a missing component.
            GameObject tempDustParticles = (null != DustParticles) ? DustParticles.gameObject : null;
            UnParentAndDeleteObject(ref tempDustParticles, ref PropHolder, 5f);

            DestroyPieces(directionModifier, true, angleModifier);
        }

        public void DestroyTile(Vector2 directionModifier)
        {
            if (destroyed)
            {
                return;
            }

            destroyed = true;
            // Heights are measured before the shake starts and before any piece moves, and they
            // feed the delays in DestroyPieces. DestroyTileInstantly skips this step, but its
            // delays are all 0 and never read yPositions.
            CalculateYMinMax();
            FlipperEffectManager.Shake(
                this,
                gameObject,
                0.075f,
                DESTROY_TILE_DURATION,
                false
            );
            if ((string.Empty != onDestroySoundName))
            {
                FlipperAudioManager.Instance.PlaySound(onDestroySoundName);
            }

            RepositionAndPlayParticles(this, CrumbleParticles, false);
            RepositionAndPlayParticles(this, DustParticles, false);
            RepositionAndPlayParticles(this, GemParticles, false);

            Transform PropHolder = FlipperManager.Instance.CurrentLevel.PropHolder.transform;
            GameObject crumbleParticles = (null != CrumbleParticles) ? CrumbleParticles.gameObject : null;
            GameObject dustParticles = (null != DustParticles) ? DustParticles.gameObject : null;
            GameObject gemParticles = (null != GemParticles) ? GemParticles.gameObject : null;
            UnParentAndDeleteObject(ref crumbleParticles, ref PropHolder, 5f);
            UnParentAndDeleteObject(ref dustParticles, ref PropHolder, 5f);
            UnParentAndDeleteObject(ref gemParticles, ref PropHolder, 5f);

            // An angleModifier of 0 means the push direction is not rotated and each piece spins
            // about z within ±0.5.
            DestroyPieces(directionModifier, false, 0);
        }

        void DestroyPieces(Vector2 directionModifier, bool instantDestroy, float angleModifier)
        {
            // Passing 0 hides every crack stage; it still starts the short 0.1/0.2 shake but plays
            // no particles.
            UpdateStoneCracks(0, false);
            for (int i = 0; i < DestructiblePieces.Length; ++i)
            {
                // Delay grows with a piece's height. With minY 0, maxY 2 and a piece at 1, it is
                // 0.7125 minus up to 0.1 s, so the lowest piece goes first. If every piece is at
                // the same height (or there is one), yDifference is 0 and they all go first.
                float destructionDelay = (instantDestroy)
                                            ? 0f
                                            : Mathf.Lerp(0.0f, DESTRUCTION_DURATION, (yDifference > 0f) ? (yPositions[i] - minY) / yDifference : 0f) - Random.Range(0f, 0.1f);
                StartCoroutine(
                    DestroyPieceCoroutine(DestructiblePieces[i], directionModifier, destructionDelay, angleModifier)
                );
            }
        }

        /// <summary>
        /// To release a piece, it is moved under the level's prop holder so it leaves the tile's
        /// hierarchy, it becomes non-kinematic so physics applies, and it gets the computed push.
        /// Its spin is 0.1 on x and y and random on z within ±(0.5 + up to angleModifier).
        /// </summary>
        IEnumerator DestroyPieceCoroutine(Rigidbody pieceRigidbody, Vector2 directionModifier, float delay, float angleModifier)
        {
            yield return new WaitForSeconds(delay);

            FlipperLevelManager level = FlipperManager.Instance.CurrentLevel;
            pieceRigidbody.transform.parent = level.PropHolder.transform;
            pieceRigidbody.isKinematic = false;

            Vector3 force = CalculateForce(directionModifier, angleModifier);
            pieceRigidbody.AddForce(force);
            float angularVelocityModifier = 0.5f + Random.Range(0f, angleModifier);
            pieceRigidbody.angularVelocity = new Vector3(0.1f, 0.1f, Random.Range(-angularVelocityModifier, angularVelocityModifier));

            // The cleanup coroutine runs on the level manager rather than on this component, so it
            // continues even if the stone's object is destroyed first.
            DestroyPiece(level, pieceRigidbody.gameObject, 5f);
        }

        Coroutine DestroyPiece(MonoBehaviour parentBehaviour, GameObject pieceObject, float maxTime = 5f)
        {
            return parentBehaviour.StartCoroutine(DestroyPieceCoroutine(pieceObject, maxTime));
        }

        IEnumerator DestroyPieceCoroutine(GameObject pieceObject, float maxTime)
        { 
            // Set random delay between 0.2-0.5 seconds until coroutine begins
            yield return new WaitForSeconds(Random.Range(0.2f,0.5f));

            // Get the renderer component of the gameobject
            Renderer pieceRenderer = pieceObject.GetComponent<Renderer>();

            // A piece is removed once it is at or below y 0 and no camera renders it, or once
            // maxTime has passed (a piece resting above y 0).
            float endTime = Time.time + maxTime;
            while(true) 
            { 
                // Set random delay between 0.25-0.35 seconds between checks
                yield return new WaitForSeconds(Random.Range(0.25f, 0.35f));
                if (Time.time >= endTime)
                    break;
                // Check if the object has a y-position value <= 0
                if (pieceObject.transform.position.y > 0) 
                    continue;
                // Check if the object is visible
                if (pieceRenderer != null && pieceRenderer.isVisible)
                    continue;
                break; 
            }
            // Not visible and y-position <= 0, or maxTime passed: destroy
            Destroy(pieceObject);
        }

        /// <summary>
        /// The result is (x, −0.15, −1) plus the rotated direction times a random 2.5 to 3.5, all
        /// multiplied by 100. For example, direction (1, 0), no rotation and a random factor of 3
        /// give (300, −15, −100).
        /// </summary>
        Vector3 CalculateForce(Vector2 directionModifier, float angleModifier)
        {
            Vector3 force = Vector3.zero;
            // The random rotation lies within ±angleModifier, in whatever angle unit Vector2Rotate
            // uses.
            Vector2 rotatedDirection = HelperFunctions.Vector2Rotate(directionModifier, Random.Range(-angleModifier, angleModifier));
            // force.y is still 0 at this point, so this always sets it to 0.1 × −1.5 = −0.15.
            force.y = 0.1f * (force.y - DESTROY_TILE_DURATION);
            force.z--;
            force += ((Vector3)rotatedDirection) * Random.Range(2.5f, 3.5f);
            force *= 100f;
            return force;
        }

        private void CalculateYMinMax()
        {
            // These are sentinel extremes that the first piece replaces. With no pieces,
            // yDifference comes out negative, but then DestroyPieces has no piece to use it for.
            minY = 99999f;
            maxY = -99999f;
            yPositions = new float[DestructiblePieces.Length];
            for (int i = 0; i < DestructiblePieces.Length; ++i)
            {
                Renderer r = DestructiblePieces[i].GetComponent<Renderer>();
                float yPos = r.bounds.center.y;
                if (yPos < minY)
                {
                    minY = yPos;
                }
                if (yPos > maxY)
                {
                    maxY = yPos; 
                }
                yPositions[i] = yPos;
            }
            yDifference = maxY - minY;
        }
    }
}
