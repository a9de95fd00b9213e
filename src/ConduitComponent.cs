using UnityEngine;
using System.Collections;

namespace Briteto
{
    /// <summary>
    /// Spreads power between adjacent conduit tiles. Each tile records the direction it was fed
    /// from and its hop count to a source, and keeps the lowest count it has been offered.
    /// </summary>
    public class ConduitComponent : MonoBehaviour
    {
        /// <summary>
        /// Hop count of an unpowered tile. Any real path length compares as shorter than this.
        /// </summary>
        public const int INVALID_HOPS = 9999;
        /// <summary>
        /// Art delay per hop, so a tile 4 hops from the change updates 0.2 seconds after it.
        /// </summary>
        public const float CASCADE_DURATION = 0.05f;
        public const float FORCE_FIELD_DELAY = 0.375f;

        public bool IsPowerSource;
        public bool IsPowered;
        public GameObject ConduitLinkObject;
        public BaseTile AttachedTile { get; set; }

        protected FlipperLevelManager currentLevel;
        protected PowerDirection originDirection;
        protected int hopsToOrigin;

        public enum PowerDirection
        {
            Up = 0,
            Down = 1,
            Left = 2,
            Right = 3,
            Count = 4
        }

        /// <summary>
        /// Z rotation for each PowerDirection, indexed in the same order as Directions.
        /// </summary>
        public readonly int[] Angles = new int[] { 0, 180, 90, -90 };

        // Definitions of which directions each direction number corresponds to
        public readonly Vector2[] Directions = new Vector2[] { Vector2.up, Vector2.down, Vector2.left, Vector2.right };
        /// <summary>
        /// One flag per direction, so at most one deferred power check per side is pending at a
        /// time.
        /// </summary>
        private bool[] checkPowerOnNextFrame = new bool[(int)PowerDirection.Count];
        private Coroutine cascadeCoroutine;
        private Coroutine forceFieldToggleCoroutine;
        private int cascadeWaitAmount;

        protected void Awake()
        {
            // Replaces the prefab reference with this tile's own copy, so each conduit moves and
            // shows its own link object.
            ConduitLinkObject = Instantiate(ConduitLinkObject);
        }

        protected void Start()
        {
            currentLevel = FlipperManager.Instance.CurrentLevel;
            if (currentLevel == null)
            {
                // With no current level there is nothing to connect to, and the tile stays unset.
                return;
            }

            ConduitLinkObject.transform.parent = currentLevel.PropHolder.transform;
            UpdateConduitVisibility(false);
            ResetTileParameters();

            if (IsPowerSource)
            {
                // Only sources start propagation. Other tiles wait for a neighbour to reach them.
                StartCoroutine(CheckConduitOnLevelLoaded());
            }
        }

        private IEnumerator CheckConduitOnLevelLoaded()
        {
            // Wait until the level is ready to have the tile update the powered tiles around it
            while (!currentLevel.IsReady)
            {
                yield return null;
            }

            PostMoveUpdateCurrentTile();
        }

        #region Propagation

        /// <summary>
        /// Called before the tile moves. It sends an unpowered update to every neighbour so that
        /// anything fed through this tile loses power.
        /// </summary>
        public void PreMoveUpdateCurrentTile()
        {
            IsPowered = false;
            hopsToOrigin = INVALID_HOPS;
            cascadeWaitAmount = 0;
            PropagateChanges(false, INVALID_HOPS);
            ResetTileParameters();
        }

        /// <summary>
        /// Called after the tile moves. A source powers its neighbours again, and any other tile
        /// passes on its current state.
        /// </summary>
        public void PostMoveUpdateCurrentTile()
        {
            if (IsPowerSource)
            {
                IsPowered = true;
                hopsToOrigin = 0;
                cascadeWaitAmount = 0;

                BaseTile togglableTile = currentLevel.GetTogglableTileAtPosition(AttachedTile.TilePosition);

                // A source lying under a force field sends power with hop 0, which the force field
                // check in UpdateAdjacentTile does not enable.
                bool enableConnectedPower = (togglableTile as ForceFieldTile) != null ? false : IsPowered;
                PropagateChanges(enableConnectedPower, hopsToOrigin);
            }
            else
            {
                PropagateChanges(IsPowered, hopsToOrigin);
            }
        }

