/*
 * Drives a character's Animator: DanceTheNightAway sets the "dance" bool and a mouse press fires
 * "poke", both skipped without an Animator.
 */
using UnityEngine;

namespace Briteto {
	public class PartyCharacter : MonoBehaviour {
		public Animator CharacterAnimator;

		public void DanceTheNightAway() {
			if(CharacterAnimator != null) {
				CharacterAnimator.SetBool("dance", true);
			}
		}

		public void OnMouseDown() {
			if(CharacterAnimator != null) {
				CharacterAnimator.SetTrigger("poke");
            }
        }
	}
}
