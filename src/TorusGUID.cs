using UnityEngine;
using System.Security.Cryptography;
using System;

namespace Briteto
{
    /// <summary>
    /// A unique identifier for Torus Behaviours, which can persist between sessions. This is needed for save games, so that TorusBehaviours can be
    /// rebuilt for level saving and loading
    /// </summary>
    [Serializable]
    [ExecuteInEditMode()]
    public class TorusGUID : MonoBehaviour
    {
        /// <summary>
        /// Zero marks the identifier as not yet assigned.
        /// </summary>
        [SerializeField]
        private int guidHashCode;

        public bool IsValid
        {
            get
            {
                return (0 != guidHashCode);
            }
        }
        public int HashCode
        {
            get
            {
                return guidHashCode;
            }
        }
    }
}
