/*
 * Drives a rate-the-app prompt by turning the rate, remind-me-later and decline selections into
 * calls to matching delegates, each skipped when null. Start also subscribes the store opener to
 * onRated, so choosing rate opens the store page.
 */
using System;

namespace Briteto
{
    using UnityEngine;
    using UnityEngine.UI;

    public class RateThisApp : MonoBehaviour {
        
		[Tooltip("Should be the application's name in iTunes.")]
        public string itunesStoreURL = string.Empty;
		[Tooltip("Should be the application's bundle identifier (i.e com.example.<app-name>)")]
		public string androidStoreURL = string.Empty;

		public Action onRemindMeLater;
        public Action onRated;
        public Action onDeclined;

        public Text title;
        public Text messageBody;
        public Button buttonRate;
        public Button buttonDecline;
        public Button buttonRemind;

        protected virtual void Start() {
            // Only an empty string is replaced here, so a null URL is kept.
            if (string.Empty == androidStoreURL) {
                androidStoreURL = Application.bundleIdentifier;
            }
            // Handlers added before Start run ahead of the store opener, and handlers added later
            // run after it.
            onRated += OpenAppStorePage;
        }

        public virtual void OnSelectRate() {
            if (onRated != null) {
                onRated();
            }
        }
        
        public virtual void OnSelectRemindMeLater() {
            if (onRemindMeLater != null) {
                onRemindMeLater();
            }
        }
        
        public virtual void OnSelectDecline() {
            if (onDeclined != null) {
                onDeclined();
            }
        }

        public virtual void OpenAppStorePage() {
            Application.OpenURL("market://details?id=" + androidStoreURL);
        }
    }
}
