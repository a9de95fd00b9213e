/*
 * Moves a transform along a HermiteSpline once per fixed step, driven by TorusBehaviourManager
 * rather than by Unity's own update message. Awake registers with the manager, resets the travel
 * state and picks one of two stepping methods. Initialise then places the transform at the
 * starting pose and builds a table for the chosen mode: per-curve start times for duration mode,
 * or per-curve speed multipliers for speed mode. Each step samples the spline at the current
 * splineTime and can drop the point onto the World layer. It then advances splineTime, wraps it or
 * bounces it in ping-pong mode, and eases the transform halfway toward the sampled pose.
 */
using UnityEngine;

namespace Briteto
{
    public class HermiteSplineAnimator : TorusBehaviour
    {
        public enum UpdateMode
        {
            UpdateUsingSpeed,       // Multiple curves may have different durations, but the speed of the current animating curve will be constant
            UpdateUsingDuration     // Multiple curves will all have the same duration, but the speed of the current animating curve will vary
        }

        [SerializeField]
        private HermiteSpline hermiteSpline;
        [SerializeField]
        private Transform transformToAnimate;
        [SerializeField]
        private bool pingPong;
        [SerializeField]
        private bool snapToGround;
        [SerializeField]
        private bool useVariableIntervalSpeed;
        /// <summary>
        /// Read only by UpdateUsingSpeed, where it is in curve units per second, so 0.1 crosses one
        /// curve segment in ten seconds before any speedScales factor is applied.
        /// </summary>
        [Tooltip("How fast to move along the spline's curve segment (per second)")]
        [SerializeField]
        private float splineSpeedPerSecond = 0.1f;
        /// <summary>
        /// Split evenly among the curves in Initialise, so 10 seconds over 4 curves gives each
        /// curve 2.5 seconds.
        /// </summary>
        [SerializeField]
        [Tooltip("Time in seconds to traverse the spline")]
        private float animationDuration = 10; // This works when updateMode == UpdateMode.UpdateUsingDuration

        /// <summary>
        /// In duration mode it instead counts seconds, from 0 to animationDuration.
        /// </summary>
        private float splineTime;           // Moves along the spline, building up from 0 to (CurveCount - 1), this is why it's a float
        /// <summary>
        /// Copied into splineTime in Awake and Reset, so its unit follows the mode: curve units for
        /// speed mode, seconds for duration mode.
        /// </summary>
        [SerializeField]
        private float startTimeOffset;     // This is added to splineTime whenever splineTime is reset

        private float splineTimeScale;      // For pingpong, this will become negative as the transformToAnimate moves backwards
        private bool flipSplineTimeScale;   // Set to true when the transformToAnimate reaches the end of the spline

        /// <summary>
        /// Read once in Awake to choose the step method, so changing it afterwards does not change
        /// which method runs.
        /// </summary>
        [SerializeField]
        private UpdateMode updateMode;

        /// <summary>
        /// When true, the transform is moved through localPosition in its parent's space and
        /// Initialise leaves its position alone; both step methods read transformToAnimate.parent
        /// in this case.
        /// </summary>
        [SerializeField]
        private bool isParented;

        /// <summary>
        /// Start time in seconds of each curve plus one closing entry equal to animationDuration,
        /// so curve i runs from curveDurations[i] to curveDurations[i + 1]; built only in duration
        /// mode.
        /// </summary>
        private float[] curveDurations;   // This works together with animationDuration

        /// <summary>
        /// One multiplier per curve: that curve's control-point interval count divided by the
        /// smallest count. Built only in speed mode with useVariableIntervalSpeed.
        /// </summary>
        private float[] speedScales;      // This is for when a control point has a certain interval count different to the other control points
        /// <summary>
        /// Curve currently sampled; both step methods keep it between 0 and CurveCount - 1, so
        /// speedScales[curveIndex] and curveDurations[curveIndex + 1] stay in range.
        /// </summary>
        private int curveIndex;

        /// <summary>
        /// Source of the layer mask for the downward ground raycasts in Initialise and
        /// UpdateUsingDuration.
        /// </summary>
        private string[] layerNames = new string[] { "World" };

        /// <summary>
        /// Set once in Awake to one of the two step methods, so FixedUpdateScript does not re-check
        /// updateMode on each step.
        /// </summary>
        private delegate void UpdateFunction();
        private UpdateFunction updateFunction;

        public float SplineSpeed
        {
            get { return splineSpeedPerSecond; }
            set { splineSpeedPerSecond = value; }
        }
        /// <summary>
        /// Raised in each UpdateUsingSpeed step that leaves splineTime at or past CurveCount;
        /// UpdateUsingDuration never changes it.
        /// </summary>
        public int LoopedCount
        {
            get;
            set;
        }

        public float SplineTime
        {
            get { return splineTime; }
        }

