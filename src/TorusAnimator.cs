/*
 * Wraps a Unity Animator in a TorusBehaviour so it follows the pause system. Each pause call
 * adjusts the inherited pause count, and the Animator runs only while that count is zero. The
 * parameter setters and the state query forward straight to the Animator, which is looked up on
 * the same object when none is assigned.
 */
using UnityEngine;

namespace Briteto
{
    public class TorusAnimator : TorusBehaviour
    {
        #region Variables

        [SerializeField]
        private Animator animator;

        #endregion

        protected override void Awake()
        {
            base.Awake();

            // Falls back to an Animator on this GameObject; the setters below assume one was
            // found.
            if (null == animator)
            {
                animator = GetComponent<Animator>();
            }
        }

        #region OnEnable and OnDisable
        /// <summary>
        /// Registers with no update list; the component acts only through SetPaused and direct
        /// calls.
        /// </summary>
        protected override void OnEnable()
        {
        }
        protected override void OnDisable()
        {
        }
        #endregion


        public override void SetPaused(bool isPause, int pauseType)
        {
            base.SetPaused(isPause, pauseType);

            if (null != animator)
            {
                // Nested pauses stack: after two pause calls and one unpause the count is 1, so
                // the Animator stays disabled.
                animator.enabled = (PauseCount <= 0);
            }
        }

        public void SetBool(string name, bool value)
        {
            animator.SetBool(name, value);
        }
        public void SetBool(int id, bool value)
        {
            animator.SetBool(id, value);
        }

        public void SetInteger(string name, int value)
        {
            animator.SetInteger(name, value);
        }
        public void SetInteger(int id, int value)
        {
            animator.SetInteger(id, value);
        }

        public void SetFloat(string name, float value)
        {
            animator.SetFloat(name, value);
        }
        public void SetFloat(int id, float value)
        {
            animator.SetFloat(id, value);
        }

        public void SetTrigger(string name)
        {
            animator.SetTrigger(name);
        }
        public void SetTrigger(int id)
        {
            animator.SetTrigger(id);
        }

        /// <summary>
        /// Checks only the current state, so during a transition the state being left still
        /// matches.
        /// </summary>
        public bool IsInState(int layerIndex, string stateName)
        {
            return animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(stateName);
        }
    }
}
