/*
 * Turns this object every LateUpdate, driven by TorusBehaviourManager, to face LookAtTarget, which
 * defaults to the main camera when unset. Awake registers it and OnDestroy unregisters it. The
 * empty OnEnable and OnDisable overrides do not call the base class.
 */
using UnityEngine;

namespace Briteto
{
    public class LookAtTransform : TorusBehaviour
    {
        public Transform LookAtTarget;

        protected override void Awake()
        {
            if (LookAtTarget == null)
            {
                LookAtTarget = Camera.main.transform;
            }

            TorusBehaviourManager.AddLateUpdate(this);
        }

        public override void LateUpdateScript()
        {
            transform.LookAt(LookAtTarget);
        }

        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
        }

        protected override void OnDestroy()
        {
            TorusBehaviourManager.RemoveLateUpdate(this);
        }
    }
}
