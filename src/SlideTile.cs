/*
 * Keeps moving a platform tile one cell at a time in one direction until CanMove refuses. MoveTile
 * prepares the move the way PlatformTile does, then calls MovementReaction and TileReaction and
 * starts MoveTileUntilStop. That loop runs SlideTileCoroutine for each step without its post-move
 * reaction, and calls PostMoveReaction once after the last step. The steps get faster as the slide
 * goes on. A looping movement sound is held for the whole slide and released at the end, followed
 * by the stop sound and a landing shake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Briteto
{
    public class SlideTile : PlatformTile
    {
        public string moveStopSound = string.Empty;

        /// <summary>
        /// The number of steps over which a step's duration falls from 1.5 to 0.75 times
        /// FLIP_DURATION.
        /// </summary>
        public const float TILES_TO_MAX_SPEED = 8;

        /// <summary>
        /// A hook for subclasses, called before TileReaction once a slide has been accepted.
        /// </summary>
        protected virtual void MovementReaction(Vector2 moveDirection)
        {

        }

        public override Coroutine MoveTile(Vector2 moveDirection)
        {
            if (IsMoving)
            {
                return null;
            }

            playerIsOnTile = IsPlayerOnTile();

            if (shakeTileCoroutine != null)
            {
                StopCoroutine(shakeTileCoroutine);
                TileObject.transform.localPosition = Vector3.zero;
            }

            if (!IsTileInteractable() || !CanMove(moveDirection))
            {
                shakeTileCoroutine = FlipperEffectManager.Shake(this, TileObject, 0.1f, FLIP_DURATION);
                return null;
            }

            MovementReaction(moveDirection);
            TileReaction();

            return StartCoroutine(MoveTileUntilStop(moveDirection));
        }

        protected virtual IEnumerator MoveTileUntilStop(Vector2 moveDirection, bool allowAcceleration = true)
        {
            int counter = 0;
            AudioSource movementSound = null;
            
            if (string.Empty != movementSoundName)
            {
                movementSound = FlipperAudioManager.Instance.PlaySoundPersistant(movementSoundName);
                movementSound.loop = true;
            }

            // CanMove is re-evaluated with the new TilePosition before every step. Since MoveTile
            // has already passed this check, at least one step runs.
            while (CanMove(moveDirection))
            {
                MoveTileToNewLocation(moveDirection);

                if (playerIsOnTile)
                {
                    MoveCharacterToNewTileLocation();
                }

                Vector2 clampedMoveDirection = new Vector2(tileWidth, tileHeight);
                clampedMoveDirection.x *= Mathf.Clamp(moveDirection.x, -1, 1);
                clampedMoveDirection.y *= Mathf.Clamp(moveDirection.y, -1, 1);

                Vector2 currentPosition = transform.position;

                // counter is divided by a float constant, so the division is not integer division.
                // Example: counter 4 gives 0.5 and a duration of 1.125 times FLIP_DURATION. From
                // counter 8 on, Lerp clamps the duration to 0.75 times.
                float nextDuration = allowAcceleration ? Mathf.Lerp(FLIP_DURATION * 1.5f, FLIP_DURATION * 0.75f, counter / TILES_TO_MAX_SPEED) : FLIP_DURATION;
                // Yielding on the nested coroutine makes each step finish before the next CanMove
                // check.
                yield return StartCoroutine(SlideTileCoroutine(currentPosition + clampedMoveDirection, nextDuration, false));
                counter++;
            }

            if(null != movementSound)
            {
                FlipperAudioManager.Instance.ReleaseSound(movementSound);
            }

            if(string.Empty != moveStopSound)
            {
                FlipperAudioManager.Instance.PlaySound(moveStopSound);
            }

            // Any running shake is stopped and the art recentred before the landing shake starts.
            if(shakeTileCoroutine != null)
            {
                StopCoroutine(shakeTileCoroutine);
                TileObject.transform.localPosition = Vector3.zero;
            }

            shakeTileCoroutine = FlipperEffectManager.Shake(this, TileObject, 0.1f, FLIP_DURATION);

            PostMoveReaction();
        }
    }
}
