/*
 * With a 75% chance after placement, loads a critter prefab from Resources under Props/Critters,
 * named by the Type enum (Bee gives Props/Critters/Bee). The critter is parented to the prop at
 * local offset (0, 0.2, 2), and its flutter animation starts at a random point. The critter is
 * then handed to FlipperEffectManager.PreciseWobble.
 */
using UnityEngine;
using System.Collections;

namespace Briteto {
	public class CritterProp : BaseProp {
		public enum CritterType {
			Bee
		}

		public CritterType Type;

		public override void PropLoaded () {
			base.PropLoaded ();
			if (Random.value <= .75f) {
				StartCoroutine (LoadCritterCoroutine ());
			}
		}

		protected IEnumerator LoadCritterCoroutine () {
			ResourceRequest req = Resources.LoadAsync ("Props/Critters/"+Type);
			yield return req;

			GameObject beeCritterResource = req.asset as GameObject;
			// If the resource is missing or not a GameObject, no critter appears.
			if (beeCritterResource != null) {
				GameObject bee = Instantiate (beeCritterResource);
				bee.transform.SetParent (this.transform, false);
				bee.transform.localPosition = new Vector3 (0f,0.2f,2f);
				Animator beeAnimator = bee.GetComponent<Animator>();

				if (beeAnimator) {
					// A random normalized start time keeps neighbouring critters out of step.
					beeAnimator.Play ("flutter", 0, Random.value);
				}

				FlipperEffectManager.PreciseWobble (this, bee.gameObject, new Vector3 (.25f, .15f, 0f), new Vector3 (.5f, .5f, 0f), new Vector3 (.15f, .15f, 0f), new Vector3 (.5f, .5f, 0f));
			}
		}
	}
}
