/*
 * Base for pickups the player touches. Once art is found on load, a touch with valid art marks the
 * tile collected, disables its collider and plays the art's collected animation, and subclasses
 * add their own rewards on top. MoveToUI flies the tile toward a UI object and then removes it
 * from the level array.
 */
using UnityEngine;
using System.Collections;

namespace Briteto
{
    public class CollectableTile : InteractTile
    {
        public bool IsCollected = false;
        [SerializeField]
        protected string collectSoundName = string.Empty;

        protected CollectableTileArt collectableTileArt;
        /// <summary>
        /// Guards MoveToUI so only the first call runs; Start clears it.
        /// </summary>
        private bool coroutineStarted = false;

        protected override void Start()
        {
            base.Start();

            IsCollected = false;
            coroutineStarted = false;
        }

        public override void TileLoaded()
        {
            collectableTileArt = TileArt as CollectableTileArt;
            if (collectableTileArt == null)
            {
                Debug.LogWarning("Collectable Tile Art cannot be found on the art item at position " + TilePosition.ToString());
            }
        }

        protected override void PlayerInteraction(Character character)
        {
            // Return if we're already collected or we don't have valid art
            if (IsCollected || collectableTileArt == null)
            {
                return;
            }

            IsCollected = true;
            TileCollider.enabled = false; // Turn off the collider

            // Play the collected animation
            collectableTileArt.PlayCollectedAnimation();
        }

        protected IEnumerator MoveToUI(GameObject UIObj)
        {
            if (coroutineStarted)
            {
                yield break;
            }

            coroutineStarted = true;

            Vector3 uiPoint = HelperFunctions.GetUIPositionInWorld(UIObj, Camera.main);

            uiPoint.z = 0.0f;

            // The reference distance is 40% of the starting distance. Starting 5 units away gives
            // 2, so speed begins at 10 × 2.5 = 25 units per second and eases off as the tile
            // closes in.
            float initialDistance = Vector3.Distance(transform.position, uiPoint) / 2.5f;
            Vector3 initialScale = TileObject.transform.localScale;

            bool collected = false;

            while(!collected)
            {
                uiPoint = HelperFunctions.GetUIPositionInWorld(UIObj, Camera.main);
                uiPoint.z = 0.0f;
                float distance = Vector3.Distance(transform.position, uiPoint);

                Vector3 move = uiPoint - transform.position;
                move.Normalize();

                transform.position += move * Time.deltaTime * 10.0f * (distance / initialDistance);

                // Scale stays full until the tile is nearer than the reference distance, then
                // shrinks in proportion: at 1 unit with a reference of 2, the tile is half size.
                TileObject.transform.localScale = initialScale * Mathf.Clamp01(distance / initialDistance);

                if (!collected && distance < 0.3f)
                {
                    FlipperEffectManager.Bounce(UI.Instance, UIObj, 1.4f, 0.25f);
                    collected = true;
                }

                yield return null;
            }

            FlipperManager.Instance.CurrentLevel.DestroyTileAtPosition(TilePosition);
        }
    }
}
