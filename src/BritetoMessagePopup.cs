using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
    /// <summary>
    /// One message popup. A message without a link shows ButtonOK; one with a link shows
    /// ButtonURLNoThanks.
    /// ScreenMessages wires ButtonOK and ButtonURLNoThanks to show the next message.
    /// </summary>
    public class BritetoMessagePopup : MonoBehaviour
    {
        #region Variables/Properties
        public Text Heading;
        public Text Body;

        public Button ButtonOK;
        public Button ButtonURLNoThanks;

        /// <summary>
        /// The message this popup shows.
        /// </summary>
        public TorusMessage BritetoMsg { get; private set; }
        #endregion

        #region Message
        public void SetMessage(TorusMessage message)
        {
            BritetoMsg = message;

            if (null != Heading)
            {
                Heading.text = message.heading;
            }

            if (null != Body)
            {
                Body.text = message.body;
            }

            bool hasURL = !string.IsNullOrEmpty(message.url);

            if (null != ButtonOK)
            {
                ButtonOK.gameObject.SetActive(!hasURL);
            }

            if (null != ButtonURLNoThanks)
            {
                ButtonURLNoThanks.gameObject.SetActive(hasURL);
            }
        }
        #endregion
    }
}
