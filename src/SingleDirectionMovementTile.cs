/*
 * Moves a tile only into an empty adjacent cell, and only along the direction its tile Type names.
 * Diagonal moves and tile types other than Up, Down, Left and Right are refused.
 */
using UnityEngine;

namespace Briteto
{
    public class SingleDirectionMovementTile : MovementTile
    {
        protected override bool CanMove(Vector2 moveDirection)
        {
            Vector2 checkDirection = TilePosition + moveDirection;

            // The empty-cell check comes before the direction checks, so a blocked cell refuses
            // the move whatever the direction.
            if (!IsArrayLocationEmpty(checkDirection))
            {
                return false;
            }

            if (Type == BaseTile.TileType.Up && moveDirection.x == 0 && moveDirection.y > 0)
            {
                return true;
            }

            if (Type == BaseTile.TileType.Down && moveDirection.x == 0 && moveDirection.y < 0)
            {
                return true;
            }

            if (Type == BaseTile.TileType.Left && moveDirection.x < 0 && moveDirection.y == 0)
            {
                return true;
            }

            if (Type == BaseTile.TileType.Right && moveDirection.x > 0 && moveDirection.y == 0)
            {
                return true;
            }

            return false;
        }
    }
}
