/*
 * Eases this object toward a target on each LateUpdate at a fixed z of -10, leading in x by a
 * quarter of the target's forward x. targetZ and targetOffset are used only by the instant moves.
 */
using UnityEngine;

namespace Briteto
{
    public class SmoothSimpleFollow : MonoBehaviour
    {
        public float smoothingTime = 0.1f;

        public Transform targetObject;
        public Vector3 targetOffset;
        public float targetZ;

        private Vector3 velocity;
        private Vector3 targetLocation;

        private void Awake()
        {

        }

        private void LateUpdate()
        {
            if (this.targetObject == null)
            {
                return;
            }

            // A target facing along negative x puts the goal at its x minus 0.25.
            this.targetLocation.x = this.targetObject.position.x + this.targetObject.forward.x * 0.25f;
            this.targetLocation.y = this.targetObject.position.y;
            this.targetLocation.z = -10f;

            this.transform.position = Vector3.SmoothDamp(this.transform.position, this.targetLocation, ref velocity, this.smoothingTime);
        }

        public void InstantlyMoveCameraToTarget()
        {
            Vector3 nextLocation = this.targetLocation;
            nextLocation.z = this.targetZ;
            nextLocation += this.targetOffset;
            this.transform.position = nextLocation;
        }

        public void UpdateTarget(Transform newTarget, bool moveInstantly = false)
        {
            this.targetObject = newTarget;

            if (moveInstantly)
            {
                this.targetLocation.x = this.targetObject.position.x;
                this.targetLocation.y = this.targetObject.position.y;
                // The snap uses targetZ, so afterwards LateUpdate eases z back to -10 unless
                // targetZ is already -10.
                this.targetLocation.z = targetZ;
                this.transform.position = this.targetLocation;
            }
        }
    }
}
