using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// Base class for tiles that roll one cell by turning 180 degrees about the edge shared with
    /// the target cell.
    /// </summary>
    public class MovementTile : BaseTile
    {
        public const float FLIP_DURATION = 0.25f;

        [SerializeField]
        protected string movementSoundName = "UI_flip";

        public bool IsMoving { get; protected set; }
        public bool IsTileLocked { get; set; }

        protected bool hasMovedVertically;

        protected Coroutine shakeTileCoroutine;

        /// <summary>
        /// A cell is free only when no tile and no player is in it.
        /// </summary>
        protected bool IsArrayLocationEmpty(Vector2 arrayLocation)
        {
            FlipperLevelManager currentLevel = FlipperManager.Instance.CurrentLevel;

            // Check the tiles
            BaseTile destinationTile = currentLevel.GetLevelTileAtPosition(arrayLocation);
            if(destinationTile != null)
            {
                return false;
            }

            // Check the player
            if (currentLevel.IsPlayerAtArrayPosition(arrayLocation))
            {
                return false;
            }

            return true;
        }

        protected virtual bool CanMove(Vector2 moveDirection)
        {
            Vector2 newArrayLocation = TilePosition + moveDirection;

            // Check for all things preventing the tile moving
            if (IsArrayLocationEmpty(newArrayLocation))
            {
                return true;
            }

            return false;
        }

        public override void TileLoaded()
        {

        }

        protected virtual void TileReaction()
        {
            // Track the number of flips happening in the level
            FlipperManager.Instance.CurrentLevel.CurrentFlips++;

            // Make sure any relevant modules have knowledge that this tile is flipping
            if (PowerModule != null)
            {
                PowerModule.PreMoveUpdateCurrentTile();
            }
        }

        protected virtual void PostMoveReaction()
        {
            // Make sure any relevant modules have knowledge that this tile is flipping
            if (PowerModule != null)
            {
                PowerModule.PostMoveUpdateCurrentTile();
            }
        }

        protected virtual bool IsTileInteractable()
        {
            if (IsTileLocked)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Move tile function which lets a tile move in a specific direction. This will return a coroutine which is why some tiles have to implement their own copies such as the falling tile
        /// </summary>
        /// <param name="moveDirection"></param>
        /// <returns></returns>
        public virtual Coroutine MoveTile(Vector2 moveDirection)
        {
            // A new move is refused while one is still running; the caller gets null.
            if (IsMoving)
            {
                return null;
            }

            if(shakeTileCoroutine != null)
            {
                // Stops any running shake and puts the art back at its rest position before moving
                // again.
                StopCoroutine(shakeTileCoroutine);
                TileObject.transform.localPosition = Vector3.zero;
            }

            // Check player movement functionality of the tile
            if (!IsTileInteractable() || !CanMove(moveDirection))
            {
                // A refused move gives feedback by shaking the tile rather than moving it.
                shakeTileCoroutine = FlipperEffectManager.Shake(this, TileObject, 0.1f, FLIP_DURATION, false);
                return null;
            }

            hasMovedVertically = moveDirection.y == 0 ? false : true;
            TileReaction();

            // The grid changes at the start of the move, so the target cell counts as filled for
            // the whole animation.
            MoveTileToNewLocation(moveDirection);
            Vector2 axisRotation = GetAxisRotationFromDirection(moveDirection);
            // The pivot sits half a tile toward the move; for example moving right on a 1-wide
            // tile puts it 0.5 to the right of centre.
            Vector2 pivotPoint = new Vector2(tileWidth * 0.5f, tileHeight * 0.5f);
            pivotPoint.x *= Mathf.Clamp(moveDirection.x, -1, 1);
            pivotPoint.y *= Mathf.Clamp(moveDirection.y, -1, 1);

            if (string.Empty != movementSoundName)
            {
                FlipperAudioManager.Instance.PlaySound(movementSoundName);
            }

            Vector2 position = transform.position;
            return StartCoroutine(MoveTileCoroutine(position + pivotPoint, axisRotation, FLIP_DURATION));
        }

        protected virtual IEnumerator MoveTileCoroutine(Vector2 targetLocation, Vector2 axisRotation, float duration, float angle = 180f)
        {
            IsMoving = true;

            float timer = 0f;
            float angleLeft = Mathf.Abs(angle);

            bool done = false;
            while (!done)
            {
                // Each frame turns by a part of the angle scaled by frame time; the last step is
                // clamped so the total is exactly the angle.
                float rotAngle = angle * Time.deltaTime / duration;
                if (angleLeft < rotAngle)
                {
                    rotAngle = angleLeft;
                    done = true;
                }

                transform.RotateAround(targetLocation, axisRotation, rotAngle);
                timer += Time.deltaTime / duration;

                angleLeft -= rotAngle;

                yield return null;
            }


            // Round the position to integers to solve floating point errors when something has been moved a lot in a level
            Vector3 pos = transform.localPosition;
            pos.x = Mathf.Round(pos.x);
            pos.y = Mathf.Round(pos.y);
            pos.z = Mathf.Round(pos.z);
            transform.localPosition = pos;

            PostMoveReaction();
            IsMoving = false;
        }

        protected virtual void MoveTileToNewLocation(Vector2 moveDirection)
        {
            FlipperLevelManager currentLevel = FlipperManager.Instance.CurrentLevel;

            // Update the currentLevelTiles array
            currentLevel.RemoveTileFromArray(TilePosition);
            TilePosition += moveDirection;
            currentLevel.AddTileToPosition(TilePosition, this);
        }

        protected Vector2 GetAxisRotationFromDirection(Vector2 direction)
        {
            // The rotation axis is perpendicular to the move; moving right (1, 0) gives (0, -1).
            Vector2 axisRotation = new Vector2(direction.y, direction.x * -1);
            return axisRotation.normalized;
        }
    }
}
