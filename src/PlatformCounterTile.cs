/*
 * Gives a platform tile a limit on moves. CanMove refuses at zero before using the base class's
 * checks, and TileReaction takes one off as each move begins. PostMoveReaction then passes the new
 * count to the art.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
    public class PlatformCounterTile : PlatformTile
    {
        public int MovesRemaining;

        protected PlatformCounterTileArt platformCounterTileArt;

        public override void TileLoaded()
        {
            base.TileLoaded();

            platformCounterTileArt = TileArt as PlatformCounterTileArt;
            if (platformCounterTileArt == null)
            {
                Debug.LogWarning("Counter Tile Art cannot be found on the art item at position " + TilePosition.ToString());
                return;
            }

            platformCounterTileArt.InitialiseDigits(MovesRemaining);
        }

        protected override bool CanMove(Vector2 moveDirection)
        {
            // The count is checked first, so a spent tile refuses even where the base checks would
            // allow the move.
            if (MovesRemaining <= 0)
            {
                return false;
            }
            return base.CanMove(moveDirection);
        }

        protected override void TileReaction()
        {
            base.TileReaction();

            UpdateMoveRemainingAmount(MovesRemaining - 1);
        }

        public void UpdateMoveRemainingAmount(int movesRemaining)
        {
            // Only the number changes here; the art is updated with it later, in PostMoveReaction.
            MovesRemaining = movesRemaining;
        }

        protected override void PostMoveReaction()
        {
            base.PostMoveReaction();

            platformCounterTileArt.Animate(MovesRemaining);
        }
    }
}
