/*
 * Queues message popups with the message manager and shows them one at a time. Each popup slides
 * in from the left, and its OK or No Thanks button slides it out to the right and brings in the
 * next one. Progress is kept in the manager's messageDisplayedIndex, which holds one past the
 * popup on screen, or -1 when idle. displayingMessages marks a run in progress, so new messages
 * join that run instead of starting a second one. Online messages arrive through GetMessages and
 * local ones through AddOfflineMessages.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine.UI;

namespace Briteto
{
	public class ScreenMessages : MonoBehaviour 
	{
		private const string NOTIFICATION_SOUND_NAME = "MU_sting_notification";
		bool displayingMessages = false;
		public GameObject Background;

		/// <summary>
		/// Sets the manager's database address before the download starts, so the download uses it.
		/// </summary>
		public void GetMessages()
		{
			BritetoMessageManager.Instance.DatabaseURL = "http://messages.example/flipper/index.php";
			StartCoroutine(DownloadOnlineMessages());
		}


		//get all the messages and put them into a popup
		IEnumerator DownloadOnlineMessages(bool showMessagesImmediately = true)
		{
			BritetoMessageManager messageManager = BritetoMessageManager.Instance;

			yield return messageManager.DownloadMessages();

			// If the query fails, the coroutine ends and nothing is shown.
			if (messageManager.www.queryFailed)
				yield break;

			if (showMessagesImmediately)
				yield return DisplayAllMessages();
		}

		public void AddOfflineMessages(TorusMessage msg)
		{
            AddOfflineMessages(msg, true);
		}

        public void AddOfflineMessages(TorusMessage msg, bool showMessagesImmediately)
        {
            AddOfflineMessages(new TorusMessage[] { msg }, showMessagesImmediately);
        }

        /// <summary>
        /// Both single-message overloads end here, with the message wrapped in a one-element array.
        /// The display coroutine this starts is not waited on.
        /// </summary>
        public void AddOfflineMessages(TorusMessage[] messages, bool showMessagesImmediately = true)
        {
            BritetoMessageManager.Instance.AddBritetoMessageArray(messages);
            if (showMessagesImmediately)
                DisplayAllMessages();
        }

		public Coroutine DisplayAllMessages()
		{
			return StartCoroutine(DisplayAllMessagesCorotuine());
		}

		IEnumerator DisplayAllMessagesCorotuine()
		{
			BritetoMessageManager messageManager = BritetoMessageManager.Instance;
			
			//ensure we have the messages ready
			while(!messageManager.messagesReady)
			{
				yield return null;
			}

			// Popups before messageDisplayedIndex have already been shown, so only the rest are
			// reset. An idle index of -1 becomes 0.
			int startIndex = (messageManager.messageDisplayedIndex <= 0) ?
					0 :
					messageManager.messageDisplayedIndex;

			//put all the popups off screen, ready for transition
			for(int i = startIndex; i < messageManager.MessagePopups.Count; ++i)
			{			
				GameObject msgPopup = messageManager.MessagePopups[i];
				RectTransform rect = msgPopup.GetComponent<RectTransform>();
				
				rect.anchoredPosition = Vector3.zero;
				// Anchors at x -0.5 park the popup half the parent's width beyond its left edge,
				// which is where MessageSlideIn's slide begins.
				rect.anchorMin = new Vector2(-0.5f, 0.5f);
				rect.anchorMax = new Vector2(-0.5f, 0.5f);
				msgPopup.SetActive(false);
			}

			//enable the background if there's messages to be displayed
			if (0 < messageManager.MessagePopups.Count)
				Background.SetActive(true);

			// While a run is in progress, the popups just added are picked up by the OK buttons
			// calling ShowNextMessage (or by the run's end), so no new run is started; with no
			// popups none is started.
			if (!displayingMessages && 0 < messageManager.MessagePopups.Count)
			{
				FlipperAudioManager.Instance.PlaySound(NOTIFICATION_SOUND_NAME);
				ShowNextMessage();
			}
		}

		public void ShowNextMessage()
		{
            StartCoroutine(MessageSlideIn());
		}

		public IEnumerator MessageSlideIn()
		{
			float duration = 0.25f;
			BritetoMessageManager messageManager = BritetoMessageManager.Instance;

			// Example with two popups, starting idle: the index is -1, so this block is skipped,
			// popup 0 is shown and the index becomes 1. The first OK slides popup 0 out and shows
			// popup 1, making the index 2. The second OK slides popup 1 out and reaches the end
			// branch below.
			if(0 < messageManager.messageDisplayedIndex)
            {
                // Handle Old Popup
                var oldMsgPopup = messageManager.MessagePopups[ messageManager.messageDisplayedIndex - 1];
				RectTransform oldRect = oldMsgPopup.GetComponent<RectTransform>();
				BritetoMessagePopup oldPopup = oldMsgPopup.GetComponent<BritetoMessagePopup>();
				TransitionManager.StartTransition(
						(object anchor) => 
						{
							oldRect.anchorMin = (Vector2)anchor;
						},
						new object[] { new Vector2( 0.5f, 0.5f), new Vector2( 1.5f, 0.5f) },
						duration,
						TransitionManager.TransitionSmooth);
				TransitionManager.StartTransition(
						(object anchor) => 
						{
							oldRect.anchorMax = (Vector2)anchor;
						},
						new object[] { new Vector2( 0.5f, 0.5f), new Vector2( 1.5f, 0.5f) },
						duration,
						TransitionManager.TransitionSmooth);

                // Clearing the outgoing popup's listeners stops further clicks on it from
                // advancing the queue again while it leaves.
                oldPopup.ButtonOK.onClick.RemoveAllListeners();
                oldPopup.ButtonURLNoThanks.onClick.RemoveAllListeners();
            }
            if (Mathf.Max(messageManager.messageDisplayedIndex, 0) >= messageManager.MessagePopups.Count)
            {
                // All messages shown, hide background
                messageManager.MessagePopups.Clear();
                // The wait lets the last slide-out finish before the background hides and the
                // index returns to -1.
                yield return new WaitForSeconds(duration);
                displayingMessages = false;
                Background.SetActive(false);
                
				messageManager.messageDisplayedIndex = -1;
				// Popups added during the wait found the run still going: they start a new one.
				if (0 < messageManager.MessagePopups.Count)
					DisplayAllMessages();
                yield break;
            }
		    
			if (messageManager.messageDisplayedIndex < 0)
				messageManager.messageDisplayedIndex = 0;
			
            // Handle New Popup
            displayingMessages = true;
            var msgPopup = messageManager.MessagePopups[messageManager.messageDisplayedIndex];
            messageManager.messageDisplayedIndex++;
            msgPopup.SetActive(true);
            RectTransform rect = msgPopup.GetComponent<RectTransform>();
            TransitionManager.StartTransition(
                    (object anchor) => 
                    {
                        rect.anchorMin = (Vector2)anchor;
                    },
                    new object[] { new Vector2( -0.5f, 0.5f), new Vector2( 0.5f, 0.5f) },
                    duration,
                    TransitionManager.TransitionSmooth);
            TransitionManager.StartTransition(
                    (object anchor) => 
                    {
                        rect.anchorMax = (Vector2)anchor;
                    },
                    new object[] { new Vector2( -0.5f, 0.5f), new Vector2( 0.5f, 0.5f) },
                    duration,
                    TransitionManager.TransitionSmooth);

            BritetoMessagePopup popup = msgPopup.GetComponent<BritetoMessagePopup>();

            popup.ButtonOK.onClick.RemoveAllListeners();
            // Both buttons advance the queue. Their listeners are cleared first so a popup never
            // holds two ShowNextMessage handlers.
            popup.ButtonOK.onClick.AddListener(ShowNextMessage);

			popup.ButtonURLNoThanks.onClick.RemoveAllListeners();
            popup.ButtonURLNoThanks.onClick.AddListener(ShowNextMessage);

            // Save that we've displayed the message specified by id
            if (0 <= popup.BritetoMsg.id)
            {
                // Stores the id of the most recent popup shown. Ids below zero are never written.
                PlayerPrefs.SetInt("lastMsgID", popup.BritetoMsg.id);
                PlayerPrefs.Save();
            }
		}
		
	}
}
