using System;
using UnityEngine;

namespace Briteto {
	/// <summary>
	/// An implementation of a hermite spline
	/// </summary>
	public class HermiteSpline : TorusBehaviour {
		/// <summary>
		/// All the rotations
		/// </summary>
		[SerializeField]
		private Quaternion[] controlPointRotations;

		/// <summary>
		/// All the positions
		/// </summary>
		[SerializeField]
		private Vector3[] controlPointPositions;

		/// <summary>
		/// All the interval counts
		/// </summary>
		[SerializeField]
		private int[] controlPointIntervalCounts;

		/// <summary>
		/// All the tensions
		/// </summary>
		[UnityEngine.Range(0f, 1f), SerializeField]
		private float[] controlPointTensions;

		/// <summary>
		/// Whether you're looping
		/// </summary>
		[SerializeField]
		public bool loop;

		/// <summary>
		/// Gets the curve count
		/// </summary>
		public int CurveCount {
			get {
				// Looping adds one curve joining the last control point back to the first: 4
				// points give 3 curves open, 4 looped.
				return loop ? controlPointPositions.Length : controlPointPositions.Length - 1;
			}
		}

		/// <summary>
		/// Gets the control point count
		/// </summary>
		public int ControlPointCount {
			get {
				return controlPointPositions.Length;
			}
		}

		/// <summary>
		/// Gets the Control Point Tension Count
		/// </summary>
		public int ControlPointTensionCount {
			get {
				return controlPointTensions.Length;
			}
		}

		/// <summary>
		/// Overrides the base from Torus Behavior
		/// </summary>
		protected override void OnEnable() { }

		/// <summary>
		/// Overrides the base from Torus Behavior
		/// </summary>
		protected override void OnDisable() { }

		/// <summary>
		/// Resets Control Point tensions to default values.
		/// </summary>
		public void ResetControlPointTensions() {
			// Only rebuilds when tensions are fewer than positions, and then sets every entry,
			// existing ones included, to 1.
			if (controlPointTensions.Length < controlPointPositions.Length) {
				controlPointTensions = new float[controlPointPositions.Length];
				for (int i = 0; i < controlPointTensions.Length; i++) {
					controlPointTensions[i] = 1f;
				}
			}
		}

		/// <summary>
		/// Resets Control to default values.
		/// </summary>
		public void Reset() {
			// All four arrays are kept the same length here and in AddPoint and RemovePoint, which
			// index them together.
			controlPointRotations = new[] { transform.rotation, transform.rotation, transform.rotation, transform.rotation };
			controlPointPositions = new[] { new Vector3(0f, 0f, 10f), new Vector3(0f, 0f, 20f), new Vector3(0f, 0f, 30f), new Vector3(0f, 0f, 40f) };
			controlPointIntervalCounts = new[] { 10, 10, 10, 10 };
			controlPointTensions = new[] { 1f, 1f, 1f, 1f };
			loop = false;
		}

		/// <summary>
		/// Sets a control point rotation.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="controlPointRotation">Control point rotation.</param>
		public void SetControlPointRotation(int index, Quaternion controlPointRotation) {
			controlPointRotations[index] = controlPointRotation;
		}

		/// <summary>
		/// Gets a control point rotation.
		/// </summary>
		/// <returns>The control point rotation.</returns>
		/// <param name="index">Index.</param>
		public Quaternion GetControlPointRotation(int index) {
			return controlPointRotations[index];
		}

		/// <summary>
		/// Sets a control point position.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="controlPointPosition">Control point position.</param>
		public void SetControlPointPosition(int index, Vector3 controlPointPosition) {
			controlPointPositions[index] = controlPointPosition;
		}

		/// <summary>
		/// Gets a control point position.
		/// </summary>
		/// <returns>The control point position.</returns>
		/// <param name="index">Index.</param>
		public Vector3 GetControlPointPosition(int index) {
			return controlPointPositions[index];
		}

