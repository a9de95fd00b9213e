/*
 * Limits a movement tile to a set number of flips. CanMove refuses once FlipsRemaining reaches
 * zero, and TileReaction takes one off as each flip starts. UpdateFlipAmount reorients the art at
 * that point, and PostMoveReaction animates the art with the new count when the flip ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
    public class CounterTile : MovementTile
    {
        public int FlipsRemaining;

        protected CounterTileArt counterTileArt;

        public override void TileLoaded()
        {
            counterTileArt = TileArt as CounterTileArt;
            if (counterTileArt == null)
            {
                Debug.LogWarning("Counter Tile Art cannot be found on the art item at position " + TilePosition.ToString());
                return;
            }

            counterTileArt.InitialiseDigits(FlipsRemaining);
        }

        protected override bool CanMove(Vector2 moveDirection)
        {
            Vector2 newArrayLocation = TilePosition + moveDirection;

            if (!IsArrayLocationEmpty(newArrayLocation))
            {
                return false;
            }

            // Zero or a negative count refuses the move, so a tile set up with 1 flips once and
            // then stays put.
            if (FlipsRemaining <= 0)
            {
                return false;
            }

            return true;
        }

        protected override void TileReaction()
        {
            base.TileReaction();

            // MoveTile sets hasMovedVertically before calling this, so UpdateFlipAmount reorients
            // the art for the axis of this flip.
            UpdateFlipAmount(FlipsRemaining - 1);
        }

        public void UpdateFlipAmount(int flipsRemaining)
        {
            FlipsRemaining = flipsRemaining;

            if(counterTileArt != null)
            {
                StartCoroutine(counterTileArt.UpdateOrientation(hasMovedVertically));
            }
        }

        protected override void PostMoveReaction()
        {
            base.PostMoveReaction();

            counterTileArt.Animate(FlipsRemaining);
        }
    }
}