        public Transform TransformToAnimate
        {
            get { return transformToAnimate; }
        }

        /// <summary>
        /// The state must be reset before Initialise runs, because Initialise samples the first
        /// pose at splineTime, which must already hold startTimeOffset.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            TorusBehaviourManager.AddFixedUpdate(this);

            splineTime = startTimeOffset;
            splineTimeScale = 1;
            flipSplineTimeScale = false;
            curveIndex = 0;
            LoopedCount = 0;
            
            if (UpdateMode.UpdateUsingSpeed == updateMode)
            {
                updateFunction = UpdateUsingSpeed;
            }
            else
            {
                updateFunction = UpdateUsingDuration;
            }

            Initialise();
        }
        /// <summary>
        /// Only the Update list follows the enabled state; the fixed-step registration made in
        /// Awake drives the movement and stays until the base OnDestroy.
        /// </summary>
        protected override void OnEnable()
        {
            TorusBehaviourManager.AddUpdate(this);
        }
        protected override void OnDisable()
        {
            TorusBehaviourManager.RemoveUpdate(this);
        }

        /// <summary>
        /// Places the transform at the starting pose and builds the table for the current mode.
        /// Reset does not call it again, so the tables keep their Awake-time values.
        /// </summary>
        private void Initialise()
        {
            Vector3 pointPosition;
            Vector3 pointForward;
            
            // False matches the forward travel that splineTimeScale starts with, the same flag
            // UpdateUsingSpeed passes while the scale is positive.
            hermiteSpline.GetTransform(splineTime, out pointForward, out pointPosition, false);

            RaycastHit hit;
            // Casts down up to 1000 units against the World layer; unlike the step methods, this
            // first pose snaps to any hit, however far away it is.
            if (snapToGround && Physics.Raycast(pointPosition, Vector3.down, out hit, 1000, LayerMask.GetMask(layerNames)))
            {
                pointPosition.y = hit.point.y;
            }

            if (false == isParented)
            {
                transformToAnimate.position = pointPosition;
            }

            // Facing is set even when parented, since forward is a world-space direction.
            transformToAnimate.forward = pointForward.normalized;

            if (updateMode == UpdateMode.UpdateUsingDuration)
            {
                // CurveCount + 1 entries: with animationDuration 10 and 4 curves the table is 0,
                // 2.5, 5, 7.5, 10.
                curveDurations = new float[hermiteSpline.CurveCount + 1];
                int i;
                float approxSectionDuration = animationDuration / hermiteSpline.CurveCount;
                for (i = 0; i < hermiteSpline.CurveCount; i++)
                {
                    curveDurations[i] = approxSectionDuration * i;
                }
                // Set to animationDuration itself, so the last curve ends exactly where
                // UpdateUsingDuration wraps or bounces.
                curveDurations[hermiteSpline.CurveCount] = animationDuration;
            }
            else if(useVariableIntervalSpeed)
            {
                // Starts at int.MaxValue so the first interval count always replaces it.
                int minIntervalCount = int.MaxValue;
                speedScales = new float[hermiteSpline.CurveCount];
                int intervalCount;

                // The minimum is taken over every control point, while the scales below cover only
                // the first CurveCount of them.
                for(int i = 0; i < hermiteSpline.ControlPointCount; i++)
                {
                    intervalCount = hermiteSpline.GetControlPointIntervalCount(i);
                    if(intervalCount < minIntervalCount)
                    {
                        minIntervalCount = intervalCount;
                    }
                }

                for(int i = 0; i < speedScales.Length; i++)
                {
                    intervalCount = hermiteSpline.GetControlPointIntervalCount(i);
                    // The float cast avoids integer division. For example, counts 10, 20, 10 give
                    // a minimum of 10 and scales 1 and 2, so the second curve advances splineTime
                    // twice as fast.
                    speedScales[i] = (float)intervalCount / minIntervalCount;
                }
            }
        }

        /// <summary>
        /// Returns the travel state to its Awake values without re-running Initialise, so the
        /// transform is not moved here and curveDurations and speedScales stay as built.
        /// </summary>
        public void Reset()
        {
            // This sets the variables to the default values as if this hermitesplineanimator had just been enabled
            splineTime = startTimeOffset;
            splineTimeScale = 1;
            flipSplineTimeScale = false;
            splineSpeedPerSecond = 0.1f;         // Duplicate of the serialized variable initializer for it, so this needs changing if it changes
            curveIndex = 0;
            LoopedCount = 0;
        }

        /// <summary>
        /// Called by TorusBehaviourManager each fixed step unless the object is paused. Inside a
        /// fixed step Unity's Time.deltaTime equals the fixed timestep, so both step methods
        /// advance by that amount.
        /// </summary>
        public override void FixedUpdateScript()
        {
            base.UpdateScript();
            updateFunction();
        }

