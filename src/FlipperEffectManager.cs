using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
    /// <summary>
    /// Manager class for Flipper effects.
    /// Includes a set of effect classes that contain data that define the effect.
    /// Includes a set of static methods that wrap the effects and handle calling appropriate coroutines
    /// to update effects.
    /// Can use static methods to start effect coroutines. They will run on the specified MonoBehaviour.
    /// Most methods also have versions that directly take an instance of one of the effect data classes.
    /// Most methods return a coroutine that can be used to interrupt running effects via StopCoroutine.
    /// </summary>
    public static class FlipperEffectManager
    {
        /// <summary>
        /// Base class for effect data.
        /// </summary>
        public class EffectData
        {
        }

        /// <summary>
        /// Data for transform effects.
        /// </summary>
        public class TransformData : EffectData
        {
            /// <summary>
            /// Transform type (move, rotate, scale).
            /// </summary>
            public enum TransformType
            {
                Move,
                Rotate,
                Scale,
                ScaleMultiply
            }

            /// <summary>
            /// Transition type (linear, smooth, exponential).
            /// </summary>
            public enum TransitionType
            {
                Linear,
                Smooth,
                Exponential,
                SquareRoot,
                Sine
            }

            /// <summary>Callback for end of transform.</summary>
            public delegate void TransformEndCallback(GameObject gameObject);

            /// <summary>
            /// List of points that define this effect.
            /// </summary>
            public Vector3[] points;

            /// <summary>
            /// Duration of transition from start to end.
            /// </summary>
            public float duration = 1.0f;

            /// <summary>
            /// True to use objects local coordinates, false for world.
            /// </summary>
            public bool local = false;

            /// <summary>
            /// Type of transform to perform.
            /// </summary>
            public TransformType transformType;

            /// <summary>
            /// Type of transition to use for this transform.
            /// </summary>
            public TransitionType transitionType = TransitionType.Smooth;

            /// <summary>
            /// Optional callback to invoke when transform is completed.
            /// </summary>
            public TransformEndCallback transformEndCallback;

            /// <summary>
            /// How many times to play transform for.
            /// 0 indicates that the effect should continue forever.
            /// </summary>
            public int playCount = 1;
        }

        /// <summary>
        /// Data for rotate effects.
        /// </summary>
        public class RotateData : EffectData
        {
            /// <summary>
            /// List of points that define this effect.
            /// </summary>
            public Quaternion[] points;

            /// <summary>
            /// Duration of transition from start to end.
            /// </summary>
            public float duration = 1.0f;

            /// <summary>
            /// True to use objects local coordinates, false for world.
            /// </summary>
            public bool local = false;

            /// <summary>
            /// Type of transition to use for this transform.
            /// </summary>
            public TransformData.TransitionType transitionType = TransformData.TransitionType.Smooth;

            /// <summary>
            /// Optional callback to invoke when transform is completed.
            /// </summary>
            public TransformData.TransformEndCallback transformEndCallback;

            /// <summary>
            /// How many times to play transform for.
            /// 0 indicates that the effect should continue forever.
            /// </summary>
            public int playCount = 1;
        }

        /// <summary>
        /// Data for fade effects.
        /// </summary>
        public class FadeData : EffectData
        {
            /// <summary>
            /// Transition type (linear, smooth, exponential).
            /// </summary>
            public enum TransitionType
            {
                Linear,
                Smooth,
                Exponential,
                SquareRoot
            }

            /// <summary>Callback for end of fade.</summary>
            public delegate void FadeEndCallback(GameObject spriteObject);

            /// <summary>
            /// List of colours to fade between.
            /// </summary>
            public Color[] colors;

            /// <summary>
            /// Duration of fade from start to end.
            /// </summary>
            public float duration = 1.0f;

            /// <summary>
            /// Type of transition to use for this fade.
            /// </summary>
            public TransitionType transitionType = TransitionType.Smooth;

            /// <summary>
            /// Optional callback to invoke when fade is completed.
            /// </summary>
            public FadeEndCallback fadeEndCallback;

            /// <summary>
            /// How many times to play fade for.
            /// 0 indicates that the effect should continue forever.
            /// </summary>
            public int playCount = 1;
        }

        /// <summary>
        /// SpinZ - Rotate an object clockwise downwards about the Z axis.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="gameObject">Object to rotate.</param>
        /// <param name="duration">Duration of effect.</param>
        /// <param name="transitionType">Transition type to use.</param>
        /// <param name="playCount">Play count.</param>
        /// <param name="local">True to use objects local transform, false for world.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine SpinZ(MonoBehaviour parent, GameObject gameObject, float duration = 1, TransformData.TransitionType transitionType = TransformData.TransitionType.Linear, int playCount = 1, bool local = false, float delay = 0)
        {
            TransformData transformData = new TransformData();
            transformData.transformType = TransformData.TransformType.Rotate;
            transformData.points = new Vector3[]
            {                
                new Vector3(0, 0, 0),
                new Vector3(0, 0, 360)
            };
            transformData.duration = duration;
            transformData.transitionType = transitionType;
            transformData.playCount = playCount;
            transformData.local = local;

            return Transform(parent, gameObject, transformData, delay);
        }

        /// <summary>
        /// Wiggle - Wiggle an object back and forth about the Z axis.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="gameObject">Object to rotate.</param>
        /// <param name="angle">Angle to wiggle.</param>
        /// <param name="duration">Duration of effect.</param>
        /// <param name="transitionType">Transition type to use.</param>
        /// <param name="transformEndCallback">Callback to invoke when transform is complete.</param>
        /// <param name="playCount">Play count.</param>
        /// <param name="local">True to use objects local transform, false for world.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine WiggleZ(MonoBehaviour parent, GameObject gameObject, float angle, float duration = 1, TransformData.TransitionType transitionType = TransformData.TransitionType.Linear, TransformData.TransformEndCallback transformEndCallback = null, int playCount = 1, bool local = false, float delay = 0)
        {
            // The wiggle is built around the rotation at the time of the call, so it swings by
            // angle either way and comes back to that rotation.
            Vector3 current = local ? gameObject.transform.localRotation.eulerAngles : gameObject.transform.rotation.eulerAngles;

            TransformData transformData = new TransformData();
            transformData.transformType = TransformData.TransformType.Rotate;
            transformData.points = new Vector3[]
            {
                current,
                current + new Vector3(0, 0, -angle),
                current + new Vector3(0, 0, angle),
                current + new Vector3(0, 0, -angle),
                current + new Vector3(0, 0, angle),
                current
            };
            transformData.duration = duration;
            transformData.transitionType = transitionType;
            transformData.transformEndCallback = transformEndCallback;
            transformData.playCount = playCount;
            transformData.local = local;

            return Transform(parent, gameObject, transformData, delay);
        }

        /// <summary>
        /// Bounce - Play an elastic like ping transform on a gameobject.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="gameObject">Object to rotate.</param>
        /// <param name="scale">Transform amount.</param>
        /// <param name="duration">Duration of effect.</param>
        /// <param name="transitionType">Transition type to use.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine Bounce(MonoBehaviour parent, GameObject gameObject, float scale = 1.1f, float duration = 0.25f, TransformData.TransitionType transitionType = TransformData.TransitionType.Smooth, float delay = 0)
        {
            TransformData transformData = new TransformData();
            transformData.transformType = TransformData.TransformType.ScaleMultiply;
            transformData.points = new Vector3[]
            {                
                new Vector3(1,1,1),
                new Vector3(scale,scale,scale),
                new Vector3(1/scale,1/scale,1/scale)
            };
            transformData.duration = duration;
            transformData.transitionType = transitionType;

            return Transform(parent, gameObject, transformData, delay);
        }

        /// <summary>
        /// Pulse - Play a pulsing scaling effect on a gameObject.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="gameObject">Object to pulse.</param>
        /// <param name="scale">Scale of pulse.</param>
        /// <param name="duration">Duration of one "ping" pulse.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine Pulse(MonoBehaviour parent, GameObject gameObject, float scale = 1.1f, float duration = 1, float delay = 0)
        {
            TransformData transformData = new TransformData();
            transformData.transformType = TransformData.TransformType.ScaleMultiply;
            transformData.points = new Vector3[]
            {
                new Vector3(1, 1, 1),
                new Vector3(scale, scale, scale),
                new Vector3(1 / scale, 1 / scale, 1 / scale)
            };
            transformData.duration = duration;
            transformData.playCount = 0;
            transformData.transitionType = TransformData.TransitionType.Smooth;

            return Transform(parent, gameObject, transformData, delay);
        }

        /// <summary>
        /// Shake - Play a shaking effect on a gameObject.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="gameObject">Object to shake.</param>
        /// <param name="intensity">Strength of shaking.</param>
        /// <param name="duration">Duration of shake effect.</param>
        /// <param name="local">True to use objects local transform, false for world.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine Shake(MonoBehaviour parent, GameObject gameObject, float intensity, float duration, bool local = false, float delay = 0)
        {
            return parent.StartCoroutine(Shake(gameObject, intensity, duration, local, delay));
        }

        /// <summary>
        /// IEnumerator for Shake effect.
        /// Shakes an object for the desired duration, decaying the intensity of the shake.
        /// </summary>
        /// <param name="gameObject">Object to transform.</param>
        /// <param name="intensity">Strength of shake.</param>
        /// <param name="duration">Duration of shake.</param>
        /// <param name="local">True to use objects local transform, false for world.</param>
        /// <returns>IEnumerator.</returns>
        private static IEnumerator Shake(GameObject gameObject, float intensity, float duration, bool local, float delay)
        {
            Vector3 initialPosition = local ? gameObject.transform.localPosition : gameObject.transform.position;
            // Intensity falls to zero in a straight line over the duration; with intensity 0.5 and
            // duration 2, it falls by 0.25 per second. A duration of zero gives no decay.
            float decay = duration == 0 ? 0 : intensity / duration;

            // A positive intensity paired with zero decay never ends on its own.
            while (intensity > 0)
            {
                if (local)
                {
                    gameObject.transform.localPosition = initialPosition + UnityEngine.Random.insideUnitSphere * intensity;
                }
                else
                {
                    gameObject.transform.position = initialPosition + UnityEngine.Random.insideUnitSphere * intensity;
                }

                intensity -= decay * Time.deltaTime;

                yield return null;
            }

            // The starting position is put back once the shake stops so the random offsets leave
            // no drift.
            if (local)
            {
                gameObject.transform.localPosition = initialPosition;
            }
            else
            {
                gameObject.transform.position = initialPosition;
            }
        }

        /// <summary>
        /// Hover - Play a vertical hover effect on a gameObject.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="gameObject">Object to hover.</param>
        /// <param name="height">Height to move above current position.</param>
        /// <param name="duration">Duration of hover.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine Hover(MonoBehaviour parent, GameObject gameObject, float height = 0.25f, float duration = 2, float delay = 0)
        {
            TransformData transformData = new TransformData();
            // Hover points are local positions from the object's local position at the call, as
            // local is set to true and the points are absolute.
            transformData.points = new Vector3[]
            {
                gameObject.transform.localPosition,
                gameObject.transform.localPosition + Vector3.up * height,
                gameObject.transform.localPosition
            };
            transformData.duration = duration;
            transformData.playCount = 0;
            // Hover runs in local space with playCount 0, so it keeps going until stopped.
            transformData.local = true;

            return Transform(parent, gameObject, transformData, delay);
        }

        /// <summary>
        /// MoveTo - Move a gameObject to a specified destination as a ping.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="gameObject">Object to move.</param>
        /// <param name="to">End point for movement.</param>
        /// <param name="duration">Duration of movement.</param>
        /// <param name="local">True to use objects local transform, false for world.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine MoveTo(MonoBehaviour parent, GameObject gameObject, Vector3 to, float duration = 1, TransformData.TransitionType transitionType = TransformData.TransitionType.Linear, TransformData.TransformEndCallback transformEndCallback = null, bool local = false, float delay = 0)
        {
            TransformData transformData = new TransformData();
            transformData.transitionType = transitionType;
            // A single point means the move starts from the object's position at the moment the
            // segment begins.
            transformData.points = new Vector3[]
            {
                to
            };
            transformData.duration = duration;
            transformData.transformEndCallback = transformEndCallback;
            transformData.local = local;

            return Transform(parent, gameObject, transformData, delay);
        }

        public static Coroutine MovePingPong(MonoBehaviour parent, GameObject gameObject, Vector3 to, float duration = 1, TransformData.TransitionType transitionType = TransformData.TransitionType.Linear, TransformData.TransformEndCallback transformEndCallback = null, int playCount = 1, bool local = false, float delay = 0)
        {
            // The start point is taken when the call is made, not after the delay, so any movement
            // during the delay is overwritten.
            Vector3 from = local ? gameObject.transform.localPosition : gameObject.transform.position;

            return MovePingPong(parent, gameObject, from, to, duration, transitionType, transformEndCallback, playCount, local, delay);
        }

        public static Coroutine MovePingPong(MonoBehaviour parent, GameObject gameObject, Vector3 from, Vector3 to, float duration = 1, TransformData.TransitionType transitionType = TransformData.TransitionType.Linear, TransformData.TransformEndCallback transformEndCallback = null, int playCount = 1, bool local = false, float delay = 0)
        {
            TransformData transformData = new TransformData();
            transformData.transitionType = transitionType;
            transformData.points = new Vector3[]
            {
                from,
                to,
                from
            };
            transformData.duration = duration;
            transformData.transformEndCallback = transformEndCallback;
            transformData.local = local;
            transformData.playCount = playCount;

            return Transform(parent, gameObject, transformData, delay);
        }

        /// <summary>
        /// RotateTo - Roatate an object to specified rotation as a ping.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="gameObject">Object to move.</param>
        /// <param name="to">End point for movement.</param>
        /// <param name="duration">Duration of movement.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine RotateTo(MonoBehaviour parent, GameObject gameObject, Vector3 to, float duration = 1, TransformData.TransitionType transitionType = TransformData.TransitionType.Linear, TransformData.TransformEndCallback transformEndCallback = null, float delay = 0)
        {
            // This overload has no local setting, so the rotation is always applied in world
            // space.
            TransformData transformData = new TransformData();
            transformData.transformType = TransformData.TransformType.Rotate;
            transformData.transitionType = transitionType;
            transformData.points = new Vector3[]
            {
                to
            };
            transformData.duration = duration;
            transformData.transformEndCallback = transformEndCallback;

            return Transform(parent, gameObject, transformData, delay);
        }

        public static Coroutine RotateTo(MonoBehaviour parent, GameObject gameObject, Quaternion to, float duration = 1, TransformData.TransitionType transitionType = TransformData.TransitionType.Linear, TransformData.TransformEndCallback transformEndCallback = null, bool local = false, float delay = 0)
        {
            RotateData rotateData = new RotateData();
            rotateData.transitionType = transitionType;
            rotateData.points = new Quaternion[]
            {
                to
            };
            rotateData.duration = duration;
            rotateData.transformEndCallback = transformEndCallback;
            rotateData.local = local;

            return Rotate(parent, gameObject, rotateData, delay);
        }

        /// <summary>
        /// ScaleTo - Scale an object to uniform scale.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="gameObject">Object to scale.</param>
        /// <param name="to">End uniform scale.</param>
        /// <param name="duration">Duration of scaline.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine ScaleTo(MonoBehaviour parent, GameObject gameObject, float to, float duration = 1, TransformData.TransitionType transitionType = TransformData.TransitionType.Linear, TransformData.TransformEndCallback transformEndCallback = null, float delay = 0)
        {
            // The uniform target is expanded into a vector of equal x, y and z.
            return ScaleTo(parent, gameObject, new Vector3(to, to, to), duration, transitionType, transformEndCallback, delay);
        }

        /// <summary>
        /// ScaleTo - Scale an object to specified scale.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="gameObject">Object to scale.</param>
        /// <param name="to">End scale.</param>
        /// <param name="duration">Duration of scaline.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine ScaleTo(MonoBehaviour parent, GameObject gameObject, Vector3 to, float duration = 1, TransformData.TransitionType transitionType = TransformData.TransitionType.Linear, TransformData.TransformEndCallback transformEndCallback = null, float delay = 0)
        {
            // A Scale target is absolute and set on localScale, no matter what local would say.
            TransformData transformData = new TransformData();
            transformData.transformType = TransformData.TransformType.Scale;
            transformData.transitionType = transitionType;
            transformData.points = new Vector3[]
            {
                to
            };
            transformData.duration = duration;
            transformData.transformEndCallback = transformEndCallback;

            return Transform(parent, gameObject, transformData, delay);
        }

        /// <summary>
        /// FadeTo - Fade a sprite to a specifed colour.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="spriteRenderer">SpriteRenderer to fade.</param>
        /// <param name="to">Destination fade colour.</param>
        /// <param name="duration">Duration of fade.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine FadeTo(MonoBehaviour parent, SpriteRenderer spriteRenderer, Color to, float duration = 1, FadeData.TransitionType transitionType = FadeData.TransitionType.Linear, FadeData.FadeEndCallback fadeEndCallback = null, float delay = 0)
        {
            FadeData fadeData = new FadeData();
            fadeData.transitionType = transitionType;
            fadeData.colors = new Color[]
            {
                to
            };
            fadeData.duration = duration;
            fadeData.fadeEndCallback = fadeEndCallback;

            return Fade(parent, spriteRenderer, fadeData, delay);
        }

        /// <summary>
        /// FadeTo - Fade a renderer's material to a specifed colour.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="renderer">Renderer to fade.</param>
        /// <param name="to">Destination fade colour.</param>
        /// <param name="duration">Duration of fade.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine FadeTo(MonoBehaviour parent, Renderer renderer, Color to, float duration = 1, bool useSharedMaterial = true, FadeData.TransitionType transitionType = FadeData.TransitionType.Linear, FadeData.FadeEndCallback fadeEndCallback = null, float delay = 0)
        {
            FadeData fadeData = new FadeData();
            fadeData.transitionType = transitionType;
            fadeData.colors = new Color[]
            {
                to
            };
            fadeData.duration = duration;
            fadeData.fadeEndCallback = fadeEndCallback;

            return Fade(parent, renderer, fadeData, useSharedMaterial, delay);
        }

        /// <summary>
        /// Wrapper method to start a coroutine to transform an object.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="gameObject">Object to transform.</param>
        /// <param name="transformData">TransformerData data for effect.</param>
        /// <returns>Coroutine return type, use StopCoroutine to interrupt the effect.</returns>
        public static Coroutine Transform(MonoBehaviour parent, GameObject gameObject, TransformData transformData, float delay = 0)
        {
            return parent.StartCoroutine(Transform(gameObject, transformData, delay));
        }

        /// <summary>
        /// IEnumerator for Transform effect.
        /// Moves an object from start to end over the specified duration.
        /// </summary>
        /// <param name="gameObject">Object to transform.</param>
        /// <param name="transformData">TransformerData data for effect.</param>
        /// <returns>IEnumerator.</returns>
        private static IEnumerator Transform(GameObject gameObject, TransformData transformData, float delay)
        {
            // This delay is waited before the points and the object are checked, unlike Rotate and
            // Fade, which validate first and then wait.
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            float timer = 0;
            int playIndex = 0;

            Vector3[] points = transformData.points;
            if (points == null)
            {
                yield break;
            }
            int pointCount = points.Length;
            float duration = transformData.duration;
            bool local = transformData.local;
            int playCount = transformData.playCount;
            TransformData.TransformType transformType = transformData.transformType;
            TransformData.TransitionType transitionType = transformData.transitionType;
            TransformData.TransformEndCallback transformEndCallback = transformData.transformEndCallback;

            if (gameObject == null)
            {
                yield break;
            }

            int segmentIndex = 0;

            // Ensure there is at least one point for transform
            if (pointCount == 0)
            {
                yield break;
            }
            
            int segmentCount;
            float durationPerSegment;

            // With one point the effect runs from the object's current value to that point, so the
            // full duration goes to a single segment.
            if (pointCount == 1)
            {
                // If there is just one point in the transform, play between the current position and the position.
                segmentCount = 1;
                durationPerSegment = duration;
            }
            else
            {
                // Calculate duration and segment counts.
                segmentCount = pointCount - 1;
                // Points are shared evenly across segments: six points over 1 second give five
                // segments of 0.2 seconds each.
                durationPerSegment = duration / segmentCount;
            }

            Vector3 initialLocalScale = gameObject.transform.localScale;

            // A playCount of 0 loops until the coroutine is stopped or the object is destroyed, so
            // the end callback below is reached only when playCount is positive.
            while (playCount == 0 || playIndex < playCount)
            {

                // Loop over play segments
                while (segmentIndex < segmentCount)
                {
                    // If there is only one point, play between current position and point.
                    Vector3 from;
                    Vector3 to;
                    // The start value is read from the object at the start of every segment, so
                    // each repeat of a single-point effect begins where the last one left off.
                    if (pointCount == 1)
                    {
                        switch (transformType)
                        {
                            case TransformData.TransformType.Rotate:
                                // Rotation is interpolated in Euler angles, so a target of 360 on
                                // Z turns a full circle instead of being treated as no change; the
                                // same angles given as quaternions would not.
                                from = local ? gameObject.transform.localRotation.eulerAngles : gameObject.transform.rotation.eulerAngles;
                                break;
                            case TransformData.TransformType.Scale:
                                from = gameObject.transform.localScale;
                                break;
                            case TransformData.TransformType.ScaleMultiply:
                                from = gameObject.transform.localScale;
                                break;
                            case TransformData.TransformType.Move:
                            default:
                                from = local ? gameObject.transform.localPosition : gameObject.transform.position;
                                break;
                        }
                        to = points[0];
                    }
                    else
                    {
                        from = points[segmentIndex];
                        to = points[segmentIndex + 1];
                    }

                    bool finished = false;
                    while (!finished)
                    {
                        if (gameObject == null)
                        {
                            yield break;
                        }

                        float lerpValue;
                        switch (transitionType)
                        {
                            case TransformData.TransitionType.Linear:
                                lerpValue = timer;
                                break;
                            case TransformData.TransitionType.Smooth:
                                lerpValue = Mathf.SmoothStep(0, 1, timer);
                                break;
                            case TransformData.TransitionType.Exponential:
                                lerpValue = Mathf.Pow(timer, 2);
                                break;
                            case TransformData.TransitionType.SquareRoot:
                                lerpValue = Mathf.Sqrt(timer);
                                break;
                            case TransformData.TransitionType.Sine:
                                // Sine returns to 0 at the end of the segment rather than reaching
                                // 1, although the final frame still writes the target exactly.
                                lerpValue = Mathf.Sin(timer * Mathf.PI);
                                break;
                            default:
                                lerpValue = timer;
                                break;
                        }

                        // A segment ends when the next step would reach or pass 1, so the exact
                        // end value is written instead of overshooting; a duration of zero ends
                        // every segment on its first frame.
                        finished = durationPerSegment == 0 || timer + Time.deltaTime / durationPerSegment >= 1;

                        switch (transformType)
                        {
                            case TransformData.TransformType.Move:
                                if (local)
                                {
                                    gameObject.transform.localPosition = finished ? to : Vector3.Lerp(from, to, lerpValue);
                                }
                                else
                                {
                                    gameObject.transform.position = finished ? to : Vector3.Lerp(from, to, lerpValue);
                                }
                                break;
                            case TransformData.TransformType.Rotate:
                                if (local)
                                {
                                    gameObject.transform.localRotation = finished ? Quaternion.Euler(to) : Quaternion.Euler(Vector3.Lerp(from, to, lerpValue));
                                }
                                else
                                {
                                    gameObject.transform.rotation = finished ? Quaternion.Euler(to) : Quaternion.Euler(Vector3.Lerp(from, to, lerpValue));
                                }
                                break;
                            case TransformData.TransformType.Scale:
                                gameObject.transform.localScale = finished ? to : Vector3.Lerp(from, to, lerpValue);
                                break;
                            case TransformData.TransformType.ScaleMultiply:
                                Vector3 newScale = Vector3.Lerp(Vector3.one, to, lerpValue);
                                // Scale points are treated as multipliers of the scale captured at
                                // the start of the segment, not as absolute scales. Because
                                // initialLocalScale is re-captured after each segment, Bounce and
                                // Pulse points (1, s, 1/s) compound: with s = 1.1, scale goes 1.0
                                // to 1.1 and then to 1.1 × (1/1.1) = 1.0, back to where it began.
                                gameObject.transform.localScale = finished ? Vector3.Scale(initialLocalScale, to) : Vector3.Scale(initialLocalScale, newScale);
                                break;
                        }

                        if (finished)
                        {
                            // Finished with model, increment segment and set up for next segment.
                            segmentIndex++;
                            timer = 0;
                            // Re-capturing the scale here is what makes each multiplier apply to
                            // the previous segment's result; moving this line would make
                            // ScaleMultiply points absolute relative to the original scale.
                            initialLocalScale = gameObject.transform.localScale;
                        }
                        else
                        {
                            // Not finished with the model, increment timer to calculate next step.
                            timer += Time.deltaTime / durationPerSegment;
                        }

                        yield return null;
                    }
                }

                playIndex += 1;
                segmentIndex = 0;
            }

            if (transformEndCallback != null)
            {
                transformEndCallback(gameObject);
            }
        }

        /// <summary>
        /// Wrapper method to start a coroutine to rotate an object.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="gameObject">Object to transform.</param>
        /// <param name="rotateData">RotateData data for effect.</param>
        /// <returns>Coroutine return type, use StopCoroutine to interrupt the effect.</returns>
        public static Coroutine Rotate(MonoBehaviour parent, GameObject gameObject, RotateData rotateData, float delay = 0)
        {
            return parent.StartCoroutine(Rotate(gameObject, rotateData, delay));
        }

        /// <summary>
        /// IEnumerator for Rotate effect.
        /// Rotates an object from start to end over the specified duration.
        /// </summary>
        /// <param name="gameObject">Object to transform.</param>
        /// <param name="rotateData">RotateData data for effect.</param>
        /// <returns>IEnumerator.</returns>
        private static IEnumerator Rotate(GameObject gameObject, RotateData rotateData, float delay)
        {
            float timer = 0;
            int playIndex = 0;

            Quaternion[] points = rotateData.points;
            if (points == null)
            {
                yield break;
            }
            int pointCount = points.Length;
            float duration = rotateData.duration;
            bool local = rotateData.local;
            int playCount = rotateData.playCount;
            TransformData.TransitionType transitionType = rotateData.transitionType;
            TransformData.TransformEndCallback transformEndCallback = rotateData.transformEndCallback;

            if (gameObject == null)
            {
                yield break;
            }

            int segmentIndex = 0;

            // Ensure there is at least one point for transform
            if (pointCount == 0)
            {
                yield break;
            }

            int segmentCount;
            float durationPerSegment;

            if (pointCount == 1)
            {
                // If there is just one point in the transform, play between the current position and the position.
                segmentCount = 1;
                durationPerSegment = duration;
            }
            else
            {
                // Calculate duration and segment counts.
                segmentCount = pointCount - 1;
                durationPerSegment = duration / segmentCount;
            }

            // Unlike Transform, the data is checked before the delay, so empty or null input ends
            // the coroutine at once.
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            while (playCount == 0 || playIndex < playCount)
            {
                // Loop over play segments
                while (segmentIndex < segmentCount)
                {
                    // If there is only one point, play between current position and point.
                    Quaternion from;
                    Quaternion to;
                    if (pointCount == 1)
                    {
                        // Quaternion points are lerped, so the shortest path is taken, and a full
                        // turn cannot be written as a quaternion target.
                        from = local ? gameObject.transform.localRotation : gameObject.transform.rotation;
                        to = points[0];
                    }
                    else
                    {
                        from = points[segmentIndex];
                        to = points[segmentIndex + 1];
                    }

                    bool finished = false;
                    while (!finished)
                    {
                        if (gameObject == null)
                        {
                            yield break;
                        }

                        float lerpValue;
                        switch (transitionType)
                        {
                            case TransformData.TransitionType.Linear:
                                lerpValue = timer;
                                break;
                            case TransformData.TransitionType.Smooth:
                                lerpValue = Mathf.SmoothStep(0, 1, timer);
                                break;
                            case TransformData.TransitionType.Exponential:
                                lerpValue = Mathf.Pow(timer, 2);
                                break;
                            case TransformData.TransitionType.SquareRoot:
                                lerpValue = Mathf.Sqrt(timer);
                                break;
                            default:
                                lerpValue = timer;
                                break;
                        }

                        // The same end-of-segment rule as Transform: the exact target is written
                        // on the last frame.
                        finished = durationPerSegment == 0 || timer + Time.deltaTime / durationPerSegment >= 1;

                        if (local)
                        {
                            gameObject.transform.localRotation = finished ? to : Quaternion.Lerp(from, to, lerpValue);
                        }
                        else
                        {
                            gameObject.transform.rotation = finished ? to : Quaternion.Lerp(from, to, lerpValue);
                        }

                        if (finished)
                        {
                            // Finished with model, increment segment and set up for next segment.
                            segmentIndex++;
                            timer = 0;
                        }
                        else
                        {
                            // Not finished with the model, increment timer to calculate next step.
                            timer += Time.deltaTime / durationPerSegment;
                        }

                        yield return null;
                    }
                }

                playIndex += 1;
                segmentIndex = 0;
            }

            if (transformEndCallback != null)
            {
                transformEndCallback(gameObject);
            }
        }

        /// <summary>
        /// Wrapper method to start a coroutine to fade an object.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="spriteRenderer">SpriteRenderer to apply fade to.</param>
        /// <param name="fadeData">FadeData data for effect.</param>
        /// <returns>Coroutine return type, use StopCoroutine to interrupt the effect.</returns>
        public static Coroutine Fade(MonoBehaviour parent, SpriteRenderer spriteRenderer, FadeData fadeData, float delay = 0)
        {
            return parent.StartCoroutine(Fade(spriteRenderer, fadeData, delay));
        }

        /// <summary>
        /// IEnumerator for Fade effect.
        /// Fades an object from specified colours over the duration.
        /// </summary>
        /// <param name="spriteRenderer">SpriteRenderer to apply fade to.</param>
        /// <param name="fadeData">FadeData data for effect.</param>
        /// <returns>IEnumerator.</returns>
        private static IEnumerator Fade(SpriteRenderer spriteRenderer, FadeData fadeData, float delay)
        {
            float timer = 0;
            int playIndex = 0;

            Color[] colors = fadeData.colors;
            if (colors == null)
            {
                yield break;
            }
            int colorCount = colors.Length;
            float duration = fadeData.duration;
            int playCount = fadeData.playCount;
            FadeData.TransitionType transitionType = fadeData.transitionType;
            FadeData.FadeEndCallback fadeEndCallback = fadeData.fadeEndCallback;

            if (spriteRenderer == null)
            {
                yield break;
            }

            int segmentIndex = 0;

            // Ensure there is at least one colour for fade
            if (colorCount == 0)
            {
                yield break;
            }

            int segmentCount;
            float durationPerSegment;

            if (colorCount == 1)
            {
                // If there is just one point in the transform, play between the current position and the position.
                segmentCount = 1;
                durationPerSegment = duration;
            }
            else
            {
                // Calculate duration and segment counts.
                segmentCount = colorCount - 1;
                durationPerSegment = duration / segmentCount;
            }

            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            while (playCount == 0 || playIndex < playCount)
            {
                // Loop over play segments
                while (segmentIndex < segmentCount)
                {
                    // The renderer may be destroyed while the effect is waiting, so it is checked
                    // again before its colour is read.
                    if (spriteRenderer == null)
                    {
                        yield break;
                    }

                    // If there is only one point, play between current position and point.
                    Color from;
                    Color to;
                    if (colorCount == 1)
                    {
                        // With one colour, each segment fades from the colour the sprite has at
                        // that moment.
                        from = spriteRenderer.color;
                        to = colors[0];
                    }
                    else
                    {
                        from = colors[segmentIndex];
                        to = colors[segmentIndex + 1];
                    }

                    bool finished = false;
                    while (!finished)
                    {
                        if (spriteRenderer == null)
                        {
                            yield break;
                        }

                        float lerpValue;
                        switch (transitionType)
                        {
                            case FadeData.TransitionType.Linear:
                                lerpValue = timer;
                                break;
                            case FadeData.TransitionType.Smooth:
                                lerpValue = Mathf.SmoothStep(0, 1, timer);
                                break;
                            case FadeData.TransitionType.Exponential:
                                lerpValue = Mathf.Pow(timer, 2);
                                break;
                            case FadeData.TransitionType.SquareRoot:
                                lerpValue = Mathf.Sqrt(timer);
                                break;
                            default:
                                lerpValue = timer;
                                break;
                        }

                        finished = durationPerSegment == 0 || timer + Time.deltaTime / durationPerSegment >= 1;

                        spriteRenderer.color = finished ? to : Color.Lerp(from, to, lerpValue);

                        if (finished)
                        {
                            // Finished with model, increment segment and set up for next segment.
                            segmentIndex++;
                            timer = 0;
                        }
                        else
                        {
                            // Not finished with the model, increment timer to calculate next step.
                            timer += Time.deltaTime / durationPerSegment;
                        }

                        yield return null;
                    }
                }

                playIndex += 1;
                segmentIndex = 0;
            }

            if (fadeEndCallback != null)
            {
                fadeEndCallback(spriteRenderer.gameObject);
            }
        }

        /// <summary>
        /// Wrapper method to start a coroutine to fade an object.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="renderer">Renderer to apply fade to.</param>
        /// <param name="fadeData">FadeData data for effect.</param>
        /// <returns>Coroutine return type, use StopCoroutine to interrupt the effect.</returns>
        public static Coroutine Fade(MonoBehaviour parent, Renderer renderer, FadeData fadeData, bool useSharedMaterial = true, float delay = 0)
        {
            return parent.StartCoroutine(Fade(renderer, fadeData, useSharedMaterial, delay));
        }

        /// <summary>
        /// IEnumerator for Fade effect.
        /// Fades an object from specified colours over the duration.
        /// </summary>
        /// <param name="renderer">Renderer to apply fade to.</param>
        /// <param name="fadeData">FadeData data for effect.</param>
        /// <returns>IEnumerator.</returns>
        private static IEnumerator Fade(Renderer renderer, FadeData fadeData, bool useSharedMaterial, float delay)
        {
            float timer = 0;
            int playIndex = 0;

            Color[] colors = fadeData.colors;
            if (colors == null)
            {
                yield break;
            }
            int colorCount = colors.Length;
            float duration = fadeData.duration;
            int playCount = fadeData.playCount;
            FadeData.TransitionType transitionType = fadeData.transitionType;
            FadeData.FadeEndCallback fadeEndCallback = fadeData.fadeEndCallback;

            if (renderer == null)
            {
                yield break;
            }

            int segmentIndex = 0;

            // Ensure there is at least one colour for fade
            if (colorCount == 0)
            {
                yield break;
            }

            int segmentCount;
            float durationPerSegment;

            if (colorCount == 1)
            {
                // If there is just one point in the transform, play between the current position and the position.
                segmentCount = 1;
                durationPerSegment = duration;
            }
            else
            {
                // Calculate duration and segment counts.
                segmentCount = colorCount - 1;
                durationPerSegment = duration / segmentCount;
            }

            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            while (playCount == 0 || playIndex < playCount)
            {

                // Loop over play segments
                while (segmentIndex < segmentCount)
                {
                    if (renderer == null)
                    {
                        yield break;
                    }

                    // If there is only one point, play between current position and point.
                    Color from;
                    Color to;
                    if (colorCount == 1)
                    {
                        // A shared material changes colour on every renderer using it, and the
                        // change remains after the effect ends; material gives this renderer its
                        // own copy.
                        from = useSharedMaterial ? renderer.sharedMaterial.color : renderer.material.color;
                        to = colors[0];
                    }
                    else
                    {
                        from = colors[segmentIndex];
                        to = colors[segmentIndex + 1];
                    }

                    bool finished = false;
                    while (!finished)
                    {
                        if (renderer == null)
                        {
                            yield break;
                        }

                        float lerpValue;
                        switch (transitionType)
                        {
                            case FadeData.TransitionType.Linear:
                                lerpValue = timer;
                                break;
                            case FadeData.TransitionType.Smooth:
                                lerpValue = Mathf.SmoothStep(0, 1, timer);
                                break;
                            case FadeData.TransitionType.Exponential:
                                lerpValue = Mathf.Pow(timer, 2);
                                break;
                            case FadeData.TransitionType.SquareRoot:
                                lerpValue = Mathf.Sqrt(timer);
                                break;
                            default:
                                lerpValue = timer;
                                break;
                        }

                        finished = durationPerSegment == 0 || timer + Time.deltaTime / durationPerSegment >= 1;

                        if (useSharedMaterial)
                        {
                            renderer.sharedMaterial.color = finished ? to : Color.Lerp(from, to, lerpValue);
                        }
                        else
                        {
                            renderer.material.color = finished ? to : Color.Lerp(from, to, lerpValue);
                        }

                        if (finished)
                        {
                            // Finished with model, increment segment and set up for next segment.
                            segmentIndex++;
                            timer = 0;
                        }
                        else
                        {
                            // Not finished with the model, increment timer to calculate next step.
                            timer += Time.deltaTime / durationPerSegment;
                        }

                        yield return null;
                    }
                }

                playIndex += 1;
                segmentIndex = 0;
            }

            if (fadeEndCallback != null)
            {
                fadeEndCallback(renderer.gameObject);
            }
        }

        /// <summary>
        /// Wobble - Wobble an object by offsetting its local position at random frequencies within the range specified.
        ///          Runs forever, must call StopCoroutine using the return value of this method to stop.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="gameObject">Object to wobble.</param>
        /// <param name="freqMin">Lower bounds of wobble frequency.</param>
        /// <param name="freqMax">Upper bounds of wobble frequency.</param>
        /// <param name="ampMin">Lower bounds of wobble amplitude.</param>
        /// <param name="ampMax">Upper bounds of wobble amplitude.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine Wobble(MonoBehaviour parent, GameObject gameObject, float freqMin = 0.5f, float freqMax = 3, float ampMin = 0.1f, float ampMax = 1)
        {
            return parent.StartCoroutine(Wobble(gameObject, freqMin, freqMax, ampMin, ampMax));
        }

        /// <summary>
        /// IEnumerator for Wobble effect.
        /// </summary>
        /// <param name="gameObject">Object to wobble.</param>
        /// <param name="freqMin">Lower bounds of wobble frequency.</param>
        /// <param name="freqMax">Upper bounds of wobble frequency.</param>
        /// <param name="ampMin">Lower bounds of wobble amplitude.</param>
        /// <param name="ampMax">Upper bounds of wobble amplitude.</param>
        /// <returns>IEnumerator.</returns>
        private static IEnumerator Wobble(GameObject gameObject, float freqMin, float freqMax, float ampMin, float ampMax)
        {
            float timer = 0;
            Vector3 localPosition = gameObject.transform.localPosition;
            // Each axis gets its own frequency in radians per second, so the axes drift out of
            // phase.
            Vector3 frequency = new Vector3(UnityEngine.Random.Range(freqMin, freqMax), UnityEngine.Random.Range(freqMin, freqMax), UnityEngine.Random.Range(freqMin, freqMax));
            Vector3 amplitude = new Vector3(UnityEngine.Random.Range(ampMin, ampMax), UnityEngine.Random.Range(ampMin, ampMax), UnityEngine.Random.Range(ampMin, ampMax));

            // Only destruction of the object or StopCoroutine ends the wobble, and the local
            // position it had at the start is not restored.
            while (null != gameObject)
            {
                timer += Time.deltaTime;
                float x = Mathf.Sin(frequency.x * timer) * amplitude.x;
                float y = Mathf.Sin(frequency.y * timer) * amplitude.y;
                float z = Mathf.Sin(frequency.z * timer) * amplitude.z;
                gameObject.transform.localPosition = localPosition + new Vector3(x, y, z);
                yield return null;
            }
        }

        /// <summary>
        /// PreciseWobble - Wobble an object by offsetting its local position at random per-axis frequencies within the ranges specified.
        ///          Runs forever, must call StopCoroutine using the return value of this method to stop.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="gameObject">Object to wobble.</param>
        /// <param name="freqMin">Lower bounds of wobble frequency per axis.</param>
        /// <param name="freqMax">Upper bounds of wobble frequency per axis.</param>
        /// <param name="ampMin">Lower bounds of wobble amplitude per axis.</param>
        /// <param name="ampMax">Upper bounds of wobble amplitude per axis.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine PreciseWobble(MonoBehaviour parent, GameObject gameObject, Vector3 freqMin, Vector3 freqMax, Vector3 ampMin, Vector3 ampMax)
        {
            return parent.StartCoroutine(PreciseWobble(gameObject, freqMin, freqMax, ampMin, ampMax));
        }

        /// <summary>
        /// IEnumerator for PreciseWobble effect.
        /// </summary>
        /// <param name="gameObject">Object to wobble.</param>
        /// <param name="freqMin">Lower bounds of wobble frequency per axis.</param>
        /// <param name="freqMax">Upper bounds of wobble frequency per axis.</param>
        /// <param name="ampMin">Lower bounds of wobble amplitude per axis.</param>
        /// <param name="ampMax">Upper bounds of wobble amplitude per axis.</param>
        /// <returns>IEnumerator.</returns>
        private static IEnumerator PreciseWobble(GameObject gameObject, Vector3 freqMin, Vector3 freqMax, Vector3 ampMin, Vector3 ampMax)
        {
            float timer = 0;
            Vector3 localPosition = gameObject.transform.localPosition;
            Vector3 frequency = new Vector3(UnityEngine.Random.Range(freqMin.x, freqMax.x), UnityEngine.Random.Range(freqMin.y, freqMax.y), UnityEngine.Random.Range(freqMin.z, freqMax.z));
            Vector3 amplitude = new Vector3(UnityEngine.Random.Range(ampMin.x, ampMax.x), UnityEngine.Random.Range(ampMin.y, ampMax.y), UnityEngine.Random.Range(ampMin.z, ampMax.z));

            while (null != gameObject)
            {
                timer += Time.deltaTime;
                float x = Mathf.Sin(frequency.x * timer) * amplitude.x;
                float y = Mathf.Sin(frequency.y * timer) * amplitude.y;
                float z = Mathf.Sin(frequency.z * timer) * amplitude.z;
                gameObject.transform.localPosition = localPosition + new Vector3(x, y, z);
                yield return null;
            }
        }

        /// <summary>
        /// FadeColorTo - Fade a shader (single):
        ///         Fade a shader from a start colour to a specified colour. Uses the "_Color" element of the shader.
        /// </summary>
        /// <param name="renderer">Renderer for gameObject.</param>
        /// <param name="to">Colour to fade to.</param>
        /// <param name="duration">Duration of fade in seconds.</param>
        public static Coroutine FadeColourTo(MonoBehaviour parent, Renderer renderer, Color to, float duration = 1, float delay = 0, TransformData.TransformEndCallback transformEndCallback = null)
        {
            return parent.StartCoroutine(FadeColourTo(renderer, to, duration, delay, transformEndCallback));
        }

        static IEnumerator FadeColourTo(Renderer renderer, Color to, float duration, float delay, TransformData.TransformEndCallback transformEndCallback)
        {
            // Reading material gives this renderer its own material instance, so only this
            // object's "_Color" changes.
            Material material = renderer.material;

            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            // The start colour is read after the delay, so changes made during the delay become
            // the starting point.
            Color initialColor = material.GetColor("_Color");

            float t = 0;
            while (true)
            {
                // The fade ends after the duration given: duration 1 reaches the target after 1
                // second.
                t += Time.deltaTime / duration;
                if (t > 1)
                {
                    t = 1;
                }
                material.SetColor("_Color", Color.Lerp(initialColor, to, Mathf.SmoothStep(0, 1, t)));

                // t is clamped to exactly 1 above, so this equality test holds on the last step.
                if (t == 1)
                {
                    break;
                }

                yield return null;
            }

            if (transformEndCallback != null)
            {
                transformEndCallback(renderer.gameObject);
            }
        }

        /// <summary>
        /// GlowColour - Glow a renderers colour (single):
        ///         Fade a shader from a start colour to a specified "glow" colour then back again. Uses the "_Color" element of the shader.
        /// </summary>
        /// <param name="renderer">Renderer for gameObject.</param>
        /// <param name="to">Colour to fade to.</param>
        /// <param name="duration">Duration of fade in seconds.</param>
        /// <param name="playCount">Number of times to play the cycle. 0 for infinite.</param>
        public static Coroutine GlowColour(MonoBehaviour parent, Renderer renderer, Color to, float duration = 1, int playCount = 1, float delay = 0)
        {
            return parent.StartCoroutine(GlowColour(renderer, to, duration, playCount, delay));
        }

        /// <summary>
        /// IEnumerator for GlowColour effect.
        /// </summary>
        /// <param name="renderer">Renderer of gameObject to fade.</param>
        /// <param name="to">Colour to fade to.</param>
        /// <param name="duration">Duration of fade in seconds.</param>
        /// <param name="playCount">Number of times to play the cycle. 0 for infinite.</param>
        /// <returns>IEnumerator for coroutine to manage effect updates.</returns>
        static IEnumerator GlowColour(Renderer renderer, Color to, float duration, int playCount, float delay)
        {
            Material material = renderer.material;

            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            Color initialColor = material.GetColor("_Color");

            float t = 0;
            int count = 0;
            while (playCount == 0 || count < playCount)
            {
                while (t < 1)
                {
                    // Each half of the glow, up and down, takes duration / 2, so one full cycle
                    // takes duration.
                    t += 2 * Time.deltaTime / duration;
                    if (t > 1)
                    {
                        t = 1;
                    }
                    material.SetColor("_Color", Color.Lerp(initialColor, to, Mathf.SmoothStep(0, 1, t)));
                    // There is no frame yield at the peak, so the way back down starts in the same
                    // frame.
                    if (t < 1)
                    {
                        yield return null;
                    }
                }

                while (t > 0)
                {
                    t -= 2 * Time.deltaTime / duration;
                    if (t < 0)
                    {
                        t = 0;
                    }
                    material.SetColor("_Color", Color.Lerp(initialColor, to, Mathf.SmoothStep(0, 1, t)));
                    if (t > 0)
                    {
                        yield return null;
                    }
                }

                // t is 0 again here, so the next cycle begins from the original colour.
                count++;
            }
        }

        /// <summary>
        /// GlowText - Glow a text's colour:
        ///         Fade a text from its start colour to a specified "glow" colour then back again.
        /// </summary>
        /// <param name="text">Text to glow.</param>
        /// <param name="to">Colour to fade to.</param>
        /// <param name="duration">Duration of fade in seconds.</param>
        /// <param name="playCount">Number of times to play the cycle. 0 for infinite.</param>
        public static Coroutine GlowText(MonoBehaviour parent, Text text, Color to, float duration = 1, int playCount = 1, float delay = 0)
        {
            return parent.StartCoroutine(GlowText(text, to, duration, playCount, delay));
        }

        /// <summary>
        /// IEnumerator for GlowText effect.
        /// </summary>
        /// <param name="text">Text to fade.</param>
        /// <param name="to">Colour to fade to.</param>
        /// <param name="duration">Duration of fade in seconds.</param>
        /// <param name="playCount">Number of times to play the cycle. 0 for infinite.</param>
        /// <returns>IEnumerator for coroutine to manage effect updates.</returns>
        static IEnumerator GlowText(Text text, Color to, float duration, int playCount, float delay)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            // The glow always returns to the text colour read after the delay.
            Color initialColor = text.color;

            float t = 0;
            int count = 0;
            while (playCount == 0 || count < playCount)
            {
                while (t < 1)
                {
                    t += 2 * Time.deltaTime / duration;
                    if (t > 1)
                    {
                        t = 1;
                    }
                    text.color = Color.Lerp(initialColor, to, Mathf.SmoothStep(0, 1, t));
                    if (t < 1)
                    {
                        yield return null;
                    }
                }

                while (t > 0)
                {
                    t -= 2 * Time.deltaTime / duration;
                    if (t < 0)
                    {
                        t = 0;
                    }
                    text.color = Color.Lerp(initialColor, to, Mathf.SmoothStep(0, 1, t));
                    if (t > 0)
                    {
                        yield return null;
                    }
                }

                count++;
            }
        }

        /// <summary>
        /// Glow - Glow an object by increasing its rim power and rim Color, then gradually reducing back to original for a fixed duration.
        /// </summary>
        /// <param name="renderer">Renderer instance from object to glow.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine Glow(MonoBehaviour parent, Renderer renderer)
        {
            return parent.StartCoroutine(Glow(renderer));
        }

        /// <summary>
        /// IEnumerator for Glow effect.
        /// </summary>
        /// <param name="renderer">Renderer for object to glow.</param>
        /// <returns>IEnumerator for coroutine to manage effect updates.</returns>
        static IEnumerator Glow(Renderer renderer)
        {
            // Rim colour goes to white and "_RimPower" drops to 0 over 0.5 seconds, then both
            // return over another 0.5 seconds; the time is fixed and not a parameter.
            Material material = renderer.material;
            float initialRimPower = material.GetFloat("_RimPower");
            Color initialRimColor = material.GetColor("_RimColor");
            float t = 0;
            while (true)
            {
                t += Time.deltaTime * 2;
                if (t > 1)
                {
                    t = 1;
                }
                material.SetColor("_RimColor", Color.Lerp(initialRimColor, Color.white, t));
                material.SetFloat("_RimPower", Mathf.Lerp(initialRimPower, 0, t));
                if (t == 1)
                {
                    break;
                }

                yield return null;
            }

            while (true)
            {
                t -= Time.deltaTime * 2;
                if (t < 0)
                {
                    t = 0;
                }
                material.SetColor("_RimColor", Color.Lerp(initialRimColor, Color.white, t));
                material.SetFloat("_RimPower", Mathf.Lerp(initialRimPower, 0, t));
                if (t == 0)
                {
                    break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// HermiteSpline - Animate a gameObject between specified points using a given set of tangents using a hermite spline.
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="gameObject">Object to animate.</param>
        /// <param name="points">Points to animate between.</param>
        /// <param name="tangents">Tangent vectors for each point.</param>
        /// <param name="duration">Total time to travel along the spline.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine HermiteSpline(MonoBehaviour parent, GameObject gameObject, Vector3[] points, Vector3[] tangents, float duration = 1, TransformData.TransformEndCallback transformEndCallback = null, float delay = 0)
        {
            return parent.StartCoroutine(HermiteSpline(gameObject, points, tangents, duration, transformEndCallback, delay));
        }

        /// <summary>
        /// IEnumerator for HermiteSpline effect.
        /// </summary>
        /// <param name="gameObject">GameObject to transform.</param>
        /// <param name="points">Arrau of Vector3s defining the points to transform between.</param>
        /// <param name="tangents">Tangent vectors for each point.</param>
        /// <param name="duration">Total time to travel along the spline.</param>
        /// <returns>IEnumerator for coroutine to manage effect updates.</returns>
        static IEnumerator HermiteSpline(GameObject gameObject, Vector3[] points, Vector3[] tangents, float duration, TransformData.TransformEndCallback transformEndCallback, float delay)
        {
            // The delay is always waited, even when it is zero, so the spline starts one frame
            // after the call at the earliest.
            yield return new WaitForSeconds(delay);

            int startIndex = 0;
            int endIndex = 1;

            if (gameObject == null)
            {
                yield break;
            }

            if (points == null || tangents == null)
            {
                yield break;
            }

            // Each point must have one tangent; if the counts differ the effect does nothing.
            if (points.Length != tangents.Length)
            {
                yield break;
            }

            // A zero duration jumps to the last point, with no end callback.
            if (duration == 0)
            {
                // Instant transform
                int length = points.Length;
                if (length > 0)
                {
                    gameObject.transform.position = points[length - 1];
                }
                yield break;
            }

            // A single point leaves zero segments, so the loop below is skipped and only the
            // callback runs.
            float durationPerSegment = duration / (points.Length - 1);

            while (endIndex < points.Length)
            {
                float timer = 0;
                while (timer < 1)
                {
                    float t = timer;
                    float t2 = t * t;
                    float t3 = t2 * t;

                    if (gameObject == null)
                    {
                        yield break;
                    }

                    timer += Time.deltaTime / durationPerSegment;

                    // This is the cubic Hermite form built from the two end points and their
                    // tangents. t is read before timer is advanced, so the first frame of each
                    // segment sits exactly on its start point.
                    gameObject.transform.position = ((2 * t3 - 3 * t2 + 1) * points[startIndex]) + ((t3 - (2 * t2) + t) * tangents[startIndex]) + ((-2 * t3 + 3 * t2) * points[endIndex]) + ((t3 - t2) * tangents[endIndex]);

                    // When the step passes the end, the object snaps to the end point so small
                    // frame errors do not add up across segments.
                    if (timer > 1)
                    {
                        gameObject.transform.position = points[endIndex];                        
                    }

                    yield return null;
                }

                startIndex++;
                endIndex++;
            }

            if (transformEndCallback != null)
            {
                transformEndCallback(gameObject);
            }
        }

        /// <summary>
        /// Fall - Make an object accelerate towards the destination (accelerated MoveTo).
        /// </summary>
        /// <param name="parent">MonoBehaviour to start coroutine on.</param>
        /// <param name="gameObject">Object to fall.</param>
        /// <param name="to">End point for fall.</param>
        /// <returns>Coroutine token, to allow early StopCoroutine call.</returns>
        public static Coroutine Fall(MonoBehaviour parent, GameObject gameObject, Vector3 to, float acceleration = 9.8f, float delay = 0)
        {
            return parent.StartCoroutine(Fall(gameObject, to, acceleration, delay));
        }

        /// <summary>
        /// IENumerator for Fall effect.
        /// </summary>
        /// <param name="gameObject">Object to effect.</param>
        /// <param name="to">End point for acceleration.</param>
        /// <param name="acceleration">Acceleration value.</param>
        /// <param name="delay">Delay to wait before moving.</param>
        static IEnumerator Fall(GameObject gameObject, Vector3 to, float acceleration, float delay)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            if (gameObject == null)
            {
                yield break;
            }

            Vector3 from = gameObject.transform.position;

            bool finished = false;

            Vector3 currentVelocity = Vector3.zero;
            Vector3 currentPosition = from;
            // The direction of the fall is fixed at the start; the speed builds up along it from
            // zero.
            Vector3 fromToTo = (to - from);
            Vector3 direction = fromToTo.normalized;

            while (!finished)
            {
                if (gameObject == null)
                {
                    yield break;
                }

                currentVelocity += acceleration * direction * Time.deltaTime;
                currentPosition += currentVelocity * Time.deltaTime;

                fromToTo = (to - currentPosition);
                Vector3 newDirection = fromToTo.normalized;
                // The fall finishes once the position passes the target and the direction to the
                // target flips; the object then snaps to the target. If the start and target are
                // equal, the direction is zero and the object never moves.
                if (newDirection != direction)
                {
                    finished = true;
                    currentPosition = to;
                }

                gameObject.transform.position = currentPosition;

                if (finished)
                {
                    break;
                }

                yield return null;
            }
        }
    }
}
