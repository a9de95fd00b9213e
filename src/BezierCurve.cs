using UnityEngine;

namespace Briteto {
	/// <summary>
	/// An implementation of the bezier curve
	/// </summary>
	public class BezierCurve : MonoBehaviour {
		public Vector3[] points;

		/// <summary>
		/// Gets the current point
		/// </summary>
		public Vector3 GetPoint(float t) {
			// Needs at least four points; only the first four are used.
			return transform.TransformPoint(Bezier.GetPoint(points[0], points[1], points[2], points[3], t));
		}

		/// <summary>
		/// Gets the velocity at a certan time
		/// </summary>
		public Vector3 GetVelocity(float t) {
			// Subtracting the transformed origin keeps rotation and scale but drops translation,
			// since a derivative is a direction, not a position.
			return transform.TransformPoint(Bezier.GetFirstDerivative(points[0], points[1], points[2], points[3], t)) - transform.position;
		}

		/// <summary>
		/// Gets the directions at a certain time
		/// </summary>
		public Vector3 GetDirection(float t) {
			return GetVelocity(t).normalized;
		}

		/// <summary>
		/// Resets the points to default values
		/// </summary>
		public void Reset() {
			points = new[] {
				new Vector3(1f, 0f, 0f),
				new Vector3(2f, 0f, 0f),
				new Vector3(3f, 0f, 0f),
				new Vector3(4f, 0f, 0f)
			};
		}
	}
}