        // This updates the position using the splineSpeedPerSecond and built up splineTime variable
        private void UpdateUsingSpeed()
        {
            Vector3 pointPosition;
            Vector3 pointForward;

            // True only while travelling backwards in ping-pong, when splineTimeScale is negative.
            bool flipAlpha = (splineTimeScale < 0 ? true : false);

            // The pose is sampled before splineTime is advanced, so each step applies the position
            // for the time reached on the previous step.
            hermiteSpline.GetTransform(splineTime, out pointForward, out pointPosition, flipAlpha);

            if (snapToGround)
            {
                RaycastHit hit;
                string[] layers = new string[] { "World" };
                if (Physics.Raycast(pointPosition, Vector3.down, out hit, 1000, LayerMask.GetMask(layers)))
                {
                    // Snaps only to ground within 1 unit of the current height; a farther hit
                    // keeps the current height, so a distant surface cannot pull the object in one
                    // step.
                    if (Mathf.Abs(transformToAnimate.position.y - hit.point.y) < 1.0f)
                    {
                        pointPosition.y = hit.point.y;
                    }
                    else
                    {
                        pointPosition.y = transformToAnimate.position.y;
                    }
                }
            }

            // On the step after an end was reached, the current facing is kept for this step while
            // the travel direction is reversed.
            if (flipSplineTimeScale)
            {
                pointForward = transformToAnimate.forward;
                splineTimeScale *= -1;
                flipSplineTimeScale = false;
            }
            else
            {
                // Otherwise the tangent is negated while moving backwards, so the object faces its
                // direction of travel.
                pointForward *= splineTimeScale;
            }

            float speedScale = (useVariableIntervalSpeed ? speedScales[curveIndex] : 1f);
            // Worked example: speed 0.1, speedScale 2 and a 0.02 s step give 0.1 × 2 × 0.02 =
            // 0.004 curve units, forward or backward by the sign of splineTimeScale.
            splineTime += splineTimeScale * splineSpeedPerSecond * speedScale * Time.deltaTime;

            if (splineTime >= hermiteSpline.CurveCount)
            {
                LoopedCount++;
            }

            // curveIndex becomes the whole part of splineTime, found by counting down: 2.7 gives
            // index 2 with 0.7 left in rem.
            float rem = splineTime;
            curveIndex = 0;
            while (rem >= 1.0f)
            {
                rem--;
                curveIndex++;
            }
            // At or past the end, the index returns to 0 on a looping spline and otherwise stays
            // on the last curve, which keeps speedScales[curveIndex] in range.
            if (curveIndex >= hermiteSpline.CurveCount)
            {
                curveIndex = (hermiteSpline.loop ? 0 : hermiteSpline.CurveCount - 1);
            }

            if (false == pingPong)
            {
                // For going along the whole spline over and over again, just ensure that the splineTime loops up to the curveCount as needed
                while (splineTime >= hermiteSpline.CurveCount)
                {
                    splineTime -= hermiteSpline.CurveCount;
                }
            }
            else
            {
                // For going along the spline in pingpong mode, just ensure that if it hits the end, it will turn around
                if (splineTime >= hermiteSpline.CurveCount)
                {
                    // Clamped at the end and marked to reverse; the reversal itself happens at the
                    // flip check on the next step.
                    splineTime = hermiteSpline.CurveCount;
                    flipSplineTimeScale = true;
                }
                else if (splineTime <= 0f)
                {
                    splineTime = 0f;
                    flipSplineTimeScale = true;
                }
            }

            if (false == isParented)
            {               
                // Eases halfway toward the target each step, so the object trails the sampled
                // pose. With a fixed target, a 1-unit gap closes by 0.5, then 0.25, and so on.
                transformToAnimate.position = Vector3.Lerp(transformToAnimate.position, pointPosition, 0.5f);
                transformToAnimate.forward = Vector3.Slerp(transformToAnimate.forward, pointForward.normalized, 0.5f);
            }
            else
            {               
                // The world-space sample is converted into the parent's space before localPosition
                // is eased, so a moving parent carries the object along.
                Vector3 position = Vector3.Lerp(transformToAnimate.localPosition, transformToAnimate.parent.InverseTransformPoint(pointPosition), 0.5f);
                Vector3 forward = Vector3.Slerp(transformToAnimate.forward, pointForward.normalized, 0.5f);

                transformToAnimate.localPosition = position;
                transformToAnimate.forward = forward;
            }
        }

