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
            // Start points the reference at this same transform, overwriting any value set in the
            // Inspector.
            this.staticTransformPosition = this.myTransform;
        }

        public void LateUpdate()
        {
            this.myTransform.position = this.staticTransformPosition.position;
        }
    }
}
