/*
 * Moves a tile one cell per call and carries the player when the player stands in the cell
 * directly above it. MoveTile first records whether the player is riding, then checks
 * IsTileInteractable and CanMove and shakes the tile if either refuses. Otherwise it updates the
 * grid positions of the tile and of any riding player, and animates the move through
 * SlideTileCoroutine. While the tile slides, that coroutine parents the player to ParentLocator
 * and afterwards restores the saved parent. CanMove gathers the cells the group occupies, and
 * CanMoveCheckMultipleTiles tests each of them shifted by the move. playerIsOnTile,
 * playerCharacter and characterParent are shared by MoveTile, the slide coroutine and
 * PreDestroyReaction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Briteto
{
    public class PlatformTile : MovementTile
    {
        /// <summary>
        /// One cell to test for a move, with a flag that tells the check to apply the player's
        /// rules to it instead of the tile's rules.
        /// </summary>
        protected struct ArrayPositionToCheck
        {
            public bool IsPlayer;
            public Vector2 ArrayLocation;

            public ArrayPositionToCheck(Vector2 location, bool isPlayer)
            {
                IsPlayer = isPlayer;
                ArrayLocation = location;
            }
        }

        /// <summary>
        /// When set, IsPlayerOnTile reports false, so the tile moves without carrying the player.
        /// </summary>
        public bool DontMovePlayer;
        /// <summary>
        /// Enables CanDestroyTileAndContinueThroughIt, which lets the tile push through movable
        /// stone tiles.
        /// </summary>
        public bool CanDestroyTiles;

        /// <summary>
        /// Sampled once at the start of MoveTile and read by CanMove and the slide coroutine, so it
        /// does not change during the move.
        /// </summary>
        protected bool playerIsOnTile;
        protected Character playerCharacter;
        protected Transform characterParent;
        /// <summary>
        /// The transform the player is parented to while riding. TileLoaded defaults it to the
        /// tile's own transform, and a subclass may replace it after calling the base method.
        /// </summary>
        protected Transform ParentLocator;

        public override void TileLoaded()
        {
            if (ParentLocator == null)
            {
                ParentLocator = transform;
            }
        }

        /// <summary>
        /// Returns false only when the cell holds a tile that is Traversable or of type Border. An
        /// empty cell, or any other tile, returns true.
        /// </summary>
        protected bool CanPlayerAccessLocation(Vector2 arrayLocation)
        {
            FlipperLevelManager level = FlipperManager.Instance.CurrentLevel;
            BaseTile checkTile = level.GetLevelTileAtPosition(arrayLocation);

            if (checkTile != null)
            {
                if (checkTile.Traversable || checkTile.Type == BaseTile.TileType.Border)
                {
                    return false;
                }
            }

            return true;
        }

        protected override bool CanMove(Vector2 moveDirection)
        {
            List<ArrayPositionToCheck> startLocations = new List<ArrayPositionToCheck>();
            startLocations.Add(new ArrayPositionToCheck(TilePosition, false));

            if (playerIsOnTile)
            {
                startLocations.Add(new ArrayPositionToCheck(TilePosition + Vector2.up, true));
            }

            return CanMoveCheckMultipleTiles(moveDirection, startLocations);
        }

        /// <summary>
        /// Every listed cell is shifted by moveDirection and tested. The loop does not break early,
        /// so every blocked cell still gets its destroy attempt. For example, a tile at (3,2) with
        /// the player at (3,3) moving (0,1): the tile's target (3,3) is in the list and is skipped,
        /// and the player's target (3,4) goes through CanPlayerAccessLocation.
        /// </summary>
        protected virtual bool CanMoveCheckMultipleTiles(Vector2 moveDirection, List<ArrayPositionToCheck> startLocations)
        {
            bool canMove = true;

            for (int i = 0; i < startLocations.Count; i++)
            {
                Vector2 checkLocation = startLocations[i].ArrayLocation + moveDirection;

                // A target that the moving group itself occupies is vacated by the same move, so
                // it is not checked.
                if (ContainsLocation(ref checkLocation, ref startLocations))
                {
                    continue;
                }

                if (startLocations[i].IsPlayer)
                {
                    // A blocked cell still passes if a stone there can be destroyed. That crack
                    // happens during this check.
                    if (!CanPlayerAccessLocation(checkLocation) && !CanDestroyTileAndContinueThroughIt(checkLocation, moveDirection))
                    {
                        canMove = false;
                    }
                }
                else if (!IsArrayLocationEmpty(checkLocation) && !CanDestroyTileAndContinueThroughIt(checkLocation, moveDirection))
                {
                    canMove = false;
                }
            }

            return canMove;
        }

        /// <summary>
        /// Reports a match when checkPosition equals a listed cell. A match on the player's cell is
        /// not counted when a TeleporterEndTile stands there, so that cell gets the normal checks.
        /// </summary>
        private bool ContainsLocation(ref Vector2 checkPosition, ref List<ArrayPositionToCheck> startLocations)
        {
            FlipperLevelManager level = FlipperManager.Instance.CurrentLevel;

            for (int i = 0; i < startLocations.Count; i++)
            {
                if (startLocations[i].ArrayLocation == checkPosition)
                {
                    if (startLocations[i].IsPlayer)
                    {
                        BaseTile baseTile = level.GetLevelTileAtPosition(startLocations[i].ArrayLocation);
                        TeleporterEndTile teleporterEndTile = baseTile as TeleporterEndTile;

                        //Allow player to move off of the teleporter
                        if (teleporterEndTile != null)
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The player counts as riding only when standing in the cell directly above, not in
        /// STASIS, and when DontMovePlayer is off.
        /// </summary>
        protected virtual bool IsPlayerOnTile()
        {
            //if this is ticked then we don't need to check
            if (DontMovePlayer)
            {
                return false;
            }

            FlipperManager manager = FlipperManager.Instance;

            if (manager.PlayerCharacter.State == Character.CharacterState.STASIS)
            {
                return false;
            }

            FlipperLevelManager level = manager.CurrentLevel;

            if (level.IsPlayerAtArrayPosition(TilePosition + Vector2.up))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only a MovableStoneTile qualifies. It is cracked with destroyInstantly set, so its uses
        /// drop to zero and its removal is scheduled inside this check.
        /// </summary>
        protected virtual bool CanDestroyTileAndContinueThroughIt(Vector2 arrayLocation, Vector2 moveDirection)
        {
            if (!CanDestroyTiles)
            {
                return false;
            }

            BaseTile tile = FlipperManager.Instance.CurrentLevel.GetLevelTileAtPosition(arrayLocation);
            MovableStoneTile CurrentTile = tile as MovableStoneTile;

            if (CurrentTile != null)
            {
                CurrentTile.CrackStoneTile(moveDirection, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null both while a move is running and when the move is refused. The caller gets
        /// a coroutine only when a slide actually starts.
        /// </summary>
        public override Coroutine MoveTile(Vector2 moveDirection)
        {
            if (IsMoving)
            {
                return null;
            }

            playerIsOnTile = IsPlayerOnTile();

            // Stops any running shake and recentres the art, so repeated refused attempts do not
            // build up an offset.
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

            TileReaction();
            // The grid positions of the tile and the player are updated before the animation
            // starts, and the visual slide follows.
            MoveTileToNewLocation(moveDirection);

            if (playerIsOnTile)
            {
                MoveCharacterToNewTileLocation();
            }

            // Gives a world offset of one tile in the move's direction. For example, tileWidth 2
            // with moveDirection (-3,0) clamps x to -1, giving (-2,0).
            Vector2 clampedMoveDirection = new Vector2(tileWidth, tileHeight);
            clampedMoveDirection.x *= Mathf.Clamp(moveDirection.x, -1, 1);
            clampedMoveDirection.y *= Mathf.Clamp(moveDirection.y, -1, 1);

            Vector2 currentPosition = transform.position;

            if(string.Empty != movementSoundName)
            {
                FlipperAudioManager.Instance.PlaySound(movementSoundName);
            }

            return StartCoroutine(SlideTileCoroutine(currentPosition + clampedMoveDirection, FLIP_DURATION));
        }

        /// <summary>
        /// isLastMovement false lets SlideTile run several steps and call PostMoveReaction only
        /// once, at the end of the whole slide.
        /// </summary>
        protected IEnumerator SlideTileCoroutine(Vector2 targetLocation, float duration = FLIP_DURATION, bool isLastMovement = true)
        {
            playerCharacter = FlipperManager.Instance.PlayerCharacter;
            characterParent = playerCharacter.transform.parent;

            // While true, MoveTile returns at once, so a new move cannot start in the middle of a
            // slide.
            IsMoving = true;

            if (playerIsOnTile)
            {
                playerCharacter.StateChange(Character.CharacterState.RIDE, false);
                // Parenting the player to ParentLocator makes the transition drag the player along
                // with the tile.
                playerCharacter.transform.parent = ParentLocator;
            }

            yield return TransitionManager.StartTransition((object pos) => { transform.position = (Vector3)pos; }, new object[] { transform.position, new Vector3(targetLocation.x, targetLocation.y) }, duration, TransitionManager.TransitionLinear);
            // Snaps the local position to whole units, removing the small drift left by the
            // interpolated transition.
            Vector3 finalPos = transform.localPosition;
            finalPos.x = Mathf.Round(finalPos.x);
            finalPos.y = Mathf.Round(finalPos.y);
            finalPos.z = Mathf.Round(finalPos.z);
            transform.localPosition = finalPos;

            if (playerIsOnTile)
            {
                playerCharacter.StateChange(Character.CharacterState.IDLE, false);
                // Restores the player's saved parent and clears both references, so
                // PreDestroyReaction finds nothing to restore.
                playerCharacter.transform.parent = characterParent;
                playerCharacter = null;
                characterParent = null;
            }

            if (isLastMovement)
            {
                PostMoveReaction();
            }

            IsMoving = false;
        }

        protected void MoveCharacterToNewTileLocation()
        {
            Character playerCharacter = FlipperManager.Instance.PlayerCharacter;
            // Uses the already updated TilePosition, so this must run after MoveTileToNewLocation.
            playerCharacter.SetPlayersLevelArrayPosition(TilePosition);
        }

        /// <summary>
        /// If the tile is destroyed mid-slide, this hands the player back to its saved parent, so
        /// the player is not removed along with the tile as a child.
        /// </summary>
        protected override void PreDestroyReaction()
        {
            base.PreDestroyReaction();

            if (playerCharacter != null || characterParent != null)
            {
                playerCharacter.transform.parent = characterParent;
            }
        }
    }
}
