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
			float t0 = t * t;
			float t1 = t * t * t;
			float t0x2 = t0 * 2f;
			float t0x3 = t0 * 3f;
			float t1x2 = t1 * 2f;

			// hermite basis functions
			float h00 = t1x2 - t0x3 + 1f;
			// h00 and h11 blend p0 into p1; h10 and h01 are zero at both ends, so tangents bend
			// the path without moving its endpoints.
			float h10 = t1 - t0x2 + t;
			float h01 = t1 - t0;
			float h11 = t0x3 - t1x2;

			// return the hermite point
			var result = h00 * p0 + h10 * m0 + h01 * m1 + h11 * p1;
			return result;
		}
	}
}
