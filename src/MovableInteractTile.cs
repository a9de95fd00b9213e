using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// This is a movement tile that can represent all kinds of moveable interact tiles - i.e. one of CheckpointTiles
    /// </summary>
    public class MovableInteractTile : MovementTile
    {
        /// <summary>
        /// A movable tile that the player passes through, which triggers PlayerInteraction instead
        /// of blocking.
        /// </summary>
        protected virtual void Start()
        {
            // Interactable tiles should always be non-traversable
            Traversable = false;

            // Tiles can only be triggers
            if (TileCollider != null)
            {
                // A trigger collider gives OnTriggerEnter events and no physical collision.
                TileCollider.isTrigger = true;
            }
        }

        /// <summary>
        /// How the player interacts with this tile. This isn't a reaction where the player is left to react,
        /// but a tile interaction in which the player is subject to that interaction (e.g. D.E.A.T.H trigger)
        /// </summary>
        /// <param name="character"></param>
        protected virtual void PlayerInteraction(Character character)
        {

        }

        /// <summary>
        /// Only colliders that carry a Character component take part.
        /// </summary>
        public virtual void OnTriggerEnter(Collider other)
        {
            // Collider set to "Player" is the player's collider
            Character character = other.GetComponent<Character>();

            // Can't interact with the tile when it's not "ready" to be interacted with
            if(character != null && character.IsReady)
            {
                PlayerInteraction(character);
            }
        }
    }
}
