/*
 * Gates each inherited interaction effect on the linked Button: bounce, scale, move, reset, rotate
 * and sound run only while the button is interactable or ignoreInteractableStatus is set. Awake
 * falls back to a Button on the same object and disables this component if none is found, then
 * runs the base Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
    public class ButtonInteractionEffects : InteractionEffects
    {

        public Button button;

        /// <summary>
        /// When set, effects play even on a button that is not interactable.
        /// </summary>
        public bool ignoreInteractableStatus;

        public override void Awake()
        {
            if (button == null)
            {
                button = gameObject.GetComponent<Button>();
            }
            if (button == null)
            {
                Debug.LogWarning("No button available on this ButtonInteractionEffects script! Disabling");
                // Disabling stops Unity callbacks such as Update, but base.Awake below still runs.
                enabled = false;
            }
            base.Awake();
        }

        public override void Bounce(float scale = 1.15f)
        {
            // Every override uses this same guard, so a button that cannot be pressed gives no
            // visual or sound feedback.
            if (ignoreInteractableStatus || button.interactable)
            {
                base.Bounce(scale);
            }
        }

        public override void Scale(float scale = 1f)
        {
            if (ignoreInteractableStatus || button.interactable)
            {
                base.Scale(scale);
            }
        }

        public override void BounceMove()
        {
            if (ignoreInteractableStatus || button.interactable)
            {
                base.BounceMove();
            }
        }

        public override void MoveTo()
        {
            if (ignoreInteractableStatus || button.interactable)
            {
                base.MoveTo();
            }
        }

        public override void ResetPosition()
        {
            if (ignoreInteractableStatus || button.interactable)
            {
                base.ResetPosition();
            }
        }
        
        public override void RotateTo(float angleDegrees)
        {
            if (ignoreInteractableStatus || button.interactable)
            {
                base.RotateTo(angleDegrees);
            }
        }
        
        public override void PlaySound(string soundName = "UI_click")
        {
            if (ignoreInteractableStatus || button.interactable)
            {
                base.PlaySound(soundName);
            }
        }
    }
}
