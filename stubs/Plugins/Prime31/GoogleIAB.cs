// Stand-in for Prime31's Google Play billing plug-in (the real SDK can't be had here): answers unpaid;
// only a test's own call (GoogleIABTestControls) sets it to pay. Every answer comes as a GoogleIABManager
// event on a later frame, as the store's answers do.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Prime31
{
    public static class GoogleIAB
    {
        // Google Play billing response codes.
        const int UserCanceled = 1;
        const int BillingUnavailable = 3;
        const int ItemUnavailable = 4;
        const int ItemAlreadyOwned = 7;

        internal static readonly List<GoogleSkuInfo> catalogue = new List<GoogleSkuInfo>();
        internal static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
        internal static bool pays;
        internal static bool bound;
        internal static int orderCount;

        /// <summary>Binds to the billing service; billingSupportedEvent follows.</summary>
        public static void init(string publicKey)
        {
            Debug.Log("GoogleIAB: init");
            bound = true;
            GoogleIABManager.Post(() => GoogleIABManager.RaiseBillingSupported());
        }

        public static void unbindService()
        {
            Debug.Log("GoogleIAB: unbindService");
            bound = false;
            GoogleIABManager.DropPending();
        }

        /// <summary>Owned purchases and the store's details of those of the given skus that are in its catalogue.</summary>
        public static void queryInventory(string[] skus)
        {
            GoogleIABManager.Post(() =>
            {
                if (!bound)
                {
                    GoogleIABManager.RaiseQueryInventoryFailed("Billing service is not connected");
                    return;
                }
                List<GoogleSkuInfo> details = catalogue.FindAll(s => skus != null && Array.IndexOf(skus, s.productId) >= 0);
                Debug.Log("GoogleIAB: queryInventory found " + owned.Count + " purchases and " + details.Count + " skus");
                GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(owned), details);
            });
        }

        public static void purchaseProduct(string sku, string developerPayload)
        {
            GoogleIABManager.Post(() =>
            {
                if (!bound)
                {
                    Fail(sku, "Billing service is not connected", BillingUnavailable);
                }
                else if (!catalogue.Exists(s => s.productId == sku))
                {
                    Fail(sku, "Item is not available for purchase", ItemUnavailable);
                }
                else if (owned.Exists(p => p.productId == sku))
                {
                    Fail(sku, "Item is already owned", ItemAlreadyOwned);
                }
                else if (!pays)
                {
                    Fail(sku, "User canceled", UserCanceled);
                }
                else
                {
                    GooglePurchase purchase = NewPurchase(sku, developerPayload);
                    owned.Add(purchase);
                    Debug.Log("GoogleIAB: purchaseProduct " + sku + " succeeded");
                    GoogleIABManager.RaisePurchaseSucceeded(purchase);
                }
            });
        }

        /// <summary>Consumes an owned purchase, so that it can be bought again.</summary>
        public static void consumeProduct(string sku)
        {
            GoogleIABManager.Post(() =>
            {
                GooglePurchase purchase = owned.Find(p => p.productId == sku);
                if (!bound || purchase == null)
                {
                    Debug.Log("GoogleIAB: consumeProduct " + sku + " failed: not owned");
                    GoogleIABManager.RaiseConsumePurchaseFailed("Item is not owned: " + sku);
                    return;
                }
                owned.Remove(purchase);
                Debug.Log("GoogleIAB: consumeProduct " + sku + " succeeded");
                GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase);
            });
        }

        static void Fail(string sku, string error, int response)
        {
            Debug.Log("GoogleIAB: purchaseProduct " + sku + " failed: " + error + " (" + response + ")");
            GoogleIABManager.RaisePurchaseFailed(error, response);
        }

        static GooglePurchase NewPurchase(string sku, string developerPayload)
        {
            orderCount++;
            string orderId = "GPA.0000-0000-0000-" + orderCount.ToString("00000");
            string token = "stand-in-token-" + orderCount;
            string json = JsonSerializer.Serialize(new
            {
                orderId = orderId,
                packageName = Application.bundleIdentifier,
                productId = sku,
                purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                purchaseState = 0,
                developerPayload = developerPayload ?? "",
                purchaseToken = token
            });
            // Nothing here holds Google's private key: the signature says so instead of pretending.
            return new GooglePurchase(sku, developerPayload ?? "", json, "unsigned-stand-in");
        }
    }

    /// <summary>
    /// For tests only: the store's catalogue and whether purchases are paid. Nothing else turns paying on.
    /// </summary>
    public static class GoogleIABTestControls
    {
        /// <summary>The products the store knows, with their details; empty until a test sets it.</summary>
        public static void SetCatalogue(params GoogleSkuInfo[] skus)
        {
            GoogleIAB.catalogue.Clear();
            if (skus != null) GoogleIAB.catalogue.AddRange(skus);
        }

        /// <summary>Whether a purchase is paid (true) or the payment is cancelled (false, the default).</summary>
        public static void SetPays(bool value)
        {
            GoogleIAB.pays = value;
        }

        /// <summary>Back to a fresh install: empty catalogue, unpaid, nothing owned, unbound, no pending answers, no subscribers.</summary>
        public static void Reset()
        {
            GoogleIAB.catalogue.Clear();
            GoogleIAB.owned.Clear();
            GoogleIAB.pays = false;
            GoogleIAB.bound = false;
            GoogleIAB.orderCount = 0;
            GoogleIABManager.DropPending();
            GoogleIABManager.ClearSubscribers();
        }
    }
}
