/*
 * Base component for a level tile. Awake links an optional ConduitComponent back to the tile,
 * takes the tile's collider, sets a 2×2 size, marks it traversable and deactivates the objects of
 * its renderers. LoadTileArt then puts an art object under the tile and marks it ready. TileLoaded
 * lets edged art work out its edges, and CleanUpTile stops coroutines, runs the pre-destroy hook
 * and destroys the tile.
 */
using UnityEngine;
using System;

namespace Briteto
{
    public class BaseTile : TorusBehaviour
    {
        public Action onTileActivation;
        public bool Traversable { get; set; }
        public bool IsReady { get; set; }
        public Collider TileCollider { get; set; }
        public GameObject TileObject { get; set; }
        public Vector2 TilePosition { get; set; }
        public ConduitComponent PowerModule { get; private set; }
        public TileType Type;
        public BaseTileArt TileArt { get; set; }

        protected float tileWidth = 0.0f;
        protected float tileHeight = 0.0f;

        protected override void Awake()
        {
            IsReady = false;

            // PowerModule stays null on tiles without a ConduitComponent. The back-link gives the
            // conduit its tile.
            PowerModule = GetComponent<ConduitComponent>();
            if (PowerModule != null)
            {
                PowerModule.AttachedTile = this;
            }
            TileCollider = GetComponent<Collider>();
            tileWidth = 2.0f;
            tileHeight = 2.0f;
            Traversable = true;

            // GetComponentsInChildren also includes a renderer on this object itself, and by
            // default it skips inactive children. Each renderer found has its whole game object
            // deactivated.
            Renderer[] rends = GetComponentsInChildren<Renderer>();
            for (int i = 0; i < rends.Length; ++i)
            {
                rends[i].gameObject.SetActive(false);
            }

        }

        /// <summary>
        /// Count is the last member, so its integer value equals the number of tile types listed
        /// before it.
        /// </summary>
        public enum TileType
        {
            Start_Point,
            End_Point,
            Coin,
            Meat,
            Solid,
            Death,
            Border,
            Flip,
            Counter,
            Horizontal,
            Vertical,
            Up,
            Down,
            Left,
            Right,
            Stone,
            MovableStone,
            Bomb,
            Destructible,
            Platform,
            Slide,
            Rail,
            ConduitStatic,
            ConduitMovable,
            ConduitSource,
            ForceField,
            TeleporterStart,
            TeleporterEnd,
            PlatformCounter,
            Text,
            Picture,
            Counter_Target,
            Lock,
            MovableDeath,
            Count,
        }

        /// <summary>
        /// The tile takes over the given art object, and any art object loaded earlier is destroyed
        /// first. IsReady becomes true even when artTile is null, after the error is logged.
        /// </summary>
        public void LoadTileArt(ref GameObject artTile)
        {
            if (artTile != null)
            {
                if (TileObject != null)
                {
                    GameObject.Destroy(TileObject);
                }
                TileObject = artTile;
                TileObject.transform.parent = this.transform;
                TileArt = TileObject.GetComponent<BaseTileArt>();
            }
            else
            {
                // The message names the current level's theme, read from FlipperManager.
                Debug.LogError(Type.ToString() + " Tile at " + TilePosition.ToString() + " is missing the " + FlipperManager.Instance.CurrentLevel.Theme.ToString() + " art type!");
            }

            IsReady = true;
        }

        /// <summary>
        /// Only EdgedTileArt reacts here; for other art, or when the art object has no BaseTileArt,
        /// the "as" cast gives null and nothing happens.
        /// </summary>
        public virtual void TileLoaded()
        {
            EdgedTileArt edgedTile = TileArt as EdgedTileArt;
            if (edgedTile != null)
            {
                edgedTile.CalculateEdgesToDisplay(Type, TilePosition);
            }
        }

        protected virtual void PreDestroyReaction()
        {
        }

        /// <summary>
        /// Coroutines are stopped before the hook runs. The object itself is destroyed by Unity at
        /// the end of the frame, not immediately.
        /// </summary>
        public virtual void CleanUpTile()
        {
            StopAllCoroutines();
            PreDestroyReaction();
            GameObject.Destroy(gameObject);
        }


        /// <summary>
        /// These empty overrides do not call the base methods, so no base enable or disable
        /// behaviour runs for tiles.
        /// </summary>
        protected override void OnEnable()
        {

        }

        protected override void OnDisable()
        {

        }
    }
}
