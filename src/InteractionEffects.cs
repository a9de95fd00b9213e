/*
 * Base component for UI tween effects on its own RectTransform. Scale, bounce and rotate go
 * through FlipperEffectManager, and moves go through TransitionManager with a curve picked from
 * movementTransitionCurveType, all timed by effectDuration. Awake records the original scale and
 * anchored position through UpdateDefaults, and every effect is measured from those values. Call
 * UpdateDefaults again after the element is moved or resized on purpose. Start fetches
 * FlipperAudioManager.Instance, so PlaySound depends on Start having run.
 */
using UnityEngine;

namespace Briteto
{
    public class InteractionEffects : MonoBehaviour
    {
        public enum TransitionCurveType
        {
            Linear,
            EaseIn,
            EaseOut,
            EaseInOut,
        }

        //Public
        public float effectDuration;
        /// <summary>
        /// Offset added to originalPosition for moves, in anchored-position units.
        /// </summary>
        public Vector2 effectTransform;
        public TransitionCurveType movementTransitionCurveType;
        public FlipperEffectManager.TransformData.TransitionType effectTransitionType = FlipperEffectManager.TransformData.TransitionType.Smooth;

        //Protected
        protected Vector3 originalScale;
        protected Vector2 originalPosition;
        protected RectTransform myTransform;
        protected GameObject myGameObject;
        protected FlipperAudioManager audioManager;

        public virtual void Awake()
        {
            UpdateDefaults();
        }

        public virtual void Start()
        {
            audioManager = FlipperAudioManager.Instance;
        }

        #region EffectsFunctions
        public virtual void Bounce(float scale = 1.15f)
        {
            // Both scale targets come from originalScale, not the current scale, so repeated
            // bounces do not compound. With scale 1.15 the element grows to 115% and comes back to
            // 100%.
            FlipperEffectManager.ScaleTo(this, myGameObject, originalScale * scale, effectDuration / 2, effectTransitionType);
            FlipperEffectManager.ScaleTo(this, myGameObject, originalScale, effectDuration / 2, effectTransitionType, null, effectDuration / 2);
        }

        public virtual void Scale(float scale = 1.0f)
        {
            FlipperEffectManager.ScaleTo(this, myGameObject, originalScale * scale, effectDuration, effectTransitionType);
        }

        public virtual void BounceMove()
        {
            AnimationCurve curve = GetEffectAnimationCurve();

            float halfDuration = effectDuration / 2;

            // The outward leg starts from the current anchored position. The return leg starts at
            // halfDuration and ends at originalPosition, so with effectDuration 0.4 each leg takes
            // 0.2.
            TransitionManager.StartTransition(
               (object position) => myTransform.anchoredPosition = (Vector2)position,
                new object[] { myTransform.anchoredPosition, originalPosition + effectTransform },
                halfDuration,
                curve);

            TransitionManager.StartTransition(
               (object position) => myTransform.anchoredPosition = (Vector2)position,
                new object[] { originalPosition + effectTransform, originalPosition },
                halfDuration,
                curve,
                startTime:halfDuration);
        }

        public virtual void MoveTo()
        {
            AnimationCurve curve = GetEffectAnimationCurve();

            // Starts from originalPosition rather than the current position, so a displaced
            // element snaps back before moving.
            TransitionManager.StartTransition(
                (object position) => myTransform.anchoredPosition = (Vector2)position,
                new object[] { originalPosition, originalPosition + effectTransform },
                effectDuration,
                curve);
        }

        public virtual void ResetPosition()
        {
            AnimationCurve curve = GetEffectAnimationCurve();

            // Moves from wherever the element is now back to the recorded position.
            TransitionManager.StartTransition(
                (object position) => myTransform.anchoredPosition = (Vector2)position,
                new object[] { myTransform.anchoredPosition, originalPosition },
                effectDuration,
                curve);
        }

        public virtual void RotateTo(float toAngleDegrees)
        {
            FlipperEffectManager.RotateTo(this, myGameObject, new Vector3(0, 0, toAngleDegrees), effectDuration, effectTransitionType);
        }

        public virtual void PlaySound(string soundName)
        {
            audioManager.PlaySound(soundName);
        }

        public void StopAllEffects()
        {
            StopAllCoroutines();
        }

        public virtual void UpdateDefaults()
        {
            // References are filled only when null, so a subclass can assign them first. The
            // originals are re-read on every call.
            if (null == myGameObject)
            {
                myGameObject = gameObject;
            }

            if (null == myTransform)
            {
                myTransform = GetComponent<RectTransform>();
            }

            originalScale = myTransform.localScale;
            originalPosition = myTransform.anchoredPosition;
        }
        #endregion

        protected virtual AnimationCurve GetEffectAnimationCurve()
        {
            // Linear is used for the Linear value and for any value not listed below.
            AnimationCurve animationCurve = TransitionCurve.LinearCurve;

            switch(movementTransitionCurveType)
            {
                case TransitionCurveType.EaseIn:
                    animationCurve = TransitionCurve.SineCurve_EaseIn;
                    break;

                case TransitionCurveType.EaseOut:
                    animationCurve = TransitionCurve.SineCurve_EaseOut;
                    break;

                case TransitionCurveType.EaseInOut:
                    animationCurve = TransitionCurve.SineCurve_EaseInOut;
                    break;            

                default:
                    break;
            }

            return animationCurve;
        }
    }
}
