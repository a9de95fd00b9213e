/*
 * Defines the serializable description of one level: its number, flip and time targets, theme,
 * tutorial, border and start-direction flags, and an array of tiles. Tile subclasses carry extra
 * values for their kind, such as flip counts, teleporter indices, brick uses, rail distances and
 * text. A level is filled either directly through SetLevelData or by loading a text resource
 * asynchronously and copying the deserialized fields into the existing instance. Copying assigns
 * the tile array reference, so a loaded or copied level shares its tiles with the source.
 */
using System.Collections;

using UnityEngine;

namespace Briteto
{

    [System.Serializable]
    public class FlipperLevelData
    {
        #region Properties

        //Level Variables
        public FlipperLevelManager.LevelTheme LevelTheme;       //The theme this level falls into
        public FlipperTileSaveData[] Tiles;                     //Every tile in their correct formations and orders
        public int LevelNumber;                                 //level number in sequence
        public int Flips;                                       //target flip count
        public int Time;                                        //target time
        public bool HasPartyProp;                               //Whether or not there is a party prop in this level
        public bool CreateBorder = true;                        //Enables / Disables normalised border for this level
        public bool InvertStartDirection;                       //Bool if start direction is reversed for first flip
        public Tutorial.eTutorial LevelTutorial;                //Is this a tutorial and if it is ,which one?
        #endregion

        #region Initialisation
        /// <summary>
        /// Leaves CreateBorder at true through its field initialiser; every other field keeps its
        /// default value.
        /// </summary>
        public FlipperLevelData()
        {

        }

        /// <summary>
        /// Copies through LoadDataFromSave, so the Tiles array is shared with the source, not
        /// duplicated.
        /// </summary>
        public FlipperLevelData(FlipperLevelData saveData)
        {
            LoadDataFromSave(saveData);
        }
        #endregion

        #region Functions

        public void SetLevelData(int levelNo, int flips, int time, Tutorial.eTutorial levelTutorial, bool hasPartyProp, bool createBorder, bool invertStartDirection, FlipperLevelManager.LevelTheme theme, FlipperTileSaveData[] flipperTiles)
        {
            LevelNumber = levelNo;
            Flips = flips;
            Time = time;
            LevelTheme = theme;
            HasPartyProp = hasPartyProp;
            LevelTutorial = levelTutorial;
            CreateBorder = createBorder;
            InvertStartDirection = invertStartDirection;
            Tiles = flipperTiles;
        }

        /// <summary>
        /// Runs on the caller's MonoBehaviour and returns its Coroutine, so callers can yield until
        /// this instance is filled.
        /// </summary>
        public Coroutine LoadLevelData(MonoBehaviour parentBehaviour, string filename)
        {
            return parentBehaviour.StartCoroutine(LoadLevelDataCoroutine(filename));
        }

        /// <summary>
        /// Fills this instance in place. An empty name logs a warning, a missing asset stops
        /// silently, and a failed deserialization logs an error; in each of these cases the current
        /// fields stay as they were.
        /// </summary>
        private IEnumerator LoadLevelDataCoroutine(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                Debug.LogWarning("Load File Path has not been set or does not exist!");
                yield break;
            }

            ResourceRequest request = Resources.LoadAsync<TextAsset>(filename);
            // Yields one frame at a time until the asynchronous load finishes.
            while (!request.isDone)
                yield return null;
            
            TextAsset textFile = request.asset as TextAsset;
            
            FlipperLevelData levelSaveData = null;
            if (!textFile)
                yield break;

            try
            {
                levelSaveData = FlipperSerializer.DeserializePolymorphism<FlipperLevelData>(textFile.bytes);
            }
            catch(System.Exception e)
            {
                Debug.LogError("Unable to convert binary formatter to Level Data.\nError: " + e.ToString());

                levelSaveData = null;
            }

            if (levelSaveData != null)
            {
                LoadDataFromSave(levelSaveData);
            }
        }

