using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// Represents a moveable tile that kills the player when they intersect with it
    /// </summary>
    public class MovableDeathTile : MovableInteractTile
    {
        /// <summary>
        /// Count is the enum's end marker, passed to the character unchanged as its preferred death
        /// animation.
        /// </summary>
        public Character.DeathAnim PreferredDeathAnimation = Character.DeathAnim.Count;

        protected override void PlayerInteraction(Character character)
        {
            character.PreferredDeathAnimation = PreferredDeathAnimation;
            // Killing happens on trigger entry, and only for a character that is ready.
            character.StateChange(Character.CharacterState.DEAD);
        }
    }
}
