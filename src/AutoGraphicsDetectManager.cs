using UnityEngine;

namespace Briteto {

    public static class AutoGraphicsDetectManager {

        //	This function attempts to set the correct graphics settings level for the application.
        // 	The user can also pass in two parameters for a minimum and a maximum allowed quality level.
        public static void AutoDetectGraphicsQuality(int minQuality = 0, int maxQuality = 1000, bool applyExpensiveChanges = true) {
            //	make sure that our min and max quality values are defined in the working range
            int maxQualityLevel = Mathf.Min(maxQuality, (QualitySettings.names.Length - 1));
            // Holds the lowest level allowed: minQuality, but never below 0.
            int minQualityLevel = Mathf.Max(minQuality, 0);

            //	Start from the middle of the allowed range.
            int newQualLevel = Mathf.CeilToInt((minQualityLevel + maxQualityLevel) / 2f);

            //	Adjust dynamic range based on device DPI 
            float deviceDPI = Screen.dpi;
            //	in case the target platform doesn't support DPI reporting:
            if(deviceDPI == 0) {
                // The fallback lands in the lowest band, so an unknown DPI costs two levels.
                deviceDPI = 200f;
            }
            if(deviceDPI >= 500f) {
                newQualLevel++;
            }
            else if(deviceDPI >= 400f) {
                newQualLevel = newQualLevel;
            }
            else if(deviceDPI >= 300f) {
                newQualLevel--;
            }
            else {
                newQualLevel = newQualLevel - 2;
            }

            //	Check against number of processor cores
            int processorCount = SystemInfo.processorCount;
            if(processorCount >= 6) {
                newQualLevel++;
            }
            else if(processorCount >= 4) {
                newQualLevel = newQualLevel;
            }
            else {
                newQualLevel--;
            }

            //	Check against the amount of available RAM
            if(SystemInfo.graphicsMemorySize + SystemInfo.systemMemorySize < 768) {
                // Less than 768 MB of graphics and system memory combined drops straight to the
                // lowest allowed level.
                newQualLevel = minQualityLevel;
            }

            //	Check against depth render texture support
            bool supports_ImageEffects = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth);
            if(!supports_ImageEffects) {
                newQualLevel = minQualityLevel;
            }

            //	Make sure that the adjustment didn't exceed our allowed range
            newQualLevel = Mathf.Min(maxQualityLevel, newQualLevel);
            // Max is applied after Min, so when minQuality exceeds the top level the floor wins.
            newQualLevel = Mathf.Max(minQualityLevel, newQualLevel);

            SetQualityLevel(newQualLevel, applyExpensiveChanges);
            SetFrameRate(newQualLevel, minQualityLevel, maxQualityLevel);
        }

        public static void SetQualityLevel(int qualityLevel, bool applyExpensiveChanges) {
            QualitySettings.SetQualityLevel(qualityLevel, applyExpensiveChanges);
        }

        public static void SetFrameRate(int qualityLevel, int minQuality, int maxQuality, float highEndPercentage = .66f) {
            float percFinalQualityLevel = 0;
            if(maxQuality != minQuality) {
                // This is the position within the allowed range; level 4 in 0..5 gives 0.8, above
                // .66, so 60 fps. Equal bounds leave 0 and give 30 fps.
                percFinalQualityLevel = ((float)(qualityLevel - minQuality) / (maxQuality - minQuality));
            }

            //	Now set the frame rate
            if(percFinalQualityLevel > highEndPercentage) {
                Application.targetFrameRate = 60;
            }
            else {
                Application.targetFrameRate = 30;
                // Unity ignores targetFrameRate while vSync is on, so vSync is turned off for the
                // 30 fps cap to apply.
                QualitySettings.vSyncCount = 0;
            }
        }

		// Sets the screen sleep timeout; a duration of zero or less disables sleeping.
        // Unless forceOverrideDeviceSettings is true, nothing changes when the device's own timeout is disabled,
        // and a shorter duration than the device's own timeout is raised to it.
		public static void SetSleepTimeOut(int timeOutDuration, bool forceOverrideDeviceSettings = false) {
			int initialScreenTimeOut = Screen.sleepTimeout;
            //	make a -ve number consistent
            if(timeOutDuration <= 0) {
                // -1 matches SleepTimeout.NeverSleep, so any non-positive input means never sleep.
                timeOutDuration = -1;
            }
            if(!forceOverrideDeviceSettings) {
                if(initialScreenTimeOut <= 0) {
                    // A device that never sleeps keeps that setting.
                    return;
                }
                if(timeOutDuration != -1) {
				    // Never shortens the device's own timeout; NeverSleep passes through
				    // unchanged.
				    timeOutDuration = Mathf.Max(initialScreenTimeOut, timeOutDuration);
                }
			}
			Screen.sleepTimeout = timeOutDuration;
        }

        public static bool IsUnityVersion5Point3AndAbove() {
            return true;
        }
    }
}
