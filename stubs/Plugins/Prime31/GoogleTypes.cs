// Stand-in for Prime31's GooglePurchase and GoogleSkuInfo (the real SDK can't be had here): a purchase
// the store stand-in made, and a product's store details as a test sets them in the catalogue.
namespace Prime31
{
    public class GooglePurchase
    {
        internal GooglePurchase(string productId, string developerPayload, string originalJson, string signature)
        {
            this.productId = productId;
            this.developerPayload = developerPayload;
            this.originalJson = originalJson;
            this.signature = signature;
        }

        public string productId { get; private set; }
        public string developerPayload { get; private set; }
        /// <summary>The purchase as Google Play's JSON: orderId, packageName, productId, purchaseTime, purchaseState, developerPayload, purchaseToken.</summary>
        public string originalJson { get; private set; }
        public string signature { get; private set; }
    }

    public class GoogleSkuInfo
    {
        public string productId { get; set; }
        public string title { get; set; }
        /// <summary>The formatted price, e.g. "0.99".</summary>
        public string price { get; set; }
        public string priceCurrencyCode { get; set; }
        public long priceAmountMicros { get; set; }
    }
}
