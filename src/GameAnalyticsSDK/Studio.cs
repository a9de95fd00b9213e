/*
 * Holds a studio's name, ID and game list, with static helpers that build arrays of names. Each
 * game array, and by default each studio array, starts with a "-" entry. Each later name gets one
 * more trailing space than the one before, so equal names still become distinct strings.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
    public class Studio
    {
        public Studio(string name, string id, List<Game> games)
        {
            Name = name;
            ID = id;
            Games = games;
        }

        public string Name { get; private set; }
        public string ID { get; private set; }
        public List<Game> Games { get; private set; }

        public static string[] GetStudioNames(List<Studio> studios, bool addFirstEmpty = true)
        {
            // A null list returns only { "-" }, whatever addFirstEmpty is.
            if (studios == null)
            {
                return new string[] { "-" };
            }

            if (addFirstEmpty)
            {
                string[] names = new string[studios.Count + 1];
                names[0] = "-";

                string spaces = string.Empty;

                for (int i = 0; i < studios.Count; i++)
                {
                    // Example: two studios both named A give { "-", "A", "A " }; with
                    // addFirstEmpty false the result is { "A", "A " }.
                    names[i + 1] = studios[i].Name + spaces;
                    spaces += " ";
                }

                return names;
            }
            else
            {
                string[] names = new string[studios.Count];

                string spaces = string.Empty;

                for (int i = 0; i < studios.Count; i++)
                {
                    names[i] = studios[i].Name + spaces;
                    spaces += " ";
                }

                return names;
            }
        }

        public static string[] GetGameNames(int index, List<Studio> studios)
        {
            // index must fall within studios; a null list or a studio without games gives only {
            // "-" }.
            if (studios == null || studios[index].Games == null)
            {
                return new string[] { "-" };
            }

            // Position i in the result holds game i - 1, because "-" takes position 0.
            string[] names = new string[studios[index].Games.Count + 1];
            names[0] = "-";

            string spaces = string.Empty;

            for (int i = 0; i < studios[index].Games.Count; i++)
            {
                names[i + 1] = studios[index].Games[i].Name + spaces;
                spaces += " ";
            }

            return names;
        }
    }
}
