/*
 * Sends the idle player from this powered teleporter entrance to the TeleporterEndTile that shares
 * its index. TileLoaded finds the paired end tile, takes the level's shared progress icon, syncs
 * power from the required ConduitComponent, and starts UpdateTimer. The player presses and holds
 * from the cell above. After a buffer the timer fills progress on both ends' art, moving the
 * pointer away cancels, and at 1.75 seconds onTileActivation fires and the teleport runs. Power
 * changes are mirrored to both ends, and resets are deferred to the end of the frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Briteto
{
    [RequireComponent(typeof(ConduitComponent))]
    public class TeleporterStartTile : BaseTile
    {
        /// <summary>
        /// Must match the TeleporterIndex of the paired end tile.
        /// </summary>
        public int TeleporterIndex;

        protected const float BUFFER_WAIT_TIME = 0.25f;
        protected const float TELEPORT_ACTIVATION_TIME = 1.5f;

        protected TeleporterEndTile endTile;
        protected FlipperLevelManager currentLevel;
        protected ConduitComponent conduitComponent;
        /// <summary>
        /// Set by a valid press and cleared by every reset; while it is set, UpdateTimer advances
        /// the hold.
        /// </summary>
        protected bool dragging;
        protected bool teleportationInProgress;
        protected Vector3 StartDownPosition;
        protected float timer;
        protected TeleporterStartTileArt teleporterStartTileArt;
        protected ProgressCircle teleportLoadingIcon;
        /// <summary>
        /// True from the start of the teleport effect until just before TeleportCompleted, which
        /// blocks overlapping teleports and delays the end tile's reset.
        /// </summary>
        protected bool isTeleporting;

        public bool TeleporterActive { get { return teleportationInProgress; } }
        /// <summary>
        /// Starts false and changes only through UpdateTeleporterPower.
        /// </summary>
        public bool IsPowered { get; private set; }

        public override void TileLoaded()
        {
            isTeleporting = false;
            dragging = false;
            currentLevel = FlipperManager.Instance.CurrentLevel;

            if(currentLevel.BombLoadingIcon == null)
            {
                GameObject icon = Resources.Load<GameObject>("Screens/BombProgressUI");
                currentLevel.BombLoadingIcon = Instantiate<GameObject>(icon).GetComponent<ProgressCircle>();
            }

            teleportLoadingIcon = currentLevel.BombLoadingIcon;

            teleporterStartTileArt = TileArt as TeleporterStartTileArt;

            if (teleporterStartTileArt == null)
            {
                Debug.LogWarning("Teleporter Start Art cannot be found on the art item at position " + TilePosition.ToString());
            }
            else
            {
                teleporterStartTileArt.InitialiseTeleporterStart(TeleporterIndex);
                // The art starts unpowered. The conduit's real state is applied below, and
                // UpdateTeleporterPower skips the update when that state is also false.
                teleporterStartTileArt.UpdatePower(false);
            }

            if(!FindTeleporterEndTile(TeleporterIndex))
            {
                Debug.LogError("Teleporter end tile (Index " + TeleporterIndex + ") not found! Please fix this!");
            }

            conduitComponent = GetComponent<ConduitComponent>();
            UpdateTeleporterPower(conduitComponent.IsPowered);

            StartCoroutine(UpdateTimer());
        }

        /// <summary>
        /// Scans the level's tiles from last to first, so when several end tiles share an index,
        /// the one latest in the array is chosen.
        /// </summary>
        protected bool FindTeleporterEndTile(int teleporterIndex)
        {
            BaseTile[] tiles = currentLevel.Tiles;

            for (int i = tiles.Length - 1; i >= 0; i--)
            {
                TeleporterEndTile end = tiles[i] as TeleporterEndTile;

                if(end != null && end.TeleporterIndex == TeleporterIndex)
                {
                    endTile = end;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing when the state is unchanged. Otherwise it updates the flag and the art of
        /// both the start and the end tile.
        /// </summary>
        public void UpdateTeleporterPower(bool enable)
        {
            if(IsPowered == enable)
            {
                return;
            }

            IsPowered = enable;
            teleporterStartTileArt.UpdatePower(IsPowered);
            endTile.UpdatePower(IsPowered);
        }

        protected void TeleportCharacter()
        {
            StartCoroutine(TeleportCharacterCoroutine());
        }

        /// <summary>
        /// The steps run in this order: set the TELEPORT state, count one flip, lock the end tile
        /// for the effect, then unlock it, complete the teleport, set the player idle, place the
        /// player at the end tile, and reset with didTeleport true.
        /// </summary>
        protected IEnumerator TeleportCharacterCoroutine()
        {
            if (isTeleporting == true)
            {
                //stops attempting to teleport multiple times if being told to by the update
                yield break;
            }

            isTeleporting = true;
            FlipperManager flipperManager = FlipperManager.Instance;
            Character playerCharacter = flipperManager.PlayerCharacter;
            playerCharacter.StateChange(Character.CharacterState.TELEPORT);
            flipperManager.CurrentLevel.CurrentFlips++;

            FlipperAudioManager.Instance.PlaySound("OBJ_teleport", 1);
            endTile.IsTileLocked = true;
            yield return teleporterStartTileArt.TeleportToEndPointEffect(endTile, playerCharacter, this);
            endTile.IsTileLocked = false;
            isTeleporting = false;
            endTile.TeleportCompleted();
            FlipperAudioManager.Instance.PlaySound("OBJ_teleport", 2);
            playerCharacter.StateChange(Character.CharacterState.IDLE);
            playerCharacter.TeleportFoxToLocation(endTile);
            ResetTeleporterParameters(true);
        }

        protected virtual void OnMouseDown()
        {
            // A press arms the hold only when the tile is powered and the player stands idle
            // directly above it.
            if (!IsPowered || !currentLevel.IsPlayerAtArrayPosition(TilePosition + Vector2.up) || FlipperManager.Instance.PlayerCharacter.State != Character.CharacterState.IDLE)
            {
                return;
            }
            
            dragging = true;
            StartDownPosition = HelperFunctions.GetMouseWorldPositionAtZ(Camera.main, 0f);
        }

        protected virtual void OnMouseUp()
        {
            if (!IsPowered)
            {
                // The release still ends the hold, so returning power does not go on with it.
                dragging = false;
                timer = 0;
                return;
            }

            ResetTeleporterParameters(false);
        }

        protected virtual void ResetTeleporterParameters(bool didTeleport)
        {
            StartCoroutine(ResetTeleporterParametersCoroutine(didTeleport));
        }

        /// <summary>
        /// The end tile's art is not reset while the effect is still running. The teleport
        /// coroutine calls this reset again once isTeleporting has cleared.
        /// </summary>
        protected virtual IEnumerator ResetTeleporterParametersCoroutine(bool didTeleport)
        {
            //this must be here to stop the fox from moving...
            yield return new WaitForEndOfFrame();
            dragging = false;
            teleportationInProgress = false;
            timer = 0;
            StartDownPosition = Vector3.zero;
            teleportLoadingIcon.SetProgress(0);
            teleporterStartTileArt.ResetTeleportInProgress(didTeleport);

            if (!isTeleporting)
            {
                endTile.ResetTeleportInProgress(didTeleport);
            }
        }

        protected IEnumerator UpdateTimer()
        {
            float teleporterActivateTime = BUFFER_WAIT_TIME + TELEPORT_ACTIVATION_TIME;

            while (true)
            {
                // While unpowered, the timer does not advance and the hold has no effect.
                if (!IsPowered)
                {
                    yield return null;
                    continue;
                }
                
                if (dragging)
                {
                    Vector3 currentDragLocation = HelperFunctions.GetMouseWorldPositionAtZ(Camera.main, 0f);
                    
                    // Moving the pointer more than 1.25 world units from the press point cancels
                    // the hold.
                    if (Vector3.Distance(StartDownPosition, currentDragLocation) > 1.25f)
                    {
                        ResetTeleporterParameters(false);
                    }

                    timer += Time.deltaTime;

                    if (timer >= BUFFER_WAIT_TIME)
                    {
                        // For example, a timer of 1.0 gives (1.0 - 0.25) / 1.5 = 0.5, and Lerp
                        // keeps the value at 1 once the time is up.
                        float percentComplete = Mathf.Lerp(0, 1, (timer - BUFFER_WAIT_TIME) / TELEPORT_ACTIVATION_TIME);
                        teleportLoadingIcon.SetProgress(percentComplete);
                        Vector2 viewportPoint = Camera.main.WorldToViewportPoint(Vector3.Lerp(StartDownPosition, currentDragLocation, 0.05f));
                        teleportLoadingIcon.SetPosition(viewportPoint);
                        teleporterStartTileArt.UpdateTeleportInProgress(percentComplete);
                        endTile.UpdateTeleportInProgress(percentComplete);
                    }

                    // Fires after 1.75 seconds of holding. If the reset has not yet run on a later
                    // frame, the isTeleporting check stops a second teleport.
                    if (timer >= teleporterActivateTime)
                    {
                        if(onTileActivation != null)
                        {
                            onTileActivation();
                        }

                        TeleportCharacter();
                        ResetTeleporterParameters(true);
                    }
                }

                yield return null;
            }
        }
    }
}
