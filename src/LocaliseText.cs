/*
 * Localises the Text component's content once in Start, using the text entered in the editor as
 * the key. Awake falls back to a Text on the same GameObject when none is assigned. Text set after
 * Start is not localised.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
    public class LocaliseText : MonoBehaviour
    {
        public Text textComponent;

        public void Awake()
        {
            if (null == textComponent)
            {
                textComponent = GetComponent<Text>();
            }
        }

        public void Start()
        {
            if (textComponent)
            {
                textComponent.text = HelperFunctions.Localise(textComponent.text);
            }
            else
            {
                TDebug.LogWarning(gameObject.name + " has no text component attached to it, yet it has a LocaliseText component.");
            }
        }
    }
}