		/// <summary>
		/// Sets a control point interval.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="intervalCount">Interval count.</param>
		public void SetControlPointIntervalCount(int index, int intervalCount) {
			controlPointIntervalCounts[index] = intervalCount;
		}

		/// <summary>
		/// Gets a control point interval.
		/// </summary>
		/// <returns>The control point interval count.</returns>
		/// <param name="index">Index.</param>
		public int GetControlPointIntervalCount(int index) {
			return controlPointIntervalCounts[index];
		}

		/// <summary>
		/// Sets the control point tension.
		/// </summary>
		/// <param name="index">Control point index.</param>
		/// <param name="tension">Control point tension.</param>
		public void SetControlPointTension(int index, float tension) {
			// The inspector Range only limits editing there; this setter stores any value.
			controlPointTensions[index] = tension;
		}

		/// <summary>
		/// Gets the control point tension.
		/// </summary>
		/// <returns>Control point tension.</returns>
		/// <param name="index">Control point index.</param>
		public float GetControlPointTension(int index) {
			return controlPointTensions[index];
		}

		/// <summary>
		/// Get transform data.
		/// </summary>
		/// <param name="t">Unclamped spline position.</param>
		/// <param name="forward">Forward vector.</param>
		/// <param name="position">Position.</param>
		/// <param name="reverseDirection">(optional) If set to <c>true</c> reverse direction.</param>
		public void GetTransform(float t, out Vector3 forward, out Vector3 position, bool reverseDirection = false) {
			Vector3 p1 = GetPoint(t);
			// Samples 1/32 ahead; forward is not normalized, its length is the distance between
			// the two samples.
			Vector3 p2 = GetPoint(t + 0.03125f);

			forward = reverseDirection ? p1 - p2 : p2 - p1;
			position = p1;
		}

		/// <summary>
		/// Get transform data.
		/// </summary>
		/// <param name="curveIndex">Curve index.</param>
		/// <param name="t">Unclamped spline position.</param>
		/// <param name="forward">Forward vector.</param>
		/// <param name="position">Position.</param>
		/// <param name="reverseDirection">(optional) If set to <c>true</c> reverse direction.</param>
		public void GetTransform(int curveIndex, float t, out Vector3 forward, out Vector3 position, bool reverseDirection = false) {
			Vector3 p1 = GetPoint(curveIndex, t);
			// The lookahead is clamped to t = 1 inside the curve, so from t = 0.96875 it falls
			// short, and at t ≥ 1 forward is zero.
			Vector3 p2 = GetPoint(curveIndex, t + 0.03125f);

			forward = reverseDirection ? p1 - p2 : p2 - p1;
			position = p1;
		}

		/// <summary>
		/// Get unclamped world point.
		/// </summary>
		/// <returns>World point.</returns>
		/// <param name="t">Unclamped spline position.</param>
		public Vector3 GetPoint(float t) {
			int curveIndex = 0;
			// Whole units of t step through curves and wrap to curve 0 after the last, even when
			// not looping. With 3 curves, t = 2.5 gives curve 2 at 0.5 and t = 3.5 gives curve 0
			// at 0.5; t = 1 stays on curve 0.
			while (t > 1f) {
				curveIndex++;
				if (curveIndex >= CurveCount) {
					curveIndex = 0;
				}
				t--;
			}

			return GetPoint(curveIndex, t);
		}
		
		/// <summary>
		/// Gets world point.
		/// </summary>
		/// <returns>World point.</returns>
		/// <param name="curveIndex">Curve index.</param>
		/// <param name="t">Unclamped spline position.</param>
		public Vector3 GetPoint(int curveIndex, float t) {
			Vector3 tangent1, tangent2;
			return GetPoint(curveIndex, t, out tangent1, out tangent2);
		}

