/*
 * Once placed, gives every clip on its Animation a random playback speed from AnimationSpeedRange,
 * by default between 0.75 and 1.25 times normal.
 */
using UnityEngine;

namespace Briteto {
	public class AnimatorProp : BaseProp {

		public Animation PropAnimator;
		public Vector2 AnimationSpeedRange = new Vector2 (.75f, 1.25f);

		public override void PropLoaded () {
			base.PropLoaded ();

			if (PropAnimator != null) {
				foreach (AnimationState state in PropAnimator) {
					state.speed = Random.Range (AnimationSpeedRange.x, AnimationSpeedRange.y);
				}
			}
		}
	}
}
