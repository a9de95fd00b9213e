/*
 * Moves a companion toward either an explicit destination or, when destination is Vector3.zero,
 * the player's pet anchor point, adding a sine flutter to its vertical motion. Update runs a small
 * state machine. HoldPos freezes it. While idling, it waits until the anchor is more than one unit
 * away in x/y, then picks a new target. When it is within 0.1 of destination, it runs the one-shot
 * arrival callback or re-targets; otherwise it steps toward the target. The HoldPos and Idling
 * setters keep the animator's Flying bool in step with movement.
 */
using UnityEngine;

namespace Briteto {
	public class Pet : MonoBehaviour {
		public delegate void CallbackOnArrival (Pet pet);

		public float speed = 1.5f;
		public const float zOffset = -2f;

		private Transform myTransform;
		/// <summary>
		/// Start calls GetDestination, which resets this to zero, so the anchor is followed from
		/// the first frame.
		/// </summary>
		private Vector3 destination = Vector3.left * 10;

		private bool idling = false;

		private float flutterFreq = 1f;
		private float flutterAmplitude = 1f;
		public Vector2 flutterFrequencyMinMax = new Vector2 (1f, 4f);
		public Vector2 flutterAmplitudeMinMax = new Vector2 (0.25f, 1.5f);

		[SerializeField]
		private float chanceToPlaySoundsOnMovement = 0.6f;
		public string sfxGroupName = string.Empty;
		public Vector2 audioMinMaxDistance = new Vector2 (0.5f, 100f);

		private Character playerCharacter; 
		private Transform destinationTransform;

		public bool bMoveFromPlayer = false;

		[SerializeField]
		private bool holdPos = false;
		public bool HoldPos { get { return holdPos; } set {
				holdPos = value;
				if (animator.isInitialized) {
					animator.SetBool ("Flying", !holdPos);
				}
			}
		}

		public bool Idling { get { return idling; } set {
				idling = value;
				if (animator.isInitialized) {
					animator.SetBool ("Flying", !idling);
				}
			}
		}

		public bool moveToPosFast = false;

		public CallbackOnArrival CallbackAtDestination = null;

		Animator animator;

		public void Awake () {
			animator = GetComponentInChildren<Animator> ();
			myTransform = transform;
		}

		void Start () {
			playerCharacter = FlipperManager.Instance.PlayerCharacter;
			destinationTransform = playerCharacter.petAnchorPoint;

			myTransform.rotation = Quaternion.Euler (new Vector3 (0, 90f, 0));
			GetDestination ();
		}			

		void Update () {
			if (holdPos) {
				// do nothing
			} else {
				if (Idling == true) {
					// Distance is taken as Vector2, so depth differences are ignored.
					if (Vector2.Distance (myTransform.position, destinationTransform.position) > 1f) {
						GetDestination ();
						Idling = false;

						// A sound plays on about 60% of departures, and only when a group name is
						// set.
						if (Random.value < chanceToPlaySoundsOnMovement && string.Empty != sfxGroupName) {
							PlaySoundAttached (sfxGroupName);
						}
					}
				} else if (Vector3.Distance (myTransform.position, destination) < 0.1f) {
					if (CallbackAtDestination != null) {
						// Cleared before the call so it fires once; a callback that sets a new one
						// keeps it.
						CallbackOnArrival callback = CallbackAtDestination;
						CallbackAtDestination = null;
						callback (this);
					} else {
						GetDestination ();
					}
				} else {
					// The 1000x speed makes the overshoot clamp below land the pet on the target
					// almost immediately.
					UpdateMovement (moveToPosFast ? 1000f : 1f);
				}
			}
		}

