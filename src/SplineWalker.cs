/*
 * Moves this object along a BezierSpline every frame, turning duration in seconds into a progress
 * value from 0 to 1 and optionally facing along the spline's direction. Once stops at the end,
 * Loop wraps to the start, and any other mode bounces back and forth.
 */
using UnityEngine;

namespace Briteto
{
    public class SplineWalker : MonoBehaviour
    {
        public BezierSpline spline;

        public float duration;

        public bool lookForward;

        public SplineWalkerMode mode;

        private float progress;
        private bool goingForward = true;

        private void Update()
        {
            if (goingForward)
            {
                // Example: duration 4 and a 0.02 s frame add 0.005 to progress.
                progress += Time.deltaTime / duration;
                if (progress > 1f)
                {
                    if (mode == SplineWalkerMode.Once)
                    {
                        progress = 1f;
                    }
                    else if (mode == SplineWalkerMode.Loop)
                    {
                        progress -= 1f;
                    }
                    else
                    {
                        // The overshoot is reflected: progress 1.03 becomes 0.97 and travel
                        // reverses.
                        progress = 2f - progress;
                        goingForward = false;
                    }
                }
            }
            else
            {
                progress -= Time.deltaTime / duration;
                if (progress < 0f)
                {
                    // Reflected the same way at the start: -0.02 becomes 0.02 and travel goes
                    // forward again.
                    progress = -progress;
                    goingForward = true;
                }
            }

            Vector3 position = spline.GetPoint(progress);
            transform.localPosition = position;
            if (lookForward)
            {
                transform.LookAt(position + spline.GetDirection(progress));
            }
        }
    }
}
