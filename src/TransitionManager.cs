using System;
using System.Collections;
using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// Tweens any value through a list of keyframes over time. A transition calls its setter once
    /// a frame with the value reached at the eased time, always ends by setting the last keyframe
    /// exactly, and then runs its onComplete callback.
    /// Keyframes are spread evenly over the duration: { a, b, c } over 1 second reaches b at 0.5 s
    /// and c at 1 s. Supported values are float, Vector2, Vector3 and Color; the keyframes are all
    /// of one type and the setter receives that type.
    /// The transitions run as coroutines on this manager (loaded from
    /// LibContent/Managers/TransitionManager by FlipperManager), so they keep going when the
    /// object that started them is disabled; stop one with StopTransition.
    /// </summary>
    public class TransitionManager : MonoBehaviour
    {
        #region Variables/Properties
        public static TransitionManager Instance { get; private set; }

        #region Curves
        /// <summary>
        /// Constant speed.
        /// </summary>
        public static AnimationCurve TransitionLinear
        {
            get { return TransitionCurve.LinearCurve; }
        }

        /// <summary>
        /// Eases in and out (smoothstep: 3t^2 - 2t^3).
        /// </summary>
        public static AnimationCurve TransitionSmooth
        {
            get { return AnimationCurve.EaseInOut(0f, 0f, 1f, 1f); }
        }

        /// <summary>
        /// Starts slowly and accelerates (t^2), as FlipperEffectManager's Exponential.
        /// </summary>
        public static AnimationCurve TransitionExponential
        {
            get
            {
                return new AnimationCurve(
                    new Keyframe(0f, 0f, 0f, 0f),
                    new Keyframe(1f, 1f, 2f, 2f));
            }
        }
        #endregion
        #endregion

        #region Awake and Destroy
        void Awake()
        {
            // Last instance to wake wins, as with the other managers.
            Instance = this;
        }

        void OnDestroy()
        {
            if (ReferenceEquals(Instance, this))
            {
                Instance = null;
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Starts a transition and returns its coroutine, which a caller may yield on (it finishes
        /// after onComplete has run) or pass to StopTransition.
        /// </summary>
        /// <param name="setter">Called with the current value, boxed as the first keyframe's type.</param>
        /// <param name="keyframes">Two or more values to pass through, evenly spaced in time.</param>
        /// <param name="duration">Seconds of game time for one play.</param>
        /// <param name="curve">Maps normalised time to progress through the keyframes; linear when null.</param>
        /// <param name="playCount">Plays back to back, each restarting from the first keyframe.</param>
        /// <param name="startTime">Seconds to wait before the first value is set.</param>
        /// <param name="onComplete">Run after the last keyframe of the last play has been set.</param>
        public static Coroutine StartTransition(Action<object> setter, object[] keyframes, float duration, AnimationCurve curve = null, int playCount = 1, float startTime = 0f, Action onComplete = null)
        {
            if (null == setter || null == keyframes || 0 == keyframes.Length)
            {
                Debug.LogError("TransitionManager : A transition needs a setter and at least one keyframe");
                return null;
            }

            if (null == curve)
            {
                curve = TransitionLinear;
            }

            TransitionManager manager = Instance;

            return manager.StartCoroutine(manager.TransitionCoroutine(setter, keyframes, duration, curve, playCount, startTime, onComplete));
        }

        /// <summary>
        /// Stops a running transition where it is; its onComplete is not called.
        /// </summary>
        public static void StopTransition(Coroutine transition)
        {
            if (null == transition || null == Instance)
            {
                return;
            }

            Instance.StopCoroutine(transition);
        }
        #endregion

        #region Transition
        private IEnumerator TransitionCoroutine(Action<object> setter, object[] keyframes, float duration, AnimationCurve curve, int playCount, float startTime, Action onComplete)
        {
            if (startTime > 0f)
            {
                yield return new WaitForSeconds(startTime);
            }

            object endValue = keyframes[keyframes.Length - 1];

            for (int playIndex = 0; playIndex < playCount; ++playIndex)
            {
                float timer = 0f;

                while (timer < duration)
                {
                    setter(GetValue(keyframes, curve.Evaluate(timer / duration)));

                    yield return null;

                    timer += Time.deltaTime;
                }

                setter(endValue);
            }

            if (null != onComplete)
            {
                onComplete();
            }
        }

        /// <summary>
        /// The value at a progress through the keyframes: 0 is the first, 1 the last. Progress
        /// outside 0..1 (a curve that overshoots) carries on past the end keyframes.
        /// </summary>
        private static object GetValue(object[] keyframes, float progress)
        {
            if (1 == keyframes.Length)
            {
                return keyframes[0];
            }

            int segmentCount = keyframes.Length - 1;
            float position = progress * segmentCount;
            int segment = Mathf.Clamp((int)Math.Floor(position), 0, segmentCount - 1);

            return Interpolate(keyframes[segment], keyframes[segment + 1], position - segment);
        }

        /// <summary>
        /// Unclamped blend from one keyframe to the next.
        /// </summary>
        private static object Interpolate(object from, object to, float t)
        {
            if (from is float)
            {
                float a = (float)from, b = (float)to;
                return a + (b - a) * t;
            }
            if (from is Vector2)
            {
                Vector2 a = (Vector2)from, b = (Vector2)to;
                return a + (b - a) * t;
            }
            if (from is Vector3)
            {
                Vector3 a = (Vector3)from, b = (Vector3)to;
                return a + (b - a) * t;
            }
            if (from is Color)
            {
                return LerpColor((Color)from, (Color)to, t);
            }

            // Any other type cannot be blended: it holds the earlier keyframe until the next one
            // is reached.
            return t < 1f ? from : to;
        }

        private static Color LerpColor(Color a, Color b, float t)
        {
            return new Color(
                a.r + (b.r - a.r) * t,
                a.g + (b.g - a.g) * t,
                a.b + (b.b - a.b) * t,
                a.a + (b.a - a.a) * t);
        }
        #endregion
    }
}
