/*
 * Builds a rail of start, randomly chosen middle and end art pieces along a row or column of level
 * cells, and detaches the pieces to the level's PropHolder. Once the rail is initialised, a
 * coroutine spins the wheels each frame in proportion to the tile's x movement, and dust emission
 * is switched on. Animator bools and a trigger report moving, direction and turning.
 */
using System.Collections;
using UnityEngine;

namespace Briteto
{
    public class RailTileArt : BaseTileArt
    {
        public Transform[] RailWheels;
        public GameObject StartRailArt;
        public GameObject[] MiddleRailArtArray;
        public GameObject EndTileArt;
        public ParticleSystem[] DustParticles;
        public Animator RailTileAnimator;

        public const float WHEEL_SPEED_MULTIPLIER = 5000;

        public Transform FoxLocator;

        private Vector3 previousTransformPoint;
        protected float currentSpeed;

        private void Start()
        {
            // Dust stays off until InitialiseRailTile turns it on.
            for(int i = 0; i < this.DustParticles.Length; i++)
            {
                this.DustParticles[i].enableEmission = false;
            }
        }

        public void InitialiseRailTile(Vector2 StartArrayLocation, Vector2 EndArrayLocation)
        {
            GenerateRail(StartArrayLocation, EndArrayLocation);
            // The wheel loop never exits by itself; it runs until the object is disabled or
            // destroyed or its coroutines are stopped.
            StartCoroutine(RotateWheels());
            for (int i = 0; i < this.DustParticles.Length; i++)
			{
				this.DustParticles[i].enableEmission = true;
    		}
        }

        public void CharacterTurningAround()
        {
            RailTileAnimator.SetTrigger("CharacterTurning");
        }

        //indicates whether we are moving in the same indexing direction as the conveyor tiles in the level
        public void RailTileMoving(bool directionStandard)
        {
            RailTileAnimator.SetBool("DirectionStandard", directionStandard);
            RailTileAnimator.SetBool("IsMoving", true);
        }

        public void RailTileStopped()
        {
            ResetAnimationVariables();
        }

        public void ResetAnimationVariables()
        {
            RailTileAnimator.SetBool("IsMoving", false);
            RailTileAnimator.SetBool("DirectionStandard", false);
            RailTileAnimator.ResetTrigger("CharacterTurning");
        }

        public IEnumerator RotateWheels()
        {
            this.previousTransformPoint = transform.position;
            while (true)
            {
                yield return null;
                // Only the x displacement since the previous frame counts. Vertical movement
                // leaves the wheels still, and moving toward negative x turns them the other way.
                this.currentSpeed = (this.transform.position - this.previousTransformPoint).x;

                for(int i = 0; i < RailWheels.Length; i++)
                {
                    // The turn in degrees about local z is displacement × deltaTime × 5000: moving
                    // 0.01 in x with deltaTime 0.016 turns each wheel 0.8 degrees.
                    RailWheels[i].Rotate(new Vector3(0f, 0f, 1f), this.currentSpeed*(Time.deltaTime * WHEEL_SPEED_MULTIPLIER), Space.Self);
                }

				previousTransformPoint = transform.position;
            }
        }

        #region Rail Generation

        protected void GenerateRail(Vector2 StartArrayLocation, Vector2 EndArrayLocation)
        {
            FlipperLevelManager level = FlipperManager.Instance.CurrentLevel;

            Vector2 diff = EndArrayLocation - StartArrayLocation;
            Vector2 dir = diff.normalized;

            int nDistance = 0;

            // Length comes from x when the rail runs toward positive x and from y otherwise. An
            // end at lower x and y than the start gives nDistance ≤ 0, and no rail is built. Start
            // (2,5) and end (6,5) give nDistance 4 and dir (1,0).
            if(diff.x > 0)
            {
                nDistance = Mathf.RoundToInt(diff.x);
            }
            else
            {
                nDistance = Mathf.RoundToInt(diff.y);
            }

            if (nDistance > 0 && StartArrayLocation != EndArrayLocation)
            {
                GameObject[] RailArt = GetSortedRailObjects(nDistance);

                for (int i = 0; i < RailArt.Length; i++)
                {
                    // Each piece's local offset is read before reparenting and added on top of its
                    // cell's world position. With start (2,5) and end (6,5), the five pieces land
                    // on cells (2,5) to (6,5).
                    Vector3 artLocalPosition = RailArt[i].transform.localPosition;
                    Vector2 target = StartArrayLocation + (dir * i);

                    // Parenting to PropHolder keeps the rail where it was built when this tile
                    // moves.
                    RailArt[i].transform.parent = level.PropHolder.transform;
                    RailArt[i].transform.position = level.LevelArrayToWorldPosition(target) + artLocalPosition;
                }
            }
        }

        protected GameObject[] GetSortedRailObjects(int distance)
        {
            // There is one slot per cell including both ends, so a distance of 4 gives 5 slots.
            // The first and last slots hold the StartRailArt and EndTileArt objects themselves,
            // not copies.
            distance += 1; 
            if(distance <= 0)
            {
                return null;
            }

            GameObject[] objects = new GameObject[distance];
            objects[0] = this.StartRailArt;

            for (int middleIndex = 1; middleIndex < distance - 1; middleIndex++)
            {
                objects[middleIndex] = Instantiate(this.MiddleRailArtArray[Random.Range(0, this.MiddleRailArtArray.Length)]);

                // About half the middle copies are mirrored in x by negating their x scale.
                if (Random.value > 0.5f)
                {
                    Vector3 v3 = objects[middleIndex].transform.localScale;
                    v3.x *= -1;
                    objects[middleIndex].transform.localScale = v3;
                }
            }

            objects[(distance - 1)] = this.EndTileArt;

            for (int middleIndex = 0; middleIndex < this.MiddleRailArtArray.Length; ++middleIndex)
            {
                // The templates are hidden after cloning; each clone has the active state its
                // template had when it was copied.
                this.MiddleRailArtArray[middleIndex].SetActive(false);
            }

            return objects;
        }

        #endregion
    }
}
