/*
 * Spawns copies of the item prefabs along a BezierSpline once, in Awake, spaced evenly by spline
 * parameter and parented to this object.
 */
using UnityEngine;

namespace Briteto
{
    public class SplineDecorator : MonoBehaviour
    {
        public BezierSpline spline;

        public int frequency;

        public bool lookForward;

        public Transform[] items;

        private void Awake()
        {
            if (frequency <= 0 || items == null || items.Length == 0)
            {
                return;
            }
            // frequency × items.Length copies are placed. A looped spline divides by that count,
            // and an open one by count - 1 so the last copy lands on the end. For example, 2 × 3 =
            // 6 gives steps of 1/6 looped and 1/5 open, and a single copy avoids dividing by zero.
            float stepSize = frequency * items.Length;
            if (spline.Loop || stepSize == 1)
            {
                stepSize = 1f / stepSize;
            }
            else
            {
                stepSize = 1f / (stepSize - 1);
            }

            int decorationIndex = 0;
            for (int p = 0; p < frequency; p++)
            {
                for (int i = 0; i < items.Length; ++i)
                {
                    Transform item = Instantiate(items[i]);
                    Vector3 position = spline.GetPoint(decorationIndex * stepSize);
                    // The point is applied while the item has no parent, and setting the parent
                    // afterwards keeps its world placement.
                    item.transform.localPosition = position;
                    if (lookForward)
                    {
                        item.transform.LookAt(position + spline.GetDirection(decorationIndex * stepSize));
                    }
                    item.transform.parent = transform;
                    ++decorationIndex;
                }
            }
        }
    }
}
