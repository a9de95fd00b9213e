// Stand-in for Prime31's GoogleIABManager (the real SDK can't be had here): the billing events the game
// subscribes to. A hidden "GoogleIABManager" object, made on demand, raises each answer in its Update on a
// frame after the call that asked for it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public class GoogleIABManager : MonoBehaviour
    {
        public static event Action billingSupportedEvent;
        // Subscribed by the game; this stand-in's store always supports billing, so it is never raised.
#pragma warning disable 0414
        public static event Action<string> billingNotSupportedEvent;
#pragma warning restore 0414
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        static GoogleIABManager host;
        readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();

        /// <summary>Queues an answer for a later frame.</summary>
        internal static void Post(Action answer)
        {
            if (host == null)
            {
                GameObject go = new GameObject("GoogleIABManager");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                // Added while inactive, then activated, so that it wakes even when made inside another
                // object's Instantiate.
                go.SetActive(false);
                host = go.AddComponent<GoogleIABManager>();
                go.SetActive(true);
            }
            host.pending.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
        }

        internal static void DropPending()
        {
            if (host != null) host.pending.Clear();
        }

        internal static void ClearSubscribers()
        {
            billingSupportedEvent = null;
            billingNotSupportedEvent = null;
            queryInventorySucceededEvent = null;
            queryInventoryFailedEvent = null;
            purchaseSucceededEvent = null;
            purchaseFailedEvent = null;
            consumePurchaseSucceededEvent = null;
            consumePurchaseFailedEvent = null;
        }

        void Update()
        {
            foreach (KeyValuePair<int, Action> answer in pending.ToArray())
            {
                if (answer.Key >= Time.frameCount || !pending.Remove(answer)) continue;
                try
                {
                    answer.Value();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void RaiseBillingSupported() { billingSupportedEvent?.Invoke(); }
        internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { queryInventorySucceededEvent?.Invoke(purchases, skus); }
        internal static void RaiseQueryInventoryFailed(string error) { queryInventoryFailedEvent?.Invoke(error); }
        internal static void RaisePurchaseSucceeded(GooglePurchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }
        internal static void RaisePurchaseFailed(string error, int response) { purchaseFailedEvent?.Invoke(error, response); }
        internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase) { consumePurchaseSucceededEvent?.Invoke(purchase); }
        internal static void RaiseConsumePurchaseFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }
    }
}
