using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// A TorusBehaviour reached through a static Instance. Instance is set when the object wakes
    /// (the last one to wake wins) and cleared when that same object is destroyed, so it reads
    /// null until the manager's prefab has been instantiated.
    /// Subclasses overriding Awake or OnDestroy must call the base version.
    /// </summary>
    public abstract class Singleton<T> : TorusBehaviour where T : Singleton<T>
    {
        #region Variables/Properties
        public static T Instance { get; protected set; }
        #endregion

        #region Awake and Destroy
        /// <summary>
        /// Instance is set before the base Awake runs, so TorusBehaviourManager already finds
        /// itself when it joins its own pause list.
        /// </summary>
        protected override void Awake()
        {
            Instance = (T)this;

            base.Awake();
        }

        /// <summary>
        /// Only the current Instance clears it; an older copy being destroyed leaves the newer one
        /// in place.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (ReferenceEquals(Instance, this))
            {
                Instance = null;
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Keeps this manager's object alive across scene loads.
        /// </summary>
        protected void DontDestroy()
        {
            DontDestroyOnLoad(gameObject);
        }
        #endregion
    }
}
