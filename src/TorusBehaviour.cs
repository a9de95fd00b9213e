/*
 * Base class for components that TorusBehaviourManager steps in place of Unity's own update
 * messages. Awake joins the manager's instance list, which pause calls walk, and caches the
 * transform. Subclasses opt into the update, fixed-update or late-update lists themselves, and
 * OnDestroy removes the object from all four lists. Pausing is counted, and the manager skips the
 * per-step calls while any pause is outstanding.
 */
using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// Every subclass gets a TorusGUID component, which the GUID property and the unpause warning
    /// read.
    /// </summary>
    [RequireComponent(typeof(TorusGUID))]
    public abstract class TorusBehaviour : MonoBehaviour, ITorusBehaviour
    {
        #region Variables/Properties

        protected int pauseCount = 0;
        /// <summary>
        /// Cached in Awake; TransformInstanceID relies on Awake having run.
        /// </summary>
        protected Transform myTransform = null;

        #region Properties
        public int PauseCount
        {
            get { return pauseCount; }
        }

        public TorusGUID GUID
        {
            get
            {
                TorusGUID torusGUID = GetComponent<TorusGUID>();
                return torusGUID;
            }
        }
        public int TransformInstanceID
        {
            get
            {
                return myTransform.GetInstanceID();
            }
        }
        #endregion
        #endregion
        #region OnEnable and OnDisable
        /// <summary>
        /// Abstract so that each subclass decides whether being enabled registers it for updates.
        /// </summary>
        protected abstract void OnEnable();
        protected abstract void OnDisable();
        #endregion
        #region Awake and Destroy
        protected virtual void Awake()
        {
            TorusBehaviourManager.AddToInstanceList(this);
            myTransform = transform;
        }
        protected virtual void OnDestroy()
        {
            TorusBehaviourManager.RemoveUpdate(this);
            TorusBehaviourManager.RemoveFixedUpdate(this);
            TorusBehaviourManager.RemoveLateUpdate(this);
            TorusBehaviourManager.RemoveFromInstanceList(this);
        }
        #endregion

        #region Update, FixedUpdate and LateUpdate
        public virtual void UpdateScript() {}

        public virtual void FixedUpdateScript() {}

        public virtual void LateUpdateScript() {}
        #endregion
        #region Pause
        public virtual void SetPaused(bool isPause, int pauseType)
        {
            if (isPause)
            {
                pauseCount++;
            }
            else
            {
                // Extra unpauses clamp at zero with a warning, so they cannot bank against a later
                // pause.
                pauseCount--;

                if (pauseCount < 0)
                {
                    pauseCount = 0;

                    Debug.LogWarning(string.Format("TorusBehaviour GUID {0} : Trying to unpause object that was not paused", GUID));
                }
            }
        }
        public virtual bool IsPaused()
        {
            return pauseCount > 0;
        }
        #endregion
    }
}