        /// <summary>
        /// Loads Level Data from serialized generic object of FlipperLevelData type
        /// </summary>
        /// <param name="saveData"></param>
        public void LoadDataFromSave(FlipperLevelData saveData)
        {
            // Copies field by field; Tiles is assigned by reference, not copied.
            LevelNumber = saveData.LevelNumber;
            Flips = saveData.Flips;
            Time = saveData.Time;
            HasPartyProp = saveData.HasPartyProp;
            LevelTutorial = saveData.LevelTutorial;
            LevelTheme = saveData.LevelTheme;
            CreateBorder = saveData.CreateBorder;
            InvertStartDirection = saveData.InvertStartDirection;
            Tiles = saveData.Tiles;
        }

        public override string ToString()
        {
            // Example output: "Briteto.FlipperLevelData: Level 3, Theme: World_02, Containing 40
            // Tiles".
            return base.ToString() + ": Level " + LevelNumber + ", Theme: " + LevelTheme.ToString() + ", Containing " + Tiles.Length + " Tiles";
        }
        #endregion

    }
	[System.Serializable]
    public class FlipperTileSaveData
    {
        #region Init
        public FlipperTileSaveData()
        {

        }

        /// <summary>
        /// Stores the Vector2 position as the two floats of an ArrayLocation.
        /// </summary>
        public FlipperTileSaveData(Vector2 pos, BaseTile.TileType type)
        {
            TileType = type;
            ArrayPosition = new ArrayLocation();
            ArrayPosition.x = pos.x;
            ArrayPosition.y = pos.y;
        }
        #endregion

        #region Data items

        [System.Serializable]
        public struct ArrayLocation
        {
            public float x;
            public float y;
        }

        public BaseTile.TileType TileType;
        public ArrayLocation ArrayPosition;
        #endregion
    }

    [System.Serializable]
    public class FlipperCounterTileSaveData : FlipperTileSaveData
    {
        /// <summary>
        /// Adds this tile's flip count; the position and type go through the base constructor.
        /// </summary>
        public FlipperCounterTileSaveData(Vector2 pos, BaseTile.TileType type, int flips) : base(pos, type)
        {
            FlipsRemaining = flips;
        }

        public int FlipsRemaining;
    }

	[System.Serializable]
    public class FlipperTeleporterTileSaveData : FlipperTileSaveData
    {
        /// <summary>
        /// Stores the teleporter index together with the position and type set by the base
        /// constructor.
        /// </summary>
        public FlipperTeleporterTileSaveData(Vector2 pos, BaseTile.TileType type, int teleporterIndex) : base(pos, type)
        {
            TeleporterIndex = teleporterIndex;
        }
        public int TeleporterIndex;
    }

    [System.Serializable]
    public class FlipperBrickTileSaveData : FlipperTileSaveData
    {
        /// <summary>
        /// The stepsRemaining argument is stored as UsesLeft.
        /// </summary>
        public FlipperBrickTileSaveData(Vector2 pos, BaseTile.TileType type, int stepsRemaining) : base(pos, type)
        {
            UsesLeft = stepsRemaining;
        }
        public int UsesLeft;
    }

    [System.Serializable]
    public class FlipperRailTileSaveData : FlipperTileSaveData
    {
        /// <summary>
        /// Stores two distances and an orientation flag; by the parameter names, IsVertical decides
        /// whether the distances count down and up or left and right.
        /// </summary>
        public FlipperRailTileSaveData(Vector2 pos, BaseTile.TileType type, int leftOrDownDist, int rightOrUpDist, bool isVertical) : base(pos, type)
        {
            LeftOrDownDistance = leftOrDownDist;
            RightOrUpDistance = rightOrUpDist;
            IsVertical = isVertical;
        }
        public int LeftOrDownDistance;
        public int RightOrUpDistance;
        public bool IsVertical;
    }

    [System.Serializable]
    public class FlipperTextTileSaveData : FlipperTileSaveData
    {
        /// <summary>
        /// Stores a text message with the tile, together with the position and type set by the base
        /// constructor.
        /// </summary>
        public FlipperTextTileSaveData(Vector2 pos, BaseTile.TileType type, string message) : base(pos, type)
        {
            Message = message;
        }
        public string Message;
    }
}
