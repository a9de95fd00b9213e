// Stand-in for UnityEngine.Application (Unity can't be had here). persistentDataPath and the system
// language are settings (environment variables UNITY_PERSISTENT_DATA_PATH and UNITY_SYSTEM_LANGUAGE);
// OpenURL only records the address it was asked to open.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, isPlaying is always true. The data path falls back to a Flipper folder under
    /// the local application data, and every read creates it.
    /// </summary>
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown, Hungarian = 18
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>The addresses OpenURL was asked to open, in order.</summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        internal static void RaiseLog(string text, LogType type)
        {
            LogCallback handler = logMessageReceived;
            // The stack trace is always empty here, whereas Unity passes the log's stack trace.
            if (handler != null) handler(text, "", type);
        }

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Flipper");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public static SystemLanguage systemLanguage
        {
            get
            {
                string value = Environment.GetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE");
                // An unset or unknown name gives English here, whereas Unity reports the device's
                // language.
                return Enum.TryParse(value, true, out SystemLanguage language) ? language : SystemLanguage.English;
            }
        }

        public static bool isPlaying { get { return true; } }
        public static string bundleIdentifier { get; set; } = "com.briteto.flipper";
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }
    }
}
