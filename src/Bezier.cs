using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// Cubic Bezier maths: a curve from p0 to p3 pulled towards the control points p1 and p2,
    /// evaluated at t in 0..1 (values outside are clamped).
    /// </summary>
    public static class Bezier
    {
        /// <summary>
        /// The point at t: (1-t)^3 p0 + 3(1-t)^2 t p1 + 3(1-t) t^2 p2 + t^3 p3.
        /// </summary>
        public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            t = Mathf.Clamp01(t);
            float u = 1f - t;

            return u * u * u * p0 +
                   3f * u * u * t * p1 +
                   3f * u * t * t * p2 +
                   t * t * t * p3;
        }

        /// <summary>
        /// The velocity at t (the curve's derivative): 3(1-t)^2 (p1-p0) + 6(1-t) t (p2-p1) + 3t^2 (p3-p2).
        /// </summary>
        public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            t = Mathf.Clamp01(t);
            float u = 1f - t;

            return 3f * u * u * (p1 - p0) +
                   6f * u * t * (p2 - p1) +
                   3f * t * t * (p3 - p2);
        }
    }
}
