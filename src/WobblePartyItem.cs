/*
 * Wobbles this object around z in repeated WiggleZ passes when touched; the base timeout calls
 * ActionFinished, which stops the loop. Without a timeout, as after PartyCompleteAction,
 * loopAmount never falls, so it wobbles until stopped.
 */
using UnityEngine;
using System.Collections;

namespace Briteto {
	public class WobblePartyItem : BasePartyItem {
		// local variables
		public float LoopsPerDuration = 1.0f;
		public float WobbleIntensity = 0.25f;

		protected Coroutine wobbleCoroutine;

		protected override void TouchAction(bool timeout) {
			base.TouchAction(timeout);

			wobbleCoroutine = StartCoroutine(WobbleLoopCoroutine(timeout));
		}

		protected override void ActionFinished() {
			base.ActionFinished();

			if(wobbleCoroutine != null) {
				StopCoroutine(wobbleCoroutine);
				wobbleCoroutine = null;
			}
		}

		protected IEnumerator WobbleLoopCoroutine(bool timeout) {
			if(LoopsPerDuration <= 1) {
				LoopsPerDuration = 1;
			}

			// A fractional loop count is truncated, here as in the loop count below.
			float singleDuration = TimeOutDuration / (int)LoopsPerDuration;
			// Counts below 1 become 1; TimeOutDuration 3 with 2.7 loops gives 2 passes of 1.5
			// seconds.
			int loopAmount = (int)LoopsPerDuration;
			while(loopAmount > 0) {
				yield return FlipperEffectManager.WiggleZ(this, this.gameObject, WobbleIntensity, singleDuration);
				if(timeout) {
					--loopAmount;
				}
				yield return null;
			}
		}
	}
}
