using UnityEngine;
using Briteto;

namespace Briteto
{
    /// <summary>
    /// Updates a rotating object (effect)
    /// </summary>
    public class EffectRotation : TorusBehaviour
    {
        /// <summary>
        /// How fast our rotation will run
        /// </summary>
        public float rotationSpeed;

        /// <summary>
        /// First update cache
        /// </summary>
        UnityEngine.RectTransform myRectTrans;

        /// <summary>
        /// First update we cache
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            myRectTrans = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Update this rotation effect
        /// </summary>
        public override void UpdateScript()
        {
            // Rotates about the z axis by rotationSpeed degrees per second, so the speed does not
            // depend on frame rate.
            myRectTrans.Rotate(Vector3.forward, rotationSpeed * Time.deltaTime);
        }

        protected override void OnEnable()
        {
            // Updates come from TorusBehaviourManager and not Unity's Update, so registration
            // follows the enabled state.
            TorusBehaviourManager.AddUpdate(this);
        }

        protected override void OnDisable()
        {
            TorusBehaviourManager.RemoveUpdate(this);
        }
    }
}
