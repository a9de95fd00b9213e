// Stand-in for the game's receipt validation server (a billing service that checks store receipts; it can't be had
// here): refuses every receipt unless a test has called AcceptReceipts(true). Point the game at it with
// BRITETO_RECEIPT_VALIDATION_URL=<Url>.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Servers
{
    /// <summary>
    /// Answers POST { "productID": "...", "store": "...", "receipt": "..." } with { "valid": false } (or true once a
    /// test has turned accepting on), and a request it cannot read with 400 (no verdict).
    /// </summary>
    public sealed class ReceiptValidationServer : LocalHttpServer
    {
        readonly object sync = new object();
        readonly List<string> receivedProductIDs = new List<string>();
        bool accepting;

        /// <summary>Turns accepting on or off. Only tests call this; nothing else turns it on.</summary>
        public void AcceptReceipts(bool accept)
        {
            lock (sync) accepting = accept;
        }

        /// <summary>The product ids of the receipts asked about, in order.</summary>
        public string[] ReceivedProductIDs { get { lock (sync) return receivedProductIDs.ToArray(); } }

        protected override (int status, string body) Handle(string method, Uri url, string requestBody)
        {
            if (method != "POST") return (405, "{\"error\":\"POST only\"}");

            string productID, receipt;
            try
            {
                using (JsonDocument document = JsonDocument.Parse(requestBody))
                {
                    JsonElement root = document.RootElement;
                    productID = root.GetProperty("productID").GetString();
                    receipt = root.GetProperty("receipt").GetString();
                }
            }
            catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException)
            {
                return (400, "{\"error\":\"expected { productID, store, receipt }\"}");
            }
            if (string.IsNullOrEmpty(productID) || string.IsNullOrEmpty(receipt))
                return (400, "{\"error\":\"productID and receipt are required\"}");

            bool valid;
            lock (sync)
            {
                receivedProductIDs.Add(productID);
                valid = accepting;
            }
            return (200, "{\"valid\":" + (valid ? "true" : "false") + ",\"productID\":" + Quote(productID) + "}");
        }
    }
}
