/*
 * Moves a bird toward a destination near the player along a path with a sine flutter, and picks a
 * new random point after each arrival. Each frame, Update checks four cases in order: a hold flag
 * that freezes it, the player coming within 2 units, arrival at the destination, and otherwise a
 * movement step. SetDestination sends it to a given point, optionally at high speed. A one-shot
 * callback fires on arrival or when the player comes near.
 */
using UnityEngine;

namespace Briteto
{
    public class Bird : MonoBehaviour
    {

        /// <summary>
        /// Destinations are shifted 2 units along negative z.
        /// </summary>
        public const float zOffset = -2;

        private Animator animator;

        float speed = 1.5f;
        /// <summary>
        /// The starting point is 10 units along negative x; Start reuses it as a spawn point.
        /// </summary>
        Vector3 destination = Vector3.left * 10;
        Vector3 prevDestination;
        /// <summary>
        /// This is the distance from prevDestination to destination. UpdateMovement divides by it
        /// to get the travel fraction for the flutter.
        /// </summary>
        float distToTravel;
        float flutterFreq = 1f;
        float flutterAmplitude = 1f;
        [HideInInspector]
        public bool bMoveFromPlayer;
        [HideInInspector]
        public bool moveToPosFast;

        [HideInInspector]
        public bool holdPos;

        public delegate void CallbackOnArrival(Bird pet);
        public CallbackOnArrival CallbackAtDestination;

        void Start()
        {
            animator = GetComponentInChildren<Animator>();
            // A bird left at the world origin counts as unplaced: it spawns at a random y and z on
            // the x = -10 line and heads for the player.
            if (transform.position == Vector3.zero)
            {
                destination.z = Random.Range(-10f, 10f);
                destination.y = Random.Range(-10f, 10f);
                transform.position = destination;
                GetDestination();
                transform.LookAt(destination);
            }
        }

        void Update()
        {
            if (holdPos)
            {
                return;
            }
            // bMoveFromPlayer makes this react once when the player comes near. It is cleared only
            // on arrival, so the callback and retarget do not repeat every frame.
            if (!bMoveFromPlayer && Vector3.Distance(transform.position, FlipperManager.Instance.PlayerCharacter.transform.position) < 2f)
            {
                if(CallbackAtDestination != null)
                {
                    CallbackAtDestination(this);
                    CallbackAtDestination = null;
                }
                GetDestination();
                bMoveFromPlayer = true;
            }
            else if (Vector3.Distance(transform.position, destination) < .1f)
            {

                // The int overload of Range excludes its maximum, so idle is 2 or 3. The bird
                // waits here until layer 0 is in a transition, then picks its next destination.
                animator.SetInteger("idle", UnityEngine.Random.Range(2, 4));
                bMoveFromPlayer = false;
                if (animator.IsInTransition(0))
                {
                    if (CallbackAtDestination != null)
                    {
                        CallbackAtDestination(this);
                        CallbackAtDestination = null;
                    }
                    GetDestination();
                    animator.SetInteger("idle", 0);
                }
            }
            else
            {
                // The fast mode multiplies speed by 1000. Because each step stops at the
                // destination, the bird usually arrives within a frame.
                UpdateMovement(moveToPosFast ? 1000f : 1f);
            }
        }

        void UpdateMovement(float speedMultiplier = 1f)
        {
            float travelPercent = Vector3.Distance(transform.position, prevDestination) / distToTravel;
            Vector3 direction = (destination - transform.position).normalized;
            // Example: with flutterFreq 2 and travelPercent 0.125, the argument is pi/2, so
            // direction.y rises by the full amplitude.
            float flutter = Mathf.Sin(flutterFreq * travelPercent * Mathf.PI * 2);
            direction.y += flutterAmplitude * flutter;
            // When distToTravel is zero, the fraction above becomes NaN or infinity and the sine
            // becomes NaN. In that case the bird retargets instead of moving.
            if (direction.magnitude < .1f || float.IsNaN(direction.y))
            {
                GetDestination();
            }
            else
            {
                Vector3 nextMove = Time.deltaTime * (speed * speedMultiplier) * direction;
                Vector3 posOffset = (destination - transform.position);
                // The bird snaps to the destination when the next step would overshoot, so the 0.1
                // arrival check in Update is met instead of jittering past it.
                if (posOffset.sqrMagnitude < nextMove.sqrMagnitude)
                {
                    transform.position = destination;
                }
                else
                {
                    transform.position += nextMove;
                }
                if (posOffset.x > 0)
                {
                    transform.localEulerAngles = new Vector3(0, 90, 0);
                }
                else
                {
                    transform.localEulerAngles = new Vector3(0, 180, 0);
                }
            }
        }

        public void GetDestination()
        {
            if (holdPos)
            {
                return;
            }
            prevDestination = destination;
            destination = FlipperManager.Instance.PlayerCharacter.transform.position;
            destination += Random.Range(1.5f, 3f) * Vector3.up;
            destination += Random.Range(-2f, 2f) * Vector3.left;
            destination.z += zOffset;
            distToTravel = Vector3.Distance(prevDestination, destination);
            // The int overload returns a frequency of 1, 2 or 3 full waves per trip.
            flutterFreq = Random.Range(1, 4);
            flutterAmplitude = Random.Range(.25f, 1.5f);
        }

        /// <summary>
        /// Unlike GetDestination, this does not check holdPos. With defaultZ set, z becomes zOffset
        /// itself rather than the player's z plus the offset. The new callback replaces any pending
        /// one.
        /// </summary>
        public void SetDestination(Vector3 worldDestination, bool moveQuickly = false, CallbackOnArrival callbackOnArrival = null, bool defaultZ = true) 
        {
            moveToPosFast = moveQuickly;
            prevDestination = destination;
            destination = worldDestination;
            if(defaultZ)
            {
                destination.z = zOffset;
            }
            distToTravel = Vector3.Distance(prevDestination, destination);
            CallbackAtDestination = callbackOnArrival;
        }
    }
}
