using UnityEngine;
using System.Collections;

namespace Briteto {
	public class BouncePartyItem : BasePartyItem {
		// local variables
		public float LoopsPerDuration = 1.0f; // how many times the bounce will play during the duration
		public float BounceIntensity = 1.1f;
		public float DelayBetweenBounces = 0.15f;
		public ParticleSystem PartyItemParticles;
		public GameObject BounceObject; // object to apply the localscaling to

		protected Coroutine bounceCoroutine;

		/// <summary>
		/// The base call must come first so isPlaying and the timeout are set before the loop
		/// starts.
		/// </summary>
		protected override void TouchAction(bool timeout) {
			base.TouchAction(timeout);

			bounceCoroutine = StartCoroutine(BounceLoopCoroutine(timeout));

			if(PartyItemParticles != null) {
				PartyItemParticles.enableEmission = true;
			}
		}

		protected override void ActionFinished() {
			base.ActionFinished();

			if(bounceCoroutine != null) {
				StopCoroutine(bounceCoroutine);
				bounceCoroutine = null;
			}

			if(PartyItemParticles != null) {
				PartyItemParticles.enableEmission = false;
			}
		}

		protected IEnumerator BounceLoopCoroutine(bool timeout) {
			// Values below 1 are clamped so the loop runs at least once and the division stays
			// safe.
			if(LoopsPerDuration <= 1) {
				LoopsPerDuration = 1;
			}

			// Time left for bounces after all the delays; for example 3 - 0.15 * 2 = 2.7 s, split
			// into 1.35 s per bounce.
			float undelayedTime = TimeOutDuration - (DelayBetweenBounces * (int)LoopsPerDuration);
			float singleDuration = undelayedTime / (int)LoopsPerDuration;
			// A fractional loop count is truncated, here as in the durations above.
			int loopAmount = (int)LoopsPerDuration;
			while(loopAmount > 0) {
				yield return FlipperEffectManager.Bounce(this, BounceObject, BounceIntensity, singleDuration);
				yield return new WaitForSeconds(DelayBetweenBounces);
				// Without a timeout the counter never goes down, so the loop runs until
				// ActionFinished stops it.
				if(timeout) {
					--loopAmount;
				}
			}
		}
	}
}