        // This updates the position by setting it a certain point along a curve segment - it does that for each curve segment
        // until the end of the last curve segment is reached, and then they start over again
        private void UpdateUsingDuration()
        {
            Vector3 pointPosition;
            Vector3 pointForward;

            bool bInvertAlpha = false;
            float curveAlpha;
            if (false == pingPong)
            {
                // Fraction of the way through the current curve. With table 0, 2.5, 5, 7.5, 10,
                // index 1 and splineTime 3.5, alpha is (3.5 - 2.5) / 2.5 = 0.4.
                curveAlpha = (splineTime - curveDurations[curveIndex]) / (curveDurations[curveIndex + 1] - curveDurations[curveIndex]);
            }
            else
            {
                if (splineTimeScale > 0)
                {
                    curveAlpha = (splineTime - curveDurations[curveIndex]) / (curveDurations[curveIndex + 1] - curveDurations[curveIndex]);
                }
                else
                {
                    // Algebraically this equals the forward fraction (3.5 still gives 0.4); the
                    // backward case differs only in passing bInvertAlpha.
                    curveAlpha = 1.0f - (curveDurations[curveIndex + 1] - splineTime) / (curveDurations[curveIndex + 1] - curveDurations[curveIndex]);
                    bInvertAlpha = true;
                }
            }

            // This overload takes a curve index and a 0 to 1 alpha instead of the accumulated
            // splineTime that UpdateUsingSpeed passes.
            hermiteSpline.GetTransform(curveIndex, curveAlpha, out pointForward, out pointPosition, bInvertAlpha);

            RaycastHit hit;
            // Same snap rule as speed mode: only ground within 1 unit of the current height is
            // used.
            if (snapToGround && Physics.Raycast(pointPosition, Vector3.down, out hit, 1000, LayerMask.GetMask(layerNames)))
            {
                if (Mathf.Abs(transformToAnimate.position.y - hit.point.y) < 1.0f)
                {
                    pointPosition.y = hit.point.y;
                }
                else
                {
                    pointPosition.y = transformToAnimate.position.y;
                }
            }

            if (flipSplineTimeScale)
            {
                pointForward = transformToAnimate.forward;
                splineTimeScale *= -1;
                flipSplineTimeScale = false;
            }
            else
            {
                pointForward *= splineTimeScale;
            }

            // Duration mode advances splineTime by one second per second of play, independent of
            // splineSpeedPerSecond.
            splineTime += splineTimeScale * Time.deltaTime;
            if (!pingPong)
            {
                // The index moves on once splineTime passes the current curve's end time. Past the
                // last curve it returns to 0 on a looping spline, or otherwise stays on Length -
                // 2, which is CurveCount - 1.
                if (splineTime >= curveDurations[curveIndex + 1])
                {
                    curveIndex++;
                    if (curveIndex >= curveDurations.Length - 1)
                    {
                        curveIndex = (hermiteSpline.loop ? 0 : curveDurations.Length - 2);
                    }
                }

                if (splineTime >= animationDuration)
                {
                    // A looping spline keeps the overshoot (10.3 with duration 10 becomes 0.3);
                    // otherwise time holds at the end, and alpha on the last curve stays at 1.
                    splineTime = (hermiteSpline.loop ? splineTime - animationDuration : animationDuration);
                }
            }
            else
            {
                // Forward travel caps the index at the last curve; backward travel steps it down
                // once splineTime falls to the current curve's start, never below 0.
                if (splineTimeScale > 0)
                {
                    if (splineTime >= curveDurations[curveIndex + 1])
                    {
                        curveIndex++;
                        if (curveIndex >= curveDurations.Length - 1)
                        {
                            curveIndex = curveDurations.Length - 2;
                        }
                    }
                }
                else
                {
                    if (splineTime <= curveDurations[curveIndex + 0])
                    {
                        curveIndex--;
                        if (curveIndex < 0)
                        {
                            curveIndex = 0;
                        }
                    }
                }
                
                // Either end clamps splineTime and requests a reversal, which the flip check
                // carries out on the next step.
                if (splineTime >= animationDuration)
                {
                    splineTime = animationDuration;
                    flipSplineTimeScale = true;
                }
                else if (splineTime <= 0f)
                {
                    splineTime = 0;
                    flipSplineTimeScale = true;
                }
            }

            if (false == isParented)
            {
                // Same halfway easing and parent-space handling as in UpdateUsingSpeed.
                transformToAnimate.position = Vector3.Lerp(transformToAnimate.position, pointPosition, 0.5f);
                transformToAnimate.forward = Vector3.Slerp(transformToAnimate.forward, pointForward.normalized, 0.5f);
            }
            else
            {
                Vector3 position = Vector3.Lerp(transformToAnimate.localPosition, transformToAnimate.parent.InverseTransformPoint(pointPosition), 0.5f);
                Vector3 forward = Vector3.Slerp(transformToAnimate.forward, pointForward.normalized, 0.5f);

                transformToAnimate.localPosition = position;
                transformToAnimate.forward = forward;
            }
        }
    }
}
