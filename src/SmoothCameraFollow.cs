/*
 * Moves the camera toward a target transform on each LateUpdate. It smooths position with
 * SmoothDamp, adds targetZoom to the target's z plus an accumulated targetOffset, sets clip planes
 * from the resulting depth and keeps the background at the camera's x and y. FollowPlayer latches:
 * until ShouldFollowPlayer returns true, each frame adds the player's movement to targetOffset,
 * and ResetFollowPlayer clears the latch and ramps the screen margins. The intro cutscene targets
 * an animated locator child, and DestroyCutsceneLocator drops that target.
 */
using System.Collections;
using UnityEngine;

namespace Briteto
{
    public class SmoothCameraFollow : MonoBehaviour
    {
        private const float TRACKING_OFFSET_DISTANCE_X = 0.3f;
        private const float TRACKING_OFFSET_DISTANCE_Y = 0.25f;

        public bool breakWaitCoroutine;
        public bool disabled;
        public GameObject cutsceneCameraLocatorPrefab;
        public Transform targetObject;
        public Vector3 targetOffset;
        public float smoothingTime = 0.25f;
        public float targetZoom = 6f;
        public float zoomVelocity;
        public GameObject Background;
        public Vector3 BackgroundScale;
        public Vector3 BackgroundLocation;

        public Vector3 cutsceneCameraStartPosition = new Vector3(12f, 12f, -90f);

        private Vector3 velocity;
        private Vector3 targetLocation;
        private Vector3 backgroundScaleVelocity = new Vector3(0, 0, 0);
        private Character playerCharacter;
        private GameObject cutsceneLocator;
        private float distanceToCentreOfScreen;

        /// <summary>
        /// Viewport margins for the on-screen test. They stay 0 until ResetFollowPlayer first runs,
        /// so until then only a position outside the viewport fails the test.
        /// </summary>
        private float xTrackingOffsetDistance;
        private float yTrackingOffsetDistance;
        private Coroutine followPlayerDistanceCoroutine;

        public bool FollowPlayer { get; set; }

        private void Awake()
        {
            this.targetLocation = this.transform.position;
            this.targetOffset = Vector3.zero;
        }

        private void Start()
        {
            this.playerCharacter = FlipperManager.Instance.PlayerCharacter;
        }

        private bool ShouldFollowPlayer()
        {
            // The EXIT state passes at once, and so does any game state other than GAME.
            if(this.playerCharacter.State == Character.CharacterState.EXIT)
            {
                return true;
            }

            if (FlipperManager.Instance.State == FlipperManager.GameState.GAME)
            {
                // Renderer.isVisible is true when any camera renders the body, so a body culled by
                // every camera fails the test.
                if(!this.playerCharacter.Customisation.BaseBodyRenderer.isVisible)
                {
                    return false;
                }

                Vector3 camToObjVec = Camera.main.WorldToViewportPoint(this.playerCharacter.CenterPosition);
                // Squared distance from the viewport centre in x and y only, because both vectors
                // share z; UpdateCharacterOffScreenOffset uses it.
                this.distanceToCentreOfScreen = (camToObjVec - new Vector3(0.5f, 0.5f, camToObjVec.z)).sqrMagnitude;
                // With margins 0.3 and 0.25, a player at viewport (0.8, 0.5) fails because 0.8 >
                // 0.7, and the stored squared distance is 0.09.
                if (camToObjVec.x < xTrackingOffsetDistance || camToObjVec.x > 1 - xTrackingOffsetDistance
                    || camToObjVec.y < yTrackingOffsetDistance || camToObjVec.y > 1 - yTrackingOffsetDistance)
                {
                    return false;
                }
            }

            return true;
        }

        public void ResetFollowPlayer()
        {
            if(this.followPlayerDistanceCoroutine != null)
            {
                StopCoroutine(this.followPlayerDistanceCoroutine);
                this.followPlayerDistanceCoroutine = null;
            }
            this.FollowPlayer = false;
            // Stopping the previous ramp first keeps two ramps from writing the margins at once.
            this.followPlayerDistanceCoroutine = StartCoroutine(this.ScaleTrackingOffsetDistance());
        }

        private IEnumerator ScaleTrackingOffsetDistance(float duration = 0.5f)
        {
            float timer = 0;
            while(timer < duration)
            {
                // The margins grow from 0.15 and 0.125 to the constants over duration, so as the
                // ramp goes on the player must sit nearer the centre to pass.
                xTrackingOffsetDistance = Mathf.Lerp(0.15f, TRACKING_OFFSET_DISTANCE_X, (timer / duration));
                yTrackingOffsetDistance = Mathf.Lerp(0.125f, TRACKING_OFFSET_DISTANCE_Y, (timer / duration));
                yield return null;
                timer += Time.deltaTime;
            }

            xTrackingOffsetDistance = TRACKING_OFFSET_DISTANCE_X;
            yTrackingOffsetDistance = TRACKING_OFFSET_DISTANCE_Y;
            this.followPlayerDistanceCoroutine = null;
        }

