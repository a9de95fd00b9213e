/*
 * Shows either OnObject or OffObject, starting from off in Awake. The virtual SetTileActive lets
 * subclasses, such as the animated variant, change what toggling does.
 */
using UnityEngine;

namespace Briteto
{
    public class ToggleTileArt : BaseTileArt
    {
        public GameObject OnObject;
        public GameObject OffObject;

        protected override void Awake()
        {
            SetTileActive(false);
        }

        public virtual void SetTileActive(bool enabled)
        {
            OnObject.SetActive(enabled);
            OffObject.SetActive(!enabled);
        }
    }
}
