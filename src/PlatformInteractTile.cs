using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// A platform tile the player passes through, which triggers PlayerInteraction instead of
    /// blocking.
    /// </summary>
    public class PlatformInteractTile : PlatformTile
    {
        protected virtual void Start()
        {
            // Interactable tiles should always be non-traversable
            Traversable = false;

            // Tiles can only be triggers
            if (TileCollider != null)
            {
                // Trigger colliders give overlap events without pushing the player.
                TileCollider.isTrigger = true;
            }
        }

        /// <summary>
        /// How the player interacts with this tile. This isn't a reaction where the player is left to react,
        /// but a tile interaction in which the player is subject to that interaction (e.g. History parracut)
        /// </summary>
        /// <param name="character"></param>
        protected virtual void PlayerInteraction(Character character)
        {

        }

        public virtual void OnTriggerEnter(Collider other)
        {
            // Collider set to "Player" is the player's collider
            Character character = other.GetComponent<Character>();

            // Can't interact with the tile when it's not "ready" to be interacted with
            if (character != null && character.IsReady)
            {
                PlayerInteraction(character);
            }
        }
    }
}