        // Update the tiles connected to this tile based on this tile (if it has power and hops value)
        // and if the adjacent tile is powered or if it doesn't have a valid hop to a power source
        public void UpdateAdjacentConnections(PowerDirection receivingDirection, bool connectionPowered,
            int connectedTilesHops, int hopsSinceChange)
        {
            // Sources always re-propagate whatever they receive.
            bool shouldPropagatePower = IsPowerSource;

            // If we're not a source and the tile powered isn't the same as the one being updated, update the hops and power based on the connected tile
            if (!IsPowerSource && connectionPowered != IsPowered && (originDirection == PowerDirection.Count ||
                receivingDirection == originDirection))
            {
                UpdatePower(receivingDirection, connectionPowered, connectedTilesHops, hopsSinceChange);
                shouldPropagatePower = true;
            }
            // Otherwise, if the connection hop count is less than our hop count and the connection tile is powered, update our hop count and power
            else if (connectedTilesHops < hopsToOrigin && connectionPowered)
            {
                // Only update the hops to origin count if we've already been powered and the tile is in the same direction as our origin direction
                if (receivingDirection == originDirection)
                {
                    UpdateHopCountFromSource(receivingDirection, connectedTilesHops, hopsSinceChange);
                }
                else
                {
                    UpdatePower(receivingDirection, connectionPowered, connectedTilesHops, hopsSinceChange);
                    shouldPropagatePower = true;
                }
            }

            // Otherwise, if the power conduit isn't passing power but the adjacent tile is receiving power, check to see if this tile is still powered since
            // the power path may have been blocked off
            if (!connectionPowered && IsPowered && receivingDirection != originDirection)
            {
                // The deferred refresh starts a new wave, so the art cascades from zero delay.
                cascadeWaitAmount = 0;
                CheckAndPropagatePowerOnNextFrame(receivingDirection);
            }
            // Otherwise, update all of the tiles around this one
            else if (shouldPropagatePower)
            {
                PropagateChanges(connectionPowered, connectedTilesHops);
            }
        }

        /// <summary>
        /// Returns the coroutine. The caller may ignore it, as UpdateAdjacentTile does.
        /// </summary>
        public Coroutine CheckAndPropagatePowerOnNextFrame(PowerDirection receivingDirection)
        {
            return StartCoroutine(CheckAndPropagatePowerOnNextFrameCoroutine(receivingDirection));
        }

        // Wait for at least one frame before updating the powered tiles around it, to make sure it was able to be powered by another source first
        private IEnumerator CheckAndPropagatePowerOnNextFrameCoroutine(PowerDirection receivingDirection)
        {
            int receivingDirectionInt = (int)receivingDirection;
            // A check is already pending for this side, so this request is dropped.
            if (checkPowerOnNextFrame[receivingDirectionInt])
            {
                yield break;
            }

            checkPowerOnNextFrame[receivingDirectionInt] = true;
            // The one-frame wait lets other sources re-power this tile first, so a stale state is
            // not pushed outward.
            yield return null;

            if (IsPowered)
            {
                UpdateAdjacentTile(receivingDirection, IsPowered, hopsToOrigin, cascadeWaitAmount);
            }

            checkPowerOnNextFrame[receivingDirectionInt] = false;
        }

        // Update all the tiles adjacent to this one to whatever the power value of this powered tile sees
        private void PropagateChanges(bool connectionPowered, int connectedTilesHops)
        {
            // UpdateAdjacentTile skips the origin direction, so power never flows back toward its
            // source.
            for (int i = 0; i < (int)PowerDirection.Count; ++i)
            {
                UpdateAdjacentTile(i, connectionPowered, connectedTilesHops, cascadeWaitAmount);
            }
        }

        private void UpdateAdjacentTile(PowerDirection direction, bool connectionPowered, int connectedTilesHops, int hopsSinceChange)
        {
            UpdateAdjacentTile((int)direction, connectionPowered, connectedTilesHops, hopsSinceChange);
        }

        private void UpdateAdjacentTile(int direction, bool connectionPowered, int connectedTilesHops, int hopsSinceChange)
        {
            if (direction == (int)originDirection)
            {
                return;
            }

            Vector2 checkPosition = AttachedTile.TilePosition + Directions[direction];
            // A togglable tile, such as a disabled force field, takes precedence over the level
            // tile at the same cell.
            BaseTile adjacentTile = currentLevel.GetTogglableTileAtPosition(checkPosition);
            if (adjacentTile == null)
            {
                adjacentTile = currentLevel.GetLevelTileAtPosition(checkPosition);
            }

            // If the tile we're checking is a force field then force enable it if it's connected to a powered tile
            ForceFieldTile connectedForceFieldTile = adjacentTile as ForceFieldTile;
            if (connectedForceFieldTile != null && connectionPowered)
            {
                // Only powered paths of at least one hop switch force fields on. A source's own
                // hop-0 signal is dropped here.
                if (connectedTilesHops > 0)
                {
                    connectedForceFieldTile.EnableTile();
                }
                else
                {
                    adjacentTile = null;
                }
            }

            // Try to update the connected power tile around this one
            if (adjacentTile != null && adjacentTile.PowerModule != null)
            {
                if (!adjacentTile.PowerModule.IsPowerSource)
                {
                    // The neighbour receives the flipped direction, since that is the side it is
                    // fed from, with both counts raised by one hop.
                    adjacentTile.PowerModule.UpdateAdjacentConnections(FlipDirection((PowerDirection)direction), connectionPowered, connectedTilesHops + 1, hopsSinceChange + 1);
                }
                else
                {
                    // Since the tile moved away could be also connected to another tile in another direction, check if it can update power from the other direction
                    adjacentTile.PowerModule.CheckAndPropagatePowerOnNextFrame(FlipDirection((PowerDirection)direction));
                }
            }
        }

