/*
 * Static wrappers that forward messages, optionally with a context object, to UnityEngine.Debug
 * logging calls.
 */
using UnityEngine;

namespace Briteto
{
    public class TDebug
    {
        #region Briteto.Debug Methods and Properties

        public static void Log(object message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void LogError(object message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void LogError(object message, Object context)
        {
            UnityEngine.Debug.Log(message, context);
        }

        public static void LogWarning(object message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        /// <summary>
        /// The context object is handed to Unity so the console entry can highlight that object.
        /// </summary>
        public static void LogWarning(object message, Object context)
        {
            UnityEngine.Debug.LogWarning(message, context);
        }

        #endregion
    }
}
