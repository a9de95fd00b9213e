/*
 * Wraps the GameAnalytics SDK in static logging calls. Its own enums are converted to
 * GameAnalytics enums by numeric cast, so the explicit values of ProgressionType (1 to 3) and
 * ResourceFlowType (1 and 2) must match the SDK's values. It also adds an int extension that
 * formats level indexes as analytics level names.
 */
using GameAnalyticsSDK;
using UnityEngine;

namespace Briteto
{
    public static class FlipperAnalytics
    {
        public enum ResourceCurrency
        {
            Coins
        }

        public enum ProgressionType
        {
            Start = 1,
            Complete = 2,
            Fail = 3
        }

        public enum ResourceFlowType
        {
            Source = 1,
            Sink = 2,
        }

        public enum ResourceItemType
        {
            CustomisationItem,
            LevelComplete,
        }

        public static void LogResourceEvent(ResourceFlowType resourceType, int amount,
            ResourceItemType itemType, string itemId,
            ResourceCurrency currency = ResourceCurrency.Coins)
        {
            // Currency and item type are sent as enum names, for example "Coins" and
            // "CustomisationItem".
            GameAnalytics.NewResourceEvent((GA_Resource.GAResourceFlowType)resourceType, currency.ToString(), amount,
                itemType.ToString(), itemId);
        }

        public static void LogBusinessEvent(string currency, int amount,
            string itemType, string itemId, string cartType, string receipt = "", string signature = "")
        {
            GameAnalytics.NewBusinessEvent(currency, amount, itemType, itemId, cartType);
        }

        public static void LogProgressEvent(ProgressionType progressionStatus, string progressionData01, string progressionData02 = null, string progressionData03 = null, int? score = null)
        {
            GA_Progression.GAProgressionStatus gaProgressionStatus = (GA_Progression.GAProgressionStatus)progressionStatus;

            // The overload that carries a score is used only when a score is supplied; a null
            // score logs the event without one.
            if (score.HasValue)
            {
                GameAnalytics.NewProgressionEvent(gaProgressionStatus, progressionData01, progressionData02, progressionData03, score.Value);
            }
            else
            {
                GameAnalytics.NewProgressionEvent(gaProgressionStatus, progressionData01, progressionData02, progressionData03);
            }
        }

        public static void LogEvent(string eventName)
        {
            GameAnalytics.NewDesignEvent(eventName);
        }

        public static void LogEvent(string eventName, float eventValue)
        {
            GameAnalytics.NewDesignEvent(eventName, eventValue);
        }

        public static void LogErrorEvent(GA_Error.GAErrorSeverity severity, string message)
        {
            GameAnalytics.NewErrorEvent(severity, message);
        }

        /// <summary>
        /// Extension method on int. The "00" format pads to at least two digits: 3 gives
        /// "Level_03", 12 gives "Level_12" and 123 gives "Level_123".
        /// </summary>
        public static string ConvertToAnalyticsLevelName(this int levelIndex)
        {
            return "Level_" + levelIndex.ToString("00");
        }
    }
}
