/*
 * Restricts a sliding tile to one axis, between two stops set as distances from the cell it loads
 * in. TileLoaded computes the stopping cells and the check cells one step beyond them, passes the
 * stops to the art, and uses the art's FoxLocator as the riding parent. CanMove adds the axis and
 * range limits on top of the platform checks, so a slide ends on a stopping cell. MovementReaction
 * and PostMoveReaction switch the art between its moving and stopped states.
 */
using UnityEngine;

namespace Briteto
{
    public class RailTile : SlideTile
    {
        public int LeftOrDownDistance;
        public int RightOrUpDistance;
        public bool IsVertical;

        public Vector2 LeftOrDownStoppingPosition { get; set; }
        public Vector2 RightOrUpStoppingPosition { get; set; }

        protected Vector2 leftOrDownStopCheckTile;
        protected Vector2 rightOrUpStopCheckTile;

        protected RailTileArt railTileArt;

        public override void TileLoaded()
        {
            base.TileLoaded();

            SetRangePositions();

            railTileArt = TileArt as RailTileArt;

            if (railTileArt == null)
            {
                Debug.LogWarning("Rail Tile Art in position " + TilePosition.ToString() + " is missing it's art component!");
            }
            else
            {
                railTileArt.InitialiseRailTile(LeftOrDownStoppingPosition, RightOrUpStoppingPosition);

                if(railTileArt.FoxLocator != null)
                {
                    ParentLocator = railTileArt.FoxLocator;
                }
            }
        }

        /// <summary>
        /// Computed from TilePosition at load, so the range stays fixed to the starting cell.
        /// Example: a horizontal tile at (5,2) with distances 2 and 3 gets stops (3,2) and (7,2)
        /// and check cells (2,2) and (8,2).
        /// </summary>
        protected virtual void SetRangePositions()
        {
            if (IsVertical == true)
            {
                leftOrDownStopCheckTile = TilePosition - new Vector2(0, LeftOrDownDistance + 1);
                rightOrUpStopCheckTile = TilePosition + new Vector2(0, RightOrUpDistance + 1);

                LeftOrDownStoppingPosition = TilePosition - new Vector2(0, LeftOrDownDistance);
                RightOrUpStoppingPosition = TilePosition + new Vector2(0, RightOrUpDistance);
            }
            else
            {
                leftOrDownStopCheckTile = TilePosition - new Vector2(LeftOrDownDistance + 1, 0);
                rightOrUpStopCheckTile = TilePosition + new Vector2(RightOrUpDistance + 1, 0);

                LeftOrDownStoppingPosition = TilePosition - new Vector2(LeftOrDownDistance, 0);
                RightOrUpStoppingPosition = TilePosition + new Vector2(RightOrUpDistance, 0);
            }
        }

        /// <summary>
        /// Runs the inherited checks first, then the axis limit, then the range limit. With the
        /// example above, a tile at (7,2) moving right would reach (8,2), a check cell, so the move
        /// is refused.
        /// </summary>
        protected override bool CanMove(Vector2 moveDirection)
        {
            bool canMove = base.CanMove(moveDirection);

            if (canMove == false)
            {
                return false;
            }

            // A move with any component off the rail's axis is refused, diagonals included.
            if (IsVertical == false && moveDirection.y != 0)
            {
                return false;
            }

            if (IsVertical == true && moveDirection.x != 0)
            {
                return false;
            }

            Vector2 nextPos = TilePosition + moveDirection;

            if (nextPos == leftOrDownStopCheckTile || nextPos == rightOrUpStopCheckTile)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called by SlideTile.MoveTile before the slide starts. The turn-around art plays only
        /// when the player is riding and the character reports that it should turn.
        /// </summary>
        protected override void MovementReaction(Vector2 moveDirection)
        {
            if (playerIsOnTile && FlipperManager.Instance.PlayerCharacter.ShouldCharacterTurnAround(moveDirection))
            {
                railTileArt.CharacterTurningAround();
            }

            railTileArt.RailTileMoving(IsStandardDirection(moveDirection));
        }

        protected override void PostMoveReaction()
        {
            base.PostMoveReaction();

            railTileArt.RailTileStopped();
        }

        /// <summary>
        /// A positive x counts as standard; when x is zero, a positive y decides. For example,
        /// (0,-1) gives false and (1,0) gives true.
        /// </summary>
        protected bool IsStandardDirection(Vector2 moveDirection)
        {
            if(moveDirection.x != 0)
            {
                return moveDirection.x > 0;
            }

            return moveDirection.y > 0;
        }
    }
}