        // Update the hop count from the power source to route the power on this tile
        public void UpdateHopCountFromSource(PowerDirection receivingDirection, int newHops, int hopsSinceChange)
        {
            // Only shorter paths through the current origin are accepted. This also ends the
            // recursion.
            if (receivingDirection != originDirection || newHops >= hopsToOrigin)
            {
                return;
            }

            hopsToOrigin = newHops;
            cascadeWaitAmount = hopsSinceChange;

            for (int i = 0; i < (int)PowerDirection.Count; ++i)
            {
                UpdateHopsForAdjacentTile(i);
            }
        }

        private void UpdateHopsForAdjacentTile(int direction)
        {
            if (direction == (int)originDirection)
            {
                return;
            }

            Vector2 positionToCheck = AttachedTile.TilePosition;
            BaseTile checkTile = currentLevel.GetLevelTileAtPosition(positionToCheck + Directions[direction]);
            // Sources are skipped because their hop count stays at 0.
            if (checkTile != null && checkTile.PowerModule != null && !checkTile.PowerModule.IsPowerSource)
            {
                checkTile.PowerModule.UpdateHopCountFromSource(FlipDirection((PowerDirection)direction), hopsToOrigin + 1, cascadeWaitAmount + 1);
            }
        }

        // Update the power state of this tile from a neighboring one
        private void UpdatePower(PowerDirection receivingDirection, bool connectionPowered, int connectedTilesHops, int hopsSinceChange)
        {
            // Losing power resets the tile whatever its hop count, because the origin sent it.
            if (connectionPowered)
            {
                // Only update this tile if we connect to a new cleaner hop path, or if the tile in question is the origin direction to it
                // to make sure this tile the least amount of hops to the source
                if (connectedTilesHops < hopsToOrigin)
                {
                    originDirection = receivingDirection;
                    IsPowered = connectionPowered;
                    hopsToOrigin = connectedTilesHops;
                    cascadeWaitAmount = hopsSinceChange;

                    PerformTileSpecificActions(connectionPowered);
                    // Any running art cascade is restarted, so the newest state wins.
                    if (cascadeCoroutine != null)
                    {
                        StopCoroutine(cascadeCoroutine);
                        cascadeCoroutine = null;
                    }

                    cascadeCoroutine = StartCoroutine(CascadeArtCoroutine(true));
                }
            }
            else
            {
                ResetTileParameters();
                cascadeWaitAmount = hopsSinceChange;
            }
        }

        // Reset the tile back to a default state which is not powered
        private void ResetTileParameters()
        {
            if (cascadeCoroutine != null)
            {
                StopCoroutine(cascadeCoroutine);
                cascadeCoroutine = null;
            }

            // The power-off art runs before the fields below are reset and uses the
            // cascadeWaitAmount set at this point.
            cascadeCoroutine = StartCoroutine(CascadeArtCoroutine(false));

            if (IsPowerSource)
            {
                IsPowered = true;
                hopsToOrigin = 0;
            }
            else
            {
                IsPowered = false;
                hopsToOrigin = INVALID_HOPS;
            }

            PerformTileSpecificActions(false);
            // Count stands for no origin. Direction checks then accept any side, and the link art
            // is not placed.
            originDirection = PowerDirection.Count;
        }

        #endregion

        #region Visuals

        // Position the conduit link object to the correct rotation
        private void PositionConduitLinkObject()
        {
            // With no origin there is no direction to point the link at, so it keeps its last
            // placement.
            if (originDirection == PowerDirection.Count)
            {
                return;
            }

            Vector3 position = AttachedTile.transform.position;
            // Fixed depth for the link object relative to the tile art.
            position.z = 0.04f;
            ConduitLinkObject.transform.position = position;

            ConduitLinkObject.transform.eulerAngles = new Vector3(0, 0, Angles[(int)originDirection]);
        }

