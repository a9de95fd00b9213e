using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace Briteto
{
    /// <summary>
    /// A movable tile the player holds down to arm; after a short buffer and a fuse it explodes,
    /// destroying destructible tiles in eight directions and blocking further moves once exploded.
    /// </summary>
    public class BombTile : MovementTile
    {
        /// <summary>
        /// Straight directions reach two cells and diagonals one, so the most cells a blast can
        /// cover is 4*2 + 4*1 = 12, which matches the highlight pool size.
        /// </summary>
        public const int BOMB_LINEAR_RANGE = 2;
        public const int BOMB_DIAGONAL_RANGE = 1;

        /// <summary>
        /// Pool size for highlight objects; one per cell a blast can reach, so a single preview
        /// never pops an empty stack.
        /// </summary>
        public const int MAX_AOE_HIGHLIGHT_OBJECTS = 12;
        public const float AOE_HIGHLIGHT_OBJECT_Z_POSITION = -2f;

        protected const float BUFFER_WAIT_TIME = 0.25f;
        protected const float FUSE_TIME = 1.5f;

        public string explosionSoundName = "OBJ_explosion";

        /// <summary>
        /// Order must match BombDirections, since an enum value indexes this array and
        /// validDestroyDirections.
        /// </summary>
        protected readonly Vector2[] VectorDirections = new Vector2[(int)BombDirections.Count] { Vector2.up, Vector2.up + Vector2.right, Vector2.right, Vector2.right + Vector2.down, Vector2.down, Vector2.down + Vector2.left, Vector2.left, Vector2.up + Vector2.left };
        protected enum BombDirections { North, NorthEast, East, SouthEast, South, SouthWest, West, NorthWest, Count }

        protected BombTileArt bombTileArt;

        protected Vector3 StartDownPosition;
        protected bool dragging = false;
        protected float timer = 0f;

        protected bool[] validDestroyDirections;

        protected Character playerCharacter;
        protected ProgressCircle bombLoadingIcon;

        protected List<GameObject> UsedAOEObjects;
        protected Stack<GameObject> AOEObjectStack;
        protected GameObject AOEObjectHolder;


        protected bool timerStarted = false;
        private bool exploded = false;

        /// <summary>
        /// True once the hold has passed the buffer time or the bomb has gone off, so a brief tap
        /// does not count as arming.
        /// </summary>
        public bool BombActive
        {
            get
            {
                return exploded || timer > BUFFER_WAIT_TIME ? true : false;
            }
        }

        #region Setup

        public override void TileLoaded()
        {
            // NOTE - we simply create the loading icon once per level - so we know we don't have to worry
            // about bombs/blowup spilling over when switching levels
            FlipperLevelManager flipperLevelManager = FlipperManager.Instance.CurrentLevel;
            // The progress icon is shared per level by every bomb and stone tile, so it is only
            // built the first time any of them loads.
            if (flipperLevelManager.BombLoadingIcon == null)
            {
                flipperLevelManager.BombLoadingIcon = Instantiate(Resources.Load<GameObject>("Screens/BombProgressUI")).GetComponent<ProgressCircle>();
            }

            bombLoadingIcon = flipperLevelManager.BombLoadingIcon;

            validDestroyDirections = new bool[(int)BombDirections.Count];
            bombTileArt = TileArt as BombTileArt;
            if (bombTileArt == null)
            {
                Debug.LogWarning("Bomb Tile Art cannot be found on the art item at position " + TilePosition.ToString());
            }

            // The timer coroutine runs for the tile's whole life and only does work while dragging
            // is set.
            StartCoroutine(UpdateTimer());

            playerCharacter = FlipperManager.Instance.PlayerCharacter;

            // Load the AOE characters here (12 is the maximum amount of AOE objects we'll need to see which ones to destroy)
            InitialiseBombAOEObjects();
        }

        private void InitialiseBombAOEObjects()
        {
            Transform propTransform = FlipperManager.Instance.CurrentLevel.PropHolder.transform;

            // Create the list of used aoe tile highlight objects
            UsedAOEObjects = new List<GameObject>();

            // Create the initial stack of available aoe tile highlight objects
            AOEObjectStack = new Stack<GameObject>();

            // Create the AOE Holder object
            AOEObjectHolder = new GameObject("BombAOEObjects");
            AOEObjectHolder.transform.parent = propTransform;

            // Create and initialise the AOE tile highlight objects
            for (int i = 0; i < MAX_AOE_HIGHLIGHT_OBJECTS; i++)
            {
                // Uses bombTileArt, so a tile whose art is not BombTileArt fails here after the
                // warning above.
                GameObject aoeObject = Instantiate(bombTileArt.HighlightObject);
                aoeObject.transform.parent = AOEObjectHolder.transform;

                // Add to available stack
                AOEObjectStack.Push(aoeObject);
            }
        }

        /// <summary>
        /// Returns every shown highlight to the pool so the next preview starts with all twelve
        /// available.
        /// </summary>
        protected void ReleaseUsedAOEObjects()
        {
            // Disable the used objects and return them to the available stack
            for (int i = 0; i < UsedAOEObjects.Count; i++)
            {
                UsedAOEObjects[i].SetActive(false);
                AOEObjectStack.Push(UsedAOEObjects[i]);
            }
            UsedAOEObjects.Clear();
        }

        #endregion

        #region Update

        protected override bool CanMove(Vector2 moveDirection)
        {
            Vector2 newArrayLocation = TilePosition + moveDirection;

            if (!IsArrayLocationEmpty(newArrayLocation))
            {
                return false;
            }

            // An exploded bomb stays in the grid until its clean-up coroutine ends, and must not
            // roll during that time.
            if (exploded)
            {
                return false;
            }

            return true;
        }

        protected virtual void OnMouseDown()
        {
            dragging = true;

            // Find the start location
            StartDownPosition = HelperFunctions.GetMouseWorldPositionAtZ(Camera.main, 0f);
        }

        protected virtual void OnMouseUp()
        {
            StartCoroutine(ResetBombParametersCoroutine());
        }

        /// <summary>
        /// Reset is deferred to the end of the frame so any work the mouse-up frame does with the
        /// drag state still sees it.
        /// </summary>
        protected virtual IEnumerator ResetBombParametersCoroutine()
        {
            // Wait until end of frame
            yield return new WaitForEndOfFrame();

            TileObject.transform.localScale = Vector3.one;

            dragging = false;

            timerStarted = false;
            timer = 0f;
            StartDownPosition = Vector3.zero;

            playerCharacter.animator.SetBool("bombTriggered", false);
            playerCharacter.animator.SetBool("bombExploded", false);

            bombLoadingIcon.SetProgress(0f);

            ReleaseUsedAOEObjects();
        }

        protected IEnumerator UpdateTimer()
        {
            float blowUpTime = BUFFER_WAIT_TIME + FUSE_TIME;
            // Runs every frame; dragging is the only gate, so clearing it pauses the fuse without
            // stopping the coroutine.
            while (true)
            {
                if (dragging)
                {
                    Vector3 currentDragLocation = HelperFunctions.GetMouseWorldPositionAtZ(Camera.main, 0f);
                    // Moving the pointer more than 1.25 world units from the press point cancels
                    // the hold, as if the button were let go.
                    if (Vector3.Distance(StartDownPosition, currentDragLocation) > 1.25f)
                    {
                        OnMouseUp();
                    }

                    timer += Time.deltaTime;

                    // START: Bomb Loading animations
                    if (timer >= BUFFER_WAIT_TIME)
                    {
                        // Find the tile locations
                        if (!timerStarted)
                        {
                            // Find the AOE tile highlights that could get destroyed to the NORTH, SOUTH, EAST and WEST
                            DestroyTilesCheck(false);

                            // Guards the preview so highlights are placed once per hold, not every
                            // frame.
                            timerStarted = true;
                        }

                        playerCharacter.animator.SetBool("bombTriggered", true);

                        // Update the loading icon
                        bombLoadingIcon.SetProgress(Mathf.Lerp(0f, 1f, (timer - BUFFER_WAIT_TIME) / FUSE_TIME));

                        // Find x and y of mouse relative to the character, then set loading icon close to that
                        Vector2 viewportPoint = Camera.main.WorldToViewportPoint(Vector3.Lerp(StartDownPosition, currentDragLocation, 0.05f));
                        bombLoadingIcon.SetPosition(viewportPoint);
                    }
                    // END: Bomb Loading animations

                    // Delay and then blow up tile
                    if (timer >= blowUpTime)
                    {
                        // Fires at 0.25 + 1.5 = 1.75 s of continuous hold.
                        BlowUpTile();

                        // reset tile to how it was
                        OnMouseUp();
                    }
                }
                yield return null;
            }
        }

        #endregion

        #region Helper Functions

        public virtual void BlowUpTile()
        {
            playerCharacter.animator.SetBool("bombExploded", true);

            // The exploded flag makes the blast happen only once even if this is called again.
            if (!exploded)
            {
                exploded = true;

                // Destroys the tiles before the explosion art is detached and played.
                DestroyTilesCheck(true);

                // Spawn explosion object where the tile is
                GameObject explosionObject = bombTileArt.ExplosionObject;
                explosionObject.transform.eulerAngles = new Vector3(0f, 0f, Random.Range(-180f, 180f));

                // Play explosion sound
                if (string.Empty != explosionSoundName)
                {
                    FlipperAudioManager.Instance.PlaySound(explosionSoundName);
                }

                // Handle tile being activated
                if (onTileActivation != null)
                {
                    onTileActivation();
                }

                Transform levelTransform = FlipperManager.Instance.CurrentLevel.PropHolder.transform;
                // The explosion art is moved under the prop holder so it outlives the bomb tile,
                // which is cleaned up shortly after.
                BaseTileArt.UnParentAndDeleteObject(ref explosionObject, ref levelTransform, FUSE_TIME);
                BaseTileArt.RepositionAndPlayAnimation(this, explosionObject);
                StartCoroutine(BlowUpTileCoroutine());
            }
        }

        /// <summary>
        /// Shakes the tile for the given duration, then removes it.
        /// </summary>
        protected virtual IEnumerator BlowUpTileCoroutine(float duration = 0.1f)
        {
            yield return FlipperEffectManager.Shake(this, TileObject, 0.5f, duration);
            CleanUpTile();
        }

        /// <summary>
        /// If destroyTiles is true, this will destroy the DESTRUCTIBLE tiles that bombs can destroy
        /// </summary>
        /// <param name="destroyTiles"></param>
        protected virtual void DestroyTilesCheck(bool destroyTiles)
        {
            FlipperLevelManager currentLevel = FlipperManager.Instance.CurrentLevel;

            // Each direction walks outward from the bomb and stops at the first empty,
            // non-traversable or blocking cell.
            for (int i = 0; i < validDestroyDirections.Length; i++)
            {
                bool canDestroyTile = false;

                // Range loop which is dependent on whether the direction is DIAGONAL or HORIZONTAL/VERTICAL
                bool isLinear = Mathf.Abs((int)(VectorDirections[i].x + VectorDirections[i].y)) == 1;
                int range = isLinear ? BOMB_LINEAR_RANGE : BOMB_DIAGONAL_RANGE;

                for (int j = 1; j <= range; j++)
                {
                    Vector2 positionToCheck = TilePosition + VectorDirections[i] * j;
                    BaseTile tileToCheck = currentLevel.GetLevelTileAtPosition(positionToCheck);

                    // Check if the tile is VALID - i.e. it's not empty/not there - OR - does the player count as being on a tile (e.g. P4 tile)
                    if (tileToCheck == null)
                    {
                        // A gap stops the blast, so a tile beyond an empty cell is not reached.
                        break;
                    }
                    else if (tileToCheck != null && !tileToCheck.Traversable)
                    {
                        break;
                    }

                    // Check if the tile can be destroyed or not
                    if (CanDestroyTile(tileToCheck, destroyTiles, VectorDirections[i], j))
                    {
                        // Use object pooling to place highlight objects
                        if (!destroyTiles)
                        {
                            // Preview mode only marks the cells; nothing is destroyed until the
                            // bomb goes off.
                            PlaceAOEHighlightObject(positionToCheck);
                        }

                        canDestroyTile = true;
                    }
                    else
                    {
                        // A non-destructible tile stops the blast from reaching anything past it
                        // in this direction.
                        break;
                    }
                }

                validDestroyDirections[i] = canDestroyTile;
            }
        }

        protected void PlaceAOEHighlightObject(Vector2 tileLocation)
        {
            FlipperLevelManager levelManager = FlipperManager.Instance.CurrentLevel;
            // Pop throws on an empty stack; at most 12 cells can be placed per preview, and
            // released highlights return to the stack before the next hold.
            GameObject aoeObject = AOEObjectStack.Pop();

            // Convert the loop position to world position and offset the z for AOE object highlights
            Vector3 worldSpacePosition = levelManager.LevelArrayToWorldPosition(tileLocation) + new Vector3(0, 0, AOE_HIGHLIGHT_OBJECT_Z_POSITION);

            // Set the position and enable the object
            aoeObject.transform.position = worldSpacePosition;
            aoeObject.SetActive(true);
            UsedAOEObjects.Add(aoeObject);
        }

        /// <summary>
        /// Handles what happens for this bomb when it can/cannot destroy a tile it detects.
        /// This will return false when a tile CANNOT be destroyed and will break the loop whilst checking for new tiles to destroy in this direction
        /// </summary>
        /// <param name="tile"></param>
        /// <returns></returns>
        protected virtual bool CanDestroyTile(BaseTile tile, bool destroyTile, Vector2 direction, float distance)
        {
            // Only destructible tiles are hit; they also let the blast go on past them.
            if (tile is DestructibleTile)
            {
                DestructibleTile destructibleTile = tile as DestructibleTile;

                // Check if we're destroying tiles or just highlighting that were going to destroy tiles
                if (destroyTile)
                {
                    // Only destroy a tile once
                    // Example: like lasers and bomb intersecting, they can both destroy the same tile at once, so we want to make sure that the explosion only happens once
                    if (!destructibleTile.isDestroyed)
                    {
                        destructibleTile.DestroyTile(direction, distance, bombTileArt.ExplosionObject);
                    }
                }
                return true;
            }

            // Any other tile blocks the explosion in this direction
            return false;
        }

        /// <summary>
        /// The pooled highlights live under the level's prop holder, not under this tile, so they
        /// have to be destroyed here.
        /// </summary>
        protected override void PreDestroyReaction()
        {
            base.PreDestroyReaction();
            UsedAOEObjects.Clear();
            AOEObjectStack.Clear();
            Destroy(AOEObjectHolder);
        }

        #endregion
    }
}
