using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Briteto;

namespace Briteto {
	/// <summary>
	/// Localisation manager.
	/// This scipt handles the loading of localised text at startup as well as a static get function 
	/// for getting the localised text based on its id.
	/// 
	/// The current language is taken from the device's system language.
    /// 
    /// Supported Languages are: en_us, en_gb, fr, fr_ca, it, de, es, es_mx.
	/// </summary>
	public class LocalisationManager : Singleton<LocalisationManager> {

		/// <summary>
		/// The Common localised data file all localised text is loaded from.
		/// </summary>

		private TextAsset localisedTextFile;
		private Dictionary<string, string> localisedText;


        // Add new languages to this array.
        public readonly static string[] SupportedLanguages = { "en_us", "en_gb", "fr", "fr_ca", "it", "de", "es", "es_mx" };

        /// <summary>
        /// Initialise this instance.
        /// This should only be called from the LoadScene otherwise this singleton may not yet be
        /// created.
        /// </summary>
        public static void Initialise() {
            // Without an instance nothing is loaded, and no retry is made.
            LocalisationManager instance = LocalisationManager.Instance;
            if (instance == null) {
                return;
            }

            Singleton<LocalisationManager>.Instance.StartCoroutine(Singleton<LocalisationManager>.Instance.InitialiseCoroutine());
        }

        public IEnumerator InitialiseCoroutine() {
            // The load is asynchronous. Until this coroutine finishes, localisedText stays null
            // and Get returns each id unchanged.
            ResourceRequest request = Resources.LoadAsync("Game/Localisation/Common", typeof(TextAsset));
            yield return request;

            localisedTextFile = request.asset as TextAsset;

            // This code must match a header cell exactly, including case, or column 1 is used.
            string language = GetSupportedSystemLanguageCode();
            localisedText = ReadCSV(localisedTextFile.text, language);
        }

        private string GetSupportedSystemLanguageCode() {
            // Any language not handled below falls back to en_us, so en_gb, fr_ca and es_mx are
            // never chosen here.
            string retval = SupportedLanguages[0];
            switch (Application.systemLanguage) {
                case SystemLanguage.French:
                    retval = "fr";
                    break;
                case SystemLanguage.Spanish:
                    retval = "es";
                    break;
                case SystemLanguage.German:
                    retval = "de";
                    break;
                case SystemLanguage.Italian:
                    retval = "it";
                    break;
                default:
                    break;
            }

            return retval;
        }

        protected override void Awake() {
            base.Awake();

            DontDestroy();
        }

        protected override void OnDestroy() {
            base.OnDestroy();
        }

        protected override void OnEnable() {

        }

        protected override void OnDisable() {

        }

		/// <summary>
		/// Reads the CSV file contents.
		/// Uses the localisation and common csv to build a table of all localised text.
		/// </summary>
		/// <returns>The localised text keyed by lowercase id.</returns>
		/// <param name="csvText">Localisation CSV file contents.</param>
		private static Dictionary<string, string> ReadCSV(string csvText, string language) {
            // Splits on carriage returns only. With CRLF endings each following line starts with
            // "\n", which the field pattern skips because it never matches \r or \n.
            string[] lines = csvText.Split("\r"[0]);

            int max = lines.Length;
            int maxRowLength = 0;
            string[] fields;
            for (int i = 0; i < max; i++) {
                fields = SplitCSVLine(lines[i]);
                maxRowLength = Mathf.Max(maxRowLength, fields.Length);
            }

            Dictionary<string, string> retval = new Dictionary<string, string>();

            // Column 1 is the fallback when no header cell matches the language.
            int languageIndex = 1;

            // Row 0 is the header: column 0 holds the key title and the rest hold language codes.
            fields = SplitCSVLine(lines[0]);
            int fieldsLength = fields.Length;
            for (int i = 1; i < fieldsLength; ++i) {
                if (language.Equals(fields[i])) {
                    languageIndex = i;
                    break;
                }
            }

            // Start at one to ignore the 'key' header.
            for (int i = 1; i < max; ++i) {
                fields = SplitCSVLine(lines[i]);
                // A blank line yields no fields and is skipped. A row that ends before languageIndex
                // (its last cells empty) gives an empty text.
                if (fields.Length > 0) {
                    // Lowercase the key to support case insensitivity when retrieving the key. Some keys are
                    // generated uppercase keys.
                    string key = fields[0].ToLower();
                    // The first row for a key wins. Later rows whose key matches after lowercasing
                    // are ignored.
                    if (!retval.ContainsKey(key)) {
                        retval.Add(key, languageIndex < fields.Length ? fields[languageIndex] : string.Empty);
                    }
                }
            }

            return retval;
        }

		/// <summary>
		/// Empty fields between commas are kept, but a trailing empty field is dropped: "k,,Hi"
		/// gives ["k","","Hi"] and "k,Hi," gives ["k","Hi"]. Inside quotes, commas are kept and
		/// doubled quotes stay as two characters.
		/// </summary>
		private static string[] SplitCSVLine(string line) {
		    return (
		        from System.Text.RegularExpressions.Match m in
		            System.Text.RegularExpressions.Regex.Matches(line, @"(((?<x>(?=[,]+))|""(?<x>([^""]|"""")+)""|(?<x>[^,\r\n]+)),?)",
		                System.Text.RegularExpressions.RegexOptions.ExplicitCapture)
		        select m.Groups[1].Value)
		        .ToArray();
		}

        /// <summary>
        /// Get the specified id.
        /// 
        /// This method is a helper for getting localisation strings.
        /// </summary>
        /// <param name="id">Identifier for the localised text.</param>
        public static string Get(string id) {
            LocalisationManager instance = LocalisationManager.Instance;
            string retval = id;
            // The original-case id is kept so a missing key is shown as written.
            id = id.ToLower();

            Dictionary<string, string> localisedText = instance.localisedText;
            if (localisedText != null && localisedText.ContainsKey(id)) {
                retval = localisedText[id];
            }
            return retval;
        }
    }
}
