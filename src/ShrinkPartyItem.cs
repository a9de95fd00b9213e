/*
 * Grows a set of transforms from zero when touched, plays an Animation while active, then shrinks
 * them back. ActionFinished only raises endCoroutine; PlayCoroutine sees it, shrinks the items and
 * only then calls the base ActionFinished. isPlaying therefore stays true until the shrink ends,
 * and touches are ignored until then.
 */
using UnityEngine;
using System.Collections;

namespace Briteto {
	public class ShrinkPartyItem : BasePartyItem {
		// local variables
		public Animation ItemAnimation;
		public Transform[] ScaleItems; // prop to scale up when pressed
		public float ScaleDuration = 0.25f;

		protected Coroutine playCoroutine;
		protected bool endCoroutine; // if touch ends during scale activation
		protected Vector3[] originalScales;

		protected override void Awake() {
			base.Awake();

			// The grow time counts toward the timeout: 3.0 - 0.25 leaves 2.75, and a result of
			// zero or less becomes 1.
			TimeOutDuration -= ScaleDuration;
			if(TimeOutDuration <= 0) {
				TimeOutDuration = 1;
			}

			if(ItemAnimation != null) {
				ItemAnimation.Stop();
			}

			originalScales = new Vector3[ScaleItems.Length];
			for(int i = 0; i < ScaleItems.Length; ++i) {
				originalScales[i] = ScaleItems[i].localScale;
				ScaleItems[i].localScale = Vector3.zero;
			}
		}

		protected override void TouchAction(bool timeout) {
			base.TouchAction(timeout);

			if(playCoroutine != null) {
				StopCoroutine(playCoroutine);
				playCoroutine = null;
			}

			endCoroutine = false;
			playCoroutine = StartCoroutine(PlayCoroutine());
		}

		protected override void ActionFinished() {
			endCoroutine = true;
		}

		protected IEnumerator PlayCoroutine() {
			for(int i = 0; i < ScaleItems.Length; ++i) {
				// Each item takes ScaleDuration less up to a quarter of it, 0.1875 to 0.25 seconds
				// for 0.25, so the items finish unevenly within the fixed wait that follows.
				FlipperEffectManager.ScaleTo(this, ScaleItems[i].gameObject, originalScales[i], ScaleDuration - Random.Range(0, ScaleDuration * 0.25f));
			}

			yield return new WaitForSeconds(ScaleDuration);

			if(ItemAnimation != null) {
				ItemAnimation.Play();
			}

			while(!endCoroutine) {
				yield return null;
			}

			if(ItemAnimation != null) {
				ItemAnimation.Stop();
			}

			for(int i = 0; i < ScaleItems.Length; ++i) {
				FlipperEffectManager.ScaleTo(this, ScaleItems[i].gameObject, Vector3.zero, ScaleDuration - Random.Range(0, ScaleDuration * 0.25f));
			}

			yield return new WaitForSeconds(ScaleDuration);

			playCoroutine = null;

			base.ActionFinished();
		}
	}
}
