using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// Fetches the news messages from the game's server and keeps one popup object per message
    /// waiting to be shown by ScreenMessages. Messages added offline (restored purchases, failed
    /// ads) join the same queue.
    /// The server answers GET DatabaseURL?lastMsgID=N with a JSON array of messages newer than N:
    /// [ { "id": 3, "heading": "...", "body": "...", "imageUrl": "", "url": "", "data": "" } ].
    /// The environment variable BRITETO_MESSAGES_URL, when set, replaces DatabaseURL (to point the
    /// game at a server on this machine).
    /// </summary>
    public class BritetoMessageManager : MonoBehaviour
    {
        #region Constants
        public const string LAST_MESSAGE_ID_KEY = "lastMsgID";
        public const string MESSAGES_URL_ENVIRONMENT_VARIABLE = "BRITETO_MESSAGES_URL";
        #endregion

        #region Variables/Properties
        public static BritetoMessageManager Instance { get; private set; }

        /// <summary>
        /// Address of the messages server, set by ScreenMessages before downloading.
        /// </summary>
        public string DatabaseURL = string.Empty;

        /// <summary>
        /// Popup shown for each message; it must carry a BritetoMessagePopup and a RectTransform.
        /// Copies are made as children of this object.
        /// </summary>
        public GameObject MessagePopupPrefab;

        public float TimeOutDuration = BritetoWebRequest.DEFAULT_TIME_OUT_DURATION;

        /// <summary>
        /// False while a download is outstanding and no popup has been added since it started.
        /// </summary>
        [HideInInspector]
        public bool messagesReady = true;

        /// <summary>
        /// One past the popup on screen; -1 while no run of popups is being shown. Owned by
        /// ScreenMessages.
        /// </summary>
        [HideInInspector]
        public int messageDisplayedIndex = -1;

        /// <summary>
        /// The last download, or null before the first.
        /// </summary>
        public BritetoWebRequest www { get; private set; }

        /// <summary>
        /// Popups waiting to be shown or being shown, in arrival order.
        /// </summary>
        public List<GameObject> MessagePopups { get; private set; } = new List<GameObject>();
        #endregion

        #region Awake and Destroy
        void Awake()
        {
            Instance = this;

            // Each copy of the prefab keeps its own queue.
            MessagePopups = new List<GameObject>();
        }

        void OnDestroy()
        {
            if (ReferenceEquals(Instance, this))
            {
                Instance = null;
            }
        }
        #endregion

        #region Download
        /// <summary>
        /// Asks the server for the messages newer than the last one shown (PlayerPrefs
        /// "lastMsgID") and adds a popup for each. Yield on the result; afterwards www.queryFailed
        /// tells whether the server answered.
        /// </summary>
        public Coroutine DownloadMessages()
        {
            int lastMessageID = PlayerPrefs.GetInt(LAST_MESSAGE_ID_KEY, -1);

            www = BritetoWebRequest.Get(GetRequestURL(lastMessageID), TimeOutDuration);

            return StartCoroutine(DownloadMessagesCoroutine(www, lastMessageID));
        }

        private IEnumerator DownloadMessagesCoroutine(BritetoWebRequest request, int lastMessageID)
        {
            messagesReady = false;

            while (!request.isDone)
            {
                yield return null;
            }

            if (request.queryFailed)
            {
                Debug.LogWarning(string.Format("BritetoMessageManager : Could not download messages from {0} ({1})", request.url, request.error));
            }
            else
            {
                TorusMessage[] messages = ReadMessages(request.text);

                if (null == messages)
                {
                    request.Fail("Unreadable messages");
                    Debug.LogWarning("BritetoMessageManager : The messages server's answer could not be read");
                }
                else
                {
                    AddBritetoMessageArray(messages);
                }
            }

            messagesReady = true;
        }

        private string GetRequestURL(int lastMessageID)
        {
            string url = Environment.GetEnvironmentVariable(MESSAGES_URL_ENVIRONMENT_VARIABLE);

            if (string.IsNullOrEmpty(url))
            {
                url = DatabaseURL;
            }

            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

            return url + (url.Contains("?") ? "&" : "?") + "lastMsgID=" + lastMessageID;
        }

        /// <summary>
        /// The messages in the server's JSON array, oldest first, or null when the text is not
        /// such an array.
        /// </summary>
        private static TorusMessage[] ReadMessages(string json)
        {
            JArray array;
            try
            {
                array = JArray.Parse(json);
            }
            catch (Exception)
            {
                return null;
            }

            List<TorusMessage> messages = new List<TorusMessage>();
            foreach (JObject item in array)
            {
                TorusMessage message = new TorusMessage();
                message.id = (int?)item["id"] ?? 0;
                message.heading = (string)item["heading"] ?? string.Empty;
                message.body = (string)item["body"] ?? string.Empty;
                message.imageUrl = (string)item["imageUrl"] ?? string.Empty;
                message.url = (string)item["url"] ?? string.Empty;
                message.data = (string)item["data"] ?? string.Empty;

                messages.Add(message);
            }

            messages.Sort((a, b) => a.id.CompareTo(b.id));

            return messages.ToArray();
        }
        #endregion

        #region Popups
        /// <summary>
        /// Adds a hidden popup for each message to the end of the queue; they are ready to show
        /// at once.
        /// </summary>
        public void AddBritetoMessageArray(TorusMessage[] messages)
        {
            for (int i = 0; i < messages.Length; ++i)
            {
                MessagePopups.Add(CreatePopup(messages[i]));
            }

            messagesReady = true;
        }

        private GameObject CreatePopup(TorusMessage message)
        {
            GameObject popupObject = Instantiate(MessagePopupPrefab, transform);
            popupObject.name = "MessagePopup_" + message.id;
            popupObject.SetActive(false);

            popupObject.GetComponent<BritetoMessagePopup>().SetMessage(message);

            return popupObject;
        }
        #endregion
    }
}
