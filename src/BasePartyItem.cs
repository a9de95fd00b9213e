using UnityEngine;
using System.Collections;

// This class is a base class that should act as a controller for all party item behaviour scripts to acheve
// The bouncing and simple MonoBehaviour / Animation control methods.
// This class should not be put onto an item or group of items as the class itself will control nothing
namespace Briteto {
public class BasePartyItem : MonoBehaviour {
		// Public variables
		public bool PlayBounce;
		public float TimeOutDuration = 3.0f;

		// Protected Variables
		protected bool partyRoomComplete = false;
		protected bool isPlaying = false;

		protected virtual void Awake() {
			ActionFinished();
		}

		/// <summary>
		/// Touches are ignored while an action is running, until ActionFinished clears isPlaying.
		/// </summary>
		public void PartyItemTouched() {
			if(isPlaying) {
				return;
			}

			// The extra bounce is skipped once the party is complete, since props then run their
			// own loops.
			if(PlayBounce && !partyRoomComplete) {
				FlipperEffectManager.Bounce(this, this.gameObject, 1.1f, 0.25f);
			}

			TouchAction(true);
		}

		/// <summary>
		/// When timeout is false no finish coroutine is started, so the action runs until something
		/// else ends it.
		/// </summary>
		protected virtual void TouchAction(bool timeout) {
			isPlaying = true;

			if(timeout) {
				StartCoroutine(FinishObjectAfterDuration(TimeOutDuration));
			}
		}

		// This function triggers once the timeout action is complete, carry out any clean up here.
		protected virtual void ActionFinished() {
			isPlaying = false;
		}

		// Base Party Items should not define this, but derived classes may for on the spot behaviours
		public virtual void PartyCompleteAction() {
			// Passes false so the action loops for as long as the party lasts.
			partyRoomComplete = true;
			TouchAction(false);
		}

		// coroutine functions that can be overriden and their first actions stopped via StopCoroutine();
		protected virtual IEnumerator FinishObjectAfterDuration(float duration) {
			yield return new WaitForSeconds(duration);

			ActionFinished();
		}
	}
}
