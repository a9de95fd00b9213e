/*
 * Forwards teleporter state to its art. TileLoaded sets the art up with TeleporterIndex, and the
 * public methods pass power, progress, reset and completion on to that same art object. Player
 * contact itself does nothing here.
 */
using UnityEngine;

namespace Briteto
{
    public class TeleporterEndTile : PlatformInteractTile
    {
        public int TeleporterIndex;

        protected TeleporterEndTileArt teleporterEndTileArt;

        public override void TileLoaded()
        {
            teleporterEndTileArt = TileArt as TeleporterEndTileArt;
            if (teleporterEndTileArt == null)
            {
                Debug.LogWarning("Teleporter End Art cannot be found on the art item at position " + TilePosition.ToString());
                // Without the art, setup stops before the index is passed on.
                return;
            }

            teleporterEndTileArt.InitialiseTeleporterEndTile(TeleporterIndex);
        }

        /// <summary>
        /// Left empty, so the player entering this trigger has no effect on the character. The
        /// inherited Start still makes the tile non-traversable and its collider a trigger.
        /// </summary>
        protected override void PlayerInteraction(Character character)
        {
        }

        public void UpdatePower(bool hasPower)
        {
            teleporterEndTileArt.UpdatePower(hasPower);
        }

        public void UpdateTeleportInProgress(float percentComplete)
        {
            teleporterEndTileArt.UpdateTeleportInProgress(percentComplete);
        }

        public void ResetTeleportInProgress(bool didTeleport)
        {
            teleporterEndTileArt.ResetTeleportInProgress(didTeleport);
        }

        public void TeleportCompleted()
        {
            teleporterEndTileArt.TeleportCompleted();
        }
    }
}
