/*
 * Stone tile that breaks once. DestroyTile spawns an explosion under a randomly rotated parent at
 * the tile and plays the destroy sound if one is set. It then hands off to a coroutine that waits
 * in proportion to distance before playing the effect, breaking the art away and cleaning up the
 * tile a frame later.
 */
using UnityEngine;
using System.Collections;

namespace Briteto
{
    public class DestructibleTile : BaseTile
    {
        /// <summary>
        /// Seconds of delay per unit of distance: a tile 3 away waits 0.75 s, so farther tiles
        /// burst later.
        /// </summary>
        public const float STAGGER_EXPLOSION_TIME = 0.25f;

        public bool isDestroyed = false;
        public string destroySound = string.Empty;
        public StoneTileArt DestructibleTileArt { get; set; }

        public override void TileLoaded()
        {
            DestructibleTileArt = TileArt as StoneTileArt;
            if (DestructibleTileArt == null)
            {
                Debug.LogWarning("Destructible (Stone) Tile Art cannot be found on the art item at position " +
                    TilePosition.ToString());
            }
            else
            {
                // rotate cracks randomly in 90 degree increments
                DestructibleTileArt.transform.eulerAngles += new Vector3(0f, 0f, 90f) * Random.Range(0, 4);
            }
        }

        public void DestroyTile(Vector2 direction, float distance, GameObject explosionAnimation)
        {
            // Return if we've already tried to destroy this tile
            if (isDestroyed)
            {
                return;
            }
            // Set before any other work, so a second call, even one arriving during the stagger
            // delay, returns at once.
            isDestroyed = true;

            GameObject animation = Instantiate(explosionAnimation);

            // The explosion is wrapped in a fresh parent placed on the tile and spun around z by a
            // random angle between -180 and 180 degrees. That parent, not the raw instance, is
            // what the coroutine repositions and later detaches.
            GameObject explosionParent = new GameObject("ExplosionParent");
            animation.transform.parent = explosionParent.transform;
            explosionParent.transform.position = transform.position;
            explosionParent.transform.localEulerAngles = new Vector3(0.0f, 0.0f, Random.Range(-180f, 180f));

            if (string.Empty != destroySound)
            {
                FlipperAudioManager.Instance.PlaySound(destroySound);
            }

            StartCoroutine(DestroyTileCoroutine(direction, distance, explosionParent));
        }

        private IEnumerator DestroyTileCoroutine(Vector2 direction, float distance, GameObject explosionAnimation)
        {
            yield return new WaitForSeconds(STAGGER_EXPLOSION_TIME * distance);

            Transform propTransform = FlipperManager.Instance.CurrentLevel.PropHolder.transform;

            // Spawn a prefab at the position of the asset that animates and then deletes itself
            BaseTileArt.RepositionAndPlayAnimation(this, explosionAnimation);
            BaseTileArt.UnParentAndDeleteObject(ref explosionAnimation, ref propTransform, 1.5f);
            DestructibleTileArt.DestroyTileInstantly(direction, Random.Range(1.2f, 2f), 45.0f);

            // Waits one frame after the art is broken away before the tile is cleaned up.
            yield return null;
            CleanUpTile();
        }

        /// <summary>
        /// Particle variant of the same sequence, with the same stagger and art break-up. Here the
        /// effect passed in is a ParticleSystem, whose GameObject is handed on with 5.0 instead of
        /// 1.5.
        /// </summary>
        private IEnumerator DestroyTileCoroutine(Vector2 direction, float distance, ParticleSystem explosionParticles)
        {
            yield return new WaitForSeconds(STAGGER_EXPLOSION_TIME * distance);

            Transform propTransform = FlipperManager.Instance.CurrentLevel.PropHolder.transform;

            // Spawn a prefab at the position of the asset that animates and then deletes itself
            BaseTileArt.RepositionAndPlayParticles(this, explosionParticles);
            GameObject particlesObj = explosionParticles.gameObject;
            BaseTileArt.UnParentAndDeleteObject(ref particlesObj, ref propTransform, 5.0f);
            DestructibleTileArt.DestroyTileInstantly(direction, Random.Range(1.2f, 2f), 45.0f);

            yield return null;
            CleanUpTile();
        }
    }
}
