/*
 * Decides whether a prop may appear at a tile and, if so, clones and places it. SpawnProp is
 * called on the prefab itself. It may reject the spawn by a falling chance, then checks tiles at
 * offsets from the candidate tile. If all checks pass, it instantiates a copy and calls PlaceProp
 * and then PropLoaded on that copy, so subclasses find currentLevel and theme already set when
 * PropLoaded runs. The propsSpawned counter belongs to the object SpawnProp is called on and is
 * cleared by ResetParameters.
 */
using UnityEngine;

namespace Briteto {
	public class BaseProp : TorusBehaviour {
		public const float CHANCE_REDUCED_PER_SPAWN = .5f;
		public const float PROP_BASE_Z_POS = 5f/2f;
		public const float PROP_CALCULATION_AMPLITUDE = .5f;
		public Vector2 ScaleRange = Vector2.one;
		public Vector2[] CheckLocations;
		public Vector2[] CheckTileRequiredLocations;
		public Vector2 XMovementRange;
		public bool CanFlip = true;
		public bool LowerChanceOnSubsequentSpawns;

		protected FlipperLevelManager currentLevel;
		protected FlipperLevelManager.LevelTheme theme;
		protected int propsSpawned;

		public void ResetParameters () {
			propsSpawned = 0;
		}

		public bool SpawnProp (BaseTile checkTile, FlipperLevelManager curLevel, FlipperLevelManager.LevelTheme propTheme, ref BaseTile[,] levelArray) {

			if (LowerChanceOnSubsequentSpawns) {
				// The chance halves with each earlier spawn: after 0 spawns it is 1, after 2
				// spawns it is 0.25, so any roll above 0.25 rejects.
				float reductionAmount = Mathf.Pow (CHANCE_REDUCED_PER_SPAWN, propsSpawned);

				if (Random.value > reductionAmount) {
					return false;
				}
			}

			// Null offset arrays become empty, so the loops below pass without checks.
			if (CheckLocations == null) {
				CheckLocations = new Vector2[0];
			}

			if (CheckTileRequiredLocations == null) {
				CheckTileRequiredLocations = new Vector2[0];
			}

			currentLevel = curLevel;
			theme = propTheme;

			Vector2 myTilePos = checkTile.TilePosition;

			// Every CheckLocations offset must hold no tile, a MovementTile, or an InteractTile
			// that is neither Death nor End_Point.
			for (int i = 0; i < CheckLocations.Length; i++) {
				Vector2 checkPos = myTilePos + CheckLocations [i];
				BaseTile check = FlipperLevelManager.GetLevelTileAtPosition (checkPos, ref levelArray);

				if (!CanPropSitBehindTile (check)) {
					return false;
				}
			}

			// Every CheckTileRequiredLocations offset must hold a Solid tile; an empty position
			// fails.
			for (int i = 0; i < CheckTileRequiredLocations.Length; i++) {
				Vector2 checkPos = myTilePos + CheckTileRequiredLocations [i];
				BaseTile check = FlipperLevelManager.GetLevelTileAtPosition (checkPos, ref levelArray);

				if (!ValidSpawnTile (check)) {
					return false;
				}
			}

			GameObject go = Instantiate (gameObject);
			BaseProp prop = go.GetComponent<BaseProp> ();

			// This counts on the object SpawnProp was called on, not on the new clone.
			propsSpawned += 1;
			prop.PlaceProp (checkTile, curLevel, theme, ref levelArray);
			prop.PropLoaded ();
			return true;
		}

		public virtual void PlaceProp (BaseTile tileLocation, FlipperLevelManager curLevel, FlipperLevelManager.LevelTheme propTheme, ref BaseTile[,] levelArray) {
			
			// A dir of -1 mirrors the prop: it negates the x offset range and the x scale below.
			int dir = (CanFlip && Random.value > 0.5f) ? -1 : 1;

			float scale = Random.Range (ScaleRange.x, ScaleRange.y);

			currentLevel = curLevel;
			theme = propTheme;
			Vector3 p = tileLocation.transform.position;

				// Flipping negates both bounds, so the sideways nudge goes to the other side of
				// the tile.
				p.x += Random.Range (XMovementRange.x * dir, XMovementRange.y * dir); //this extra movement 
				p.y += 1; //don't just place at the same height- lift up a bit
				// Depth is 2.5 + 0.5·sin(5x + y), staying between 2 and 3 and always giving the
				// same value for the same tile.
				p.z =  PROP_BASE_Z_POS + PROP_CALCULATION_AMPLITUDE* Mathf.Sin(tileLocation.TilePosition.x * 5 + tileLocation.TilePosition.y);



			transform.position = p;
			transform.localEulerAngles = new Vector3 (0f, 180f, 0f); //beacuse we are all about mirrors
			transform.parent = curLevel.PropHolder.transform;

			// The random factor multiplies the prefab's own scale rather than replacing it.
			Vector3 ls = transform.localScale * scale;

			ls.x *= dir;
			transform.localScale = ls;
		}

		public virtual void PropLoaded () {

		}

		public static bool ValidSpawnTile (BaseTile tile) {
			if (tile == null) {
				return false;
			}

			return ValidSpawnTile (tile.Type);
		}

		public static bool ValidSpawnTile (BaseTile.TileType tileType) {
			if (tileType == BaseTile.TileType.Solid) {
				return true;
			}

			return false;
		}

		private bool CanPropSitBehindTile (BaseTile tile) {
			if (tile == null) {
				return true;
			}

			MovementTile movementTile = tile as MovementTile;

			if (movementTile != null) {
				return true;
			}

			InteractTile interactTile = tile as InteractTile;

			if (interactTile != null) {
				if (interactTile.Type != BaseTile.TileType.Death && interactTile.Type != BaseTile.TileType.End_Point) {
					return true;
				}
			}

			return false;
		}

		protected override void OnEnable () {

		}

		protected override void OnDisable () {

		}
	}
}
