/*
 * Shows or hides four edge decorations so that an edge appears on each side whose neighbouring
 * level tile is not of the given type. The neighbour lookup goes through the current level's tile
 * grid.
 */
using UnityEngine;

namespace Briteto
{
    public class EdgedTileArt : BaseTileArt
    {
        public GameObject UpEdgeArt;
        public GameObject DownEdgeArt;
        public GameObject LeftEdgeArt;
        public GameObject RightEdgeArt;

        public void CalculateEdgesToDisplay(BaseTile.TileType checkType, Vector2 tileArrayPosition)
        {
            // Neighbours are one array cell away. For a tile at (3,4) the up neighbour is (3,5),
            // and if that cell holds a tile of checkType the up edge is hidden.
            bool displayUpEdge = !this.IsTileOfType(checkType, tileArrayPosition + Vector2.up);
            bool displayDownEdge = !this.IsTileOfType(checkType, tileArrayPosition + Vector2.down);
            bool displayLeftEdge = !this.IsTileOfType(checkType, tileArrayPosition + Vector2.left);
            bool displayRightEdge = !this.IsTileOfType(checkType, tileArrayPosition + Vector2.right);

            if (UpEdgeArt != null)
            {
                UpEdgeArt.SetActive(displayUpEdge);
            }

            if (DownEdgeArt != null)
            {
                DownEdgeArt.SetActive(displayDownEdge);
            }

            if (LeftEdgeArt != null)
            {
                LeftEdgeArt.SetActive(displayLeftEdge);
            }

            if (RightEdgeArt != null)
            {
                RightEdgeArt.SetActive(displayRightEdge);
            }
        }

        protected bool IsTileOfType(BaseTile.TileType type, Vector2 checkTilePosition)
        {
            FlipperLevelManager level = FlipperManager.Instance.CurrentLevel;
            if (level == null)
            {
                // With no current level every neighbour counts as a different type, so all four
                // edges show; an empty cell has the same effect.
                return false;
            }
            BaseTile t = level.GetLevelTileAtPosition(checkTilePosition);
            if (t != null && t.Type == type)
            {
                return true;
            }

            return false;
        }
    }
}
