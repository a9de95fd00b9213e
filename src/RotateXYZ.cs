/*
 * Spins its object every frame at RotationSpeed degrees per second about each axis, by default 90°
 * about Y.
 */
using UnityEngine;

namespace Briteto {
	public class RotateXYZ : MonoBehaviour {
		public Vector3 RotationSpeed = new Vector3 (0f, 90f, 0f);

		private void Update () {
			this.transform.Rotate (RotationSpeed * Time.deltaTime);
		}
	}
}
