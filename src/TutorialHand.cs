/*
 * Animates an on-screen hand that demonstrates one gesture at a time and watches for the player to
 * perform it. Each Start… method clears the previous step through EndSwipeTransition, records
 * target positions and the end callback, sets currentHandState and launches a looping coroutine
 * for that gesture. Update then polls the end condition for the current state every frame. Hold is
 * the exception: it ends through the tile's activation event. EndTutorial sets the state to Idle,
 * which stops the polling and ends each demo loop at its next condition check, then waits for the
 * animator's end state before invoking the step's callback once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Briteto
{
    public class TutorialHand : MonoBehaviour
    {
        /// <summary>
        /// The tap, swipe, pan and hold start positions all have their z overwritten with this
        /// value.
        /// </summary>
        private const float tutorialHandZLock = -5.0f;

        public Animator handAnimator;
        public ProgressCircle progressCircle;

        /// <summary>
        /// Seconds of hand motion per grid cell crossed. A drag spanning three GRID_SIZE lengths
        /// takes 2.4 s at the default.
        /// </summary>
        public float swipeDurationPerTile = 0.8f;
        public float swipeCurveTangent = 3.5f;
        /// <summary>
        /// Pause after the restart trigger before the hand starts moving, so the press animation
        /// shows first.
        /// </summary>
        public float swipeSpawnDelay = 0.45f;
        public float swipeEndDelay = 0.3f;

        private BaseTile startTile;
        private Transform myTransform;
        private FlipperManager flipperManager;
        private Vector3 startWorldPosition;
        private Vector3 swipeDestWorldPosition;

        /// <summary>
        /// Camera offset captured when a pan step starts; UpdatePanEnd measures the player's pan
        /// against it.
        /// </summary>
        private Vector2 playerCameraTargetStartOffset;
        private Transform playerTransform;
        private SmoothCameraFollow smoothCamera;

        private System.Action endTutorialCallback;
        /// <summary>
        /// Handle of the running swipe or pan movement, kept so EndSwipeTransition can stop it
        /// mid-move; null when none is running.
        /// </summary>
        private Coroutine swipeTransitionCoroutine;

        private float startZoom;
        /// <summary>
        /// True while the level's own hold indicator shows progress, meaning the player is holding.
        /// HoldLoop yields to it and pauses its demo fill.
        /// </summary>
        private bool circleActive;
        private ProgressCircle levelProgressCircle;
        private Camera mainCamera;

        public float panningLeniency = 2f;
        public float zoomLeniency = 2f;
        public float characterPositionLeniency = 1.5f;
        public float tilePositionLeniency = 1.5f;

        /// <summary>
        /// Seconds for the demo circle to fill from 0 to 1 in HoldLoop.
        /// </summary>
        private const float CIRCLE_FILL_TIME = 1.5f;

        public enum TutorialHandState
        {
            Tap,
            Swipe,
            Pan,
            ZoomIn,
            ZoomOut,
            Hold,
            Idle
        }

        /// <summary>
        /// Shared switch read by Update, LateUpdate and each loop coroutine. Idle disables all of
        /// them.
        /// </summary>
        private TutorialHandState currentHandState = TutorialHandState.Idle;

        protected void Awake()
        {
            myTransform = transform;
            flipperManager = FlipperManager.Instance;
        }

        public void Start()
        {
            // The demo circle lives under the UI root rather than under the hand. Being the first
            // sibling, it draws behind that root's other children.
            progressCircle = Instantiate(Resources.Load<GameObject>("Tutorials/TutorialCircleUI")).GetComponent<ProgressCircle>();
            progressCircle.transform.SetParent(UI.Instance.transform);
            progressCircle.transform.SetAsFirstSibling();
            progressCircle.gameObject.SetActive(false);
            
        }

        protected void Update()
        {
            // Each case polls only the finish condition of the active gesture. Hold sets
            // circleActive here, because its finish comes from the tile event.
            switch (currentHandState)
            {
                case TutorialHandState.Tap:
                    UpdateTapEnd();
                    break;
                case TutorialHandState.Swipe:
                    UpdateSwipeEnd();
                    break;
                case TutorialHandState.Pan:
                    UpdatePanEnd();
                    break;
                case TutorialHandState.ZoomIn:
                case TutorialHandState.ZoomOut:
                    UpdateZoomEnd();
                    break;
                case TutorialHandState.Hold:
                    UpdateHoldEnd();
                    break;
                case TutorialHandState.Idle:
                    return;
                default:
                    TDebug.LogWarning("Tutorial Hand state " + currentHandState.ToString() + "Update behavior has not been implemented!");
                    break;
            }
        }

        protected void LateUpdate(){
            // Only hold needs per-frame work after Update: re-projecting the circle so it stays on
            // the tile while the camera moves.
            switch (currentHandState)
            {
                case TutorialHandState.Tap:
                case TutorialHandState.Swipe:
                case TutorialHandState.Pan:
                case TutorialHandState.ZoomIn:
                case TutorialHandState.ZoomOut:
                    return;
                case TutorialHandState.Hold:
                    LateUpdateHold();
                    break;
                case TutorialHandState.Idle:
                    return;
                default:
                    TDebug.LogWarning("Tutorial Hand state " + currentHandState.ToString() + "LateUpdate behavior has not been implemented!");
                    break;
            }
        }

        public void StartTapTutorial(Vector3 tapWorldPosition, System.Action onEndCallback = null)
        {
            gameObject.SetActive(true);

            // Runs before currentHandState changes, so it still sees a previous hold step and
            // detaches that step's tile handler.
            EndSwipeTransition();

            currentHandState = TutorialHandState.Tap;

            startWorldPosition = tapWorldPosition;
            startWorldPosition.z = tutorialHandZLock;
            // Read every frame by UpdateTapEnd, which ends the step when the player reaches the
            // tap point.
            playerTransform = flipperManager.PlayerCharacter.transform;
            endTutorialCallback = onEndCallback;

            myTransform.position = startWorldPosition;

            StartCoroutine(TapLoop());
        }
        

        public void StartSwipeTutorial(BaseTile inTile, Vector3 swipeEndWorldPosition, System.Action onEndCallback = null)
        {
            gameObject.SetActive(true);

            EndSwipeTransition();

            startTile = inTile;

            currentHandState = TutorialHandState.Swipe;

            // The swipe starts from the tile's live position, and SwipeTransition re-reads it
            // every pass as the tile moves.
            startWorldPosition = startTile.transform.position;
            swipeDestWorldPosition = swipeEndWorldPosition;
            swipeDestWorldPosition.z = tutorialHandZLock;
            startWorldPosition.z = tutorialHandZLock;
            endTutorialCallback = onEndCallback;

            myTransform.position = startWorldPosition;

            StartCoroutine(SwipeTransition());
        }

        public void StartPanTutorial(Vector3 startWorldPosition, Vector3 endWorldPosition, System.Action onEndCallback = null)
        {
            gameObject.SetActive(true);

            EndSwipeTransition();

            currentHandState = TutorialHandState.Pan;

            endTutorialCallback = onEndCallback;

            if (!smoothCamera)
            {
                smoothCamera = flipperManager.smoothCamera;
            }
            // Pan and zoom read the same camera offset: pan compares only its x and y, zoom only
            // its z, so a zoom alone does not finish a pan.
            playerCameraTargetStartOffset = smoothCamera.targetOffset;

            startWorldPosition.z = tutorialHandZLock;
            endWorldPosition.z = tutorialHandZLock;

            myTransform.position = startWorldPosition;

            StartCoroutine(PanTransition(startWorldPosition, endWorldPosition));
        }

        public void StartZoomTutorial(Vector3 spawnWorldPosition, TutorialHandState zoomState,  System.Action onEndCallback = null)
        {
            gameObject.SetActive(true);

            EndSwipeTransition();

            if (!smoothCamera)
            {
                smoothCamera = flipperManager.smoothCamera;
            }
            
            startZoom = smoothCamera.targetOffset.z;


            currentHandState = zoomState;
            endTutorialCallback = onEndCallback;

            // The zoom hand uses the spawn position as given, z included.
            myTransform.position = spawnWorldPosition;

            StartCoroutine(ZoomLoop());
        }

        public void StartHoldTutorial(BaseTile inTile, System.Action onEndCallback = null)
        {
            gameObject.SetActive(true);

            EndSwipeTransition();

            startTile = inTile;

            currentHandState = TutorialHandState.Hold;

            startWorldPosition = startTile.transform.position;
            startWorldPosition.z = tutorialHandZLock;
            endTutorialCallback = onEndCallback;

            myTransform.position = startWorldPosition;

            // Places the demo circle over the tile in viewport coordinates; LateUpdateHold keeps
            // it there afterwards.
            Vector2 progressCirclePosInViewportSpace = Camera.main.WorldToViewportPoint(startWorldPosition);
            progressCircle.SetPosition(progressCirclePosInViewportSpace);
            progressCircle.gameObject.SetActive(true);
            mainCamera = Camera.main;

            // The level's bomb loading icon is the player's real hold indicator; UpdateHoldEnd
            // reads its Progress.
            levelProgressCircle = flipperManager.CurrentLevel.BombLoadingIcon;

            // Hold finishes only when the tile activates, never through polling.
            // EndSwipeTransition and EndTutorial remove this handler again.
            inTile.onTileActivation += EndTutorial;
            StartCoroutine(HoldLoop());
        }

        public void EndTutorial()
        {
            EndSwipeTransition();

            // Removing a handler EndSwipeTransition already removed does nothing, so this repeat
            // is harmless.
            if (TutorialHandState.Hold == currentHandState && null != startTile)
            {
                startTile.onTileActivation -= EndTutorial;
            }

            if (null != progressCircle)
            {
                progressCircle.SetProgress(0);
                progressCircle.gameObject.SetActive(false);
            }

            // Setting Idle stops Update polling at once, so EndTutorial is not re-entered from
            // Update while WaitForEnd runs.
            currentHandState = TutorialHandState.Idle;
            StartCoroutine(WaitForEnd());
        }

        private void UpdateTapEnd()
        {
            // Vector2.Distance drops z, so the hand's locked z of -5 does not count. Hand at (3,2)
            // and player at (3,3.2) give 1.2 < 1.5, which ends the step.
            if (Vector2.Distance(myTransform.position, playerTransform.position) < characterPositionLeniency)
            {
                EndTutorial();
            }

        }

        private void UpdateSwipeEnd()
        {
            // Succeeds only once the player has moved the tile itself to within 1.5 units of the
            // destination in x and y.
            if (Vector2.Distance(startTile.transform.position, swipeDestWorldPosition) < tilePositionLeniency)
            {
                EndTutorial();
            }
        }

        private void UpdatePanEnd()
        {
            // Start offset (0,0) and current (1.5,1.5) give about 2.12 > 2, which ends the step.
            if (Vector2.Distance(smoothCamera.targetOffset, playerCameraTargetStartOffset) > panningLeniency)
            {
                EndTutorial();
            }
        }

        void UpdateZoomEnd()
        {
            // Start z of -10 and current -12.5 differ by 2.5 > 2, so zooming either way ends the
            // step, whichever way the step showed.
            if (Mathf.Abs(smoothCamera.targetOffset.z - startZoom) > zoomLeniency)
            {
                EndTutorial();
            }
        }

        void UpdateHoldEnd()
        {
            circleActive = levelProgressCircle.Progress > 0;
        }

        void LateUpdateHold()
        {
            // Uses the camera cached in StartHoldTutorial rather than looking up Camera.main each
            // frame.
            Vector2 progressCirclePosInViewportSpace = mainCamera.WorldToViewportPoint(startWorldPosition);
            progressCircle.SetPosition(progressCirclePosInViewportSpace);
        }

        private void EndSwipeTransition()
        {
            // Stops only the inner movement. The outer loop coroutine exits through its state
            // check once the state has changed.
            if (null != swipeTransitionCoroutine)
            {
                TransitionManager.StopTransition(swipeTransitionCoroutine);
                swipeTransitionCoroutine = null;
            }

            // A step started over a hold step ends the hold too: its tile handler and demo circle
            // go with it.
            if (TutorialHandState.Hold == currentHandState && null != startTile)
            {
                startTile.onTileActivation -= EndTutorial;
                progressCircle.gameObject.SetActive(false);
            }
        }

        private IEnumerator SwipeTransition()
        {

            do
            {
                Vector3 startPos = startTile.transform.position;
                startPos.z = tutorialHandZLock;
                myTransform.position = startPos;

                // Recomputed every pass from the tile's current position, so the demo gets shorter
                // as the tile nears the destination.
                float swipeDuration = swipeDurationPerTile * (Vector2.Distance(myTransform.position, swipeDestWorldPosition) / FlipperLevelManager.GRID_SIZE);
                // Restart is skipped if the hand is already in its click state, which avoids a
                // queued second trigger.
                if (!handAnimator.GetCurrentAnimatorStateInfo(0).IsName("click"))
                {
                    handAnimator.SetTrigger("restart");
                }
                yield return new WaitForSeconds(swipeSpawnDelay);

                swipeTransitionCoroutine = TransitionManager.StartTransition(position =>
                {
                    myTransform.position = (Vector3)position;
                },
                new object[] { startTile.transform.position, swipeDestWorldPosition }, swipeDuration,
                        TransitionCurve.GenerateEaseOutCurve(swipeCurveTangent));

                // The handle is cleared after the movement finishes, so EndSwipeTransition does
                // not stop a finished transition.
                yield return swipeTransitionCoroutine;
                swipeTransitionCoroutine = null;

                if (!handAnimator.GetCurrentAnimatorStateInfo(0).IsName("end"))
                {
                    handAnimator.SetTrigger("end");
                }
                yield return new WaitForSeconds(swipeEndDelay);

            } while (TutorialHandState.Swipe == currentHandState);

        }

        private IEnumerator PanTransition(Vector3 startPosition, Vector3 endPosition)
        {

            do
            {
                // startPosition is a by-value copy, so each pass restarts from the same point
                // whatever the camera did.
                startPosition.z = tutorialHandZLock;
                myTransform.position = startPosition;

                float swipeDuration = swipeDurationPerTile * (Vector2.Distance(startPosition, endPosition) / FlipperLevelManager.GRID_SIZE);
                if (!handAnimator.GetCurrentAnimatorStateInfo(0).IsName("click"))
                {
                    handAnimator.SetTrigger("restart");
                }
                yield return new WaitForSeconds(swipeSpawnDelay);

                swipeTransitionCoroutine = TransitionManager.StartTransition(position =>
                {
                    myTransform.position = (Vector3)position;
                },
                new object[] { startPosition, endPosition }, swipeDuration,
                        TransitionCurve.GenerateEaseOutCurve(swipeCurveTangent));

                yield return swipeTransitionCoroutine;
                swipeTransitionCoroutine = null;

                if (!handAnimator.GetCurrentAnimatorStateInfo(0).IsName("end"))
                {
                    handAnimator.SetTrigger("end");
                }
                yield return new WaitForSeconds(swipeEndDelay);

            } while (TutorialHandState.Pan == currentHandState);



        }

        private IEnumerator TapLoop()
        {
            do
            {
                // Tap has no movement: each pass plays the click animation, waits for it to leave
                // the click state, then plays end.
                if (!handAnimator.GetCurrentAnimatorStateInfo(0).IsName("click"))
                {
                    handAnimator.SetTrigger("restart");
                }

                while (handAnimator.GetCurrentAnimatorStateInfo(0).IsName("click"))
                {
                    yield return null;
                }

                if (!handAnimator.GetCurrentAnimatorStateInfo(0).IsName("end"))
                {
                    handAnimator.SetTrigger("end");
                }
                // The pause between taps is twice swipeEndDelay, 0.6 s at the default.
                yield return new WaitForSeconds(swipeEndDelay * 2);

            }
            while (TutorialHandState.Tap == currentHandState);
        }

        private IEnumerator ZoomLoop()
        {
            do
            {
                // The trigger is picked from the current state, so one loop serves both zoom
                // directions.
                handAnimator.SetTrigger((TutorialHandState.ZoomIn == currentHandState) ? "ZoomIn" : "ZoomOut");
                // Waits until layer 0's current state reaches normalizedTime 1, i.e. one full play
                // of that state.
                while (handAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
                {
                    yield return null;
                }
                // The extra frame lets the animator react to the trigger before the next pass
                // checks normalizedTime.
                yield return null;
            }
            while (TutorialHandState.ZoomIn == currentHandState || TutorialHandState.ZoomOut == currentHandState);

        }

        private IEnumerator HoldLoop()
        {

            float timer = 0;
            // Fixed at start from swipeEndDelay, 0.6 s by default, as the gap between demo fills.
            float breakTimer = swipeEndDelay * 2;
            do
            {

                // While the player is holding, the demo stays frozen so it does not compete with
                // the real indicator.
                while (circleActive)
                {
                    yield return null;
                }
                if (!handAnimator.GetCurrentAnimatorStateInfo(0).IsName("hold"))
                {
                    handAnimator.SetTrigger("restartHold");
                }
                timer = 0;

                // Progress is timer / 1.5, so 0.75 s in shows the circle half full; a player hold
                // breaks out early.
                while (CIRCLE_FILL_TIME > timer)
                {
                    progressCircle.SetProgress(timer / CIRCLE_FILL_TIME);
                    timer += Time.deltaTime;
                    if (circleActive)
                    {
                        break;
                    }
                    yield return null;
                }

                if (!handAnimator.GetCurrentAnimatorStateInfo(0).IsName("end"))
                {
                    handAnimator.SetTrigger("end");
                }
                // Reset on both paths, full fill or interrupted, so the demo circle never sits
                // part-filled during the gap.
                progressCircle.SetProgress(0);
                timer = 0;
                while (breakTimer > timer)
                {
                    if (circleActive)
                    {
                        break;
                    }
                    timer += Time.deltaTime;
                    yield return null;
                }
            }
            while (TutorialHandState.Hold == currentHandState);



        }

        private IEnumerator WaitForEnd()
        {
            // Waits 0.1 s, then triggers end and polls layer 0 until it is in the end state. The
            // callback runs only after that state is reached.
            handAnimator.StopPlayback();
            yield return new WaitForSeconds(0.1f);
            handAnimator.SetTrigger("end");

            while (!handAnimator.GetCurrentAnimatorStateInfo(0).IsName("end"))
            {
                yield return null;
            }

            if (null != endTutorialCallback)
            {
                // Cleared before the call so a later EndTutorial cannot run the same step's
                // callback twice, while a callback that starts the next step keeps that step's.
                System.Action callback = endTutorialCallback;
                endTutorialCallback = null;
                callback();
            }
        }
    }
}
