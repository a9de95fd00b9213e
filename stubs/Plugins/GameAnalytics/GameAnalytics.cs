// Stand-in for the GameAnalytics SDK (the real SDK can't be had here): sends nothing; it keeps each event
// it is given as one line in GameAnalytics.Events (e.g. "progression Start World_00:Level_01") for tests
// to read, and logs the line.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        /// <summary>The events sent so far, one line each, oldest first; tests may read and clear it.</summary>
        public static readonly List<string> Events = new List<string>();

        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03)
        {
            Keep("progression " + progressionStatus + " " + Join(progression01, progression02, progression03));
        }

        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03, int score)
        {
            Keep("progression " + progressionStatus + " " + Join(progression01, progression02, progression03) + " score=" + score);
        }

        public static void NewResourceEvent(GA_Resource.GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Keep("resource " + flowType + " " + currency + " " + Number(amount) + " " + itemType + ":" + itemId);
        }

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
            Keep("business " + currency + " " + amount + " " + itemType + ":" + itemId + " cart=" + cartType);
        }

        public static void NewDesignEvent(string eventName)
        {
            Keep("design " + eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Keep("design " + eventName + " " + Number(eventValue));
        }

        public static void NewErrorEvent(GA_Error.GAErrorSeverity severity, string message)
        {
            Keep("error " + severity + " " + message);
        }

        static string Join(string a, string b, string c)
        {
            string joined = a;
            if (!string.IsNullOrEmpty(b)) joined += ":" + b;
            if (!string.IsNullOrEmpty(c)) joined += ":" + c;
            return joined;
        }

        static string Number(float value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        static void Keep(string line)
        {
            Events.Add(line);
            Debug.Log("GameAnalytics: " + line);
        }
    }

    public class GA_Progression
    {
        public enum GAProgressionStatus
        {
            Undefined = 0,
            Start = 1,
            Complete = 2,
            Fail = 3
        }
    }

    public class GA_Resource
    {
        public enum GAResourceFlowType
        {
            Undefined = 0,
            Source = 1,
            Sink = 2
        }
    }

    public class GA_Error
    {
        public enum GAErrorSeverity
        {
            Undefined = 0,
            Debug = 1,
            Info = 2,
            Warning = 3,
            Error = 4,
            Critical = 5
        }
    }

    /// <summary>A game of a studio's GameAnalytics account, as the settings list it.</summary>
    public class Game
    {
        public string Name { get; private set; }
    }
}
