using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// Trigger tile that cannot be walked through and reacts when a ready Character enters it.
    /// </summary>
    public class InteractTile : BaseTile
    {
        protected virtual void Start()
        {
            Traversable = false;

            // Tell the collider its a trigger collider since it's an interactable asset
            if(TileCollider != null)
            {
                TileCollider.isTrigger = true;
            }
        }

        public override void TileLoaded()
        {

        }

        protected virtual void PlayerInteraction(Character character)
        {

        }

        // On trigger being entered, call the interaction if the character entering it can interact with it
        public virtual void OnTriggerEnter(Collider other)
        {
            Character character = other.GetComponent<Character>();
            // Characters that are not ready yet do not trigger interactions.
            if(character != null && character.IsReady)
            {
                PlayerInteraction(character);
            }
        }
    }
}
