/*
 * Platform-neutral in-app purchase front end: Initialise builds the static Instance as the Android
 * store manager, and MakePayment checks and starts purchases while subclasses talk to the store
 * and report back through PaymentComplete. Successful payments go to ReceiptValidationManager with
 * PurchaseIAPComplete as the continuation, and other results go straight there.
 * PurchaseIAPComplete clears IsPurchasing and fires the stored callback once. ReceiptData carries
 * a receipt and persists pending transactions in PlayerPrefs. Initialise must run before
 * MakePayment, and Finalise tears the Instance down.
 */
using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// Settings handed to Initialise; ProductIDs is what the store is queried for, and DatabaseURL
    /// goes to receipt validation.
    /// </summary>
    public class IAPManagerData
    {
        public string DatabaseURL;
        public string[] ProductIDs;
    }

    public class ReceiptData
    {
        public string Receipt;

        public ReceiptData(string receipt)
        {
            Receipt = receipt;
        }

        public virtual string GetReceipt()
        {
            return Receipt;
        }

        /// <summary>
        /// Stores only the GetReceipt text under one key; the Android subclass overrides this to
        /// write three separate keys.
        /// </summary>
        public virtual void StoreTransactionInPlayerPrefs()
        {
            PlayerPrefs.SetString("TransactionReceipt", GetReceipt());
        }

        /// <summary>
        /// These statics always use the Android PlayerPrefs helpers, so a pending transaction
        /// counts only when all three Android keys exist.
        /// </summary>
        public static bool HasPendingTransaction()
        {
            return ReceiptDataAndroid.HasPendingTransactionAndroid();
        }

        public static void ClearTransactionData()
        {
            ReceiptDataAndroid.ClearTransactionDataAndroid();
        }

        public static ReceiptData GetPendingTransactionData()
        {
            return ReceiptDataAndroid.GetPendingTransactionDataAndroid();
        }
    }

    public abstract class IAPManager
    {
        // Enums
        public enum PaymentResult
        {
            Cancelled,
            Failed,
            Succeeded,
            PurchasingDisabled,
            ProductUnavaliable,
            ValidationFailed,
            ValidationTimeOut,
            SimultaneousPurchasesDetected,
        }

        // Delegates
        public delegate void PurchaseEndCallback(string productID, PaymentResult result);

        // Structs
        public struct PurchaseItem
        {
            public string ProductID;
            public string Title;
            public string Cost;
        }

        // Constants
        protected const string CONSUMABLE_PAYLOAD = "consume";
        /// <summary>
        /// Both payloads are sent as the store's developer payload; the Android manager reads it
        /// back on success to decide whether to consume the product before completing.
        /// </summary>
        protected const string NON_CONSUMABLE_PAYLOAD = "nonconsume";

        // Properties
        public static IAPManager Instance { get; set; }
        public IAPManagerData Data { get; private set; }
        public PurchaseEndCallback PaymentEndCallback { get; protected set; }
        /// <summary>
        /// True from the moment MakePayment starts a purchase until PurchaseIAPComplete runs; while
        /// set, further MakePayment calls get SimultaneousPurchasesDetected.
        /// </summary>
        public bool IsPurchasing { get; protected set; }
        public System.Action ProductDataRecievedCallback { get; protected set; }
        public bool ProductDataRecieved { get; protected set; }

        // Abstracts
        public abstract string GetStoreName();

        public abstract PurchaseItem[] GetAllProducts();
        public abstract bool DoesProductExist(string productID);

        public abstract string GetProductCost(string productID);
        public abstract decimal GetUnformattedProductCost(string productID);
        public abstract string GetProductTitle(string productID);
        public abstract string GetProductCurrencyCode(string productID);

        public abstract void RestorePurchases(PurchaseEndCallback callback);
        public abstract bool CanMakePurchases();

        protected abstract void PurchaseProduct(string productID, bool consumable);
        protected abstract void GetProductData();
        protected abstract void InitialiseManager();
        protected abstract void FinaliseManager();


        //////////////////////////////////////////////////////////////////////////////////////////
        public static void Initialise(IAPManagerData data, bool GetProductData = true)
        {
            // Without ReceiptValidationManager.Instance nothing is created, and Instance keeps its
            // previous value. Data is set before InitialiseManager because the Android manager
            // reads it there; product data is queried unless the flag is false.
            if (ReceiptValidationManager.Instance == null)
            {
                Debug.LogError("IAP Manager GameObject has not been initialised from LibContent (LibContent/Managers/IAPManager)");
                return;
            }

            Instance = IAPManagerAndroid.Create();
            Instance.Data = data;
            Instance.InitialiseManager();

            if (GetProductData == true)
            {
                Instance.GetProductData();
            }
        }

        /// <summary>
        /// Checks run in order: concurrent purchase, purchasing disabled, unknown product. Each
        /// reports its own result to the callback, if any, and leaves IsPurchasing unchanged. Only
        /// when all pass is the callback kept for the store's reply. The method works on the static
        /// Instance rather than on this object.
        /// </summary>
        public void MakePayment(string productID, bool consumable, PurchaseEndCallback callback)
        {
            if (Instance == null)
            {
                Debug.LogError("ERROR: IAP Manager has not been initialised! Please initialise before attempting to make payments!");
                return;
            }

            if (Instance.IsPurchasing)
            {
                Debug.LogWarning("Unable to purchase " + productID + " if another purchase is already taking place");
                if (callback != null) { callback.Invoke(productID, PaymentResult.SimultaneousPurchasesDetected); }
                return;
            }

            if (Instance.CanMakePurchases() == false)
            {
                Debug.LogWarning("Unable to purchase " + productID + " because purchasing is not available on this device");
                if (callback != null) { callback.Invoke(productID, PaymentResult.PurchasingDisabled); }
                return;
            }

            if (Instance.DoesProductExist(productID) == false)
            {
                Debug.LogWarning("Unable to purchase " + productID + " because product is not available in store");
                if (callback != null) { callback.Invoke(productID, PaymentResult.ProductUnavaliable); }
                return;
            }

            Instance.IsPurchasing = true;
            Instance.PaymentEndCallback = callback;
            Instance.PurchaseProduct(productID, consumable);
        }

        /// <summary>
        /// Any non-success result skips validation and ignores the receipt. A success is validated
        /// against Data.DatabaseURL, and its outcome arrives later through PurchaseIAPComplete.
        /// </summary>
        protected void PaymentComplete(string productID, ReceiptData productReceipt, PaymentResult result)
        {
            if(result != PaymentResult.Succeeded)
            {
                PurchaseIAPComplete(productID, result);
            }
            else
            {
                ReceiptValidationManager.PerformValidation(productID, productReceipt, PurchaseIAPComplete, Instance.Data.DatabaseURL);
            }
        }

        protected void PurchaseIAPComplete(string productID, PaymentResult result)
        {
            Instance.IsPurchasing = false;

            if (Instance.PaymentEndCallback != null)
            {
                Instance.PaymentEndCallback(productID, result);
                // Cleared after the call so each purchase reports to its callback only once.
                Instance.PaymentEndCallback = null;
            }
        }

        public static void Finalise()
        {
            if (Instance == null) { return; }

            Instance.FinaliseManager();
            Instance = null;
        }

        /// <summary>
        /// When product data has already arrived, the new callback runs at once, unless
        /// executeCallbackImmediately is false. Only the new callback runs, not earlier
        /// registrations.
        /// </summary>
        public void RegisterProductDataRecievedCallback(System.Action callback, bool executeCallbackImmediately = true)
        {
            ProductDataRecievedCallback += callback;

            if(ProductDataRecieved == true && executeCallbackImmediately == true)
            {
                callback();
            }
        }

        public void UnregisterProductDataRecieveCallback(System.Action callback)
        {
            ProductDataRecievedCallback -= callback;
        }

        /// <summary>
        /// Replays a stored transaction as a success so it goes through validation again. The
        /// stored data is cleared before validation starts, and the callback receives the
        /// validation result. Returns whether anything was pending.
        /// </summary>
        public bool RetryPendingTransactions(PurchaseEndCallback callback)
        {
            ReceiptValidationManager validationManager = ReceiptValidationManager.Instance;

            bool hasPendingTransaction = validationManager.HasPendingTransaction();

            if(hasPendingTransaction == true)
            {
                Instance.PaymentEndCallback = callback;

                string productID = validationManager.GetPendingTransactionProductID();
                ReceiptData receiptData = validationManager.GetPendingTransactionReceiptData();
                validationManager.ClearTransactionData();

                PaymentComplete(productID, receiptData, PaymentResult.Succeeded);
            }

            return hasPendingTransaction;
        }

        /// <summary>
        /// Clears the received flag until the new query succeeds, so
        /// RegisterProductDataRecievedCallback won't fire immediately in between.
        /// </summary>
        public void RefreshProductData()
        {
            ProductDataRecieved = false;
            GetProductData();
        }
    }
}
