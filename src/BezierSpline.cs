using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// A chain of cubic Bezier curves in this transform's local space. points holds the first
    /// curve's four points, then three more for each further curve (each curve starts on the
    /// previous one's last point), so a spline of n curves has 3n + 1 points.
    /// t runs from 0 at the first point to 1 at the last, each curve taking an equal share.
    /// Points, directions and velocities are returned in world space.
    /// </summary>
    public class BezierSpline : MonoBehaviour
    {
        #region Variables/Properties
        public Vector3[] points = new Vector3[]
        {
            new Vector3(1f, 0f, 0f),
            new Vector3(2f, 0f, 0f),
            new Vector3(3f, 0f, 0f),
            new Vector3(4f, 0f, 0f)
        };

        [SerializeField]
        private bool loop;

        /// <summary>
        /// A looping spline ends where it starts.
        /// </summary>
        public bool Loop
        {
            get { return loop; }
        }

        public int CurveCount
        {
            get { return (points.Length - 1) / 3; }
        }
        #endregion

        #region Evaluation
        public Vector3 GetPoint(float t)
        {
            int i = GetCurveStart(ref t);

            return transform.TransformPoint(Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t));
        }

        /// <summary>
        /// The derivative along the whole spline at t, turned into world space (translation
        /// dropped, since a velocity is a direction, not a position).
        /// </summary>
        public Vector3 GetVelocity(float t)
        {
            int i = GetCurveStart(ref t);

            return transform.TransformPoint(Bezier.GetFirstDerivative(points[i], points[i + 1], points[i + 2], points[i + 3], t)) - transform.position;
        }

        public Vector3 GetDirection(float t)
        {
            return GetVelocity(t).normalized;
        }

        /// <summary>
        /// Finds the curve that holds t: returns the index of its first point and leaves t as
        /// the time along that curve. t of 1 or more is the end of the last curve.
        /// </summary>
        private int GetCurveStart(ref float t)
        {
            int curveCount = CurveCount;

            if (t >= 1f)
            {
                t = 1f;
                return (curveCount - 1) * 3;
            }

            t = Mathf.Clamp01(t) * curveCount;
            int curve = (int)t;
            t -= curve;

            return curve * 3;
        }
        #endregion
    }
}