		void UpdateMovement (float speedMultiplier = 1f) {
			// A zero destination means "follow the anchor".
			Vector3	target = (destination != Vector3.zero) ? destination : destinationTransform.position; 

			Vector3 direction = (target - myTransform.position).normalized;

			// Oscillates flutterFreq times a second.
			float flutter = Mathf.Sin (flutterFreq * 2 * Mathf.PI * Time.time);

			// The flutter is added after normalizing, so it bends the path vertically, scaled by
			// frame time.
			direction.y += flutterAmplitude * flutter * Time.deltaTime;

			if (!float.IsNaN(direction.y)){
				// Normalized direction has length 1 unless the pet sits on the target, where only
				// the small flutter term remains, so this branch idles the pet on arrival.
				if (direction.magnitude > 0.1f) {
					if (Idling == true) {
						Idling = false;
					}

					// Example: speed 1.5, dt 0.02 gives a step of 0.03. At 0.5 units from the
					// target it is scaled by 0.5 to 0.015, and at 2 or more units it is doubled to
					// 0.06.
					Vector3 moveAmount = Time.deltaTime * (speed * speedMultiplier) * direction;
					// The overshoot test uses the unscaled step.
					if ((target - myTransform.position).sqrMagnitude < moveAmount.sqrMagnitude) {
						myTransform.position = target;	// Avoid overshoot
					}
					else {
						myTransform.position += moveAmount * Mathf.Min ((target - myTransform.position).magnitude, 2);
					}
						
					SetXFacing ();
				} else {
					Idling = true;
				}
			}
		}

		public void GetDestination () {
			if (holdPos) {
				return;
			}

			Character playerCharacter = FlipperManager.Instance.PlayerCharacter;
			// If the player stands idle within 4 units, the pet idles instead of taking a new
			// target.
			if (!Idling && playerCharacter.State == Character.CharacterState.IDLE) {
				if (Vector2.Distance (myTransform.position, playerCharacter.transform.position) < 4) {
					Idling = true;
					return;
				}
			}

			// Each re-target returns to following the anchor with freshly rolled flutter frequency
			// and amplitude.
			destination = Vector3.zero;
			flutterFreq = Random.Range (flutterFrequencyMinMax.x, flutterFrequencyMinMax.y);
			flutterAmplitude = Random.Range (flutterAmplitudeMinMax.x, flutterAmplitudeMinMax.y);			
			SetXFacing ();
		}

		public void SetDestination (Vector3 worldDestination, bool moveQuickly = false, CallbackOnArrival callbackOnArrival = null, bool defaultZ = true) {
			destination = worldDestination;
			if (defaultZ) {
				// By default the z is forced to -2, so callers can pass positions on any plane.
				destination.z = zOffset;
			}
			moveToPosFast = moveQuickly;
			CallbackAtDestination = callbackOnArrival;

			SetXFacing ();

			// Clearing Idling lets Update go straight to movement next frame.
			Idling = false;
		}

		public void SetXFacing (bool forceOriginal = false) {
			if (forceOriginal) {
				myTransform.rotation = Quaternion.Euler (new Vector3 (0f, 90f, 0f));
			} else {
				Vector3 lookAt = (destination != Vector3.zero) ? destination : destinationTransform.position;
				// Matching y keeps LookAt to a turn about the vertical axis.
				lookAt.y = myTransform.position.y;
				myTransform.LookAt (lookAt);	
			}

			// Handle flipping of the avatar if facing to the left
			Vector3 childLocalScale = myTransform.localScale;
			// Using Abs sets the sign directly, so repeated calls don't toggle the flip.
			if (myTransform.forward.x < 0f) {
				childLocalScale.x = -Mathf.Abs (childLocalScale.x);
			} else {
				childLocalScale.x = Mathf.Abs (childLocalScale.x);
			}
			myTransform.localScale = childLocalScale;
		}

		public void PlaySoundAttached (string soundName) {
			AudioSource audioSource = FlipperAudioManager.Instance.PlaySound (soundName);
			if (audioSource) {
				audioSource.transform.position = myTransform.position;
				audioSource.spatialBlend = 1.0f;
			}
		}
	}
}