		/// <summary>
		/// Gets world point with point tangents.
		/// </summary>
		/// <returns>World point.</returns>
		/// <param name="curveIndex">Curve index.</param>
		/// <param name="t">Unclamped spline position.</param>
		public Vector3 GetPoint(int curveIndex, float t, out Vector3 tangent1, out Vector3 tangent2) {
			// control point indices
			int p1 = curveIndex;
			// p1 and p2 bound the segment; p0 and p3 are neighbours used only for the tangents.
			int p0 = p1 - 1;
			int p2 = p1 + 1;
			int p3 = p1 + 2;

			// clamp end values when looping is off
			if (!loop) {
				// Clamping makes an end tangent use the segment itself, e.g. on the first curve
				// tangent1 = p2 - p1.
				if (p0 < 0) {
					p0 = 0;
				}
				if (p2 >= ControlPointCount) {
					p2 = ControlPointCount - 1;
				}
				if (p3 >= ControlPointCount) {
					p3 = ControlPointCount - 1;
				}
			}
			// otherwise wrap indices
			else {
				// p3 can reach count + 1, so one subtraction brings it in range; e.g. 4 points,
				// curve 3: p0 = 2, p2 = 0, p3 = 1.
				if (p0 < 0) {
					p0 = ControlPointCount - 1;
				}
				if (p2 >= ControlPointCount) {
					p2 -= ControlPointCount;
				}
				if (p3 >= ControlPointCount) {
					p3 -= ControlPointCount;
				}
			}

			// calculate tangents
			tangent1 = controlPointPositions[p2] - controlPointPositions[p0];
			tangent2 = controlPointPositions[p3] - controlPointPositions[p1];

			// determine the tension weight
			float tension = 1f;
			// Both tangents of a curve use the tension of its starting control point; a missing or
			// short tension array falls back to 1.
			if (controlPointTensions != null
				&& curveIndex < controlPointTensions.Length) {
				tension = controlPointTensions[curveIndex];
			}

			// return the hermite point
			return transform.TransformPoint(Hermite.EvaluatePoint(controlPointPositions[p1], controlPointPositions[p2], tangent1, tangent2, t, tension));
		}

		/// <summary>
		/// Adds a control point.
		/// </summary>
		public void AddPoint() {
			// Needs at least one existing point. The new point copies the last rotation and sits
			// 10 units further along local z.
			int lastIndex = ControlPointCount - 1;
			int newIndex = ControlPointCount;
			int newSize = ControlPointCount + 1;
			Quaternion lastRot = controlPointRotations[lastIndex];
			Vector3 lastPos = controlPointPositions[lastIndex];

			// do rotation
			Array.Resize(ref controlPointRotations, newSize);
			controlPointRotations[newIndex] = lastRot;

			// do position
			Array.Resize(ref controlPointPositions, newSize);
			lastPos.z += 10f;
			controlPointPositions[newIndex] = lastPos;

			// do interval count
			Array.Resize(ref controlPointIntervalCounts, newSize);
			controlPointIntervalCounts[newIndex] = 10;

			// do tension
			Array.Resize(ref controlPointTensions, newSize);
			controlPointTensions[newIndex] = 1f;
		}
		
		/// <summary>
		/// Removes the control point.
		/// </summary>
		/// <param name="controlPointIndex">Control point index.</param>
		public void RemovePoint(int controlPointIndex) {
			int lastControlPointCount = ControlPointCount;

			// ControlPointCount still reads the old length here, since the arrays shrink only
			// after the shift; removing the last index skips the loop.
			for (int i = controlPointIndex + 1; i < ControlPointCount; i++) {
				controlPointRotations[i - 1] = controlPointRotations[i];
				controlPointPositions[i - 1] = controlPointPositions[i];
				controlPointIntervalCounts[i - 1] = controlPointIntervalCounts[i];
				controlPointTensions[i - 1] = controlPointTensions[i];
			}

			// All four arrays shrink together so they stay index-aligned.
			Array.Resize(ref controlPointRotations, lastControlPointCount - 1);
			Array.Resize(ref controlPointPositions, lastControlPointCount - 1);
			Array.Resize(ref controlPointIntervalCounts, lastControlPointCount - 1);
			Array.Resize(ref controlPointTensions, lastControlPointCount - 1);
		}
	}
}
