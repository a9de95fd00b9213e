// Stand-in for UnityEngine.Screen and SleepTimeout (Unity can't be had here): the screen of a phone
// held landscape. Its size and density are settings of the host (environment variables UNITY_SCREEN_WIDTH,
// UNITY_SCREEN_HEIGHT, UNITY_SCREEN_DPI; default 1920 x 1080 pixels at 420 dpi); sleepTimeout keeps
// the value set on it.
using System;
using System.Globalization;

namespace UnityEngine
{
    public static class SleepTimeout
    {
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get { return (int)Setting("UNITY_SCREEN_WIDTH", 1920f); } }
        public static int height { get { return (int)Setting("UNITY_SCREEN_HEIGHT", 1080f); } }
        public static float dpi { get { return Setting("UNITY_SCREEN_DPI", 420f); } }

        /// <summary>Seconds without input before the screen dims, or a SleepTimeout value; the device's own setting at start.</summary>
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        static float Setting(string name, float fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed) && parsed > 0f ? parsed : fallback;
        }
    }
}
