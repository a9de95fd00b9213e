/*
 * A toggle art variant in which an animator's "enabled" bool replaces switching OnObject;
 * OffObject is still switched directly, including from the base Awake.
 */
using UnityEngine;

namespace Briteto
{
    public class ToggleTileAnimationArt : ToggleTileArt
    {
        public Animator animator;

        public override void SetTileActive(bool enabled)
        {
            OffObject.SetActive(!enabled);
            animator.SetBool("enabled", enabled);
        }
    }
}
