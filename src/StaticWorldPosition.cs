using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// Rewrites its own position each LateUpdate from staticTransformPosition.
    /// </summary>
    public class StaticWorldPosition : MonoBehaviour
    {
        public Transform staticTransformPosition;
        private Transform myTransform;

        public void Start()
        {
            this.myTransform = this.transform;
            // With no transform set in the Inspector, the reference points at this same transform.
            if (this.staticTransformPosition == null)
            {
                this.staticTransformPosition = this.myTransform;
            }
        }

        public void LateUpdate()
        {
            this.myTransform.position = this.staticTransformPosition.position;
        }
    }
}
