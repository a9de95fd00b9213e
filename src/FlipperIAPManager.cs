/*
 * Connects the game to the store's in-app purchases. On wake it gathers every world and
 * customisation product ID, starts the store with them, and runs a timeout loop that
 * re-initialises with longer and longer waits until product data arrives. Price labels poll the
 * initialised flag, show animated placeholder text meanwhile, and then show the cost. New
 * purchases, restores and retries all go through one completion path, which unlocks a world or an
 * item set depending on which ID list holds the product, calls the stored callback for that kind,
 * and logs revenue for successful sales. Only one world callback and one customisation callback
 * are held at a time, so each new purchase request replaces the previous one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
    [System.Serializable]
    public class FlipperIAPManager : MonoBehaviour
    {
        #region Structs

        /// <summary>
        /// Called with the theme only after a successful world purchase; any other result calls
        /// nothing.
        /// </summary>
        public delegate void UnlockWorldCallback(FlipperLevelManager.LevelTheme theme);
        /// <summary>
        /// Called for every customisation purchase result, with true only when the payment
        /// succeeded.
        /// </summary>
        public delegate void UnlockCustomisationItemCallback(bool purchasedSuccessfully);

        #endregion

        #region Properties

        public static FlipperIAPManager Instance { get; set; }

        /// <summary>
        /// Set once the store reports product data; price coroutines wait on this flag before
        /// showing costs.
        /// </summary>
        public bool IAPInitialised { get; set; }

        #endregion

        #region Constants

        /// <summary>
        /// Seconds between steps of the fetching animation in price labels.
        /// </summary>
        public const float DOT_INTERVAL_TIMER = 0.5f;
        /// <summary>
        /// Base wait before a re-initialisation; attempt n waits n times this, so 30, 60, 90
        /// seconds and so on.
        /// </summary>
        public const float TIME_OUT_DURATION = 30.0f;
        /// <summary>
        /// Width of the animated suffix: the markers and the opposite markers always add up to this
        /// many characters.
        /// </summary>
        public const int PROGRESS_DOTS_TO_DISPLAY = 3;

        #endregion

        #region Private Static Readonly/Fields

        /// <summary>
        /// Every product ID handed to the store, world IDs first and then customisation item-set
        /// IDs.
        /// </summary>
        private List<string> productIDs;
        /// <summary>
        /// Holds the latest timeout coroutine; each retry replaces it, so only the newest one is
        /// stopped when data arrives.
        /// </summary>
        private Coroutine timeoutCoroutine;
        /// <summary>
        /// Becomes true after the first timeout and stays true until product data arrives; while
        /// set, price labels switch to the slower poll.
        /// </summary>
        private bool iapTimedOut;

        /// <summary>
        /// Indexed by LevelTheme cast to int, so its order must match that enum; slot 0 holds a
        /// placeholder.
        /// </summary>
        private string[] purchaseLevelProductIDs = new string[]
        {
            "Ignored",//Dummy, this will not be called - ignore
            "briteto.flipper.worlds.world_01",
            "briteto.flipper.worlds.world_02",
            "briteto.flipper.worlds.world_03"
        };

        private UnlockWorldCallback unlockWorldCallback;
        private UnlockCustomisationItemCallback unlockCustomisationItemCallback;

        /// <summary>
        /// Counts initialisation attempts and scales each timeout wait; it is never reset.
        /// </summary>
        private int connectionRetries = 0;

        #endregion

        #region Attributes

        [HideInInspector]
        private string[] characterCustomisationItemProductIDs;

        #endregion

        #region Functions

        void Awake()
        {
            Instance = this;
            iapTimedOut = false;
            IAPInitialised = false;
            productIDs = new List<string>();

            IAPManagerAndroidData managerData = new IAPManagerAndroidData();

            managerData.AppPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
            // Purchases the store reports during setup go through the same award path as new ones,
            // as restored purchases (no sale).
            managerData.InitialPurchases = (productID, result) => PurchaseComplete(productID, result, false);

            // Starts at 1 so the placeholder in slot 0 is never sent to the store.
            for(int i = 1; i < purchaseLevelProductIDs.Length; ++i)
            {
                productIDs.Add(purchaseLevelProductIDs[i]);
            }

            // Item-set product IDs come from a serialized resource; if the resource is absent,
            // only world products are registered.
            TextAsset customisationItemSets = Resources.Load("CharacterCustomisation/ItemSets") as TextAsset;
            if (customisationItemSets)
            {
                List<string> characterCustomisationItemProductIDsList = new List<string> ();
                CharacterCustomisationItemSets itemSets = FlipperSerializer.DeserializePolymorphism<CharacterCustomisationItemSets>(customisationItemSets.bytes);
                foreach (KeyValuePair<string, CharacterCustomisationItemSet> itemSet in itemSets)
                {
                    string productId = itemSet.Value.appStoreProductId;
                    productIDs.Add(productId);
                    characterCustomisationItemProductIDsList.Add(productId);
                }
                characterCustomisationItemProductIDs = characterCustomisationItemProductIDsList.ToArray ();
            }

            managerData.ProductIDs = productIDs.ToArray();

            InitialiseIAPManager(managerData);

            // Without a store manager, no product-data callback is registered and IAPInitialised
            // stays false.
            if (IAPManager.Instance == null)
                return;

            // If product data already arrived during Initialise, the manager is marked ready at
            // once; otherwise it waits for the callback.
            if (!IAPManager.Instance.ProductDataRecieved)
                IAPManager.Instance.RegisterProductDataRecievedCallback(IAPDataInitialised, true);
            else
                IAPDataInitialised();
        }

        private void InitialiseIAPManager(IAPManagerData data)
        {
            IAPManager.Initialise(data);

            timeoutCoroutine = StartCoroutine(InternetConnectionTimeOut(data));
        }

        /// <summary>
        /// Each pass increments the retry count before waiting, so the waits grow as 30 s, 60 s, 90
        /// s. It then flags a timeout and re-initialises, which starts the next pass; the loop ends
        /// only when IAPDataInitialised stops it.
        /// </summary>
        private IEnumerator InternetConnectionTimeOut(IAPManagerData data)
        {
            ++connectionRetries;
            yield return new WaitForSeconds(TIME_OUT_DURATION * connectionRetries);

            iapTimedOut = true;
            InitialiseIAPManager(data);
        }

        /// <summary>
        /// Runs once product data exists: it clears the timeout flag, stops listening, and ends the
        /// pending retry loop.
        /// </summary>
        private void IAPDataInitialised()
        {
            IAPInitialised = true;
            iapTimedOut = false;

            //Stop listening, not required at this point!
            IAPManager.Instance.UnregisterProductDataRecieveCallback(IAPDataInitialised);

            StopCoroutine(timeoutCoroutine);
        }

        public void SetWorldPrice(FlipperLevelManager.LevelTheme levelTheme, Text priceTextElement)
        {
            // Relies on purchaseLevelProductIDs being in the same order as LevelTheme.
            string productID = purchaseLevelProductIDs[(int)levelTheme];
            
            StartCoroutine(SetPriceCoroutine(productID, priceTextElement));
        }

        public void SetPrice(string productID, Text priceTextElement)
        {
            StartCoroutine(SetPriceCoroutine(productID, priceTextElement));
        }

        /// <summary>
        /// Each frame until the store is ready, it writes the label's starting text plus the
        /// fetching text and an animated suffix, then replaces all of that with the starting text
        /// plus the product cost. On a timeout it shows the unavailable text and hands off to the
        /// 15-second poll, which later restores the starting text with the cost.
        /// </summary>
        private IEnumerator SetPriceCoroutine(string productID, Text priceTextElement)
        {
            float timer = 0;
            int counter = 0;

            string originalText = priceTextElement.text;
            string fetchText = LocalisationManager.Get("iap_fetching");

            bool flip = false;
            //With loading in dots
            while (!IAPInitialised)
            {
                if (iapTimedOut)
                {
                    priceTextElement.text = LocalisationManager.Get("iap_unavailable");
                    //Timed out, set price in 15 seconds if it actually successfully connects 
                    StartCoroutine(SetPriceSubsequentCoroutine(productID, originalText, priceTextElement));
                    yield break;
                }
                // Example: at counter 4 this gives 1 marker and 2 of the other, and flip was
                // toggled when counter reached 3, so the suffix is "<>>".
                var displayDots = counter % PROGRESS_DOTS_TO_DISPLAY;
                var displaySpaces = PROGRESS_DOTS_TO_DISPLAY - displayDots;

                priceTextElement.text = originalText + fetchText + GetLoadingSuffix(displayDots, displaySpaces, flip);

                yield return null;

                timer += UnityEngine.Time.deltaTime;

                if (timer > DOT_INTERVAL_TIMER)
                {
                    // The timer resets to zero instead of subtracting the interval, so leftover
                    // frame time is dropped.
                    timer = 0;
                    ++counter;
                    // The direction flips each time a full cycle of three steps completes.
                    if(counter%PROGRESS_DOTS_TO_DISPLAY == 0)
                    {
                        flip = !flip;
                    }
                }
            }

            priceTextElement.text = originalText + IAPManager.Instance.GetProductCost(productID);
        }

        private string GetLoadingSuffix(int displayDots, int displayAlternate, bool flip)
        {
            if (flip)
            {
                return new string('<', displayDots) + new string('>', displayAlternate);
            }
            else
            {
                return new string('>', displayDots) + new string('<', displayAlternate);
            }
        }

        /// <summary>
        /// Subsequent check every 15 seconds for a connection
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="originalText"></param>
        /// <param name="priceTextElement"></param>
        /// <returns></returns>
        private IEnumerator SetPriceSubsequentCoroutine(string productID, string originalText, Text priceTextElement)
        {
            while (true)
            {
                yield return new WaitForSeconds(15);
                // Until the store is ready, the label keeps showing the unavailable text.
                if (IAPInitialised)
                {
                    priceTextElement.text = originalText + IAPManager.Instance.GetProductCost(productID);
                    break;
                }

            }
        }

        public void PurchaseWorld(FlipperLevelManager.LevelTheme selectedLevelTheme, UnlockWorldCallback callback)
        {
            // Replaces any earlier stored world callback.
            unlockWorldCallback = callback;

            StartCoroutine(PurchaseProductCoroutine(purchaseLevelProductIDs[(int)selectedLevelTheme]));
        }

        public void PurchaseCustomisationItem(string productID, UnlockCustomisationItemCallback onPurchaseComplete)
        {
            unlockCustomisationItemCallback = onPurchaseComplete;

            StartCoroutine(PurchaseProductCoroutine(productID));
        }

        /// <summary>
        /// Waits for the purchase screen coroutine to finish before requesting payment. The result
        /// comes back marked as a sale, and PurchaseComplete hides the screen.
        /// </summary>
        private IEnumerator PurchaseProductCoroutine(string productID)
        {
            yield return UI.Instance.ScreenPurchaseIAPDisplay.ShowPurchaseScreen(productID);
            
            IAPManager.Instance.MakePayment(productID, false, (id, result) => PurchaseComplete(id, result, true));
        }

        /// <summary>
        /// Shared by new payments and by purchases the store reports during setup; the sale flag
        /// tells the two apart for revenue logging.
        /// </summary>
        private void PurchaseComplete(string productID, IAPManager.PaymentResult result, bool sale)
        {
            UI.Instance.ScreenPurchaseIAPDisplay.HidePurchaseScreen(productID, result);
            AwardPurchase(productID, result, sale);
        }

        /// <summary>
        /// A revenue event is logged only for a sale (a new or retried payment, not one restored from
        /// the store) that succeeded.
        /// </summary>
        private void AwardPurchase(string productID, IAPManager.PaymentResult result, bool sale)
        {
            string cost = IAPManager.Instance.GetProductCost(productID);
            string currencyCode = IAPManager.Instance.GetProductCurrencyCode(productID);
            // Example: a cost of "$1.99" gives a logged price of 199, because only the digits are
            // kept.
            int price = GetIntFromString(cost);
            sale = sale && result == IAPManager.PaymentResult.Succeeded;

            // The route depends on which list holds the ID; an unlisted ID only logs an error and
            // awards nothing.
            if (ArrayContainsString(ref purchaseLevelProductIDs, ref productID))
            {
                FlipperLevelManager.LevelTheme levelTheme = GetLevelThemeFromProductID(productID);
                PurchaseWorldComplete(levelTheme, result);
                if (sale) FlipperAnalytics.LogBusinessEvent(currencyCode, price, "World", productID, "shop", string.Empty, string.Empty);
            }
            else if (ArrayContainsString(ref characterCustomisationItemProductIDs, ref productID))
            {
                PurchaseCustomisationItemComplete(productID, result);
                if (sale) FlipperAnalytics.LogBusinessEvent(currencyCode, price, "Customisation Item", productID, "shop", string.Empty, string.Empty);
            }
            else
            {
                UnityEngine.Debug.LogError("Product (" + productID + ") not found, please add a new complete function here");
            }
        }

        /// <summary>
        /// Only a success unlocks the item set; any other result still calls the callback, with
        /// false.
        /// </summary>
        private void PurchaseCustomisationItemComplete(string productID, IAPManager.PaymentResult result)
        {
            var success = false;

            switch (result)
            {
                case IAPManager.PaymentResult.Succeeded:
                {
                    success = true;

                    var itemSet = GetItemSetFromProductID(productID);

                    // An ID without the item-set marker yields an empty name, so nothing is
                    // unlocked even though success is still reported.
                    if (!string.IsNullOrEmpty(itemSet))
                    {
                        SaveGameManager.Active.Collectables.SetItemSetLockState(itemSet, true);
                    }
                }
                    break;
            }

            if (unlockCustomisationItemCallback != null)
            {
                unlockCustomisationItemCallback(success);
            }
        }

        private void PurchaseWorldComplete(FlipperLevelManager.LevelTheme purchasedTheme, IAPManager.PaymentResult result)
        {
            // Results other than success do nothing and skip the callback.
            switch(result)
            {
                case IAPManager.PaymentResult.Succeeded:
                {
                    SaveGameManager.Active.SetWorldUnlocked(purchasedTheme, true);
                    
                    if (unlockWorldCallback != null)
                        unlockWorldCallback(purchasedTheme);

                    break;
                }
            }
        }

        /// <summary>
        /// Retried transactions count as sales. If the retry call returns false, purchases are
        /// restored instead, and those results are not sales.
        /// </summary>
        public void RetryPendingTransactions()
        {
            //First try to retry pending transactions, this will also restore any purchases!
            if(!IAPManager.Instance.RetryPendingTransactions((productID, result) => RetryPurchaseComplete(productID, result, true)))
                IAPManager.Instance.RestorePurchases((productID, result) => RetryPurchaseComplete(productID, result, false));
        }

        /// <summary>
        /// Posts a player message for each result, then awards through the same path as purchases,
        /// so failures reach the callbacks too.
        /// </summary>
        private void RetryPurchaseComplete(string productID, IAPManager.PaymentResult result, bool sale)
        {
            if (result == IAPManager.PaymentResult.ValidationTimeOut)
            {
                //We have failed the validation even after restoring the purchase, abort!
                return;
            }

            //Add a message notifying this!
            TorusMessage mess = new TorusMessage();
            mess.id = -1;
            mess.heading = LocalisationManager.Get("iap_restored");
            string messageAppend = string.Empty;

            switch (result)
            {
                case IAPManager.PaymentResult.Succeeded:
                    {
                        // A successful restore's message body is the quoted display name followed
                        // by the restored text.
                        messageAppend += "\"" + GetPurchaseDisplayName(productID) + "\" ";
                        messageAppend += LocalisationManager.Get("iap_restored");
                        break;
                    }
                default:
                    {
                        messageAppend += LocalisationManager.Get("iap_failed");
                        break;
                    }
            }
            mess.body = messageAppend;

            UI.Instance.ScreenMessages.AddOfflineMessages(mess);

            //Now run the restored purchase funcion which unlocks the correct parts of the game!
            AwardPurchase(productID, result, sale);
        }

        /// <summary>
        /// Prefers a localised name. A lookup that returns the ID itself counts as missing; the
        /// store title is used next, and the raw ID if the title is empty.
        /// </summary>
        public static string GetPurchaseDisplayName(string productID)
        {
            var displayID = LocalisationManager.Get(productID);

            if (displayID == productID)
            {
                displayID = IAPManager.Instance.GetProductTitle(productID);
                displayID = displayID != string.Empty ? displayID : productID;
            }

            return displayID;
        }

        /// <summary>
        /// Returns the text after the first occurrence of the marker, so "a.itemset.b" gives "b";
        /// an ID without the marker gives an empty string.
        /// </summary>
        public string GetItemSetFromProductID(string productID, string itemSetCheckString = "itemset.")
        {
            string itemSet = string.Empty;

            if (productID.Contains(itemSetCheckString))
            {
                try
                {
                    var charIndex = productID.IndexOf(itemSetCheckString);
                    var substringStart = charIndex + itemSetCheckString.Length;

                    itemSet = productID.Substring(substringStart);
                }
                catch (System.Exception e)
                {
                    TDebug.LogError("The productID '" + productID + "' which was provided could not be unlocked from the text provided. - " + e);
                }
            }

            return itemSet;
        }

        /// <summary>
        /// Returns the enum value equal to the ID's array index; an unknown ID yields
        /// LevelTheme.Count.
        /// </summary>
        public FlipperLevelManager.LevelTheme GetLevelThemeFromProductID(string productID)
        {
            for(int i = 0; i < purchaseLevelProductIDs.Length; ++i)
            {
                if(purchaseLevelProductIDs[i].Equals(productID))
                {
                    return (FlipperLevelManager.LevelTheme)i;
                }
            }

            return FlipperLevelManager.LevelTheme.Count;
        }

        /// <summary>
        /// Linear search for an exact, case-sensitive match.
        /// </summary>
        private bool ArrayContainsString(ref string[] checkArray, ref string compareString)
        {
            for(int i = 0; i < checkArray.Length; ++i)
            {
                if(checkArray[i].Equals(compareString))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Joins every digit found anywhere in the string and ignores symbols and separators, so
        /// "1,234.50" gives 123450; a string with no digits gives 0.
        /// </summary>
        private int GetIntFromString(string inputString)
        {
            string returnInt = string.Empty;

            for (int i = 0; i < inputString.Length; ++i)
            {
                if (System.Char.IsDigit(inputString[i]))
                    returnInt += inputString[i];
            }

            int finalInt = 0;
            if (returnInt.Length > 0)
            {
                // A digit run beyond int range makes int.Parse throw.
                finalInt = int.Parse(returnInt);
            }

            return finalInt;
        }
        #endregion
    }
}
