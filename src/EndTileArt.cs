/*
 * Sets the integer parameter "EnterIndex" on the first Animator found on this object or its
 * children.
 */
using UnityEngine;

namespace Briteto
{
    public class EndTileArt : BaseTileArt
    {
        public Transform locator;

        public void PlayCannon(int enterIndex)
        {
            Animator anim = base.GetComponentInChildren<Animator>();
            anim.SetInteger("EnterIndex", enterIndex);
        }
    }
}