        // Delay the updating of this tile's art by a small amount each hop from its origin in a wave to feel its propagation
        public IEnumerator CascadeArtCoroutine(bool enable)
        {
            yield return null; // Wait one frame for all processes to kick off appropriately in the update cycle

            // A delayed tile first shows the opposite state and then switches after its per-hop
            // delay, so the change reads as a travelling wave.
            if (cascadeWaitAmount > 0)
            {
                PerformArtSpecificActions(!enable);

                float waitDuration = CASCADE_DURATION * cascadeWaitAmount;

                // A wave count of INVALID_HOPS or more skips the wait, so the art switches right
                // away.
                if (cascadeWaitAmount < INVALID_HOPS)
                {
                    yield return new WaitForSeconds(waitDuration);
                }
            }

            PerformArtSpecificActions(enable);
            cascadeCoroutine = null;
        }

        protected void ClearForceFieldToggleCoroutine()
        {
            if (forceFieldToggleCoroutine != null)
            {
                StopCoroutine(forceFieldToggleCoroutine);
                forceFieldToggleCoroutine = null;
            }
        }

        // Wait a small amount before toggling the force field tile so it looks like the bubble is expanding / contracting
        private IEnumerator ToggleForceFieldTile(ForceFieldTile forceFieldTile, bool enable)
        {
            yield return new WaitForSeconds(FORCE_FIELD_DELAY);

            if (enable)
            {
                forceFieldTile.EnableTile();
            }
            else
            {
                forceFieldTile.DisableTile();
            }

            forceFieldToggleCoroutine = null;
        }

        // Perform any tile-specific actions based on the power state of this power tile
        protected void PerformTileSpecificActions(bool enable)
        {
            ForceFieldTile forceFieldTile = AttachedTile as ForceFieldTile;
            if (forceFieldTile != null)
            {
                // Only the latest power state is applied to the force field. A toggle still
                // waiting is cancelled.
                ClearForceFieldToggleCoroutine();
                forceFieldToggleCoroutine = StartCoroutine(ToggleForceFieldTile(forceFieldTile, enable));
            }

            TeleporterStartTile teleporterStartTile = AttachedTile as TeleporterStartTile;
            if (teleporterStartTile != null)
            {
                // Uses IsPowered and not the parameter. Callers set IsPowered before calling.
                teleporterStartTile.UpdateTeleporterPower(IsPowered);
            }
        }

        // Perform any art-specific actions based on the power state of this power tile and whether it is a cascade call (one of the physically connected directions has changed power state)
        protected void PerformArtSpecificActions(bool enable)
        {
            UpdateConduitVisibility(enable);

            BaseTileArt connectedArt = AttachedTile.TileArt;
            ToggleTileArt toggleArt = connectedArt as ToggleTileArt;
            ForceFieldTile forceFieldTile = AttachedTile as ForceFieldTile;
            if (forceFieldTile != null)
            {
                forceFieldTile.UpdateArt(enable);
            }
            else if (toggleArt != null)
            {
                toggleArt.SetTileActive(enable);
            }
        }

        // Update the conduit visual object's positioning and visibility state
        private void UpdateConduitVisibility(bool enable)
        {
            PositionConduitLinkObject();
            ConduitLinkObject.SetActive(enable);
        }

        // Update the conduit visual object's visibility state gradually with a coroutine
        private IEnumerator UpdateConduitVisibilityCoroutine(bool enable)
        {
            ConduitLinkObject.SetActive(true);

            yield return FlipperEffectManager.ScaleTo(this, ConduitLinkObject, enable ? Vector3.one : Vector3.zero, CASCADE_DURATION * (enable ? 3.0f : 0.1f));

            ConduitLinkObject.SetActive(enable);
        }

        #endregion

        #region Utility

        /// <summary>
        /// Returns the opposite side. Count or any other value maps to Count.
        /// </summary>
        public PowerDirection FlipDirection(PowerDirection originDirection)
        {
            switch (originDirection)
            {
                case PowerDirection.Up:
                    {
                        return PowerDirection.Down;
                    }
                case PowerDirection.Down:
                    {
                        return PowerDirection.Up;
                    }
                case PowerDirection.Left:
                    {
                        return PowerDirection.Right;
                    }
                case PowerDirection.Right:
                    {
                        return PowerDirection.Left;
                    }
                default:
                    {
                        return PowerDirection.Count;
                    }
            }
        }

        #endregion
    }
}
