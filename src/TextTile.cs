/*
 * Message sign. On load it finds its text art and shows Message on it, and UpdateText replaces the
 * message at any time. Like the start tile, it drops its own entry from the level tile array once
 * the level is ready.
 */
using UnityEngine;
using System.Collections;

namespace Briteto
{
    public class TextTile : InteractTile
    {
        /// <summary>
        /// Edited in the inspector as a multi-line text area.
        /// </summary>
        [TextArea(3, 1)]
        public string Message;

        protected TextTileArt textTileArt;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();

            // Wait until the level is initially ready to remove this tile from the tile array and discard the tile in question
            StartCoroutine(RemoveTileFromLevelArray());
        }

        public override void TileLoaded()
        {
            base.TileLoaded();

            textTileArt = TileArt as TextTileArt;
            if (textTileArt == null)
            {
                Debug.LogWarning("Text Tile Art cannot be found on the art item at position " + TilePosition.ToString());
            }
            else
            {
                UpdateText(Message);
            }
        }

        public void UpdateText(string message)
        {
            // Stored even when no art was found, so Message always holds the last text set.
            Message = message;

            // Update the art with the message
            if (textTileArt != null)
            {
                textTileArt.UpdateText(Message);
            }
        }

        private IEnumerator RemoveTileFromLevelArray()
        {
            while (FlipperManager.Instance == null)
            {
                yield return null;
            }

            FlipperManager flipperManager = FlipperManager.Instance;

            while (flipperManager.CurrentLevel == null)
            {
                yield return null;
            }

            // The entry is removed only after IsReady, so it stays in the array throughout level
            // setup.
            while (!flipperManager.CurrentLevel.IsReady)
            {
                yield return null;
            }

            flipperManager.CurrentLevel.RemoveTileFromArray(TilePosition);
        }
    }
}
