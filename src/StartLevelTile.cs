/*
 * Player start marker. On Awake it becomes the level's start location, replacing any earlier one
 * with a warning. Once the level reports ready, it removes its own entry from the level tile
 * array; this code does not destroy the object.
 */
using UnityEngine;
using System.Collections;

namespace Briteto
{
    public class StartLevelTile : InteractTile
    {
        protected override void Awake()
        {
            base.Awake();

            FlipperManager flipperManager = FlipperManager.Instance;
            if (flipperManager != null && flipperManager.CurrentLevel != null)
            {
                if(flipperManager.CurrentLevel.StartLocation != null)
                {
                    Debug.LogWarning("Multiple Start Points Found! Deleting old save point!");
                }
                flipperManager.CurrentLevel.StartLocation = this;
            }
        }

        protected override void Start()
        {
            base.Start();

            // Wait until the level is initially ready to remove this tile from the tile array and discard the tile in question
            StartCoroutine(RemoveTileFromLevelArray());
        }

        private IEnumerator RemoveTileFromLevelArray()
        {
            // Each dependency is polled separately because the manager, and then its level, may
            // not exist yet when Start runs; RemoveTileFromArray runs only after IsReady.
            while (FlipperManager.Instance == null)
            {
                yield return null;
            }

            FlipperManager flipperManager = FlipperManager.Instance;

            while (flipperManager.CurrentLevel == null)
            {
                yield return null;
            }

            while (!flipperManager.CurrentLevel.IsReady)
            {
                yield return null;
            }

            flipperManager.CurrentLevel.RemoveTileFromArray(TilePosition);
        }
    }
}
