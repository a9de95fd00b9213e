using UnityEngine;

namespace Briteto
{
    public class DeathTile : InteractTile
    {
        /// <summary>
        /// Count leaves the death animation choice to the Character.
        /// </summary>
        public Character.DeathAnim PreferredDeathAnimation = Character.DeathAnim.Count;

        protected override void PlayerInteraction(Character character)
        {
            character.PreferredDeathAnimation = PreferredDeathAnimation;
            character.StateChange(Character.CharacterState.DEAD);
        }

        // Calculate the array of edges to display in the art, mask off invalid bits
        public override void TileLoaded()
        {
            EdgedTileArt edgedTileArt = TileArt as EdgedTileArt;
            if (edgedTileArt != null)
            {
                edgedTileArt.CalculateEdgesToDisplay(Type, TilePosition);
            }
        }
    }
}
