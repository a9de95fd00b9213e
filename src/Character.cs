/*
 * Drives the player character on a tile grid and through the level start, death and level-complete
 * sequences. Each frame UpdateScript dispatches on State to a per-state handler, and StateChange
 * runs the exit actions of the old state, clears the animator flags, then runs the enter actions
 * of the new one. A move begins in SetEndDestination and advances one tile at a time.
 * GoToNextDestination plans a step with GetNextMovementState, and DestinationUpdate calls
 * PerformNextAction once the character is close to it, which snaps the character onto the tile and
 * plans the next step. These methods share nextDestinationStep, nextDestinationPosition,
 * FinalDestinationTile and CurrentArrayPosition, and lock tiles in the level manager. Animation
 * events reach CharacterEvent, which maps their names to sounds.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteto
{
	/// <summary>
	/// Registers with TorusBehaviourManager in Start, which then drives UpdateScript and
	/// LateUpdateScript.
	/// </summary>
	public class Character : TorusBehaviour 
	{
		/// <summary>
		/// INVALID is a hold state that DestinationUpdate ignores. It is set while the character
		/// snaps between steps and during the level-complete sequence. FALL and JUMPDOWN share one
		/// update path.
		/// </summary>
		public enum CharacterState
		{
			IDLE,
			RUN,
			MOVESTOP,
			FALL,
			JUMPDOWN,
			CLIMB,
			RIDE,
			DEAD,
			EXIT,
			ENTER,
			INTRO,
			TELEPORT,
			PARTYROOM,
			CHARACTERCUSTOMISATION,
			STASIS,
			INVALID
		}

		/// <summary>
		/// The values are indices into DeathAnimationDefaultAttempts and into playerDeathAnimators,
		/// so CharacterDeathPrefabs must list the objects in this order. Count stands for no
		/// preference and for no previous death.
		/// </summary>
		public enum DeathAnim
		{
			Angel,
			Electrocute,
			Rigid,

			Count
		}

		/// <summary>
		/// One planned step of a path: the tile to reach next and the state to be in while moving
		/// there.
		/// </summary>
		public struct DestinationInfo
		{
			public CharacterState destinationState;
			public BaseTile destinationTile;
		}

		/// <summary>
		/// Indexed by the 0-based poke index in PlayPokeAnimation and added to CenterPosition to
		/// place the marker, so its length must match POKE_ANIMATIONS_AVAILABLE.
		/// </summary>
		private readonly Vector3[] PokeAnimationOffsets = { new Vector3(0,-0.5f,0), new Vector3(0,0.4f,0), new Vector3(0,-0.75f,0) };
		public const int POKE_ANIMATIONS_AVAILABLE = 3;
		public const int LEVEL_COMPLETE_ANIMATIONS_AVAILABLE = 3;
		public const int CANNON_ENTER_ANIMATIONS = 2;
		public const int IDLE_ANIMATIONS_AVAILABLE = 4;

		public const int DEATH_ANIMATION_BASE_ATTEMPTS = 2;
		/// <summary>
		/// Pool weights per DeathAnim in enum order: Angel 2, Electrocute 0, Rigid 2. Electrocute
		/// only enters the pool when it is the preferred animation.
		/// </summary>
		private readonly int[] DeathAnimationDefaultAttempts = new int[] { DEATH_ANIMATION_BASE_ATTEMPTS, 0, DEATH_ANIMATION_BASE_ATTEMPTS };

		public float deathTargetZoomOffset = -100f;

		/// <summary>
		/// Set as a percentage. Awake divides it by 100 so PlayVO can compare it with Random.value,
		/// which lies in 0..1; 60 becomes 0.6.
		/// </summary>
		public float chanceToPlayVO = 60f;

		/// <summary>
		/// Set by StartCannonEnter; nothing in this class clears it.
		/// </summary>
		public bool IsEnteringCannon = false;

		//Offset to the CenterPosition to use as the target position for the camera.
		public Transform CameraTarget;
		public Transform TransformHips;
		public Transform TransformHat;
		public Transform TransformScarf;
		public Transform TransformRightFoot;
		public Transform TransformLeftFoot;
		public Animator animator;
		public GameObject[] CharacterDeathPrefabs;
		/// <summary>
		/// One Animator per instantiated death prefab, created in Start, in the same order as
		/// DeathAnim.
		/// </summary>
		private List<Animator> playerDeathAnimators;
		/// <summary>
		/// Starts at Count so that no animation loses weight on the first death.
		/// </summary>
		private DeathAnim previousDeathAnim = DeathAnim.Count;
		private DeathAnim currentDeathAnim;
		/// <summary>
		/// A value of -1 means nothing has played yet, so the first no-repeat pick may choose any
		/// index.
		/// </summary>
		private int lastPokeAnimation = -1;
		private int lastLevelCompleteAnimIndex = -1;
		private int previousIdleAnimation = -1;
		private int previousLandAnimation = -1;
		private int previousStartAnimation = -1;
		private FlipperManager flipperManager;
		public ParticleSystem deathParticles;
		public GameObject foxModelParent;
		public Transform petAnchorPoint;
		/// <summary>
		/// Values for the animator integer levelLandIndex, chosen by PickLandAnimation.
		/// LandAppStart is used only while the app is starting.
		/// </summary>
		public readonly int[] Land2TileBesideAnimations = new int[] { 1, 2 };
		public readonly int[] Land1TileAboveAnimations = new int[] { 3 };
		public readonly int[] Land1TileAnimations = new int[] { 4 };
		public readonly int LandAppStart = 5;
		/// <summary>
		/// The step currently being walked. RemoveCurrentDestination resets it to a null tile, and
		/// that ends the chain of steps.
		/// </summary>
		private DestinationInfo nextDestinationStep;
		/// <summary>
		/// World top of the step tile. DestinationUpdate measures its distance to this point, and
		/// the snap between steps moves onto it.
		/// </summary>
		private Vector3 nextDestinationPosition;
		/// <summary>
		/// fallOriginTile is the ledge jumped from, so FallUpdate skips it. fallArrivalTile makes
		/// sure the arrival snap starts only once. Both are cleared when FALL or JUMPDOWN is left.
		/// </summary>
		private BaseTile fallOriginTile;
		private BaseTile fallArrivalTile;
		/// <summary>
		/// Horizontal tile distance to the target, measured when the path is set. A value above 2
		/// makes RUN play the run animation instead of walk.
		/// </summary>
		private float xDistanceToDestination = 0;
		/// <summary>
		/// Seconds since the last random idle. A negative value pauses the timer:
		/// RandomIdleAnimationCheck and RestartIdleAnimationTime skip it, and
		/// StartIdleAnimationTimer restarts it at 0.
		/// </summary>
		private float idleTime = 0f;
		/// <summary>
		/// Handle of the latest snap started by ResetPlayerToBelowTilePosition, so that RideUpdate
		/// can stop it.
		/// </summary>
		private Coroutine repositionCharacterCoroutine = null;
		/// <summary>
		/// Keeps the FALL animation event from playing the fall sound more than once per fall.
		/// </summary>
		private bool hasPlayedFallingSound = false;
		private bool isInsideVehicle = false;
		/// <summary>
		/// True for a single frame after a turn or a fall ends. While it is set,
		/// CharacterInsideVehicle waits one frame before deciding.
		/// </summary>
		private bool shouldDelayVehicleCheck = false;
		/// <summary>
		/// The setter copies the value into the animator bool inVehicle, so assign through the
		/// property to keep the two in step.
		/// </summary>
		public bool IsInsideVehicle
		{
			get { return isInsideVehicle; }
			private set
			{
				isInsideVehicle = value;
				animator.SetBool("inVehicle", isInsideVehicle);
			}
		}
		private FlipperAudioManager audioManager = null;

		public CharacterState State { get; private set; }
		public Vector3 CenterPosition
		{
			// The transform sits at the feet. This point one unit higher is where the ground rays
			// start.
			get { return transform.position + Vector3.up; }
		}

        /// <summary>
        /// The grid cell one row above the standing tile. The standing tile is this plus
        /// Vector2.down.
        /// </summary>
        public Vector2 CurrentArrayPosition { get; private set; }
        public bool HasDestination { get; set; }
		public bool IsDead { get; set; }
		public BaseTile FinalDestinationTile { get; set; }
		public Transform CharacterParent { get; private set; }
		public int CannonAnimationIndex { get; private set; }
		public Vector3 CharacterPreviousPosition { get; set; }
		/// <summary>
		/// Previous minus current, so it points against the motion: moving from x 0 to x 1 gives
		/// (-1,0,0).
		/// </summary>
		public Vector3 MovementSinceLastFrame
		{
			get { return CharacterPreviousPosition - transform.position; }
		}

		/// <summary>
		/// Guards EnterStasis against entering twice. It is separate from State because State
		/// becomes STASIS only at the end of the frame.
		/// </summary>
		private bool inStasis = false;
		/// <summary>
		/// Count means no preference. It is reset to Count after each death.
		/// </summary>
		public DeathAnim PreferredDeathAnimation { get; set; }
        public bool IntroAnimationComplete { get; set; }

		/// <summary>
		/// Unlike CanCustomise, this is also false during ENTER and INTRO.
		/// </summary>
		public bool IsReady
		{
			get
			{
				if (State == CharacterState.DEAD || State == CharacterState.EXIT || State == CharacterState.ENTER ||
					State == CharacterState.INTRO || State == CharacterState.TELEPORT || State == CharacterState.PARTYROOM || 
					State == CharacterState.CHARACTERCUSTOMISATION || State == CharacterState.STASIS)
				{
					return false;
				}

				return true;
			}
		}

		public bool CanCustomise
		{
			get
			{
				if (State == CharacterState.DEAD || State == CharacterState.EXIT || State == CharacterState.TELEPORT || State == CharacterState.PARTYROOM
					|| State == CharacterState.CHARACTERCUSTOMISATION || State == CharacterState.STASIS)
				{
					return false;
				}

				return true;
			}
		}

		public CharacterCustomisation Customisation { get; private set; }


		/// <summary>
		/// The CharacterCustomisation component must be on the same GameObject. The saved outfit is
		/// loaded before anything else uses it.
		/// </summary>
		protected override void Awake()
		{
			Customisation = GetComponent<CharacterCustomisation>();
			Customisation.LoadSavedCharacterOutfit();

			PreferredDeathAnimation = DeathAnim.Count;
			// Converts the percentage once; running this again would divide the value a second
			// time.
			chanceToPlayVO = chanceToPlayVO / 100.0f;
		}

		protected override void OnEnable()
		{
		}

		protected override void OnDisable()
		{
		}

		// Use this for initialization
		private void Start()
		{
			audioManager = FlipperAudioManager.Instance;
			FinalDestinationTile = null;
			// Keeps the character alive across scene loads, so Start and its death-object setup
			// run only once.
			DontDestroyOnLoad(this);
			nextDestinationPosition = transform.position;
			flipperManager = FlipperManager.Instance;
			// From here on UpdateScript and LateUpdateScript are called by the manager instead of
			// Unity.
			TorusBehaviourManager.AddUpdate(this);
			TorusBehaviourManager.AddLateUpdate(this);
            CharacterParent = transform.parent;
            CharacterPreviousPosition = transform.position;

			// Death Animation init
			for(int i = 0; i < CharacterDeathPrefabs.Length; i++)
			{
				InitialiseDeathAnimation(CharacterDeathPrefabs[i]);
			}
		}

		/// <summary>
		/// Creates the list on first use. Each instance stays inactive under this transform, and
		/// passing false to SetParent keeps its local transform, until ShowDeathAnimation enables
		/// it.
		/// </summary>
		private void InitialiseDeathAnimation(GameObject DeathObject)
		{
			if(playerDeathAnimators == null)
			{
				playerDeathAnimators = new List<Animator>(); 
			}

			GameObject tempDeathObject = Instantiate(DeathObject);
			playerDeathAnimators.Add(tempDeathObject.GetComponent<Animator>());
			tempDeathObject.SetActive(false);

			tempDeathObject.transform.SetParent(this.transform, false);
        }

        // Update is called once per frame
        public override void UpdateScript()
		{
            // Update materials when transform moves in Update
            Vector3 hipPos = TransformHips.localPosition;
            // Sends the hips' local offset to the materials every frame. This runs before the
            // game-state gate, so the materials follow the model in menus too.
            Customisation.SetMaterialsVectorProperty("_OffSet", new Vector4(hipPos.x, hipPos.y, hipPos.z));

            // Invert this check if you want a menu state for character updates.
            if(flipperManager.State != FlipperManager.GameState.GAME && flipperManager.State != FlipperManager.GameState.LEVELSELECT && 
				flipperManager.State != FlipperManager.GameState.WORLDSELECT && flipperManager.State != FlipperManager.GameState.PARTYROOM)
			{
                // Outside game, level select, world select and party room, no state logic runs.
                return;
            }

			StateUpdate();
		}

        /// <summary>
        /// Stored after every update has moved the character, so MovementSinceLastFrame compares
        /// with where the character ended last frame.
        /// </summary>
        public override void LateUpdateScript()
        {
            CharacterPreviousPosition = transform.position;
        }

        /// <summary>
        /// Only RUN, MOVESTOP, FALL, JUMPDOWN and the default branch check for arrival. In CLIMB
        /// the path moves on only through ClimbAtTop.
        /// </summary>
        void StateUpdate()
		{
			switch(State)
			{
				case CharacterState.IDLE:
				{
					IdleUpdate();
					break;
				}
				case CharacterState.RUN:
				{
					RunUpdate();

					DestinationUpdate();
					break;
				}
				case CharacterState.MOVESTOP:
				{
					RunStopUpdate();

					DestinationUpdate();
					break;
				}
				case CharacterState.FALL:
				case CharacterState.JUMPDOWN:
				{
					FallUpdate();

					DestinationUpdate();
					break;
				}
				case CharacterState.CLIMB:
				{
					ClimbUpdate();
					break;
				}
				case CharacterState.RIDE:
				{
					RideUpdate();
					break;
				}
				case CharacterState.DEAD:
				{
					DeadUpdate();
					break;
				}
				case CharacterState.EXIT:
				{
					ExitUpdate();
					break;
				}
				case CharacterState.STASIS:
				{
					StasisUpdate();
					break;
				}
				case CharacterState.PARTYROOM:
				{
					PartyRoomUpdate();
					break;
				}
				case CharacterState.CHARACTERCUSTOMISATION:
				{
					CharacterCustomisationUpdate();
					break;
				}
				// Covers ENTER, INTRO, TELEPORT and INVALID. DestinationUpdate does nothing for
				// the last two.
				default:
				{
					DestinationUpdate();
					break;
				}
			}
		}

		/// <summary>
		/// Triggers the next step once the character is within 0.4 units of the current step's
		/// target point.
		/// </summary>
		void DestinationUpdate()
		{
			if (HasDestination && (State != CharacterState.INVALID) && (State != CharacterState.TELEPORT && 
				Vector3.Distance(transform.position, nextDestinationPosition) <= 0.4f))
            {
                PerformNextAction();
			}
		}

        /// <summary>
        /// Ends the step just reached. It frees the previous step's tile locks, cracks a stone tile
        /// under the character, then either snaps and plans the next step or goes idle when no step
        /// tile is left.
        /// </summary>
        void PerformNextAction()
        {
            FlipperLevelManager currentLevel = flipperManager.CurrentLevel;

            currentLevel.ReleaseLockedTiles();

            PerformCharacterActionOnTile(currentLevel.GetLevelTileAtPosition(CurrentArrayPosition + Vector2.down));

            if (nextDestinationStep.destinationTile != null)
            {
                StartCoroutine(CenterCharacterOnTileBeforeNextUpdate(0.1f, GoToNextDestination));
            }
            else   // Final destination reached
            {
                StateChange(CharacterState.IDLE);
            }
        }

        /// <summary>
        /// Moves onto nextDestinationPosition over the given time, then hands the reached tile to
        /// the callback as the origin of the next step.
        /// </summary>
        IEnumerator CenterCharacterOnTileBeforeNextUpdate(float duration, Action<BaseTile> callback)
        {
            CharacterState originalState = State;

            // INVALID blocks DestinationUpdate from firing PerformNextAction again while the snap
            // coroutine runs; the original state is restored afterwards, unless a state change
            // (death, stasis) came in meanwhile.
            State = CharacterState.INVALID;
            // Root motion is off during the lerp, so animation does not move the character away
            // from the tile centre.
            animator.applyRootMotion = false;

            yield return MovePlayerToPosition(nextDestinationPosition, duration);

            if (State == CharacterState.INVALID)
            {
                State = originalState;
            }
            animator.applyRootMotion = true;

            // A death or stasis during the snap clears the step tile through
            // RemoveCurrentDestination, so the chain stops here.
            if (callback != null && nextDestinationStep.destinationTile != null)
            {
                callback.Invoke(nextDestinationStep.destinationTile);
            }
        }

        /// <summary>
        /// Accepts null. Stone tiles and movable stone tiles crack when a step or a fall ends on
        /// them; other tiles are left alone.
        /// </summary>
        void PerformCharacterActionOnTile(BaseTile tile)
        {
            if (tile == null)
            {
                return;
            }

            StoneTile stone = tile as StoneTile;

            if (stone != null)
            {
                stone.CrackStoneTile();
            }

            MovableStoneTile movableStone = tile as MovableStoneTile;

            if (movableStone != null)
            {
                movableStone.CrackStoneTile();
            }
        }

        /// <summary>
        /// Plans one step from previousTile, aims at its tile top and enters its state. Forcing the
        /// change re-applies the state's animator flags even when the state stays the same, for
        /// example RUN to RUN.
        /// </summary>
        void GoToNextDestination(BaseTile previousTile)
        {
            FlipperLevelManager currentLevel = flipperManager.CurrentLevel;
            nextDestinationStep = GetNextMovementState(previousTile);
            nextDestinationPosition = currentLevel.LevelTileToWorldTopPosition(nextDestinationStep.destinationTile);
            StateChange(nextDestinationStep.destinationState, true);  // Forces the function to updateordering

            // Null after a change to IDLE, because entering IDLE calls RemoveCurrentDestination;
            // no locks or position update happen then.
            if (nextDestinationStep.destinationTile != null)
            {
                RailTile railTile = nextDestinationStep.destinationTile as RailTile;
                StartCoroutine(CharacterInsideVehicle(currentLevel, railTile));
                SetPlayersLevelArrayPosition(nextDestinationStep.destinationTile);
                CalculateAndLockTiles(previousTile, nextDestinationStep);
            }
        }

		/// <summary>
		/// Decides inVehicle for the new step: true only for a rail tile in the World_02 theme.
		/// </summary>
		IEnumerator CharacterInsideVehicle(FlipperLevelManager currentLevel, RailTile railTile)
		{
			// Waits one frame when a turn or a landing has just happened.
			if(shouldDelayVehicleCheck)
			{
				yield return null;
			}

			if(railTile != null && currentLevel.Theme == FlipperLevelManager.LevelTheme.World_02)
			{
				IsInsideVehicle = true;
			}

			else
			{
				IsInsideVehicle = false;
			}
		}

        /// <summary>
        /// Random idles come every 7.5 s in the party room and every 20 s in customisation.
        /// </summary>
        void PartyRoomUpdate()
        {
            RandomIdleAnimationCheck(7.5f);
        }

        void CharacterCustomisationUpdate()
        {
            RandomIdleAnimationCheck(20f);
        }

        /// <summary>
        /// Resumes the timer only when it is paused (negative). RestartIdleAnimationTime below acts
        /// only when the timer is running.
        /// </summary>
        void StartIdleAnimationTimer()
		{
			if(idleTime < 0)
			{
				idleTime = 0;
			}
		}

		/// <summary>
		/// The offset lets the wait start part way through. An offset of 4 with the default 10 s
		/// threshold leaves about 6 s until the next random idle.
		/// </summary>
		public void RestartIdleAnimationTime(float timeOffset = 0f)
		{
			if(idleTime >= 0)
			{
				idleTime = timeOffset;
				animator.ResetTrigger("playRandomIdle");
			}
		}

		/// <summary>
		/// Keeps the feet on the ground, and starts a fall when neither ground ray finds a usable
		/// tile.
		/// </summary>
		void IdleUpdate()
		{
			RepositionCharacterToGround();

            if (!GroundTest())
            {
                StateChange(CharacterState.FALL);
            }

            RandomIdleAnimationCheck();
		}

        void StasisUpdate()
        {
        }

        /// <summary>
        /// Example with the default 10 s: idleTime goes past 10, a new idle index is drawn, the
        /// trigger fires and the timer starts again at 0.
        /// </summary>
        void RandomIdleAnimationCheck(float idleDuration = 10f)
        {
            if(idleTime >= 0)
            {
                idleTime += Time.deltaTime;

                if (idleTime > idleDuration)
                {
                    // HelperFunctions.RandomNoRepeat gets the bounds 0 and
                    // IDLE_ANIMATIONS_AVAILABLE, plus the last index to avoid.
                    previousIdleAnimation = HelperFunctions.RandomNoRepeat(0, IDLE_ANIMATIONS_AVAILABLE, previousIdleAnimation);
                    animator.SetBool("skipAnims", false);
                    animator.SetInteger("idleIndex", previousIdleAnimation);
                    animator.SetTrigger("playRandomIdle");

                    idleTime = 0f;
                }
            }
        }

        void RunUpdate()
		{
            RepositionCharacterToGround();

            if (!GroundTest())
            {
                StateChange(CharacterState.FALL);
            }
        }

        void RunStopUpdate()
		{
			RepositionCharacterToGround();

            if (!GroundTest())
            {
                StateChange(CharacterState.FALL);
            }
        }

        /// <summary>
        /// Snaps onto the standing tile over 0.1 s, the same snap the IDLE enter step uses.
        /// </summary>
        public void WalkStopAtEnd()
        {
            ResetPlayerToBelowTilePosition(0.1f);
        }

		/// <summary>
		/// Casts 1.2 units down from the centre, which reaches 0.2 below the feet, and looks at
		/// every tile hit except the ledge jumped from.
		/// </summary>
		void FallUpdate()
		{
			Vector3 origin = CenterPosition;
			Vector3 direction = Vector3.down;
			float distance = 1.2f;
			Ray fallingRay = new Ray(origin, direction);
            RaycastHit[] hits = Physics.RaycastAll(fallingRay, distance);

			for(int i = 0; i < hits.Length; i++)
			{
				BaseTile tileHit = hits[i].collider.GetComponent<BaseTile>();

				if (tileHit != null && tileHit.Traversable && tileHit != fallOriginTile)
				{
				    // Reached our destination through fall; the move onto it starts once, not again
				    // each frame the ray still hits it.
					if(tileHit == nextDestinationStep.destinationTile)
					{
						// While the ray keeps hitting the planned tile, only the first hit starts
						// the snap; DestinationUpdate then finishes the step.
						if(fallArrivalTile != tileHit)
						{
							fallArrivalTile = tileHit;
							StartCoroutine(MovePlayerToPosition(nextDestinationPosition, 0.1f));
						}
					}
					
					// Fell ontop of a tile
					else
					{
						// An unplanned landing on a rail in World_02 puts the character in the
						// vehicle at once, and the flag makes CharacterInsideVehicle wait one
						// frame.
						if(tileHit.Type == BaseTile.TileType.Rail && flipperManager.CurrentLevel.Theme == FlipperLevelManager.LevelTheme.World_02)
						{
							StartCoroutine(ToggleDelayInVehicleCheck());
							IsInsideVehicle = true;
						}

						StateChange (CharacterState.IDLE);
                        // StateChange(IDLE) has just recomputed CurrentArrayPosition from the
                        // centre, so this is the tile landed on.
                        PerformCharacterActionOnTile(flipperManager.CurrentLevel.GetLevelTileAtPosition(CurrentArrayPosition + Vector2.down));
                    }
				}
			}
		}

		void ClimbUpdate()
		{
		}

		/// <summary>
		/// Ignored while INVALID, which covers the snap between steps and level complete. CLIMB
		/// never checks for arrival, so this call continues the path itself.
		/// </summary>
		public void ClimbAtTop()
        {
            if(State == CharacterState.INVALID)
            {
                return;
            }

			RepositionCharacterToGround();
            ResetPlayerToBelowTilePosition(0.1f);

            PerformNextAction();
		}

		void DeadUpdate()
		{

        }

        void ExitUpdate()
        {

        }

		/// <summary>
		/// Stops the pending snap each frame, so its lerp does not keep setting the position while
		/// riding.
		/// </summary>
		void RideUpdate()
		{
			if(repositionCharacterCoroutine != null)
			{
				StopCoroutine(repositionCharacterCoroutine);
				repositionCharacterCoroutine = null;
            }
        }

		#region StateChange Functions
		/// <summary>
		/// Order: exit actions of the old state, set State, clear animator flags, enter actions of
		/// the new state, then recompute CurrentArrayPosition. allowIdenticalState runs all of it
		/// again for the same state.
		/// </summary>
		public void StateChange(CharacterState newState, bool allowIdenticalState = false)
		{
			// Dont do anything if we are already in the state we want to be in
            if (this.State == newState && !allowIdenticalState)
			{
				return;
			}

            #region On State Exit

            switch (this.State)
			{
			    case CharacterState.IDLE:
				    //Negative experience of the previous level was too quick.
				    if (flipperManager.CurrentLevel != null && flipperManager.CurrentLevel.TimeTaken < 5)
				    {
					    // Captures skipAnims before ResetAnimationVariables clears it and restores
					    // it at the end of the frame, so the clear does not take effect.
					    StartCoroutine(SetAnimationBoolToSameVariableBeforeThisFrame("skipAnims"));
				    }

				    if (flipperManager.State == FlipperManager.GameState.GAME || flipperManager.State == FlipperManager.GameState.WORLDSELECT)
				    {
					    if (UI.Instance != null)
					    {
						    UI.Instance.ScreenMenu.SetCharacterCustomisationEnabled(false);
					    }
				    }

				    break;

			    case CharacterState.RUN:
				    break;

			    case CharacterState.MOVESTOP:
				    break;

			    // Clears fall tracking so the next fall starts fresh, puts the feet on the ground,
			    // and makes the vehicle check wait one frame.
			    case CharacterState.FALL:
			    case CharacterState.JUMPDOWN:
				    hasPlayedFallingSound = false;
				    fallOriginTile = null;
				    fallArrivalTile = null;
				    RepositionCharacterToGround();
				    StartCoroutine(ToggleDelayInVehicleCheck());
				    break;

			    case CharacterState.CLIMB:
				    break;

			    case CharacterState.RIDE:
				    UpdateVehicleMoving(false);
				    break;

			    // Hides the death object and shows the fox model again.
			    case CharacterState.DEAD:
				    HideDeathAnimation();
				    break;

			    case CharacterState.EXIT:
				    break;

			    case CharacterState.STASIS:
				    animator.SetBool("inStasis", false);
				    break;

                case CharacterState.INTRO:
                    StartCoroutine(SetAnimationBoolToSameVariableBeforeThisFrame("skipAnims"));

                    // In level and world select, leaving the intro turns the customisation button
                    // on; IDLE entry after INTRO skips this.
                    if (flipperManager.State == FlipperManager.GameState.LEVELSELECT || flipperManager.State == FlipperManager.GameState.WORLDSELECT)
                    {
                        UI.Instance.ScreenMenu.SetCharacterCustomisationEnabled(true);
                    }
                    break;
            }

            #endregion

            // Kept for the enter branches: IDLE after INTRO, a repeated JUMPDOWN, EXIT after FALL.
            CharacterState prevState = this.State;
            this.State = newState;
            // Clears every animator bool, so each enter branch below sets only the flag its state
            // needs.
            ResetAnimationVariables();

            #region On State Enter

            switch (this.State)
			{
				case CharacterState.ENTER:
					// Faces +x with a 90 degree yaw and snaps the camera onto its target.
					transform.localEulerAngles = new Vector3(0, 90f, 0);
					IsInsideVehicle = false;
					animator.SetTrigger("resetAnimations");   // Makes sure we get the right intro
					Camera.main.GetComponent<SmoothCameraFollow>().InstantlyMoveCameraToTarget();
					break;

				case CharacterState.INTRO:
					// Hide character customisation
					if(null != UI.Instance)
					{
						UI.Instance.ScreenMenu.SetCharacterCustomisationEnabled(false);
					}
					break;

				case CharacterState.IDLE:
					// Enable charater customisation button once player can move, ignoring intro
					if(prevState != CharacterState.INTRO)
					{
						if(flipperManager.State == FlipperManager.GameState.GAME || flipperManager.State == FlipperManager.GameState.WORLDSELECT)
						{
							if(null != UI.Instance)
							{
								UI.Instance.ScreenMenu.SetCharacterCustomisationEnabled(true);
							}
						}
					}

					// Entering IDLE ends any path: it clears the step, the move marker and the
					// tile locks, and snaps onto the standing tile.
					idleTime = 0;
					RemoveCurrentDestination();
					flipperManager.SetMoveMarkerAnimationTrigger("end");
					flipperManager.CurrentLevel.ReleaseLockedTiles();
					animator.ResetTrigger("turnAround");
					xDistanceToDestination = 0;
					ResetPlayerToBelowTilePosition(0.1f);
					break;

				case CharacterState.RUN:
					// Example: a target 3 tiles away runs, one 2 tiles away walks.
					if (xDistanceToDestination > 2)
					{
						animator.SetBool ("run", true);
					}
					else
					{
						animator.SetBool ("walk", true);
					}
					break;

				case CharacterState.MOVESTOP:
					animator.SetBool("walkStop", true);
					break;

				case CharacterState.FALL:
					// Lock the tile below so that other objects cant land on us while falling
					flipperManager.CurrentLevel.LockTileAtSingleLocation( CurrentArrayPosition + Vector2.down, true);
					
					animator.SetBool ("instantfall", true);
					break;

				case CharacterState.JUMPDOWN:
					// Do this on next frame to allow other animations to cancel
					if(prevState == this.State)
					{
						// After ResetAnimationVariables the fall bool stays false for one frame
						// before it is set again.
						StartCoroutine(SetJumpDownTileOnNextFrame());
					}

					else
					{
						animator.SetBool ("fall", true);
					}

					// The tile under the current world position becomes the origin, so FallUpdate
					// does not count the ledge being left as a landing.
					Vector2 playerPosition = flipperManager.CurrentLevel.GetPlayerArrayPositionFromWorld();
					playerPosition.y -= 1;
					fallOriginTile = flipperManager.CurrentLevel.GetLevelTileAtPosition(playerPosition);
					break;

				case CharacterState.CLIMB:
					ResetPlayerToBelowTilePosition(0.1f);

					animator.SetBool ("climb", true);
					break;

				case CharacterState.RIDE:
					UpdateVehicleMoving(true);
					break;

				case CharacterState.DEAD:
					// Dying clears the path and the vehicle, plays a weighted random death, and
					// restarts the level after 1.8 s.
					RemoveCurrentDestination();
					IsInsideVehicle = false;
					animator.SetTrigger("resetAnimations");
					
					ChooseAndPlayFoxDeathAnimation();
					StartCoroutine(RestartLevelAfterDelay(1.8f));

					// The menu is hidden and disabled, and the camera zooms in using
					// deathTargetZoomOffset.
					if (UI.Instance != null)
					{
						UI.Instance.ScreenMenu.HideMenu();
						UI.Instance.ScreenMenu.gameObject.SetActive(false);

						UI.Instance.ZoomReset(false);
						UI.Instance.ZoomInToCharacter(Vector3.zero, deathTargetZoomOffset, false, true);
					}

					break;

				case CharacterState.STASIS:
					RemoveCurrentDestination();
					animator.SetBool("inStasis", true);
					break;

				case CharacterState.EXIT:
					RemoveCurrentDestination();

					// Only an exit that interrupts a fall resets the vehicle state and the
					// animations.
					if(prevState == CharacterState.FALL)
					{
						IsInsideVehicle = false;
						animator.SetTrigger("resetAnimations");
					}

					break;

				case CharacterState.CHARACTERCUSTOMISATION:
					// The timer starts at a random point in 0 to 30 s. With the 20 s threshold a
					// start of 25 fires on the first update, and a start of 5 fires after about 15
					// s.
					idleTime = UnityEngine.Random.Range(0f, 30f);
					break;
			}

			#endregion

			// Runs after every change, so CurrentArrayPosition follows the cell of the character's
			// body.
			SetPlayersLevelArrayPosition(CenterPosition);
		}

		IEnumerator SetJumpDownTileOnNextFrame()
		{
			yield return null;
			animator.SetBool("fall", true);
		}

		/// <summary>
		/// Reads the bool now, before ResetAnimationVariables clears it, and writes that value back
		/// at the end of the frame.
		/// </summary>
		IEnumerator SetAnimationBoolToSameVariableBeforeThisFrame(string animName)
		{
			bool initialBool = animator.GetBool(animName);
			yield return new WaitForEndOfFrame();
			animator.SetBool(animName, initialBool);
		}
		#endregion

		#region Destination Setup
		/// <summary>
		/// With no final tile the step is to idle in place. Otherwise the direction is the sign of
		/// the x gap.
		/// </summary>
		DestinationInfo GetNextMovementState(BaseTile checkTile, bool endRecursive = false)
		{
			if(FinalDestinationTile == null)
			{
				DestinationInfo destination = new DestinationInfo();
				destination.destinationTile = checkTile;
				destination.destinationState = CharacterState.IDLE;

				return destination;
			}
			
			// Example: final x 7 and current x 4 give (3,0), normalised to (1,0). The same column
			// gives zero, and the overload below returns IDLE.
			Vector2 moveDirection = new Vector2((int)(FinalDestinationTile.TilePosition.x - checkTile.TilePosition.x), 0);
			return GetNextMovementState(checkTile, moveDirection.normalized, endRecursive);
		}

        /// <summary>
        /// Compares the sign of the facing with the move direction. Facing -x with a move of +1
        /// snaps onto the tile over 0.25 s and queues a turn.
        /// </summary>
        public bool ShouldCharacterTurnAround(Vector2 moveDirection)
        {
            if ((transform.forward.x < 0f) != (moveDirection.x < 0f))
            {
                ResetPlayerToBelowTilePosition(0.25f);

                // The trigger is set only if it is not already pending.
                if(!animator.GetBool("turnAround"))
                {
					animator.SetTrigger("turnAround");
                }

				StartCoroutine(ToggleDelayInVehicleCheck());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Holds shouldDelayVehicleCheck true for exactly one frame.
        /// </summary>
        IEnumerator ToggleDelayInVehicleCheck()
        {
            shouldDelayVehicleCheck = true;
            yield return null;
            shouldDelayVehicleCheck = false;
        }

        /// <summary>
        /// Checks in this order: climb up the diagonal, step across, drop to the closest tile
        /// below, otherwise idle. The fallback keeps checkTile, so the state still updates.
        /// </summary>
        DestinationInfo GetNextMovementState(BaseTile checkTile, Vector2 moveDirection, bool endRecursive = false)
        {
            DestinationInfo destination = new DestinationInfo();
            destination.destinationTile = checkTile; // Fallback to make sure our state is updated but the tile stays the same

            // A null or non-traversable tile, or no direction, ends the path on the current tile.
            if (checkTile == null || moveDirection == Vector2.zero || (checkTile != null && !checkTile.Traversable))
            {
                destination.destinationState = CharacterState.IDLE;
                return destination;
            }

            ShouldCharacterTurnAround(moveDirection);

            FlipperLevelManager currentLevel = flipperManager.CurrentLevel;
            // Directly above level tile? then we climb
            BaseTile climbTile = currentLevel.GetLevelTileAtPosition(checkTile.TilePosition + Vector2.up + moveDirection);

            // Climbs only onto a traversable tile diagonally above.
            if (climbTile != null && climbTile.Traversable)
            {
                BaseTile tileAboveClimb = currentLevel.GetLevelTileAtPosition(climbTile.TilePosition + Vector2.up);
                BaseTile tileUpUp = currentLevel.GetLevelTileAtPosition(checkTile.TilePosition + Vector2.up * 2);

                // Not smart enough to traverse up the slope
                if((tileAboveClimb != null && tileAboveClimb.Traversable) || (tileUpUp != null && tileUpUp.Traversable))
                {
					// The climb is refused and the character looks up instead.
					// ResetAnimationVariables keeps lookUp when the new state is IDLE, so the
					// trigger survives.
					animator.SetTrigger("lookUp");
                    destination.destinationState = CharacterState.IDLE;
                    return destination;
                }

                destination.destinationTile = climbTile;
                destination.destinationState = CharacterState.CLIMB;

                return destination;
            }

            // Is there a level tile where we are trying to go? horizontally
            BaseTile nextDestination = currentLevel.GetLevelTileAtPosition(checkTile.TilePosition + moveDirection);

            if (nextDestination != null && nextDestination.Traversable)
            {
                destination.destinationTile = nextDestination;

                // Are we at the end of the level? if so then we float into the sunset
                if (!endRecursive)
                {
                    // Looks one tile further to choose the step's state. Example: final x 5 from x
                    // 3 gives a step to 4, and the lookahead from 4 returns RUN, so RUN. From x 4
                    // the lookahead from 5 has no direction, so IDLE and this step becomes
                    // MOVESTOP. The lookahead goes through the same method, so its turn check and
                    // lookUp trigger also run.
                    DestinationInfo nextDestinationAfterThis = GetNextMovementState(nextDestination, true);

                    if (nextDestinationAfterThis.destinationState == CharacterState.IDLE) // Actually means we are at the end of our destination
                    {
                        destination.destinationState = CharacterState.MOVESTOP;
                    }
                    else
                    {
                        destination.destinationState = CharacterState.RUN;
                    }
                }

                else
                {
                    destination.destinationState = CharacterState.RUN;
                }

				return destination;
            }

            // Is there a tile lower than all of this? if so then we fall down
			nextDestination = currentLevel.GetClosestTileBelow(checkTile.TilePosition + moveDirection);
            
			// The drop target is the closest tile below the column beside.
			if (nextDestination != null && nextDestination.Traversable)
            {
				BaseTile tileOverNextDestination = currentLevel.GetLevelTileAtPosition(checkTile.TilePosition + moveDirection + Vector2.up); 

                if ((tileOverNextDestination != null && tileOverNextDestination.Traversable))
                {
					destination.destinationState = CharacterState.IDLE;

					return destination;
                }

				MovementTile nextDestinationMovementTile = nextDestination as MovementTile;

				// We don't want the character to jump down to a moving tile
				if(nextDestinationMovementTile != null && nextDestinationMovementTile.IsMoving)
				{
					// Will not jump down onto a MovementTile that is moving.
					destination.destinationState = CharacterState.IDLE;
					return destination;
				}

                destination.destinationTile = nextDestination;
                destination.destinationState = CharacterState.JUMPDOWN;

                return destination;
            }

            // Return current tile and make sure our state is updated
            destination.destinationTile = checkTile;
            destination.destinationState = CharacterState.IDLE;

            return destination;
        }

        /// <summary>
        /// Casts 2 units down from the centre, which reaches 1 unit below the feet, and moves the
        /// feet to the hit point. A hit on a non-traversable tile or on a moving MovementTile
        /// leaves the position alone; other colliders are accepted.
        /// </summary>
        public void RepositionCharacterToGround()
        {
            Vector3 origin = CenterPosition;
            Vector3 direction = Vector3.down;
            Ray downRay = new Ray(origin, direction);
            RaycastHit hit;

            // No hit within range leaves the position unchanged.
            if (Physics.Raycast(downRay, out hit, 2f))
            {
                BaseTile checkTile = hit.collider.GetComponent<BaseTile>();

                if (checkTile != null)
                {
                    if (!checkTile.Traversable)
                    {
                        return;
                    }

                    MovementTile movementTile = checkTile as MovementTile;

                    if (movementTile != null && movementTile.IsMoving)
                    {
                        return;
                    }
                }

                transform.position = hit.point;
            }
        }

        /// <summary>
        /// Casts two rays, 0.25 units ahead of and behind the centre. The character is grounded if
        /// either ray finds a traversable tile, or any tile when includeNonTraversable is true.
        /// With the default 1.2 the rays reach 0.2 below the feet.
        /// </summary>
        public bool GroundTest(float rayDistance = 1.2f, bool includeNonTraversable = false)
        {
            Vector3 origin = CenterPosition + 0.25f * transform.forward;
            Vector3 direction = Vector3.down;
            Ray fallingRay1 = new Ray(origin, direction);

            origin = CenterPosition - 0.25f * transform.forward;
            Ray fallingRay2 = new Ray(origin, direction);

            RaycastHit hit1, hit2;
            BaseTile tileHit1 = null, tileHit2 = null;

            if (Physics.Raycast(fallingRay1, out hit1, rayDistance))
            {
                tileHit1 = hit1.collider.GetComponent<BaseTile>();
            }

            if (Physics.Raycast(fallingRay2, out hit2, rayDistance))
            {
                tileHit2 = hit2.collider.GetComponent<BaseTile>();
            }

            // Colliders without a BaseTile count as no ground. Example: at a ledge the front ray
            // misses and the back ray hits a traversable tile, so the result is true.
            bool isNull1 = tileHit1 == null || (tileHit1 != null && (!tileHit1.Traversable && !includeNonTraversable));
            bool isNull2 = tileHit2 == null || (tileHit2 != null && (!tileHit2.Traversable && !includeNonTraversable));

            return !(isNull1 && isNull2);

        }


        public void RemoveCurrentDestination()
        {
            this.HasDestination = false;
            this.FinalDestinationTile = null;
			this.xDistanceToDestination = 0f;
            // The default struct has a null tile and state IDLE, the enum's first value.
            this.nextDestinationStep = new DestinationInfo();
        }

        /// <summary>
        /// Turns a world point into a tile and hands it to the BaseTile overload.
        /// </summary>
        public void SetEndDestination(Vector3 worldPosition, bool showMoveMarker = true)
        {
            FlipperLevelManager currentLevel = flipperManager.CurrentLevel;
            Vector2 position = currentLevel.WorldPosToLevelArrayPos(worldPosition);
            // Both lookups get the limit 3, first to find a tile below and then to choose the
            // highest valid one.
            BaseTile destinationTile = currentLevel.GetClosestTileBelow(position, 3);
            destinationTile = currentLevel.GetHighestValidLevelTile(destinationTile, 3);
            SetEndDestination(destinationTile, showMoveMarker);
        }

		public void SetEndDestination(BaseTile destinationTile, bool showMoveMarker = true)
		{
			// An active bomb tile or an active teleporter start cannot be a target.
			if(destinationTile == null || (destinationTile != null && !ShouldMoveCharacter(destinationTile)))
            {
                return;
            }

            // The marker is shown or ended before the stasis check below.
            if (showMoveMarker)
            {
               flipperManager.PlaceMarkerAtVisibleTileLocation(destinationTile);
            }

            else
            {
                flipperManager.SetMoveMarkerAnimationTrigger("end");
            }

			// Dont change destination if we're in stasis and dont show move marker
			if(State == CharacterState.STASIS)
			{
				// In stasis the marker is ended and the path is left as it is.
				flipperManager.SetMoveMarkerAnimationTrigger("end");
				return;
			}

            FlipperLevelManager currentLevel = flipperManager.CurrentLevel;
            // The tile below the character's cell, used as the origin of the first step and for
            // the distance.
            BaseTile previousTile = currentLevel.GetClosestTileBelow(CurrentArrayPosition);

            // While a path is running or a snap is in progress, only the target changes. The next
            // call to GetNextMovementState reads FinalDestinationTile and steers toward it.
            if (HasDestination || State == CharacterState.INVALID) // As we are already walking somewhere, just change our destination
			{
				FinalDestinationTile = destinationTile;

				// Only a walking distance is updated, so a run stays a run. Example: started at 4,
				// retargeted 1 away: stays 4 and keeps running. Started at 2, retargeted 5 away:
				// becomes 5 and runs.
				if(xDistanceToDestination < 3)
				{
					xDistanceToDestination = Mathf.Abs(destinationTile.TilePosition.x - previousTile.TilePosition.x);
				}
            }

            else
            {
                // A fresh path: clear the old one, set the target, then plan and start the first
                // step right away.
                RemoveCurrentDestination();
                FinalDestinationTile = destinationTile;
                HasDestination = true;
                xDistanceToDestination = Mathf.Abs(destinationTile.TilePosition.x - previousTile.TilePosition.x);
                GoToNextDestination(previousTile);
            }
        }

        bool ShouldMoveCharacter(BaseTile checkTile)
        {
            BombTile bombCheck = checkTile as BombTile;

            if (bombCheck != null && bombCheck.BombActive)
            {
                return false;
            }

            TeleporterStartTile startCheck = checkTile as TeleporterStartTile;

            if (startCheck != null && startCheck.TeleporterActive)
            {
                return false;
            }

            return true;
        }

		/// <summary>
		/// Does nothing without an animator. Root motion is turned back on here after a snap turned
		/// it off.
		/// </summary>
		void ResetAnimationVariables()
		{
			if(animator != null)
			{
				// Make sure to reset all triggers and bools
				animator.applyRootMotion = true;
				
				animator.SetBool("run", false);
				animator.SetBool("fall", false); // Note: If you ever want to cancel out of a fall anim you need to change this to a trigger
				animator.SetBool("climb", false);
				animator.SetBool("dead", false);
				animator.SetBool("walk", false);
				animator.SetBool("instantfall", false);
				animator.SetBool("walkStop", false);
				animator.SetBool("skipAnims", false);
				animator.SetInteger("pokeIndex", 0);
				animator.SetBool("bombTriggered", false);
				animator.SetBool("bombExploded", false);
				animator.SetBool("vehicleMoving", false);
				animator.SetBool("dance", false);
				animator.SetBool("inStasis", false);

				// lookUp survives a change to IDLE, so the look-up from a refused climb can still
				// play.
				if(State != CharacterState.IDLE)
				{
					animator.ResetTrigger("lookUp");
				}
			}
		}

		/// <summary>
		/// Also fires resetAnimations and drops any pending turnAround.
		/// </summary>
		public void KillAllAnimations()
		{
			ResetAnimationVariables();
			animator.SetTrigger("resetAnimations");
			animator.ResetTrigger ("turnAround");
		}
        #endregion

        #region Character Special Animation Triggers
        /// <summary>
        /// Resets the idle timer, so a random idle does not start right after the stomp.
        /// </summary>
        public void StompAnimation()
		{
			idleTime = 0f;
			animator.SetBool("skipAnims", true);
			animator.SetTrigger("stomp");
		}

		/// <summary>
		/// The state switch itself waits for the coroutine at the end of the frame.
		/// </summary>
		public void EnterStasis(BaseTile stasisTile)
		{
			if(inStasis)
			{
				return;
			}
			inStasis = true;

			StartCoroutine(EnterStasisCoroutine(stasisTile));
		}

		/// <summary>
		/// Clears movement first: ends the marker and releases the locks, then enters STASIS, which
		/// clears the path.
		/// </summary>
		IEnumerator EnterStasisCoroutine(BaseTile stasisTile)
		{
			yield return new WaitForEndOfFrame(); //Allow for One Wasn't Enough to play anims first.
			animator.SetTrigger("resetAnimations");
			flipperManager.SetMoveMarkerAnimationTrigger ("end");
			FlipperLevelManager currentLevel = flipperManager.CurrentLevel;
			currentLevel.ReleaseLockedTiles();

			StateChange(CharacterState.STASIS);
			// Moves to one unit below the stasis tile's position over 0.25 s.
			FlipperEffectManager.MoveTo(this, gameObject, stasisTile.transform.position - Vector3.up, 0.25f);
		}

		/// <summary>
		/// Always clears the flag, but returns to IDLE only if the state is still STASIS.
		/// </summary>
		public void ExitStasis()
		{
			inStasis = false;
			
			if(State == CharacterState.STASIS)
			{
				StateChange(CharacterState.IDLE);
			}
		}
        #endregion
        #region Position and Transform Functions

        /// <summary>
        /// The Vector2 overload stores the cell one row above the tile, which is where a character
        /// standing on it is.
        /// </summary>
        public void SetPlayersLevelArrayPosition(BaseTile tile)
        {
            SetPlayersLevelArrayPosition(tile.TilePosition);

        }

        /// <summary>
        /// Fetches the manager if Start has not run yet. Does nothing when no level is loaded.
        /// </summary>
        public void SetPlayersLevelArrayPosition(Vector3 pos)
        {
            if(flipperManager == null)
            {
                flipperManager = FlipperManager.Instance;
            }
            
            if (flipperManager.CurrentLevel != null)
            {
                Vector2 levelPosition = flipperManager.CurrentLevel.WorldPosToLevelArrayPos(pos);
                // The row subtracted here is added back by the Vector2 overload, so the stored
                // value is the cell of pos. A centre at grid (4,6) becomes (4,5) and is then
                // stored as (4,6).
                SetPlayersLevelArrayPosition(levelPosition - Vector2.up);
            }
        }

        /// <summary>
        /// Adds one row: a standing tile at (2,3) gives (2,4).
        /// </summary>
        public void SetPlayersLevelArrayPosition(Vector2 pos)
        {
            CurrentArrayPosition = new Vector2(pos.x, pos.y + 1); // This gives CurrentArrayPosition to the tile 1 Y above the tile you are immediately standing on

        }

        /// <summary>
        /// Puts the character in the start tile's cell, with the feet one unit below the tile's
        /// position, and turns the animator off until the move is done.
        /// </summary>
        public void SetToSpawnPos()
        {
            if(animator != null)
            {
				animator.enabled = false;
            }

            HasDestination = false;
            BaseTile spawnPos = FlipperManager.Instance.CurrentLevel.StartLocation;

            if (spawnPos != null)
            {
                // Passing y - 1 makes the stored cell the start tile's own cell.
                SetPlayersLevelArrayPosition(new Vector2(spawnPos.TilePosition.x, spawnPos.TilePosition.y - 1));
                transform.position = spawnPos.transform.position + Vector3.down;
			}

            else
            {
                Debug.LogError("No Spawn Point exists for this level!");
            }

            animator.enabled = true;
        }

        /// <summary>
        /// Faces the target of the current step.
        /// </summary>
        public void SetFacingDirection()
        {
            SetXFlip(nextDestinationPosition);
        }

		/// <summary>
		/// Looks one unit the other way along x, which flips the facing.
		/// </summary>
		public void ToggleFacingDirection()
		{
			if(transform.forward.x < 0)
			{
				SetXFlip(transform.position + new Vector3(1,0,0));
			}
			else
			{
				SetXFlip(transform.position + new Vector3(-1,0,0));
			}
		}

        /// <summary>
        /// The target's y is set to the character's own y so LookAt only turns around the vertical
        /// axis. Facing -x also mirrors the x scale, and PickLandAnimation reads that sign.
        /// </summary>
        public void SetXFlip(Vector3 lookAt)
        {
			lookAt.y = transform.position.y;
			transform.LookAt(lookAt);
			if(transform.forward.x < 0)
			{
				transform.localScale = new Vector3(-1, 1, 1);
			}
			else
			{
				transform.localScale = Vector3.one;
			}
		
        }
        #endregion

        /// <summary>
        /// Waits, then restarts the level with the negative sting.
        /// </summary>
        IEnumerator RestartLevelAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            FlipperManager.Instance.ReStartLevel(true, "MU_sting_negative");
        }


        #region Reposition character after animation trigger
        /// <summary>
        /// Finds the standing tile from the world position, not from CurrentArrayPosition, and does
        /// nothing above an empty or non-traversable cell.
        /// </summary>
        public void ResetPlayerToBelowTilePosition(float duration)
		{
			FlipperLevelManager currentLevel = flipperManager.CurrentLevel;
			Vector2 tilePosition = currentLevel.GetPlayerArrayPositionFromWorld() + Vector2.down;
			BaseTile tile = currentLevel.GetLevelTileAtPosition(tilePosition);

            if (tile == null || (tile != null && !tile.Traversable))
            {
                return;
            }

			Vector3 worldPosition = currentLevel.LevelTileToWorldTopPosition(tile);

			// Overwrites the handle, so only the latest snap can be stopped by RideUpdate.
			repositionCharacterCoroutine = StartCoroutine(MovePlayerToPosition(worldPosition, duration));
		}

		/// <summary>
		/// A linear lerp that ends exactly on the destination. A duration of 0 sets the position
		/// straight away; 0.1 s at 60 frames per second takes about 6 frames.
		/// </summary>
		IEnumerator MovePlayerToPosition(Vector3 destination, float duration)
		{
			float timer = 0;
			Vector3 initialPosition = transform.position;
			
			while(timer < duration)
			{
				transform.position = Vector3.Lerp (initialPosition, destination, timer / duration);
				timer += Time.deltaTime;
				yield return null;
			}

			transform.position = destination;
		}
        #endregion

        #region Locking functions
        /// <summary>
        /// Example: previous tile (3,2), climbing to (4,3), locks (4,3), (4,4), (3,2) and (3,4). A
        /// jump down from (3,2) to (4,0) locks (4,0), (4,1), (3,2) and (4,3).
        /// </summary>
        void CalculateAndLockTiles(BaseTile previousTile, DestinationInfo nextLocation)
        {

            // Dont lock the next destination tile, instead only lock above it and at least 1 tile below it to make sure falling objects dont hit us when we arrive
            if (nextLocation.destinationTile == null)
            {
                return;
            }

            // Only the sign of the horizontal step matters; a climb of (1,1) and a jump down of
            // (1,-2) both clamp to 1.
            Vector2 moveDirection = (nextLocation.destinationTile.TilePosition - previousTile.TilePosition);
            Vector2 horizontalStep = new Vector2(Mathf.RoundToInt(Mathf.Clamp(moveDirection.x, -1f, 1f)), 0);
            Vector2 nextDestination = nextLocation.destinationTile.TilePosition + Vector2.up;

            List<Vector2> locations = new List<Vector2>();
            // nextDestination is one row above the step tile, so this first entry is the step tile
            // itself.
            locations.Add(nextDestination + Vector2.down); // Falling from a height
            locations.Add(nextDestination); // Standing over the ground
            locations.Add(previousTile.TilePosition); // Walking beside a tall wall / rapid fall / climbing beside something

            // Locks the cell beside at the character's own row, where the jump starts.
            if (nextLocation.destinationState == CharacterState.JUMPDOWN) // Jumping into a chasm
            {
                locations.Add(previousTile.TilePosition + horizontalStep + Vector2.up);
            }

            else if (nextLocation.destinationState == CharacterState.CLIMB) // Climbing up onto the ground
            {
                // Locks the cell two rows above the previous tile, which the climb passes through.
                locations.Add(previousTile.TilePosition + Vector2.up * 2);
            }

            flipperManager.CurrentLevel.LockTilesAtPositions(ref locations);
        }
		#endregion

		#region Level Start and Level End
		/// <summary>
		/// Stops every coroutine on this behaviour (snaps, delayed restarts, stasis entry), then
		/// resets scale, facing, position, vehicle state, intro animation indices, the material
		/// width and the pet for a new level.
		/// </summary>
		public void LevelStart()
		{
			StopAllCoroutines();
            IntroAnimationComplete = false;
            transform.localScale = Vector3.one;
			transform.localEulerAngles = new Vector3(0, 90f, 0);

			transform.position = flipperManager.CurrentLevel.StartLocation.transform.position + Vector3.down;
			FlipperLevelManager currentLevel = flipperManager.CurrentLevel;

			if(currentLevel.InvertPlayerStartDirection)
			{
				ToggleFacingDirection();
			}

			// A rail under the start tile in World_02 starts the level inside the vehicle.
			BaseTile tileBelow = currentLevel.GetLevelTileAtPosition(flipperManager.CurrentLevel.StartLocation.TilePosition + Vector2.down);

			RailTile rail = tileBelow as RailTile;

            if (rail != null && flipperManager.CurrentLevelTheme == FlipperLevelManager.LevelTheme.World_02)
			{
				IsInsideVehicle = true;
			}

			else
			{
				IsInsideVehicle = false;
			}

			int landAnimation = PickLandAnimation();
			// Start animations are drawn from 1 upward, unlike random idles, which start at 0.
			int startAnimation = HelperFunctions.RandomNoRepeat(1, IDLE_ANIMATIONS_AVAILABLE, previousStartAnimation);
			previousStartAnimation = startAnimation;

			animator.SetInteger("levelLandIndex", landAnimation);
			animator.SetInteger("levelStartIndex", startAnimation);
			animator.SetTrigger("levelStart"); // Level select is a special exception to when character "appears" and when they "drop"

            // Sets _Width back to 1, since CannonFire sets it to 0.1.
            Customisation.SetMaterialsFloatProperty("_Width", 1f);

            if (flipperManager.playerPet != null)
			{
				// The pet is placed 3 units to the left and told to find its destination.
				flipperManager.playerPet.transform.position = this.transform.position + 3f * Vector3.left;
				flipperManager.playerPet.transform.localScale = Vector3.one;
				flipperManager.playerPet.HoldPos = false;
				flipperManager.playerPet.moveToPosFast = false;
				flipperManager.playerPet.GetDestination ();
			}

			inStasis = false;
		}

		/// <summary>
		/// Land animation 4 is always possible. 1 and 2 are added when the cell beside is empty and
		/// the one below it is traversable; 3 is added when the cell above the start is empty.
		/// </summary>
		int PickLandAnimation()
		{
			if(flipperManager.appStarting)
			{
				return LandAppStart;
			}

			// Checks the side given by Vector2.left times the sign of the x scale, so scale +1
			// checks (-1,0).
			int facing = (int)Mathf.Sign(transform.localScale.x);
			Vector2 moveDirection = Vector2.left * facing;

			FlipperLevelManager level = flipperManager.CurrentLevel;
			BaseTile startTile = level.StartLocation;
			BaseTile tileAbove = level.GetLevelTileAtPosition(startTile.TilePosition + Vector2.up);
			BaseTile tileBeside = level.GetLevelTileAtPosition(startTile.TilePosition + moveDirection);
			BaseTile tileBesideBelow = level.GetLevelTileAtPosition(startTile.TilePosition + moveDirection + Vector2.down);

			List<int> possibleAnimations = new List<int>();
			possibleAnimations.AddRange(Land1TileAnimations);

			if(tileBeside == null && tileBesideBelow != null && tileBesideBelow.Traversable)
			{
				possibleAnimations.AddRange(Land2TileBesideAnimations);
			}

			if(tileAbove == null )
			{
				possibleAnimations.AddRange(Land1TileAboveAnimations);
			}

			int animationToPlay = possibleAnimations[0];

			if (possibleAnimations.Count > 1) //Avoid unessesary computation.
            {
                // Redraws until the pick differs from the last one; a single option is returned
                // even if it repeats. Example: options 4, 1, 2 with last 1 return 4 or 2.
                do
                {
					animationToPlay = possibleAnimations[UnityEngine.Random.Range(0, possibleAnimations.Count)];
                }
				while (animationToPlay == previousLandAnimation);
            }

			previousLandAnimation = animationToPlay;

			return animationToPlay;
		}

		public void LevelComplete(GameObject partyItem)
		{
		    ResetPlayerToBelowTilePosition(0.1f);
			// Forced into INVALID, so no step advances during the celebration, and
			// SetEndDestination only replaces the target.
			StateChange(CharacterState.INVALID, true);

			UI.Instance.ScreenMenu.HideMenu();
            UI.Instance.ScreenMenu.gameObject.SetActive(false);

			// A party item plays the party animation and cheer, is turned to 180 degrees, has its
			// local z zeroed, and gets the grabbed trigger for the facing side.
			if(null != partyItem)
			{
				animator.SetTrigger("partyItem");
				audioManager.PlaySound("CHR_cheering_good");

                partyItem.transform.rotation = Quaternion.Euler(new Vector3(0, 180, 0));
				Vector3 cupPosition = partyItem.transform.localPosition;
				cupPosition.z = 0;
				partyItem.transform.localPosition = cupPosition;

				Animator partyItemAnim = partyItem.GetComponent<Animator>();
				if(partyItemAnim)
				{
					if(transform.forward.x < 0)
					{
						partyItemAnim.SetTrigger("Grabbed_Right");
					}
					else
					{
						partyItemAnim.SetTrigger("Grabbed");
					}
				}
			}

			// The level-complete index is drawn from 1 up to the constant plus one, avoiding the
			// last one.
			lastLevelCompleteAnimIndex = HelperFunctions.RandomNoRepeat(1, LEVEL_COMPLETE_ANIMATIONS_AVAILABLE + 1, lastLevelCompleteAnimIndex);
			// Facing -x always uses cannon animation 1; otherwise the index is drawn without
			// repeating the last one.
			CannonAnimationIndex = transform.forward.x < 0 ? 1 : HelperFunctions.RandomNoRepeat(1, CANNON_ENTER_ANIMATIONS + 1, CannonAnimationIndex);
			UI.Instance.ZoomInToCharacter();
			animator.SetInteger("levelCompleteIndex", lastLevelCompleteAnimIndex);
			animator.SetInteger("cannonEnterIndex", CannonAnimationIndex);
			animator.SetTrigger("levelComplete");

			//Audo.
			string sting = "MU_sting_positive_long";
			// A party item gives the long sting, variation 1. All coins collected with flips at or
			// under par gives the long sting, variation 3. Otherwise the short sting, variation 3.
			// Example: coins 5 of 5 and 4 flips against a par of 5 give the long sting, variation
			// 3.
			int variation = 2;
			if(flipperManager.playerPet != null)
			{
				flipperManager.playerPet.HoldPos = true;
			}

			if(null != partyItem)
			{
				variation = 1;
			}
			else if(flipperManager.CurrentLevel.InitialCoins - flipperManager.CurrentLevel.CollectedCoins <= 0 && flipperManager.CurrentLevel.CurrentFlips - flipperManager.CurrentLevel.ParFlips <= 0)
			{
				variation = 3;
			}
			else
			{
				sting = "MU_sting_positive";
				variation = 3;
			}

			// Analytics event
			FlipperAnalytics.LogEvent(String.Format("TimeTaken:{0}:{1}", flipperManager.CurrentLevelTheme.ToString(), FlipperAnalytics.ConvertToAnalyticsLevelName(flipperManager.LevelNumber)), flipperManager.CurrentLevel.TimeTaken);

			audioManager.PlaySound(sting, variation);
		}

        /// <summary>
        /// Sets the cannon flag and crossfades to the theme loop.
        /// </summary>
        public void StartCannonEnter()
        {
            IsEnteringCannon = true;
			audioManager.CrossfadeNewMusic("MU_theme_loop_01");
        }

		public void TransformFoxToCannon()
		{
			// After LevelComplete the state is already INVALID, so this call returns without
			// running the exit or enter actions.
			StateChange(CharacterState.INVALID);

			// Parents the character to the end tile's locator at zero offset, then shrinks it to
			// 0.1 after 0.15 s.
			Transform locator =  flipperManager.CurrentLevel.EndLocation.GetComponent<EndLevelTile>().endTileArt.locator;

			transform.SetParent(locator);
			transform.localPosition = Vector3.zero;
			FlipperEffectManager.ScaleTo(this, gameObject, 0.1f, 0.1f, delay: 0.15f);
		}

        /// <summary>
        /// Moves, scales and rotates the character toward ScreenPostGame.PLAYER_DESTINATION over
        /// 0.65 s while the camera is driven by hand, then plays the particles and sounds and
        /// shrinks the level.
        /// </summary>
        public void CannonFire()
        {
			StateChange(CharacterState.EXIT);

			Camera cam = Camera.main;

			// Reparenting to the manager takes the character off the cannon locator before it
			// flies.
			transform.parent = flipperManager.transform; // so that the pomPom doesnt swing without us
			flipperManager.PlayerCharacter.transform.localEulerAngles = new Vector3(0, 180, 0);

            Vector3 destination = ScreenPostGame.PLAYER_DESTINATION;
            cam.nearClipPlane = 10; // To make sure were not clipping

			float duration = 0.65f;
			FlipperEffectManager.MoveTo(this, gameObject, destination, duration, FlipperEffectManager.TransformData.TransitionType.SquareRoot);
			FlipperEffectManager.ScaleTo(this, gameObject, 10, duration);
			FlipperEffectManager.RotateTo(this, gameObject, new Vector3(-4.983f, 173.6f, -2.2f), duration);

			// Manipulate camera manually to allow rotation
            SmoothCameraFollow cameraController = cam.GetComponent<SmoothCameraFollow>();
            cameraController.targetZoom = -400;
			cameraController.targetOffset = new Vector3 (-3.13f, -6.91f, 1f);
            cameraController.BackgroundScale = new Vector3(100, 100, cameraController.BackgroundScale.z);
			StartCoroutine(FlyToCamera(duration));

			for(int i = 0, max = flipperManager.cannonParticles.Length; i < max; i++)
			{
				flipperManager.cannonParticles[i].Play ();
			}

			// Audio
			audioManager.PlaySound("OBJ_explosion");
			audioManager.PlaySound("VO_cannon_woo");
			// Sets _Width to 0.1; LevelStart sets it back to 1.
			Customisation.SetMaterialsFloatProperty("_Width", 0.1f); // Used for cannon transform
			FlipperBackgroundManager.Instance.ShrinkLevel();
		}

		/// <summary>
		/// Needs a death object at the index of currentDeathAnim. It is shown 2 units along local
		/// x, the fox model is hidden, and the Death clip plays from its start.
		/// </summary>
		public void ShowDeathAnimation()
		{
			int characterIndex = (int)currentDeathAnim;
			
			playerDeathAnimators[characterIndex].gameObject.SetActive(true);
			playerDeathAnimators[characterIndex].transform.localPosition = new Vector3(2, 0, 0);

			deathParticles.Play();
			SetFoxModelEnabled(false);
			playerDeathAnimators[characterIndex].Play("Death", 0, 0.0f);
		}

		/// <summary>
		/// Also called on leaving DEAD after a Rigid death, which uses no death object; the bounds
		/// check covers an index past the list.
		/// </summary>
		public void HideDeathAnimation()
		{
			int characterIndex = (int)currentDeathAnim;
			deathParticles.Stop();
			SetFoxModelEnabled(true);

			// Only an index inside the list deactivates a death object.
			if(characterIndex < playerDeathAnimators.Count)
			{
				playerDeathAnimators[characterIndex].gameObject.SetActive(false); 
			}
		}

		/// <summary>
		/// Passes 1 and 70 with the duration to TransitionManager, writing each value to the
		/// camera's field of view, then sets the zoom and sends the pet to its post-game spot.
		/// </summary>
		public IEnumerator FlyToCamera(float duration)
		{
			Camera camera = Camera.main;

			yield return TransitionManager.StartTransition(fov => camera.fieldOfView = (float)fov,
				new object[] { 1.0f, 70.0f }, duration, TransitionManager.TransitionSmooth);

			SmoothCameraFollow smoothCamera = camera.GetComponent<SmoothCameraFollow>();
            smoothCamera.targetZoom = -22f;

			if (flipperManager.playerPet != null)
			{
				flipperManager.playerPet.transform.localScale = 10 * Vector3.one;
				flipperManager.playerPet.HoldPos = false;
				flipperManager.playerPet.SetDestination (ScreenPostGame.PET_DESTINATION, true, PetArrived, false);
			}
		}

		/// <summary>
		/// Called when the pet arrives. Holds the pet in place and sets its pose, and makes its x
		/// scale positive so it is not mirrored.
		/// </summary>
		public void PetArrived(Pet pet)
		{
			pet.moveToPosFast = false;
			pet.HoldPos = true;
			pet.Idling = false;
			flipperManager.playerPet.bMoveFromPlayer = false;

			pet.transform.rotation = Quaternion.Euler(new Vector3(0, 130, 0));
			pet.transform.position = ScreenPostGame.PET_DESTINATION;
			Vector3 flipForward = pet.transform.localScale;
			flipForward.x = Mathf.Abs(flipForward.x);
			pet.transform.localScale = flipForward;
		}
        #endregion

        #region Script Triggers
        /// <summary>
        /// Maps event names to sounds. VO_ cases go through PlayVO, which plays only by chance;
        /// names not listed are ignored.
        /// </summary>
        public void CharacterEvent(string s)
		{
			switch(s)
			{
				case "FOOTSTEP":
					audioManager.PlaySound ("CHR_footstep_general");
					break;
				case "CLIMBSTEP":
					audioManager.PlaySound ("CHR_climb_grab");
					break;
				case "JUMP":
					audioManager.PlaySound ("CHR_jump");
					break;
				case "LAND":
					audioManager.PlaySound ("CHR_land_normal");
					break;
				case "MINECARTLAND":
					audioManager.PlaySound ("OBJ_impact_metalhollowlight");
					break;
				case "FALL":
					// Plays once per fall, and only when no tile is within 3 units below; the
					// falling voice also needs none within 9. A 5 unit drop plays only CHR_fall.
					if(!hasPlayedFallingSound && !GroundTest(3f, true))
					{
						audioManager.PlaySound("CHR_fall");
						hasPlayedFallingSound = true;

						if(!GroundTest(9f, true))
						{
							PlaySoundEvent ("VO_falling");
						}
					}
					break;
                case "CANNONLAND":
					audioManager.PlaySound("CHR_land_light");
					break;
				case "INTRODONE":
					IntroAnimationComplete = true;

					// The intro ends here and normal play starts; the neutral sting is skipped in
					// world and level select.
					if(this.State == CharacterState.INTRO)
					{
						StateChange(CharacterState.IDLE);

						if(flipperManager.CurrentLevelName != "World_Select" && flipperManager.CurrentLevelName != "Level_Select")
						{
							audioManager.PlaySound("MU_sting_positive", 1);      // Neutral Sting
						}
					}
					break;
				case "VO_EXERTION":
					PlayVO("VO_effort");
					break;
				case "VO_CHEER":
					PlayVO("VO_cheer");
					break;
				case "VO_COMPLAIN":
					PlayVO("VO_complaining");
					break;
				case "VO_APPROVE":
					PlayVO("VO_approval");
					break;
				case "VO_ANGRY":
					PlayVO("VO_angry");
					break;
				case "VO_ANNOYED":
					PlayVO("VO_annoyed");
					break;
				case "VO_DISAPPROVE":
					PlayVO("VO_disapproval");
					break;
				case "VO_DEAD":
					PlaySoundEvent("VO_going2heaven");
					break;
				case "VO_HAPPY":
					PlayVO("VO_happy");
					break;
				case "VO_HAPPYSHORT":
					PlayVO("VO_happy_short");
					break;
				case "VO_JUMP":
					PlayVO("VO_jump");
					break;
				case "VO_PUZZLED":
					PlayVO("VO_puzzled");
					break;
				case "VO_RANDOM":
					PlayVO("VO_random");
					break;
				case "VO_SURPRISE":
					PlayVO("VO_surprise");
					break;
				case "VO_WONDER":
					PlayVO("VO_wonder");
					break;
				case "VO_TAUNT":
					PlayVO("VO_taunt");
					break;
				case "VO_NO":
					// VO_NO plays variation 1 of the random voice set.
					PlayVO("VO_random", 1);
					break;
				case "VO_FALLSHORT":
					PlayVO("VO_falling_short");
					break;
				case "VO_WHA":
					PlaySoundEvent("VO_extra_whaa");
					break;
				case "VO_WOW":
					PlayVO("VO_extra_wow");
					break;
				case "VO_WOO":
					PlayVO("VO_extra_woo");
					break;
				case "CLAPPING":
					audioManager.PlaySound("CHR_claps", 2);
					break;
				case "FLIP":
					audioManager.PlaySound("CHR_flip");
					break;
				case "HIGH_FIVE":
					audioManager.PlaySound("CHR_clap");
					break;
			}
		}


		/// <summary>
		/// Always plays, unlike PlayVO.
		/// </summary>
		public void PlaySoundEvent(string eventName)
		{
			audioManager.PlaySound(eventName);
		}


		/// <summary>
		/// Plays with the chance in chanceToPlayVO: at 0.6, about six calls in ten.
		/// </summary>
		public void PlayVO(string eventName)
		{
			if(UnityEngine.Random.value <= chanceToPlayVO)
			{
				audioManager.PlaySound(eventName);
			}
		}

		public void PlayVO(string eventName, int variationToPlay)
		{
			if(UnityEngine.Random.value <= chanceToPlayVO)
			{
				audioManager.PlaySound(eventName, variationToPlay);
			}
		}
		#endregion

		/// <summary>
		/// Works only when idle. It picks a poke other than the last one, places the marker at that
		/// poke's offset and sets the animator index just after.
		/// </summary>
		public void PlayPokeAnimation()
		{
			if(State != CharacterState.IDLE)
			{
				return;
			}

			int pokeAnimation;
			do
			{
				pokeAnimation = UnityEngine.Random.Range(0, POKE_ANIMATIONS_AVAILABLE);
			}
			while(pokeAnimation == lastPokeAnimation );
			lastPokeAnimation = pokeAnimation;

			// The animator index is 1-based, because 0 means no poke.
			StartCoroutine(SetPokeIndexCoroutine(pokeAnimation + 1));

			flipperManager.PlaceMarkerAtLocation(CenterPosition + PokeAnimationOffsets[pokeAnimation]);
			animator.SetBool("skipAnims", false);
			flipperManager.SetMoveMarkerAnimationTrigger("end");
		}

		/// <summary>
		/// Sets the index after 0.075 s and clears it 0.1 s later, so it acts as a short pulse.
		/// </summary>
		IEnumerator SetPokeIndexCoroutine(int index)
		{
			yield return new WaitForSeconds(0.075f);
			animator.SetInteger("pokeIndex", index);
			yield return new WaitForSeconds(0.1f);
			animator.SetInteger("pokeIndex", 0);
		}

		/// <summary>
		/// Sets the bool for one frame. The returned coroutine lets the caller wait for it.
		/// </summary>
		public Coroutine ToggleBoolAnimation(string animName)
		{
			return StartCoroutine(ToggleBoolAnimationCoroutine(animName));
		}

		IEnumerator ToggleBoolAnimationCoroutine(string animName)
		{
			animator.SetBool(animName, true);
			yield return null;
			animator.SetBool(animName, false);
		}

		public void UpdateVehicleMoving(bool enabled)
		{
			animator.SetBool("vehicleMoving", enabled);
		}

		/// <summary>
		/// Shows or hides the fox model together with its customisation items.
		/// </summary>
		void SetFoxModelEnabled(bool enabled)
		{
			foxModelParent.SetActive(enabled);
			Customisation.SetItemsEnabled(enabled);
		}

		/// <summary>
		/// Builds a weighted pool and picks from it. Example: no preference with Angel last gives
		/// Angel 1, Electrocute 0, Rigid 2, so Rigid has a 2 in 3 chance. Angel and Rigid always
		/// keep at least one entry, so the pool is never empty.
		/// </summary>
		void ChooseAndPlayFoxDeathAnimation()
		{
			List<DeathAnim> deathAnimOptions = new List<DeathAnim>();

			for(int i = 0; i < (int)DeathAnim.Count; i++)
			{
				DeathAnim deathAnim = (DeathAnim)i;
				int attempts = DeathAnimationDefaultAttempts[i];

				// Whatever the player preference is, make sure they always get at least one chance at it
				if(deathAnim == PreferredDeathAnimation)
				{
					// A preference adds 10 entries. Count matches no value here, since the loop
					// stops before Count.
					attempts += 10;
				}

				// Reduce chance of playing same animation last time
				if(deathAnim == previousDeathAnim)
				{
					// Halves the entries, rounding the part removed down: 2 becomes 1, and 12
					// becomes 6.
					attempts = attempts - (int)(attempts * 0.5f);
				}

				for(int attempt = 0; attempt < attempts; attempt++)
				{
					deathAnimOptions.Add(deathAnim);
				}
			}

			PlayFoxDeathAnimation(deathAnimOptions[UnityEngine.Random.Range(0, deathAnimOptions.Count)]);
		}

		/// <summary>
		/// Rigid plays on the main animator, while Angel and Electrocute show a separate death
		/// object. The preference is used up by this death.
		/// </summary>
		void PlayFoxDeathAnimation(DeathAnim deathAnim)
		{
			currentDeathAnim = deathAnim;

			switch (deathAnim)
			{
				case DeathAnim.Rigid:
					animator.SetBool("dead", true);
					break;

				case DeathAnim.Angel:
					ShowDeathAnimation();
					break;

				case DeathAnim.Electrocute:
					ShowDeathAnimation();
					break;
			}

			previousDeathAnim = currentDeathAnim;
			PreferredDeathAnimation = DeathAnim.Count;
        }

		/// <summary>
		/// Converts the grid cell to a world position and teleports there.
		/// </summary>
		public void TeleportFoxToLocation(Vector2 arrayLocation)
		{
			Vector3 worldPos = flipperManager.CurrentLevel.LevelArrayToWorldPosition(arrayLocation);
			TeleportFoxToLocation(worldPos);
		}

		public void TeleportFoxToLocation(BaseTile targetTile)
		{
			// Puts the feet one unit below the tile's position, as SetToSpawnPos does.
			TeleportFoxToLocation(targetTile.transform.position + Vector3.down);
		}

		/// <summary>
		/// Moves instantly, stores the cell of worldPos itself, and clears any path.
		/// </summary>
		public void TeleportFoxToLocation(Vector3 worldPos)
		{
			transform.position = worldPos;
			SetPlayersLevelArrayPosition(worldPos);
			RemoveCurrentDestination();
		}
    }
}
