using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// Checks a store purchase with the game's receipt validation server before it is awarded.
    /// The transaction is kept in PlayerPrefs from the moment validation starts until the server
    /// accepts it, so a purchase that was paid for but not validated (refused, no connection, the
    /// game closed) can be sent again later through IAPManager.RetryPendingTransactions.
    /// The server is asked with POST databaseURL and a JSON body
    /// { "productID": "...", "store": "google", "receipt": "..." } and answers
    /// { "valid": true } or { "valid": false }. The environment variable
    /// BRITETO_RECEIPT_VALIDATION_URL, when set, replaces databaseURL (to point the game at a
    /// server on this machine). Sits on the LibContent/Managers/IAPManager prefab.
    /// </summary>
    public class ReceiptValidationManager : MonoBehaviour
    {
        #region Constants
        public const string PRODUCT_ID_KEY = "TransactionProductID";
        public const string VALIDATION_URL_ENVIRONMENT_VARIABLE = "BRITETO_RECEIPT_VALIDATION_URL";
        #endregion

        #region Variables/Properties
        public static ReceiptValidationManager Instance { get; private set; }

        /// <summary>
        /// Seconds to wait for the server before reporting ValidationTimeOut.
        /// </summary>
        public float TimeOutDuration = BritetoWebRequest.DEFAULT_TIME_OUT_DURATION;
        #endregion

        #region Awake and Destroy
        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (ReferenceEquals(Instance, this))
            {
                Instance = null;
            }
        }
        #endregion

        #region Validation
        /// <summary>
        /// Stores the transaction as pending, asks the server and calls back with Succeeded (valid),
        /// ValidationFailed (refused) or ValidationTimeOut (no answer). The pending transaction is
        /// cleared only when the server accepts it; a refused or unanswered one stays pending.
        /// </summary>
        public static void PerformValidation(string productID, ReceiptData receipt, IAPManager.PurchaseEndCallback callback, string databaseURL)
        {
            PlayerPrefs.SetString(PRODUCT_ID_KEY, productID);
            receipt.StoreTransactionInPlayerPrefs();
            PlayerPrefs.Save();

            ReceiptValidationManager manager = Instance;
            if (null == manager || !manager.isActiveAndEnabled)
            {
                Debug.LogError("ReceiptValidationManager : No active validation manager (LibContent/Managers/IAPManager), " + productID + " stays pending");
                if (null != callback)
                {
                    callback(productID, IAPManager.PaymentResult.ValidationTimeOut);
                }
                return;
            }

            manager.StartCoroutine(manager.ValidationCoroutine(productID, receipt, callback, databaseURL));
        }

        private IEnumerator ValidationCoroutine(string productID, ReceiptData receipt, IAPManager.PurchaseEndCallback callback, string databaseURL)
        {
            string url = Environment.GetEnvironmentVariable(VALIDATION_URL_ENVIRONMENT_VARIABLE);
            if (string.IsNullOrEmpty(url))
            {
                url = databaseURL;
            }

            JObject body = new JObject(
                new JProperty("productID", productID),
                new JProperty("store", null != IAPManager.Instance ? IAPManager.Instance.GetStoreName() : string.Empty),
                new JProperty("receipt", receipt.GetReceipt()));

            BritetoWebRequest request = BritetoWebRequest.Post(url, body.ToString(), "application/json", TimeOutDuration);

            while (!request.isDone)
            {
                yield return null;
            }

            IAPManager.PaymentResult result = IAPManager.PaymentResult.ValidationTimeOut;

            bool? valid = request.queryFailed ? null : ReadAnswer(request.text);
            if (true == valid)
            {
                ClearTransactionData();
                result = IAPManager.PaymentResult.Succeeded;
            }
            else if (false == valid)
            {
                // A refused receipt stays pending, so RetryPendingTransactions sends it again.
                Debug.LogWarning(string.Format("ReceiptValidationManager : The validation server refused {0}, it stays pending", productID));
                result = IAPManager.PaymentResult.ValidationFailed;
            }
            else
            {
                Debug.LogWarning(string.Format("ReceiptValidationManager : No answer from the validation server at {0} ({1}), {2} stays pending",
                    url, request.queryFailed ? request.error : "unreadable answer", productID));
            }

            if (null != callback)
            {
                callback(productID, result);
            }
        }

        /// <summary>
        /// The server's verdict, or null when the text is not an answer.
        /// </summary>
        private static bool? ReadAnswer(string json)
        {
            try
            {
                JObject answer = JObject.Parse(json);
                JToken valid = answer["valid"];

                if (null != valid && JTokenType.Boolean == valid.Type)
                {
                    return (bool)valid;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
        #endregion

        #region Pending Transaction
        public bool HasPendingTransaction()
        {
            return ReceiptData.HasPendingTransaction();
        }

        public string GetPendingTransactionProductID()
        {
            return PlayerPrefs.GetString(PRODUCT_ID_KEY, string.Empty);
        }

        public ReceiptData GetPendingTransactionReceiptData()
        {
            return ReceiptData.GetPendingTransactionData();
        }

        public void ClearTransactionData()
        {
            ReceiptData.ClearTransactionData();
            PlayerPrefs.DeleteKey(PRODUCT_ID_KEY);
            PlayerPrefs.Save();
        }
        #endregion
    }
}
