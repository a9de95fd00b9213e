using UnityEngine;

/// <summary>
/// Handles idle animations for the penguin
/// </summary>
public class CharacterBrain : MonoBehaviour {

    // Amount of time for idle
    public Vector2 idleTimeMinMax = new Vector2(5f, 15f);

    // The maximum distance our next idle walking destination can be from our current position
    public float wanderRadius = 6f;

    // Minimum distance away our next idle walking destination must be from our current position
    public float minimumWanderDistance = 2f;

    // Links to our animator
    private Animator animator;

    // Our start local position
    private Vector3 startLocalPosition;

    // The local position that we want to walk to
    private Vector3 destinationLocalPosition;

    // Our cached local transform
    private Transform myTransform;

    // Timer to wait for before we walk around
    private float idleTimer;

    // Whether Start has recorded the start position
    private bool started;

    /// <summary>
    /// Cache references to local stuff
    /// </summary>
    private void Awake() {
        myTransform = transform;
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Record the start position once, so every wander point is chosen relative to it rather than
    /// to wherever the penguin has drifted.
    /// </summary>
    private void Start() {
        startLocalPosition = myTransform.localPosition;
        started = true;
        FindWanderPoint();
    }

    void Update() {
        // While the idle timer runs the penguin stands still; once it reaches zero a new
        // destination is picked and walking resumes.
        if (idleTimer > 0f) {
            idleTimer -= Time.deltaTime;

            if (idleTimer <= 0f) {
                FindWanderPoint();
            }
        } else {
            UpdateMovement();
        }
    }

    public void OnEnable() {
        // The first activation comes before Start has recorded the start position, so Start picks
        // the first destination. Walking resumes at once, so the idle timer is cleared for the
        // arrival check to run.
        if (started) {
            idleTimer = 0f;
            FindWanderPoint();
        }
    }

    public void OnDisable() {
        // Setting a parameter on an uninitialised animator logs a warning, so this is skipped when
        // the animator is not ready.
        if (animator.isInitialized) {
            animator.SetBool("walk", false);
        }
    }

    private void FindWanderPoint() {
        float xPos = 0f;
        do {
            xPos = Random.Range(-wanderRadius, wanderRadius);
            destinationLocalPosition = startLocalPosition;
            destinationLocalPosition.x += xPos;
        } while (Vector3.Distance(destinationLocalPosition, myTransform.localPosition) < minimumWanderDistance && wanderRadius > minimumWanderDistance);

        // Trigger a turn only when the direction to the destination differs in sign from the
        // current facing on x.
        if (destinationLocalPosition.x - myTransform.localPosition.x < 0 != myTransform.forward.x < 0) {
            animator.SetTrigger("turnAround");
        }
        animator.SetBool("walk", true);
    }

    private void UpdateMovement() {
        // Arrival uses a 0.1 tolerance; on arrival walking stops and an idle time is drawn from
        // idleTimeMinMax, for example 5 to 15 seconds.
        if (Vector3.Distance(destinationLocalPosition, myTransform.localPosition) < 0.1f) {
            animator.SetBool("walk", false);
            idleTimer = Random.Range(idleTimeMinMax.x, idleTimeMinMax.y);
        }
    }

    /// <summary>
    /// Faces the destination on the horizontal plane, then mirrors the scale on x when facing
    /// negative x so the sprite is flipped instead of rotated.
    /// </summary>
    public void SetXFlip() {
        Vector3 adjustedDestination = destinationLocalPosition;
        adjustedDestination.y = transform.localPosition.y;
        transform.LookAt(adjustedDestination);

        if (transform.forward.x < 0) {
            transform.localScale = new Vector3(-1, 1, 1);
        } else {
            transform.localScale = Vector3.one;
        }
    }

}
