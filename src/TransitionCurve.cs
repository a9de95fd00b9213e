using System;
using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// Shared easing curves for TransitionManager. Each maps normalised time 0..1 to progress
    /// 0..1 (an ease-out curve with a steep start tangent may overshoot 1 slightly before
    /// settling). Each property returns a new curve, so a caller editing its copy changes no
    /// other transition.
    /// </summary>
    public static class TransitionCurve
    {
        #region Constants
        /// <summary>
        /// Keys per sine curve. Every key carries the exact slope, so the Hermite segments in
        /// between stay within a fraction of a percent of the true sine.
        /// </summary>
        private const int SINE_CURVE_KEY_COUNT = 9;
        private const float HALF_PI = Mathf.PI * 0.5f;
        #endregion

        #region Curves
        /// <summary>
        /// Constant speed: progress equals time.
        /// </summary>
        public static AnimationCurve LinearCurve
        {
            get { return AnimationCurve.Linear(0f, 0f, 1f, 1f); }
        }

        /// <summary>
        /// Starts slowly and ends at full speed: 1 - cos(t * PI / 2).
        /// </summary>
        public static AnimationCurve SineCurve_EaseIn
        {
            get
            {
                return GenerateCurve(t => 1f - Cos(t * HALF_PI),
                                     t => HALF_PI * Sin(t * HALF_PI));
            }
        }

        /// <summary>
        /// Starts at full speed and slows to a stop: sin(t * PI / 2).
        /// </summary>
        public static AnimationCurve SineCurve_EaseOut
        {
            get
            {
                return GenerateCurve(t => Sin(t * HALF_PI),
                                     t => HALF_PI * Cos(t * HALF_PI));
            }
        }

        /// <summary>
        /// Slow at both ends, fastest in the middle: (1 - cos(t * PI)) / 2.
        /// </summary>
        public static AnimationCurve SineCurve_EaseInOut
        {
            get
            {
                return GenerateCurve(t => 0.5f - 0.5f * Cos(t * Mathf.PI),
                                     t => HALF_PI * Sin(t * Mathf.PI));
            }
        }
        #endregion

        #region Generators
        private static float Sin(float radians)
        {
            return (float)Math.Sin(radians);
        }

        private static float Cos(float radians)
        {
            return (float)Math.Cos(radians);
        }

        /// <summary>
        /// An ease-out whose start slope is the given tangent, flattening to a stop at 1. A tangent
        /// of 1 is close to linear; the larger it is, the faster the start (above 3 the curve
        /// overshoots 1 a little before settling back on it).
        /// </summary>
        public static AnimationCurve GenerateEaseOutCurve(float tangent)
        {
            return new AnimationCurve(
                new Keyframe(0f, 0f, tangent, tangent),
                new Keyframe(1f, 1f, 0f, 0f));
        }

        /// <summary>
        /// Samples a function and its slope at evenly spaced times from 0 to 1.
        /// </summary>
        private static AnimationCurve GenerateCurve(Func<float, float> value, Func<float, float> slope)
        {
            Keyframe[] keys = new Keyframe[SINE_CURVE_KEY_COUNT];

            for (int i = 0; i < SINE_CURVE_KEY_COUNT; ++i)
            {
                float time = (float)i / (SINE_CURVE_KEY_COUNT - 1);
                float tangent = slope(time);

                keys[i] = new Keyframe(time, value(time), tangent, tangent);
            }

            return new AnimationCurve(keys);
        }
        #endregion
    }
}
