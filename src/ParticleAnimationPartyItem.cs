using UnityEngine;

namespace Briteto {
	public class ParticleAnimationPartyItem : BasePartyItem {
		// local variables
		public Animator PropAnimator;
		public ParticleSystem[] PropParticles; // Prop particles cause continuous loop to activate / deactivate
		public ParticleSystem AnimationParticles; // Animation particles are activated once per call via animation event

		/// <summary>
		/// Prop particles keep looping until ActionFinished turns their emission off.
		/// </summary>
		protected override void TouchAction(bool timeout) {
			base.TouchAction(timeout);

			UpdateAnimator(true);
			UpdateParticles(true);
		}

		protected override void ActionFinished() {
			base.ActionFinished();

			UpdateParticles(false);
			UpdateAnimator(false);
		}

		protected void UpdateAnimator(bool enabled) {
			if(PropAnimator != null) {
				PropAnimator.SetBool("animationPlaying", enabled);
			}
		}

		protected void UpdateParticles(bool enabled) {
			if(PropParticles != null && PropParticles.Length > 0) {
				for(int i = 0; i < PropParticles.Length; i++) {
					PropParticles[i].enableEmission = enabled;
				}
			}
		}

		/// <summary>
		/// Called by name from animation events, so the string cases must match the event
		/// parameters.
		/// </summary>
		private void PropAnimation(string action) {
			switch(action) {
				// carry all particle triggers that are on animation events here
				case "Particles": {
						if(AnimationParticles != null) {
							AnimationParticles.Play();
						}
					}
					break;
			}
		}
	}
}
