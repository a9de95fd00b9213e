/*
 * Restricts a movement tile to one axis by its Type. Horizontal refuses any direction with a y
 * part, Vertical refuses any with an x part, and other types only need an empty destination.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
    public class LineMovementTile : MovementTile
    {
        protected override bool CanMove(Vector2 moveDirection)
        {
            Vector2 newArrayLocation = TilePosition + moveDirection;

            if (!IsArrayLocationEmpty(newArrayLocation))
            {
                return false;
            }

            if(Type == BaseTile.TileType.Horizontal && moveDirection.y != 0)
            {
                return false;
            }

            if (Type == BaseTile.TileType.Vertical && moveDirection.x != 0)
            {
                return false;
            }

            return true;
        }
    }
}
