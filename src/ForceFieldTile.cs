using UnityEngine;
using System.Collections;

namespace Briteto
{
    /// <summary>
    /// Force field toggled by power. While it is on it sits in the level tile array as a solid
    /// tile, and while it is off it is kept in the togglable array.
    /// </summary>
    [RequireComponent (typeof(ConduitComponent))]
    public class ForceFieldTile : BaseTile
    {
        public bool ForceFieldEnabled { get; set; }
        protected FlipperLevelManager currentLevel;

        protected Coroutine enableTileCoroutine;
        protected bool artNotSuccessful = false;
        protected bool hasPlayerInStasis;

        public override void TileLoaded()
        {
            currentLevel = FlipperManager.Instance.CurrentLevel;
            // Every force field starts off, and only power turns it on.
            DisableTile();
        }

        // Turn on the force field and insert a copy of this tile into the level tile array once all characters are out of the way
        public virtual void EnableTile()
        {
            // If we're returning to the position this tile was in prior, then don't enable it
            if (IsTileInCurrentPositionMe())
            {
                return;
            }

            ResetEnableTileCoroutine();
            enableTileCoroutine = StartCoroutine(EnableTileCoroutine());
        }

        // Attempt to enable the tile every 0.25 - 0.35 seconds until the tile array is empty at this tile's position
        protected IEnumerator EnableTileCoroutine()
        {
            while(true)
            {
                BaseTile checkOverlapLocation = currentLevel.GetLevelTileAtPosition(TilePosition);
                // The field goes in only once its cell is empty, so it never overwrites another
                // tile.
                if (checkOverlapLocation == null)
                {
                    // The player can still stand on an empty cell, so stasis is checked before the
                    // collider turns on.
                    CheckPlayerToEnterStasis();
                    ForceFieldEnabled = true;
                    TileCollider.enabled = true;
                    currentLevel.AddTileToPosition(TilePosition, this);
                    currentLevel.AddToggleTileToTogglableArray(TilePosition, null);

                    // Applies a power-on art change that was deferred because the field was not
                    // yet enabled.
                    if (artNotSuccessful)
                    {
                        UpdateArt(true);
                    }

                    yield break;
                }

                yield return new WaitForSeconds(Random.Range(0.25f, 0.35f));
            }
        }

        // If the player is in the place where this tile will be turned on, then enter stasis
        protected virtual void CheckPlayerToEnterStasis()
        {
            if(currentLevel.IsPlayerAtArrayPosition(TilePosition))
            {
                hasPlayerInStasis = true;
                Character playerCharacter = FlipperManager.Instance.PlayerCharacter;
                playerCharacter.EnterStasis(this);
            }
            else
            {
                hasPlayerInStasis = false;
            }
        }

        // Toggle off the force field, prevent it from entering into the tile array, and exit player from stasis
        public virtual void DisableTile()
        {
            // TileLoaded has not run yet, so there is no level to update.
            if (currentLevel == null)
            {
                return;
            }

            ForceFieldEnabled = false;
            TileCollider.enabled = false;
            // The field is registered as togglable so conduits find it while it is off.
            currentLevel.AddToggleTileToTogglableArray(TilePosition, this);

            ResetEnableTileCoroutine();

            if (hasPlayerInStasis)
            {
                hasPlayerInStasis = false;
                Character playerCharacter = FlipperManager.Instance.PlayerCharacter;
                playerCharacter.ExitStasis();
            }

            // If we're the tile at the position being toggled off, remove it from the tile array
            if (!IsTileInCurrentPositionMe())
            {
                return;
            }

            currentLevel.RemoveTileFromArray(TilePosition);
        }

        // Update the art based with the parent class (toggle tile art) and if force field enabled is enabled
        public virtual void UpdateArt(bool enabled)
        {
            ToggleTileArt toggleArt = TileArt as ToggleTileArt;
            if (enabled)
            {
                // Power-on art waits until the field is enabled. EnableTileCoroutine then
                // reapplies it.
                if (ForceFieldEnabled)
                {
                    artNotSuccessful = false;
                    toggleArt.SetTileActive(enabled);
                }
                else
                {
                    artNotSuccessful = true;
                }
            }
            else
            {
                toggleArt.SetTileActive(enabled);
            }
        }

        protected void ResetEnableTileCoroutine()
        {
            if (enableTileCoroutine != null)
            {
                StopCoroutine(enableTileCoroutine);
                enableTileCoroutine = null;
            }
        }

        // Check if the tile at this tile's position is this tile in the level array
        protected bool IsTileInCurrentPositionMe()
        {
            if (currentLevel == null)
            {
                return false;
            }

            BaseTile checkOverlapLocation = currentLevel.GetLevelTileAtPosition(TilePosition);
            return checkOverlapLocation != null && checkOverlapLocation == this;
        }
    }
}
