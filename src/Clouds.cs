/*
 * Moves a cloud left to local x -90 at a steady speed, then restarts it from x 90 in an endless
 * loop.
 */
using UnityEngine;
using System.Collections;

namespace Briteto
{
	public class Clouds : MonoBehaviour
	{
		Vector3 startPos;
		Vector3 endPos;
		float duration = 100;

		void Start()
		{
			startPos = transform.localPosition;
			endPos = startPos;
			endPos.x = -90;
			// Scales the time by distance to keep the speed at 180 units per 100 seconds, so
			// starting at x 0 gives 90 units in 50 seconds.
			duration *= Vector3.Distance( startPos, endPos ) / 180;
			StartCoroutine( Move() );
		}

		System.Collections.IEnumerator Move()
		{
			yield return TransitionManager.StartTransition( (pos) =>
				{
					transform.localPosition = (Vector3)pos;
				},
				new object[] { startPos, endPos },
				duration,
				TransitionManager.TransitionLinear );

			startPos.x = 90;
			duration = 100;
			StartCoroutine( Move() );
		}
	}
}