        private void LateUpdate()
        {
            if (this.targetObject == null || this.disabled)
            {
                // With no target, or when disabled, only the background keeps easing its scale and
                // following the camera.
                this.Background.transform.localScale = Vector3.SmoothDamp(this.Background.transform.localScale, this.BackgroundScale, ref this.backgroundScaleVelocity, this.smoothingTime);
                this.Background.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, 20);
                return;
            }

            if (!this.FollowPlayer)
            {
                // Once set, FollowPlayer stays true until ResetFollowPlayer clears it; only while
                // it is false is the test run again each frame.
                this.FollowPlayer = ShouldFollowPlayer();

                if(!this.FollowPlayer)
                {
                    UpdateCharacterOffScreenOffset();
                }
            }

            this.targetLocation.x = this.targetObject.position.x;
            this.targetLocation.y = this.targetObject.position.y;
            this.targetLocation.z = this.targetObject.position.z + this.targetZoom;
            this.targetLocation += this.targetOffset;

            Vector3 targetPos = Vector3.SmoothDamp(this.transform.position, this.targetLocation, ref velocity, this.smoothingTime);

            if(FlipperManager.Instance.State == FlipperManager.GameState.PARTYROOM)
            {
                this.transform.position = targetPos;
                Camera.main.nearClipPlane = 1680f;
                Camera.main.farClipPlane = 1750f;
            }
            else
            {
                targetPos.z = Mathf.Clamp(targetPos.z, -1792f, -110f);
                this.transform.position = targetPos;
                if (this.playerCharacter.State == Character.CharacterState.EXIT && this.playerCharacter.State != Character.CharacterState.INTRO)
                {
                    Camera.main.nearClipPlane = 1f;
                }
                else
                {
                    // The clip planes track the camera depth. At z -200 the near plane is 180 and
                    // the far plane is 230, a 50-unit slice. In EXIT state the near plane drops to
                    // 1.
                    Camera.main.nearClipPlane = (-this.transform.position.z) - 20;
                }
                Camera.main.farClipPlane = (-this.transform.position.z) + 30;
            }

            this.Background.transform.localScale = Vector3.SmoothDamp(this.Background.transform.localScale, this.BackgroundScale, ref this.backgroundScaleVelocity, this.smoothingTime);
            this.Background.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, 20);
        }

        public void UpdateTarget(Transform newTarget, bool moveInstantly = false)
        {
            this.targetObject = newTarget;

            if (moveInstantly)
            {
                this.targetLocation.x = this.targetObject.position.x;
                this.targetLocation.y = this.targetObject.position.y;
                this.targetLocation.z = this.targetObject.position.z + this.targetZoom;
                this.transform.position = this.targetLocation;
            }
        }

        public void InstantlyMoveCameraToTarget()
        {
            Vector3 nextLocation = this.targetLocation;
            // Here z is targetZoom itself, not the target's z plus targetZoom as in LateUpdate,
            // and the background is placed by its local position.
            nextLocation.z = this.targetZoom;
            nextLocation += this.targetOffset;
            this.transform.position = nextLocation;

            this.Background.transform.localScale = this.BackgroundScale;
            this.Background.transform.localPosition = this.BackgroundLocation;
        }

        private void UpdateCharacterOffScreenOffset()
        {
            Vector3 movChar = this.playerCharacter.MovementSinceLastFrame;
            // Lerp clamps its factor, so the scale runs from 0.5 at the centre to 1 at a squared
            // distance of 0.2 or more; at 0.09 it is 0.725. The distance is the one stored by the
            // last viewport test.
            this.targetOffset += movChar * Mathf.Lerp(0.5f, 1.0f, distanceToCentreOfScreen * 5f);
        }

        public IEnumerator WaitCameraArrivesAtTarget(float threshold = .2f)
        {
            // The flag is cleared on entry, so to end the wait early it must be set while the wait
            // is running. Otherwise the wait ends when the camera is within threshold of
            // targetLocation in x and y.
            this.breakWaitCoroutine = false;

			while(!this.breakWaitCoroutine)
			{
				yield return null;

				float tdistance = Vector2.Distance(this.transform.position, this.targetLocation);

				if(tdistance < threshold)
				{
					break;
				}
			}
        }

        public void FinishCameraAnimation()
        {
            DestroyCutsceneLocator();
        }

        public void PlayWorldIntroCutscene(FlipperLevelManager.LevelTheme world)
        { 
            cutsceneLocator = Instantiate(this.cutsceneCameraLocatorPrefab);

            if (!cutsceneLocator)
            {
                return;
            }
            
            // DestroyCutsceneLocator sets smoothing back to 0.25.
            smoothingTime = 0.05f;
            // The two-argument Vector3 puts the locator at z 0, and targetZoom takes the start
            // position's z, -90 by default.
            cutsceneLocator.transform.position = new Vector3(cutsceneCameraStartPosition.x, cutsceneCameraStartPosition.y);
            targetZoom = cutsceneCameraStartPosition.z;

            Transform camera = cutsceneLocator.transform.GetChild(0);
            camera.GetComponent<Animator>().Play(world + "_Intro");
            UpdateTarget(camera, true);
        }

        public void DestroyCutsceneLocator()
        {
            smoothingTime = 0.25f;

            if (cutsceneLocator)
            {
                Destroy(cutsceneLocator);
            }

            this.targetObject = null;
        }
    }
}
