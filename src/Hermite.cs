using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// A static class that implements a hermite for evaluating things
	/// </summary>
	public static class Hermite {
		/// <summary>
		/// Evaluates the hermites for us
		/// </summary>
		public static Vector3 EvaluatePoint(Vector3 p0, Vector3 p1, Vector3 tangent1, Vector3 tangent2, float t, float tension) {
			// Out-of-range t is clamped, so values past 1 return the segment's end point.
			t = Mathf.Clamp01(t);

			// tangents
			Vector3 m0 = tangent1 * tension;
			Vector3 m1 = tangent2 * tension;

			// utility numbers
			float t2 = t * t;
			float t3 = t * t * t;
			float t2x2 = t2 * 2f;
			float t2x3 = t2 * 3f;
			float t3x2 = t3 * 2f;

			// hermite basis functions
			float h00 = t3x2 - t2x3 + 1f;
			// h00 and h01 blend p0 into p1; h10 and h11 are zero at both ends, so tangents bend
			// the path without moving its endpoints.
			float h10 = t3 - t2x2 + t;
			float h11 = t3 - t2;
			float h01 = t2x3 - t3x2;

			// return the hermite point
			return h00 * p0 + h10 * m0 + h11 * m1 + h01 * p1;
		}
	}
}
