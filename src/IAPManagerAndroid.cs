/*
 * Google Play billing back end for IAPManager, built on the Prime31 GoogleIAB plugin.
 * InitialiseManager starts the plugin with the app key and subscribes handlers to the static
 * GoogleIABManager events, and results then arrive asynchronously. Billing support sets
 * canMakePurchases, inventory queries fill the skus and purchases lists, and purchase or consume
 * events end in PaymentComplete. Consumable purchases take an extra consume round trip before
 * completing. ReceiptDataAndroid keeps the three purchase parts the plugin returns and persists
 * them in PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Prime31;
using Newtonsoft.Json.Linq;

namespace Briteto
{
    /// <summary>
    /// Android settings; without a non-empty AppPublicKey the manager is never started.
    /// </summary>
    public class IAPManagerAndroidData : IAPManagerData
    {
        public string AppPublicKey;
        /// <summary>
        /// Receives every owned purchase from the first successful inventory query, each reported
        /// as Succeeded.
        /// </summary>
        public IAPManager.PurchaseEndCallback InitialPurchases;
    }

    public class ReceiptDataAndroid : ReceiptData
    {
        public string DeveloperPayload;
        public string Signature;

        public ReceiptDataAndroid(string receipt, string developerPayload, string signature)
            : base(receipt)
        {
            DeveloperPayload = developerPayload;
            Signature = signature;
        }

        /// <summary>
        /// Packs the three parts into one JSON object text with the keys json, developerPayload and
        /// signature.
        /// </summary>
        public override string GetReceipt()
        {
            JObject receipt = new JObject(
                new JProperty("json", Receipt),
                new JProperty("developerPayload", DeveloperPayload),
                new JProperty("signature", Signature));
            return receipt.ToString();
        }

        /// <summary>
        /// Writes the raw parts under three keys, unlike the base class, which writes the combined
        /// text. All three keys must exist for HasPendingTransactionAndroid to report a pending
        /// transaction.
        /// </summary>
        public override void StoreTransactionInPlayerPrefs()
        {
            PlayerPrefs.SetString("TransactionReceipt", Receipt);
            PlayerPrefs.SetString("TransactionDeveloperPayload", DeveloperPayload);
            PlayerPrefs.SetString("TransactionSignature", Signature);
        }

        public static bool HasPendingTransactionAndroid()
        {
            return PlayerPrefs.HasKey("TransactionReceipt") &&
                   PlayerPrefs.HasKey("TransactionDeveloperPayload") &&
                   PlayerPrefs.HasKey("TransactionSignature");
        }

        public static void ClearTransactionDataAndroid()
        {
            PlayerPrefs.DeleteKey("TransactionReceipt");
            PlayerPrefs.DeleteKey("TransactionDeveloperPayload");
            PlayerPrefs.DeleteKey("TransactionSignature");
        }

        public static ReceiptData GetPendingTransactionDataAndroid()
        {
            string receipt = PlayerPrefs.GetString("TransactionReceipt");
            string developerPayload = PlayerPrefs.GetString("TransactionDeveloperPayload");
            string signature = PlayerPrefs.GetString("TransactionSignature");

            return new ReceiptDataAndroid(receipt, developerPayload, signature);
        }
    }

    public class IAPManagerAndroid : IAPManager
    {
        /// <summary>
        /// Filled by the latest successful inventory query and null before then; skus is sorted by
        /// price and backs every product getter.
        /// </summary>
        public List<GooglePurchase> purchases;
        public List<GoogleSkuInfo> skus;

        /// <summary>
        /// Stays false until the plugin raises billingSupportedEvent, so MakePayment reports
        /// PurchasingDisabled before then, or if initialisation stopped early.
        /// </summary>
        private bool canMakePurchases = false;
        /// <summary>
        /// Marks the first inventory query as done; after that, owned purchases go to
        /// PaymentEndCallback instead of InitialPurchases.
        /// </summary>
        private bool hasReadInventory = false;
        /// <summary>
        /// The failure events carry no product ID, so the ID of the purchase in progress is kept
        /// here for them.
        /// </summary>
        private string purchasingProductID;

        //////////////////////////////////////////////////////////////////////////////////////////
        public static IAPManager Create()
        {
            // Factory used by IAPManager.Initialise; the caller assigns Data afterwards.
            IAPManager newManager = new IAPManagerAndroid();
            return newManager;
        }

        //////////////////////////////////////////////////////////////////////////////////////////
        protected override void InitialiseManager()
        {
            // Either failed check returns before init and subscription, leaving the manager
            // without events and with purchasing unavailable.
            IAPManagerAndroidData data = Data as IAPManagerAndroidData;
            if (data == null)
            {
                Debug.LogError("IAP Manager cannot be initialised as the data passed in is not of type IAPManagerAndroidData. No initialise key has been provided!");
                return;
            }

            if (String.IsNullOrEmpty(data.AppPublicKey))
            {
                Debug.LogError("No public key has been provided! Please provide the Base64-encoded RSA public licence key for this app to make IAP function on Android Devices");
                return;
            }

            GoogleIAB.init(data.AppPublicKey);

            InitialiseEvents();
        }

        /// <summary>
        /// Static events hold the handlers' delegates, so the handlers are removed before the
        /// service is unbound. Otherwise this object would keep receiving store events after
        /// Finalise.
        /// </summary>
        protected override void FinaliseManager()
        {
            FinaliseEvents();

            GoogleIAB.unbindService();
        }

        //
        //PRODUCT GETTERS
        //
        public override PurchaseItem[] GetAllProducts()
        {
            // Empty until the first inventory query succeeds. Afterwards, entries follow skus'
            // ascending price order, and Cost is the store's formatted price text.
            if (skus == null) { return new PurchaseItem[0]; }

            PurchaseItem[] playerSkus = new PurchaseItem[skus.Count];
            for (int i = 0; i < skus.Count; i++)
            {
                playerSkus[i].ProductID = skus[i].productId;
                playerSkus[i].Title = skus[i].title;
                playerSkus[i].Cost = skus[i].price;
            }
            return playerSkus;
        }

        /// <summary>
        /// Linear search by product ID; returns false before any inventory arrives. The getters
        /// below search the same way and return an empty string or zero when nothing matches.
        /// </summary>
        public override bool DoesProductExist(string productID)
        {
            if (skus != null && skus.Count > 0)
            {
                foreach (GoogleSkuInfo sku in skus)
                {
                    if (sku.productId == productID)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override string GetProductTitle(string productID)
        {
            if (skus != null && skus.Count > 0)
            {
                foreach (GoogleSkuInfo sku in skus)
                {
                    if (sku.productId == productID)
                    {
                        return sku.title;
                    }
                }
            }

            return String.Empty;
        }

        public override string GetProductCost(string productID)
        {
            if (skus != null && skus.Count > 0)
            {
                foreach (GoogleSkuInfo sku in skus)
                {
                    if (sku.productId == productID)
                    {
                        return sku.price;
                    }
                }
            }

            return String.Empty;
        }

        public override decimal GetUnformattedProductCost(string productID)
        {
            if (skus != null && skus.Count > 0)
            {
                foreach (GoogleSkuInfo sku in skus)
                {
                    if (sku.productId == productID)
                    {
                        // Micros are millionths of the currency unit, so 990000 becomes 0.99. The
                        // division happens in float before the cast to decimal.
                        return (decimal)(sku.priceAmountMicros / 1000000f);
                    }
                }
            }

            return new decimal(0);
        }

        public override string GetProductCurrencyCode(string productID)
        {
            if (skus != null && skus.Count > 0)
            {
                foreach (GoogleSkuInfo sku in skus)
                {
                    if (sku.productId == productID)
                    {
                        return sku.priceCurrencyCode;
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Reuses the inventory query. Once the first query has been read, owned purchases are
        /// reported as Succeeded to this callback, or Failed if the query fails. IsPurchasing is
        /// not set here.
        /// </summary>
        public override void RestorePurchases(PurchaseEndCallback callback)
        {
            PaymentEndCallback = callback;
            GetProductData();
        }


        //
        //IAPManager Callbacks
        //
        public override bool CanMakePurchases()
        {
            return canMakePurchases;
        }

        public override string GetStoreName()
        {
            return "google";
        }

        //
        //Manager functions
        //
        protected override void GetProductData()
        {
            // The results come back through queryInventorySucceededEvent or
            // queryInventoryFailedEvent.
            string[] productIDs = Data.ProductIDs;
            GoogleIAB.queryInventory(productIDs);
        }

        protected override void PurchaseProduct(string productID, bool consumable)
        {
            // The payload marks the purchase type, so PurchaseSucceededEvent can later tell
            // whether to consume it.
            string developerPayload = consumable ? CONSUMABLE_PAYLOAD : NON_CONSUMABLE_PAYLOAD;
            purchasingProductID = productID;
            GoogleIAB.purchaseProduct(productID, developerPayload);
        }

        /// <summary>
        /// Adds an extra subscriber to the plugin's static event, alongside this manager's own
        /// handler; the caller must remove it with the matching method.
        /// </summary>
        public void AddPurchaseSucceededCallback(Action<GooglePurchase> callback)
        {
            GoogleIABManager.purchaseSucceededEvent += callback;
        }

        public void RemovePurchaseSucceededCallback(Action<GooglePurchase> callback)
        {
            GoogleIABManager.purchaseSucceededEvent -= callback;
        }

        public void AddPurchaseFailedCallback(Action<string, int> callback)
        {
            GoogleIABManager.purchaseFailedEvent += callback;
        }
        
        public void RemovePurchaseFailedCallback(Action<string, int> callback)
        {
            GoogleIABManager.purchaseFailedEvent -= callback;
        }
        
        //
        //EVENT REGISTRATION
        //
        private void InitialiseEvents()
        {
            GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
            GoogleIABManager.purchaseSucceededEvent += PurchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent += PurchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent += ConsumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent += ConsumePurchaseFailedEvent;
        }

        private void FinaliseEvents()
        {
            GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
            GoogleIABManager.purchaseSucceededEvent -= PurchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent -= PurchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent -= ConsumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent -= ConsumePurchaseFailedEvent;
        }
        
        //
        //EVENT CALLBACKS
        //
        void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
        {
            Debug.Log(string.Format("queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count));
            this.purchases = purchases;
            this.skus = skus;
            // In-place sort by price, so GetAllProducts returns the cheapest product first.
            this.skus.Sort(SkuSort);

            IAPManagerAndroidData data = Data as IAPManagerAndroidData;

            foreach (GooglePurchase purchase in purchases)
            {
                // hasReadInventory is only set after the loop, so every purchase from the first
                // query takes this branch when InitialPurchases is supplied. On later queries, or
                // without it, purchases go to PaymentEndCallback, which is left in place.
                if (!hasReadInventory && data != null && data.InitialPurchases != null)
                {
                    data.InitialPurchases(purchase.productId, IAPManager.PaymentResult.Succeeded);
                }
                else if (PaymentEndCallback != null)
                {
                    PaymentEndCallback(purchase.productId, IAPManager.PaymentResult.Succeeded);
                }
            }

            hasReadInventory = true;
            // Set before the callbacks run, so a handler registering through
            // RegisterProductDataRecievedCallback sees the data as present.
            ProductDataRecieved = true;
            if (ProductDataRecievedCallback != null)
            {
                ProductDataRecievedCallback();
            }
        }

        void queryInventoryFailedEvent(string error)
        {
            Debug.Log("queryInventoryFailedEvent: " + error);

            // A restore waiting on this query is told it failed (a running purchase keeps its callback).
            if (!IsPurchasing && PaymentEndCallback != null)
            {
                PaymentEndCallback(String.Empty, IAPManager.PaymentResult.Failed);
                PaymentEndCallback = null;
            }
        }

        void billingSupportedEvent()
        {
            Debug.Log("Billing is supported on this device");
            // Set only by these two plugin events; CanMakePurchases returns the value as is.
            canMakePurchases = true;
        }

        void billingNotSupportedEvent(string error)
        {
            Debug.Log("billingNotSupportedEvent: " + error);
            canMakePurchases = false;
        }

        /// <summary>
        /// Ascending price: a SKU of 990000 micros comes before one of 1990000.
        /// </summary>
        int SkuSort(GoogleSkuInfo x, GoogleSkuInfo y)
        {
            // The store's unformatted amount, as the price text's symbol and format follow the store's locale.
            return x.priceAmountMicros.CompareTo(y.priceAmountMicros);
        }

        /// <summary>
        /// A consumable purchase is consumed first and completed in ConsumePurchaseSucceededEvent.
        /// Any other payload completes now with the purchase's receipt parts.
        /// </summary>
        void PurchaseSucceededEvent(GooglePurchase purchase)
        {
            if (purchase.developerPayload == CONSUMABLE_PAYLOAD)
            {
                GoogleIAB.consumeProduct(purchase.productId);
            }
            else
            {
                PaymentComplete(purchase.productId, new ReceiptDataAndroid(purchase.originalJson, purchase.developerPayload, purchase.signature), PaymentResult.Succeeded);
            }
        }

        /// <summary>
        /// Reports against purchasingProductID. The placeholder receipt is never read, because
        /// non-success results skip validation.
        /// </summary>
        private void PurchaseFailedEvent(string error, int response)
        {
            Debug.Log("Purchase Failed: " + error + "(" + response + ")");
            // Google Play's BILLING_RESPONSE_RESULT_USER_CANCELED (1) and IabHelper's IABHELPER_USER_CANCELLED (-1005).
            PaymentComplete(purchasingProductID, new ReceiptData("InvalidReceipt"), response == 1 || response == -1005 ? PaymentResult.Cancelled : PaymentResult.Failed);
        }

        /// <summary>
        /// Second half of a consumable purchase: the consumed purchase's receipt parts go to
        /// validation as a success.
        /// </summary>
        void ConsumePurchaseSucceededEvent(GooglePurchase purchase)
        {
            PaymentComplete(purchase.productId, new ReceiptDataAndroid(purchase.originalJson, purchase.developerPayload, purchase.signature), PaymentResult.Succeeded);
        }

        /// <summary>
        /// A failed consume ends the purchase as Failed, which clears IsPurchasing through
        /// PurchaseIAPComplete.
        /// </summary>
        private void ConsumePurchaseFailedEvent(string error)
        {
            Debug.Log("Consume Failed: " + error);
            PaymentComplete(purchasingProductID, new ReceiptData("InvalidReceipt"), PaymentResult.Failed);
        }
    }
}
