/*
 * Builds and runs a tile-grid level in a Unity scene. Loading starts with Initialise and runs as a
 * chain of coroutines: level data is read, tile prefabs and themed art are loaded from Resources,
 * tiles are indexed into a 2D array by integer grid position, and props are placed. IsReady stays
 * false until every tile reports ready. A second level file can be appended later with
 * AddToLevelArrayFromFile, which offsets its tiles, merges them into Tiles and rebuilds the grid.
 * Grid and world positions convert through GRID_SIZE, with grid index 0 at the world origin, and a
 * small pool of placeholder lock tiles can temporarily fill empty cells.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;


namespace Briteto
{
    /// <summary>
    /// Owns the Tiles array, the grid index built from it and the lock pool; the level-wide values
    /// other code reads (par values, theme, readiness, time) are filled in by the loading
    /// coroutines.
    /// </summary>
    public class FlipperLevelManager : TorusBehaviour
    {
        /// <summary>
        /// Theme names double as Resources folder names for tile art and props, and as the prefix
        /// of names from GetLevelName, so renaming a value changes where assets are looked up.
        /// </summary>
        public enum LevelTheme
        {
            World_00,
            World_01,
            World_02,
            World_03,
            Count,
        }

        #region Constants
        /// <summary>
        /// World units per grid cell: a tile at grid (x, y) stands at world (x * 2, y * 2), and
        /// world positions are divided by this to find a cell.
        /// </summary>
        public const float GRID_SIZE = 2f;

        /// <summary>
        /// Tile art is loaded from this folder plus the theme name, for example Tiles/Art/World_02/
        /// followed by the tile type and Art.
        /// </summary>
        public const string TILE_ART_RESOURCES_LOCATION = "Tiles/Art/";
        public const string PROPS_RESOURCES_LOCATION = "Props/";
        public const string PARTY_PROPS_RESOURCES_LOCATION = PROPS_RESOURCES_LOCATION + "Party/";
        public const string CRITTERS_RESOURCES_LOCATION = PROPS_RESOURCES_LOCATION + "Critters/";

        /// <summary>
        /// Size of the placeholder pool built in InitialiseLocks, and so the most empty cells that
        /// can be locked at the same time.
        /// </summary>
        public const int LOCK_TILE_LIMIT = 8;

        public const float CHANCE_TO_SPAWN_CRITTER = 0.75f;
        #endregion

        #region Public Variables
        /// <summary>
        /// Indexed [x, y] by integer grid position; its size is the largest tile position plus one
        /// on each axis, so cells with no tile are null.
        /// </summary>
        [HideInInspector] public BaseTile[,] LevelArray;                    // 2D array containing all the locations of tiles for the level
        /// <summary>
        /// Replaced by an empty array with the same dimensions as LevelArray on every
        /// CreateLevelArray call, and filled only through AddToggleTileToTogglableArray.
        /// </summary>
        [HideInInspector] public BaseTile[,] TogglableTileArray;            // 2D array containing all the toggable tile locations for the level

        public GameObject midPosition;        // The midpoint of the level

        /// <summary>
        /// Replaced as a whole after each load; Start sets it to an empty array when null, so
        /// Length can be read before any level is built.
        /// </summary>
        public BaseTile[] Tiles { get; set; }               // All the tiles associated with the level
        /// <summary>
        /// Staging array filled by LoadTilesFromSaveData and set back to null once its tiles have
        /// been moved into Tiles.
        /// </summary>
        public BaseTile[] NewTiles { get; set; }       // New Level Tiles (for loading in)
        #endregion


        #region Private Variables
        /// <summary>
        /// Parent of every placed tile and of the lock pool; it is created in Initialise, which
        /// must run before CreateLevelArray or InitialiseLocks use it.
        /// </summary>
        private GameObject tileHolder;                  // Game Object holding all tiles in the level

        /// <summary>
        /// Holds both movement tiles flagged as locked and pool tiles placed in empty cells;
        /// ReleaseLockedTiles walks this list to undo each lock.
        /// </summary>
        private List<BaseTile> LockedTiles;                 // List containing the tiles that are currently locked in
        /// <summary>
        /// Pool tiles not currently on the grid, parked at Vector2.down.
        /// </summary>
        private Stack<BaseTile> LockTileStack;              // Stack containing the lock tiles

        #endregion

        #region Public Members
        /// <summary>
        /// The par values come from the level file in CreateLevelArrayFromFile; ParFlips also sets
        /// the HUD colour threshold used in CurrentFlips.
        /// </summary>
        public int ParFlips;
        public int ParTime;
        public bool HasPartyProp;
        public Tutorial.eTutorial levelTutorial;

        public int InitialCoins { get; set; }       // Amount of coins in the level from start

        /// <summary>
        /// Advanced by UpdateScript and reset to zero only when a level is loaded from file.
        /// </summary>
        public float TimeTaken { get; private set; }  // Amount of time taken to complete the level
        public BaseTile StartLocation { get; set; }         // Start tile
        public BaseTile EndLocation { get; set; }           // End tile

        public LevelTheme Theme { get; set; }
        /// <summary>
        /// False from the start of every load until WaitUntilAllTilesAreReady finishes.
        /// </summary>
        public bool IsReady { get; private set; }        // Boolean signifying if the level finished loading or not
        public bool IsLevelFinished { get; set; }

        public GameObject PropHolder { get; set; }             // Game Object holding all props in the level

        public int PropsPlaced { get; set; }
        #endregion

        public ProgressCircle BombLoadingIcon { get; set; }
        public bool InvertPlayerStartDirection { get; set; }

        #region Accessors
        /// <summary>
        /// Number of flips player has completed.
        /// </summary>
        public int CurrentFlips
        {
            get { return currentFlips; }
            set
            {
                currentFlips = value;

                // The HUD is refreshed only when a UI instance exists; the stored count changes
                // either way.
                UI UIManager = UI.Instance;
                if (UIManager != null)
                {
                    // The flips left before par choose the panel colour. With ParFlips 10 the
                    // threshold is Mathf.Max(2, 2) = 2: 8 flips leaves 2 and gives the third
                    // colour, 9 leaves 1 and gives the second, and 11 leaves -1 and gives the
                    // first. With ParFlips 20 the threshold is 4.
                    int flipsUntilPar = ParFlips - currentFlips;
                    UIManager.ScreenHUD.UpdateFlipUntilPar(flipsUntilPar);

                    if(flipsUntilPar < 0)
                    {
                        UIManager.ScreenHUD.FlipPanel.color = new Color32(210, 68, 12, 255);
                    }
                    else if(flipsUntilPar < Mathf.Max(2, ParFlips * 0.2f))
                    {
                        UIManager.ScreenHUD.FlipPanel.color = new Color32(255, 150, 0, 255);
                    }
                    else
                    {
                        UIManager.ScreenHUD.FlipPanel.color = new Color32(19, 207, 34, 255);
                    }
                }                
            }
        }

        /// <summary>
        /// Amount of coins player has collected in level.
        /// </summary>
        public int CollectedCoins
        {
            get { return collectedCoins; }
            set
            {
                collectedCoins = value;

                UI UIManager = UI.Instance;
                if (UIManager != null)
                {
                    // Counts down from InitialCoins. The panel changes colour only when exactly
                    // zero coins remain, so a count past InitialCoins goes negative and keeps the
                    // other colour.
                    int coinsLeft = InitialCoins - collectedCoins;
                    UIManager.ScreenHUD.UpdateCoinsCollected(coinsLeft);

                    if (coinsLeft == 0)
                    {
                        UIManager.ScreenHUD.CoinPanel.color = new Color32(19, 207, 34, 255);
                    }
                    else
                    {
                        UIManager.ScreenHUD.CoinPanel.color = new Color32(255, 150, 0, 255);
                    }
                }
            }
        }
        #endregion
        #region Private Variables
        private int collectedCoins;                    // Number of coins player has collected

        private int currentFlips;                      // Number of flips player has toggled
        #endregion


        /// <summary>
        /// Smallest and largest tile positions seen by the last CreateLevelArray call; their y
        /// value is the default search distance for GetHighestValidLevelTile and
        /// GetClosestTileBelow.
        /// </summary>
        private Vector3 minimumPosition;
        private Vector3 maximumPosition;

        #region Unity Functions
        private void Start()
        {
            IsReady = false;

            // An empty array lets WaitUntilAllTilesAreReady and the merge in
            // AddToLevelArrayFromFile read Length before any level is built.
            if (Tiles == null)
            {
                Tiles = new BaseTile[0];
            }

            // Registers with TorusBehaviourManager through AddUpdate; TimeTaken accumulates only
            // through UpdateScript.
            TorusBehaviourManager.AddUpdate(this);
            // Reuses a scene object named LevelMidPosition if one exists and creates it otherwise,
            // so CreateLevelArray always has a transform to move.
            midPosition = GameObject.Find("LevelMidPosition");
            if(midPosition == null)
            {
                midPosition = new GameObject();
                midPosition.name = "LevelMidPosition";
            }
        }

        /// <summary>
        /// Adds frame time on every call, including while loading or after the level is finished;
        /// only a new file load resets it.
        /// </summary>
        public override void UpdateScript()
        {
            base.UpdateScript();
            TimeTaken += Time.deltaTime;
        }
        #endregion

        #region Level Generation
        /// <summary>
        /// Entry point for a full level load. The holders are created before InitialiseLocks
        /// because the lock pool is parented to tileHolder. Loading continues in a coroutine, so
        /// callers must poll IsReady rather than expect the level to exist when this returns.
        /// </summary>
        public void Initialise(string levelPath, LevelTheme levelTheme)
        {
            IsReady = false;
            IsLevelFinished = false;

            // Create the holders.
            tileHolder = new GameObject("Tiles");
            tileHolder.transform.parent = transform;

            PropHolder = new GameObject("Props");
            PropHolder.transform.parent = transform;

            InitialiseLocks();

            StartCoroutine(CreateLevelArrayFromFile(levelPath, levelTheme));
        }

        /// <summary>
        /// Loads the save data, instantiates the tiles, indexes them, adds props and then waits for
        /// every tile. Props need LevelArray, so indexing must finish before the prop step. The
        /// paths Levels/World_Select and Levels/Level_Select get fixed menu scenery instead of
        /// random props.
        /// </summary>
        public IEnumerator CreateLevelArrayFromFile(string path, LevelTheme levelTheme)
        {
            FlipperLevelData newLevel = new FlipperLevelData();
            yield return newLevel.LoadLevelData(this, path);
            // Theme is stored before the tiles load because LoadTilesFromSaveData receives it to
            // build the art paths.
            Theme = levelTheme;
            ParFlips = newLevel.Flips;
            ParTime = newLevel.Time;
            HasPartyProp = newLevel.HasPartyProp;
            levelTutorial = newLevel.LevelTutorial;
            InvertPlayerStartDirection = newLevel.InvertStartDirection;
            TimeTaken = 0.0f;

            yield return StartCoroutine(LoadTilesFromSaveData(newLevel.Tiles, Theme));

            // Tiles is swapped in before CreateLevelArray and WaitUntilAllTilesAreReady, which
            // both read it.
            Tiles = NewTiles;
            NewTiles = null;

            // Only a full load can add a border, and only when the level data's CreateBorder flag
            // asks for one.
            CreateLevelArray(Tiles, newLevel.CreateBorder, out LevelArray);


            if (path == "Levels/World_Select")
            {
                yield return StartCoroutine(GenerateWorldSelectProps());
            }
            else if(path == "Levels/Level_Select")
            {
                yield return StartCoroutine(GenerateLevelSelectProps());
            }
            else
            {
                yield return StartCoroutine(GenerateProps(LevelArray, Theme));
            }

            // Assigning through the setters resets both counters and also refreshes the HUD
            // panels.
            CollectedCoins = 0;

            CurrentFlips = 0;

            yield return StartCoroutine(WaitUntilAllTilesAreReady());

            IsReady = true;
        }

        /// <summary>
        /// Appends another level file to the current one. Its start tile is dropped and its tiles
        /// are shifted by the offset in grid cells. Props are added to the new chunk alone, then
        /// the chunk is merged into Tiles and LevelArray is rebuilt from all tiles.
        /// </summary>
        public IEnumerator AddToLevelArrayFromFile(string path, LevelTheme tileTheme, Vector2 additiveTileStartOffset)
        {
            IsReady = false;

            FlipperLevelData additiveLevelData = new FlipperLevelData();
            yield return additiveLevelData.LoadLevelData(this, path);

            FlipperTileSaveData[] saveDataTiles = additiveLevelData.Tiles;
            for (int index = 0; index < saveDataTiles.Length; index++)
            {
                if (saveDataTiles[index].TileType == BaseTile.TileType.Start_Point)
                {
                    // Strip out the start tile.
                    int offset = 0;
                    // Only the first start tile is removed, because the loop breaks. For 5 entries
                    // with the start at index 2, the new array has 4 entries copied from indices
                    // 0, 1, 3 and 4, since offset becomes 1 when the copy reaches the removed
                    // index.
                    FlipperTileSaveData[] newSaveData = new FlipperTileSaveData[saveDataTiles.Length - 1];
                    for (int newStartIndex = 0; newStartIndex < newSaveData.Length; newStartIndex++)
                    {
                        if (index == newStartIndex)
                        {
                            offset = 1;
                        }
                        newSaveData[newStartIndex] = saveDataTiles[newStartIndex + offset];
                    }
                    saveDataTiles = newSaveData;
                    break;
                }
            }

            yield return StartCoroutine(LoadTilesFromSaveData(saveDataTiles, tileTheme));


            // The offset is added to grid positions before any indexing, so the chunk lands in its
            // shifted cells; a fractional offset is truncated when the tile is indexed.
            for (int index = 0; index < NewTiles.Length; index++)
            {
                NewTiles[index].TilePosition += additiveTileStartOffset;
            }

            BaseTile[,] tempLevelArray;
            // The chunk gets its own temporary array, so GenerateProps sees only the new tiles.
            // This call also places and parents the chunk's tiles and overwrites minimumPosition,
            // maximumPosition and TogglableTileArray, which the final rebuild sets again.
            CreateLevelArray(NewTiles, false, out tempLevelArray);

            // Props for the new chunk are generated only while the game manager is in the GAME
            // state.
            if (FlipperManager.Instance.State == FlipperManager.GameState.GAME)
            {
                yield return StartCoroutine(GenerateProps(tempLevelArray, tileTheme));
            }

            int tilesLength = Tiles.Length;
            int newTilesLength = NewTiles.Length;
            BaseTile[] tempTiles = new BaseTile[tilesLength + newTilesLength];
            // Joins the old tiles and then the new ones in a single pass. With 3 old and 2 new
            // tiles, count is 3: indices 0 to 2 copy Tiles, and indices 0 and 1 also copy NewTiles
            // into slots 3 and 4.
            int count = Mathf.Max(tilesLength, newTilesLength);

            for (int index = 0; index < count; index++)
            {
                if (index < tilesLength)
                {
                    tempTiles[index] = Tiles[index];
                }
                if(index < newTilesLength)
                {
                    tempTiles[tilesLength + index] = NewTiles[index];
                }
            }

            NewTiles = null;
            Tiles = tempTiles;
            // Create new Array.
            CreateLevelArray(Tiles, false, out LevelArray);

            // This waits over the merged list, so tiles from earlier loads are checked again and
            // receive TileLoaded a second time.
            yield return StartCoroutine(WaitUntilAllTilesAreReady());
            IsReady = true;
        }

        /// <summary>
        /// Instantiates one tile per save entry into NewTiles in save order. Requests for every
        /// tile type are started first. The loop then polls once per frame and builds each tile
        /// whose prefab and art have both finished, so tiles of a slow type do not hold up the
        /// rest.
        /// </summary>
        private IEnumerator LoadTilesFromSaveData(FlipperTileSaveData[] saveTiles, LevelTheme levelTheme)
        {
            // Create the tiles from file.
            NewTiles = new BaseTile[saveTiles.Length];

            // Load resources up front
            ResourceRequest[][] tileRequests = new ResourceRequest[(int)BaseTile.TileType.Count][];

            // One pair of async requests per tile type, shared by every tile of that type: index 0
            // is the tile prefab from Tiles/<Type>Tile and index 1 is the themed art.
            for (int index = 0; index < NewTiles.Length; index++)
            {
                FlipperTileSaveData saveTile = saveTiles[index];

                int tileTypeIndex = (int)saveTile.TileType;
                if (tileRequests[tileTypeIndex] == null)
                {
                    tileRequests[tileTypeIndex] = new ResourceRequest[2];
                    tileRequests[tileTypeIndex][0] = Resources.LoadAsync<GameObject>("Tiles/" + saveTile.TileType.ToString() + "Tile");
                    tileRequests[tileTypeIndex][1] = Resources.LoadAsync<GameObject>(TILE_ART_RESOURCES_LOCATION + levelTheme.ToString() + "/" + saveTile.TileType.ToString() + "Art");
                }
            }

            // Wait for them to complete creation one at a time
            bool[] hasCompletedLoad = new bool[NewTiles.Length];
            // counter is the number of tiles still to build; each pass yields one frame, and an
            // empty save list ends without yielding.
            int counter = NewTiles.Length;
            while(counter > 0)
            {
                for (int index = 0; index < NewTiles.Length; index++)
                {
                    if(hasCompletedLoad[index] == true)
                    {
                        continue;
                    }

                    FlipperTileSaveData saveTile = saveTiles[index];
                    
                    int tileTypeIndex = (int)saveTile.TileType;
                    ResourceRequest tileRequest = tileRequests[tileTypeIndex][0];
                    ResourceRequest artRequest = tileRequests[tileTypeIndex][1];

                    if (tileRequest.isDone && artRequest.isDone)
                    {
                        // Each tile gets its own instance of the shared prefab and of the art, and
                        // the art object is handed to the tile through LoadTileArt.
                        GameObject tileObject = Instantiate(tileRequest.asset) as GameObject;
                        GameObject tileArtObject = Instantiate(artRequest.asset) as GameObject;

                        NewTiles[index] = tileObject.GetComponent<BaseTile>();
                        // The grid position comes from the save data; world placement happens
                        // later in CreateLevelArray.
                        NewTiles[index].TilePosition = new Vector2(saveTile.ArrayPosition.x, saveTile.ArrayPosition.y);
                        NewTiles[index].Type = saveTile.TileType;
                        NewTiles[index].LoadTileArt(ref tileArtObject);

                        // Type-specific values such as counts, rail distances, teleporter indices
                        // and text are copied after the common fields.
                        AddExtraTileDataToTile(ref NewTiles[index], ref saveTile);

                        hasCompletedLoad[index] = true;
                        counter--;
                    }                    
                }

                yield return null;
            }
        }

        /// <summary>
        /// Copies extra fields from a save-data subtype onto the matching tile subtype. Each block
        /// checks both casts, so save data of one kind paired with a different kind of tile is
        /// ignored, and a plain tile with plain save data passes through unchanged.
        /// </summary>
        public void AddExtraTileDataToTile(ref BaseTile tile, ref FlipperTileSaveData saveData)
        {
            CounterTile toCounterTile = tile as CounterTile;
            FlipperCounterTileSaveData toFlipperCounterSave = saveData as FlipperCounterTileSaveData;
            if (toCounterTile != null && toFlipperCounterSave != null)
            {
                toCounterTile.UpdateFlipAmount(toFlipperCounterSave.FlipsRemaining);
            }

            StoneTile toStoneTile = tile as StoneTile;
            MovableStoneTile toMoveStoneTile = tile as MovableStoneTile;
            FlipperBrickTileSaveData toFlipperBrickSave = saveData as FlipperBrickTileSaveData;
            // The StoneTile check comes first, so the MovableStoneTile branch runs only when the
            // tile is not a StoneTile.
            if (toStoneTile != null && toFlipperBrickSave != null)
            {
                toStoneTile.UsesLeft = toFlipperBrickSave.UsesLeft;
            }
            else if (toMoveStoneTile != null && toFlipperBrickSave != null)
            {
                toMoveStoneTile.UsesLeft = toFlipperBrickSave.UsesLeft;
            }

            RailTile toRailTile = tile as RailTile;
            FlipperRailTileSaveData toFlipperRailSave = saveData as FlipperRailTileSaveData;
            if (toRailTile != null && toFlipperRailSave != null)
            {
                toRailTile.LeftOrDownDistance = toFlipperRailSave.LeftOrDownDistance;
                toRailTile.RightOrUpDistance = toFlipperRailSave.RightOrUpDistance;
                toRailTile.IsVertical = toFlipperRailSave.IsVertical;
            }

            TeleporterStartTile toTeleporterStartTile = tile as TeleporterStartTile;
            TeleporterEndTile toTeleporterEndTile = tile as TeleporterEndTile;
            FlipperTeleporterTileSaveData toTeleporterSave = saveData as FlipperTeleporterTileSaveData;
            // Start and end teleporters share one save type; the same TeleporterIndex is copied to
            // whichever of the two the tile is.
            if (toTeleporterSave != null)
            {
                if (toTeleporterStartTile != null)
                {
                    toTeleporterStartTile.TeleporterIndex = toTeleporterSave.TeleporterIndex;
                }
                else if (toTeleporterEndTile != null)
                {
                    toTeleporterEndTile.TeleporterIndex = toTeleporterSave.TeleporterIndex;
                }
            }

            PlatformCounterTile toPlatformCounterTile = tile as PlatformCounterTile;
            FlipperCounterTileSaveData toPlatformCounterSave = saveData as FlipperCounterTileSaveData;
            if (toPlatformCounterTile != null && toPlatformCounterSave != null)
            {
                toPlatformCounterTile.UpdateMoveRemainingAmount(toFlipperCounterSave.FlipsRemaining);
            }

            TextTile toTextTile = tile as TextTile;
            FlipperTextTileSaveData toTextTileSave = saveData as FlipperTextTileSaveData;
            if (toTextTile != null && toTextTileSave != null)
            {
                toTextTile.UpdateText(toTextTileSave.Message);
            }
        }

        /// <summary>
        /// Waits on the tiles in array order, one frame at a time. TileLoaded on tile i runs as
        /// soon as tiles 0 to i are ready and before later tiles are checked, so it cannot count on
        /// later tiles having finished.
        /// </summary>
        private IEnumerator WaitUntilAllTilesAreReady()
        {
            for (int i = 0; i < Tiles.Length; i++)
            {
                // continue to wait until the tile is ready
                while(Tiles[i].IsReady == false)
                {
                    yield return null;
                }
                
                // do any custom work for situations where all tiles are now loaded.
                Tiles[i].TileLoaded();
            }
        }

        /// <summary>
        /// Builds a grid array sized to the tiles, adds a border if asked, stores each tile at its
        /// truncated position, and sets the tile's world position and parent. Indexing starts at 0
        /// rather than at the minimum, so tiles at (0,0) and (3,1) give a 4 by 2 array.
        /// </summary>
        public void CreateLevelArray(BaseTile[] tiles, bool generateBorder, out BaseTile[,] levelArrayFromTiles)
        {
            // Create array of the correct size.
            Vector2 minPoint = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 maxPoint = new Vector2(float.MinValue, float.MinValue);
            for (int i = 0; i < tiles.Length; i++)
            {
                minPoint.x = Mathf.Min(tiles[i].TilePosition.x, minPoint.x);
                minPoint.y = Mathf.Min(tiles[i].TilePosition.y, minPoint.y);
                maxPoint.x = Mathf.Max(tiles[i].TilePosition.x, maxPoint.x);
                maxPoint.y = Mathf.Max(tiles[i].TilePosition.y, maxPoint.y);
            }

            levelArrayFromTiles = new BaseTile[(int)maxPoint.x + 1, (int)maxPoint.y + 1]; // The maximum index at level Array Location+ 1.
            // This is replaced by an empty array on every call, including calls that build a
            // temporary array, so earlier toggle entries are lost.
            TogglableTileArray = new BaseTile[(int)maxPoint.x + 1, (int)maxPoint.y + 1]; // The maximum index at level Array Location+ 1.

            minimumPosition = new Vector3(minPoint.x, minPoint.y);
            maximumPosition = new Vector3(maxPoint.x, maxPoint.y);

            // The bounds are in grid cells, and multiplying by GRID_SIZE gives the world
            // rectangle: bounds (0,0) to (5,3) become world (0,0) to (10,6).
            if (generateBorder)
            {
                GenerateLevelBorder(minimumPosition * GRID_SIZE, maximumPosition * GRID_SIZE);
            }

            // Create all tiles necessary.
            for (int i = 0; i < tiles.Length; i++)
            {
                // Set the tiles correct position in the array.
                int x = (int)tiles[i].TilePosition.x;
                int y = (int)tiles[i].TilePosition.y;

                // Check if the location is already taken
                if (levelArrayFromTiles[x, y] != null)
                {
                    // When two tiles share a cell, the first one in the list keeps it. The later
                    // tile is not placed, moved or parented, though it stays in the tiles array.
                    Debug.LogWarning("Location " + x + "," + y + " already contains a tile! Cannot add " + tiles[i].Type.ToString() + " over top of " + levelArrayFromTiles[x, y].Type.ToString() + ". Skipping this tile!");
                    continue;
                }

                AddTileToPosition(x, y, tiles[i], ref levelArrayFromTiles);

                // World placement is measured from index 0, not from minimumPosition, as in
                // LevelArrayToWorldPosition.
                Vector3 worldPos = new Vector3(x * GRID_SIZE, y * GRID_SIZE);
                levelArrayFromTiles[x, y].transform.position = worldPos;
                levelArrayFromTiles[x, y].transform.parent = tileHolder.transform;
            }

            midPosition.transform.position = minimumPosition + maximumPosition;
        }

        /// <summary>
        /// Create a border around the level to hide the sides during flips.
        /// </summary>
        private void GenerateLevelBorder(Vector3 minPosition, Vector3 maxPosition)
        {
            // The corners are inset by 0.9 on x and y, so world bounds (0,0) to (10,6) give
            // corners (0.9,0.9), (0.9,5.1), (9.1,5.1) and (9.1,0.9), visited in that order.
            Transform borderArt = new GameObject("BorderArt").transform;
            borderArt.parent = transform;

            Vector3 borderOffset = new Vector3(0.9f, 0.9f, 0.0f);
            Vector3 borderMinPosition = minPosition + borderOffset;
            Vector3 borderMaxPosition = maxPosition - borderOffset;

            Vector3[] borderCornerPositions = new Vector3[4];
            borderCornerPositions[0] = borderMinPosition;
            borderCornerPositions[1] = new Vector3(borderMinPosition.x, borderMaxPosition.y, borderMinPosition.z);
            borderCornerPositions[2] = borderMaxPosition;
            borderCornerPositions[3] = new Vector3(borderMaxPosition.x, borderMinPosition.y, borderMaxPosition.z);

            for (int index = 0; index < borderCornerPositions.Length; index++)
            {
                // The modulo joins the last corner back to the first, giving four segments.
                int nextCornerPositionIndex = (index + 1) % borderCornerPositions.Length;
                GameObject borderArtBit = LevelBorder.CreateBorder(
                    borderCornerPositions[index],
                    borderCornerPositions[nextCornerPositionIndex]);
                borderArtBit.transform.parent = borderArt;

                LevelBorder toLevelBorder = borderArtBit.AddComponent<LevelBorder>();
                toLevelBorder.InitialiseBorder();
            }
        }

        public Vector2 WorldPosToLevelArrayPos(Vector3 pos)
        {
            // Tiles stand at their index times GRID_SIZE from the world origin, whatever the
            // smallest index is.
            Vector3 arrayPos = pos / GRID_SIZE;
            // Mathf.Round snaps to the nearest cell: world (5.2, 3.9) becomes (2.6, 1.95) and then
            // (3, 2). A value exactly halfway, such as 2.5, rounds to the even integer 2.
            arrayPos.x = Mathf.Round(arrayPos.x);
            arrayPos.y = Mathf.Round(arrayPos.y);

            // Make sure it is at least on the tiles
            if(LevelArray != null)
            { 
                // Results below zero become 0; when LevelArray is null, no clamping is done.
                arrayPos.x = Mathf.Clamp(arrayPos.x, 0, LevelArray.GetLength(0));
                arrayPos.y = Mathf.Clamp(arrayPos.y, 0, LevelArray.GetLength(1));
            }

            return new Vector2(arrayPos.x, arrayPos.y);
        }

        public bool IsPlayerAtArrayPosition(Vector2 arrayPosition)
        {
            // Check both the tile position in case the position is in the middle or locked in with a movement tile
            Vector2 playerTilePosition = GetPlayerTilePosition();
            // A squared distance under 0.0001 counts positions within 0.01 cells as equal, which
            // absorbs float error in the stored positions.
            if(Vector2.SqrMagnitude(arrayPosition - playerTilePosition) < 0.0001f)
            {
                return true;
            }

            Vector2 playerArrayPositionFromWorld = GetPlayerArrayPositionFromWorld();
            if (Vector2.SqrMagnitude(arrayPosition - playerArrayPositionFromWorld) < 0.0001f)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both player queries return Vector2.zero when there is no FlipperManager, and that value
        /// cannot be told apart from cell (0,0).
        /// </summary>
        public Vector2 GetPlayerArrayPositionFromWorld()
        {
            Vector2 playerArrayWorldPosition = Vector2.zero;

            FlipperManager GameManager = FlipperManager.Instance;
            if (GameManager != null)
            {
                playerArrayWorldPosition = WorldPosToLevelArrayPos(GameManager.PlayerCharacter.CenterPosition);
            }

            return playerArrayWorldPosition;
        }

        public Vector2 GetPlayerTilePosition()
        {
            Vector2 playerArrayTilePosition = Vector2.zero;

            FlipperManager GameManager = FlipperManager.Instance;
            if (GameManager != null)
            {
                playerArrayTilePosition = GameManager.PlayerCharacter.CurrentArrayPosition;
            }

            return playerArrayTilePosition;
        }

        public BaseTile WorldPositionToLevelTile(Vector3 pos)
        {
            Vector2 playerPos = WorldPosToLevelArrayPos(pos);

            return GetLevelTileAtPosition(playerPos);
        }

        /// <summary>
        /// Writes into LevelArray with truncated positions, so (2.9, 1.0) writes to cell (2, 1).
        /// </summary>
        public void AddTileToPosition(Vector2 pos, BaseTile tile)
        {
            AddTileToPosition((int)pos.x, (int)pos.y, tile, ref LevelArray);
        }

        /// <summary>
        /// An out-of-range position is ignored. An occupied cell is replaced with a warning, and
        /// the replaced tile is neither destroyed nor cleaned up.
        /// </summary>
        public void AddTileToPosition(int x, int y, BaseTile tile, ref BaseTile[,] levelArray)
        {
            if(IsLevelArrayPositionValid(x, y, ref levelArray) == false)
            {
                return;
            }

            // Overwrite if there is already something at the position.
            if (levelArray[x, y] != null)
            {
                Debug.LogWarning("Warning, Tile " + levelArray[x, y].Type.ToString() + " is being overwritten at position " + x + "," + y);
            }

            levelArray[x, y] = tile;
        }

        public void DestroyTileAtPosition(int x, int y)
        {
            DestroyTileAtPosition(new Vector2(x, y));
        }

        public void DestroyTileAtPosition(Vector2 pos)
        {
            DestroyTileAtPosition(pos, ref LevelArray);
        }

        /// <summary>
        /// The tile is looked up before its cell is cleared so that it can still be cleaned up; an
        /// empty or invalid cell does nothing beyond the lookup.
        /// </summary>
        public static void DestroyTileAtPosition(Vector2 pos, ref BaseTile[,] levelArray)
        {
            // Get the tile and call cleanup on it. 
            BaseTile tile = GetLevelTileAtPosition(pos, ref levelArray);

            // Remove the tile from the array.
            RemoveTileFromArray(pos, ref levelArray);

            // Clean Up.
            if (tile != null)
            {
                tile.CleanUpTile();
            }
        }

        public void RemoveTileFromArray(Vector2 pos)
        {
            RemoveTileFromArray(pos, ref LevelArray);
        }

        /// <summary>
        /// Only the array slot is cleared; unlike DestroyTileAtPosition, the tile object is left
        /// alone.
        /// </summary>
        public static void RemoveTileFromArray(Vector2 pos, ref BaseTile[,] levelArray)
        {
            if (IsLevelArrayPositionValid(pos, ref levelArray))
            {
                levelArray[(int)pos.x, (int)pos.y] = null;
            }
        }

        public Vector3 LevelArrayToWorldPosition(Vector2 arrayPos)
        {
            // The array position is truncated, so fractional positions snap down; tiles stand at
            // their index times GRID_SIZE from the world origin (CreateLevelArray).
            Vector3 worldPos = GRID_SIZE * new Vector3((int)arrayPos.x, (int)arrayPos.y, 0.0f);

            return worldPos;
        }

        public Vector3 LevelTileToWorldTopPosition(BaseTile tile)
        {
            // This function will return the world position at the top of a tile object.
            // Currently assumed to work only for flat tiles. Therefore, the offset
            // is directly half the tile height.
            return LevelArrayToWorldPosition(tile.TilePosition) + (Vector3.up * 1.0f);            
        }

        /// <summary>
        /// Walks upward from destinationTile while the cell above holds a traversable tile, and
        /// returns the highest tile reached. Each step uses one unit of the limit, and the result
        /// is null once the limit drops below zero. With a limit of 1, a single traversable tile at
        /// y+1 is returned, but traversable tiles at both y+1 and y+2 use up the limit and give
        /// null. A limit of zero or less means maximumPosition.y.
        /// </summary>
        public BaseTile GetHighestValidLevelTile(BaseTile destinationTile, int maxTileDistance)
        {
            if(destinationTile == null)
            {
                return null;
            }

            int tileDistanceLimit = maxTileDistance;
            if (tileDistanceLimit <= 0)
            {
                tileDistanceLimit = (int)maximumPosition.y;
            }

            BaseTile topValidTile = destinationTile;

            float tilePositionY = destinationTile.TilePosition.y + 1.0f;
            while (tilePositionY < LevelArray.GetLength(1) && tileDistanceLimit >= 0)
            {
                BaseTile tileAbove = GetLevelTileAtPosition(new Vector2(destinationTile.TilePosition.x, tilePositionY));
                // An empty cell and a non-traversable tile both end the climb, and the climb also
                // stops at the top row of the array.
                if (tileAbove == null || (tileAbove != null && tileAbove.Traversable == false))
                {
                    break;
                }

                tileDistanceLimit--;
                tilePositionY++;
                topValidTile = tileAbove;
            }

            return (tileDistanceLimit < 0) ? null : topValidTile;
        }
        #endregion
        #region Level Accessors
        public bool IsLevelArrayPositionValid(Vector3 pos)
        {
            return IsLevelArrayPositionValid((int)pos.x, (int)pos.y, ref LevelArray);
        }

        public bool IsLevelArrayPositionValid(int x, int y)
        {
            return IsLevelArrayPositionValid(x, y, ref LevelArray);
        }

        public static bool IsLevelArrayPositionValid(Vector3 pos, ref BaseTile[,] levelArray)
        {
            return IsLevelArrayPositionValid((int)pos.x, (int)pos.y, ref levelArray);
        }

        /// <summary>
        /// The shared bounds check behind every lookup and write. A null array logs a warning and
        /// fails, and any index outside 0 to length minus one fails without logging. The float
        /// overloads truncate first, so -0.5 becomes 0 and passes.
        /// </summary>
        public static bool IsLevelArrayPositionValid(int x, int y, ref BaseTile[,] levelArray)
        {
            if (levelArray == null)
            {
                Debug.LogWarning("Level Array has not been initialised when trying to access it!");
                return false;
            }

            if (x < 0 || y < 0 || x >= levelArray.GetLength(0) || y >= levelArray.GetLength(1))
            {
                return false;
            }

            return true;
        }

        public BaseTile GetLevelTileAtPosition(Vector2 pos)
        {
            return GetLevelTileAtPosition(pos, ref LevelArray);
        }

        public static BaseTile GetLevelTileAtPosition(Vector2 pos, ref BaseTile[,] levelArray)
        {
            if(IsLevelArrayPositionValid(pos, ref levelArray) == false)
            {
                return null;
            }

            return levelArray[(int)pos.x, (int)pos.y];
        }

        /// <summary>
        /// The togglable array has the same size as LevelArray, so the same cell coordinates apply.
        /// </summary>
        public BaseTile GetTogglableTileAtPosition(Vector2 tilePosition)
        {
            return GetTogglableTileAtPosition((int)tilePosition.x, (int)tilePosition.y);
        }

        public BaseTile GetTogglableTileAtPosition(int x, int y)
        {
            if (IsLevelArrayPositionValid(x, y, ref TogglableTileArray) == false)
            {
                return null;
            }

            return TogglableTileArray[x, y];
        }

        public void AddToggleTileToTogglableArray(Vector2 pos, BaseTile tile)
        {
            AddToggleTileToTogglableArray((int)pos.x, (int)pos.y, tile, ref TogglableTileArray);
        }

        /// <summary>
        /// Unlike AddTileToPosition, an occupied cell is replaced without a warning.
        /// </summary>
        public void AddToggleTileToTogglableArray(int x, int y, BaseTile tile, ref BaseTile[,] toggleArray)
        {
            if (IsLevelArrayPositionValid(x, y, ref toggleArray) == false)
            {
                return;
            }

            toggleArray[x, y] = tile;
        }
        #endregion
        #region Tile Locking
        /// <summary>
        /// Setup everything required for locking a tile.
        /// </summary>
        private void InitialiseLocks()
        {
            // Every pool tile is a BaseTile component on one shared LockedTiles object, so the
            // pool tiles share one transform. Each is a non-traversable Lock tile parked at
            // Vector2.down, which is outside every level array.
            LockedTiles = new List<BaseTile>();
            LockTileStack = new Stack<BaseTile>();
            GameObject lockholder = new GameObject("LockedTiles");
            lockholder.transform.parent = tileHolder.transform;

            for (int i = 0; i < LOCK_TILE_LIMIT; i++)
            {
                BaseTile NewLockTile = lockholder.AddComponent<BaseTile>();
                NewLockTile.Type = BaseTile.TileType.Lock;
                NewLockTile.TilePosition = Vector2.down;
                NewLockTile.Traversable = false;
                LockTileStack.Push(NewLockTile);
            }
        }

        /// <summary>
        /// Replaces the current set of locks with one lock per location. Releasing once up front
        /// and passing false below keeps the earlier locations of this same call from being
        /// released again.
        /// </summary>
        public void LockTilesAtPositions(ref List<Vector2> arrayLockLocations)
        {
            if (LockedTiles.Count != 0)
            {
                ReleaseLockedTiles();
            }

            for (int i = 0; i < arrayLockLocations.Count; i++)
            {
                LockTileAtSingleLocation(arrayLockLocations[i], false);
            }
        }

        /// <summary>
        /// A movement tile in the cell is flagged as locked, and an empty cell receives a tile from
        /// the pool. Any other tile is left as it is and is not recorded. An out-of-range location
        /// also takes a pool tile, which is not placed but is still recorded and is returned on
        /// release. Only LOCK_TILE_LIMIT pool tiles can be out at once; after that, Pop on the
        /// empty stack throws InvalidOperationException.
        /// </summary>
        public void LockTileAtSingleLocation(Vector2 singleLockLocation, bool releaseLockedTiles = true)
        {
            // Release all locked tiles currently.
            if(releaseLockedTiles)
            {
                ReleaseLockedTiles();
            }

            BaseTile tile = GetLevelTileAtPosition(singleLockLocation);
            MovementTile toMovementTile = tile as MovementTile;
            if (toMovementTile != null)
            {
                toMovementTile.IsTileLocked = true;
                LockedTiles.Add(toMovementTile);
            }
            else if (tile == null)
            {
                tile = LockTileStack.Pop();
                tile.TilePosition = singleLockLocation;
                AddTileToPosition(singleLockLocation, tile);

                // Store it as it may need to be changed back.
                LockedTiles.Add(tile);
            }
        }

        /// <summary>
        /// Reverses both kinds of lock. Movement tiles are unflagged; pool tiles have their cell
        /// cleared, go back to Vector2.down and return to the stack. The list is then emptied.
        /// </summary>
        public void ReleaseLockedTiles()
        {
            for (int i = 0; i < LockedTiles.Count; i++)
            {
                BaseTile singleLockedTile = LockedTiles[i];
                if (singleLockedTile != null)
                {
                    MovementTile toMovementTile = LockedTiles[i] as MovementTile;
                    if (toMovementTile != null)
                    {
                        toMovementTile.IsTileLocked = false;
                    }

                    if (singleLockedTile.Type == BaseTile.TileType.Lock)
                    {
                        // Move singleLockedTile from current position back off the grid
                        RemoveTileFromArray(singleLockedTile.TilePosition);
                        singleLockedTile.TilePosition = Vector2.down;
                        LockTileStack.Push(singleLockedTile);
                    }
                }
            }

            // Just in case there has been some re-allocation.
            LockedTiles.Clear();
        }
        #endregion

        #region Prop Generation
        /// <summary>
        /// Places the prefabs found under Resources/MenuScenes at four fixed world positions 22
        /// units apart, each turned 180 degrees about Y, with prefab index i going to position i.
        /// </summary>
        public IEnumerator GenerateWorldSelectProps()
        {
            GameObject[] menuPropGameObjects = Resources.LoadAll<GameObject>("MenuScenes");
            Vector3[] positions = new Vector3[4]{
                new Vector3(10.0f,3.0f,0.0f),
                 new Vector3(32.0f,3.0f,0.0f),
                 new Vector3(54.0f,3.0f,0.0f),
                new Vector3(76.0f,3.0f,0.0f),
            };

            for (int index = 0; index < menuPropGameObjects.Length; index++)
            {
                GameObject menuProp = Instantiate(menuPropGameObjects[index], positions[index], Quaternion.Euler(0.0f, 180.0f, 0.0f));
                menuProp.transform.parent = PropHolder.transform;
            }
            yield return null;            
        }

        /// <summary>
        /// Shows one menu scene, chosen by casting FlipperManager's current level theme to an index
        /// into the loaded prefabs.
        /// </summary>
        public IEnumerator GenerateLevelSelectProps()
        {
            GameObject[] menuPropGameObjects = Resources.LoadAll<GameObject>("MenuScenes");

            GameObject menuProp = Instantiate(menuPropGameObjects[(int)FlipperManager.Instance.CurrentLevelTheme], new Vector3(22.0f, 13.0f, 0.0f), Quaternion.Euler(0.0f, 180.0f, 0.0f));
            menuProp.transform.parent = PropHolder.transform;           
            yield return null;
        }
        
        /// <summary>
        /// Go through the level and add props.
        /// </summary>
        private IEnumerator GenerateProps(BaseTile[,] levelArray, LevelTheme theme)
        {
            // Props are chosen from Resources/Props/<theme>. Nothing inside the loops yields, so
            // the whole pass runs within one frame.
            PropsPlaced = 0;

            GameObject[] levelPropGameObjects = Resources.LoadAll<GameObject>(PROPS_RESOURCES_LOCATION + theme.ToString());
            if(levelPropGameObjects.Length == 0)
            {
                Debug.LogError("No Props defined for level");
                yield break;
            }

            BaseProp[] levelProps = new BaseProp[levelPropGameObjects.Length];
            bool spawnProp = true;

            for (int index = 0; index < levelPropGameObjects.Length; index++)
            {
                // Save a reference to the prop component as this will be checked loads of times.
                levelProps[index] = levelPropGameObjects[index].GetComponent<BaseProp>();
                // ResetParameters runs on each prefab's component rather than on an instance,
                // before any placement in this pass.
                levelProps[index].ResetParameters();
            }

            // Scans column by column, with x outer and y inner. After a valid tile gets a
            // placement attempt, spawning pauses. Each later valid tile turns it back on when
            // Random.value exceeds 0.25, about three times in four, which thins out props on
            // neighbouring tiles in a column.
            for (int tileX = 0; tileX < levelArray.GetLength(0); tileX++)
            {
                for (int tileY = 0; tileY < levelArray.GetLength(1); tileY++)
                {
                    // Go through the tiles.
                    BaseTile tile = levelArray[tileX, tileY];

                    if (BaseProp.ValidSpawnTile(tile))
                    {
                        if (spawnProp == false)
                        {
                            if (Random.value > 0.25f)
                            {
                                spawnProp = true;
                            }
                        }
                        if (spawnProp == false)
                        {
                            continue;
                        }

                        // Start at a random place in the prop index and iterate through, looking for a prop that is valid at the provided position.
                        int startProp = Random.Range(0, levelProps.Length);
                        int currentProp = startProp;

                        // Tries every prop once, wrapping around: with 3 props and a start of 2,
                        // the order is 2, 0, 1. The first SpawnProp that returns true counts as
                        // placed, and spawning pauses afterwards even if none succeeded.
                        do
                        {
                            if (levelProps[currentProp].SpawnProp(tile, this, theme, ref levelArray))
                            {
                                PropsPlaced++;
                                break;
                            }

                            currentProp = (currentProp + 1) % levelProps.Length;
                        }
                        while (currentProp != startProp);

                        spawnProp = false;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Clean up a Level
        /// </summary>
        public void CleanUpTileArray()
        {
            // Destroys every cell and calls CleanUpTile on each tile found, including any pool
            // lock tiles placed in empty cells. LockedTiles is then emptied, so a later release
            // does not touch the destroyed tiles.
            for (int i = 0; i < LevelArray.GetLength(0); i++)
            {
                for (int j = 0; j < LevelArray.GetLength(1); j++)
                {
                    DestroyTileAtPosition(i, j);
                }
            }

            LockedTiles.Clear();
            LockedTiles = new List<BaseTile>();
        }

        /// <summary>
        /// From the given array position, get to the closest tile below in the array.
        /// </summary>
        public BaseTile GetClosestTileBelow(Vector2 arrayPosition, int maxTileDistance = -1)
        {
            // Searches downward starting at arrayPosition itself and returns the first traversable
            // tile, or null. The limit counts extra cells: a start at y 5 with a limit of 2 checks
            // y 5, 4 and 3. A limit of zero or less means maximumPosition.y, and the search also
            // stops below row 0.
            BaseTile closestTileBelow = null;

            int tileDistanceLimit = maxTileDistance;
            if(tileDistanceLimit <= 0)
            {
                tileDistanceLimit = (int)maximumPosition.y;
            }

            while (arrayPosition.y >= 0 && tileDistanceLimit >= 0)
            {
                closestTileBelow = GetLevelTileAtPosition(arrayPosition);
                if (closestTileBelow != null && closestTileBelow.Traversable)
                {
                    break;
                }

                closestTileBelow = null;
                arrayPosition.y--;
                tileDistanceLimit--;
            }

            return closestTileBelow;
        }

        protected override void OnDestroy()
        {
            // A manager destroyed before any level array was built has no tiles to clean up.
            if (LevelArray != null)
            {
                CleanUpTileArray();
            }

            // The whole GameObject of BombLoadingIcon is destroyed along with the manager, and the
            // reference is cleared.
            if(BombLoadingIcon != null)
            {
                Destroy(BombLoadingIcon.gameObject);
                BombLoadingIcon = null;
            }
        }

        /// <summary>
        /// Builds names such as World_01_Level_007 for theme World_01 and level 7; D3 pads to three
        /// digits, while 1234 keeps all four.
        /// </summary>
        public static string GetLevelName(LevelTheme theme, int levelNumber)
        {
            return theme.ToString() + "_Level_" + levelNumber.ToString("D3");
        }

        public void UpdateLevelTheme(LevelTheme newTheme)
        {
        }

        /// <summary>
        /// These overrides have no body and do not call the base methods.
        /// </summary>
        protected override void OnEnable() { }
        protected override void OnDisable() { }

        /// <summary>
        /// Expands the given bounds by six cells on every side, writes the larger bounds back
        /// through the refs, and appends Border save entries around the edge of that rectangle. The
        /// column cases cover the left and right columns, corners included, and the row cases fill
        /// the top and bottom rows between them. Bounds (0,0) to (4,3) become (-6,-6) to (10,9) and
        /// add 16 + 16 + 15 + 15 = 62 entries.
        /// </summary>
        public static void CreateBorderTiles(ref Vector2 minimumPos, ref Vector2 maximumPos, ref List<FlipperTileSaveData> allTiles)
        {
            float BORDER_COUNT = 6.0f;
            minimumPos.x = minimumPos.x - BORDER_COUNT;
            minimumPos.y = minimumPos.y - BORDER_COUNT;
            maximumPos.x = maximumPos.x + BORDER_COUNT;
            maximumPos.y = maximumPos.y + BORDER_COUNT;

            // currentPos is a copy of minimumPos, so stepping it leaves the bounds unchanged.
            for (Vector2 currentPos = minimumPos; currentPos.x <= maximumPos.x; ++currentPos.x)
            {
                for (currentPos.y = minimumPos.y; currentPos.y <= maximumPos.y; ++currentPos.y)
                {
                    // If on the edge of the level, generate level sides.  Top and bottom are one larger than the left and right.
                    if (currentPos.x == minimumPos.x)
                    {
                        allTiles.Add(new FlipperTileSaveData(currentPos, BaseTile.TileType.Border));
                    }
                    else if (currentPos.x == maximumPos.x)
                    {
                        allTiles.Add(new FlipperTileSaveData(currentPos, BaseTile.TileType.Border));
                    }
                    else if (currentPos.y == maximumPos.y && currentPos.x > minimumPos.x && currentPos.x <= maximumPos.x + 1)
                    {
                        allTiles.Add(new FlipperTileSaveData(currentPos, BaseTile.TileType.Border));
                    }
                    else if (currentPos.y == minimumPos.y && currentPos.x >= minimumPos.x + 1 && currentPos.x < maximumPos.x)
                    {
                        allTiles.Add(new FlipperTileSaveData(currentPos, BaseTile.TileType.Border));
                    }
                }
            }

            // When the expanded minimum is negative on either axis, every entry in allTiles,
            // including those already in the list, is shifted by minus the minimum on both axes.
            // With a minimum of (-6,-6), the border corner moves to (0,0) and a tile at (0,0)
            // moves to (6,6). The ref minimum itself keeps its negative value.
            if (minimumPos.x < 0 || minimumPos.y < 0)
            {
                for (int tileIndex = 0; tileIndex < allTiles.Count; tileIndex++)
                {
                    allTiles[tileIndex].ArrayPosition.x = allTiles[tileIndex].ArrayPosition.x - minimumPos.x;
                    allTiles[tileIndex].ArrayPosition.y = allTiles[tileIndex].ArrayPosition.y - minimumPos.y;
                }
            }
        }
    }
}
