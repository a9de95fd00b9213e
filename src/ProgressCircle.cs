/*
 * A UI progress indicator. On Awake it moves itself under the UI singleton's transform, centred.
 * It shows Progress as the Image fill amount and eases its CanvasGroup alpha each frame toward a
 * target derived from Progress.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briteto {
	public class ProgressCircle : MonoBehaviour {
		public Image ProgressBar;
		public float Progress;
		private CanvasGroup cg;
		private RectTransform rt;

		public void Awake () {
			transform.SetParent (UI.Instance.transform, false);
			transform.localScale = Vector3.one;
			transform.localPosition = Vector3.zero;

			rt = GetComponent<RectTransform> ();
			rt.anchoredPosition = Vector3.zero;
			cg = GetComponent<CanvasGroup> ();
		}

		// Use this for initialization
		void Start () {
			SetProgress (0f);
		}

		// Update is called once per frame
		public void Update () {
			if (!cg.alpha.Equals (Progress)) {
				// The target is Progress × 12, so at progress 0.1 it is already 1.2 and the circle
				// looks fully opaque early in the fill.
				cg.alpha = Mathf.Lerp (cg.alpha, Progress * 12f, 8f * Time.deltaTime);
			}
		}

		public void SetProgress (float progress) {
			Progress = progress;
			ProgressBar.fillAmount = Progress;
		}

		public void SetPosition (Vector2 pos) {
			// Equal anchors pin the circle at that normalized point of its parent, e.g. (0.5, 0.5)
			// for the centre, because anchoredPosition is zero.
			rt.anchorMin = pos;
			rt.anchorMax = pos;
		}
	}
}
