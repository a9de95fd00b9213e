// Stand-in for the Supersonic rewarded video SDK's agent (the real SDK can't be had here): an ad network
// that always has a video: init succeeds and reports one available; a shown ad opens, starts, ends,
// rewards and closes over a few seconds. Its events are raised by SupersonicEvents.
using UnityEngine;

public static class Supersonic
{
    public static class Agent
    {
        /// <summary>Seconds from the ad opening to its video starting, and the video's length.</summary>
        const float StartDelay = 0.5f;
        const float VideoLength = 3f;
        const float CloseDelay = 0.5f;

        internal static bool initialised;

        public static void start()
        {
            Debug.Log("Supersonic: agent started");
        }

        public static void onPause()
        {
            SupersonicEvents.paused = true;
        }

        public static void onResume()
        {
            SupersonicEvents.paused = false;
        }

        public static void initRewardedVideo(string appKey, string userId)
        {
            if (string.IsNullOrEmpty(appKey))
            {
                Debug.Log("Supersonic: initRewardedVideo failed: no application key");
                SupersonicEvents.Post(0f, () => SupersonicEvents.RaiseInitFail(new SupersonicError(1, "No application key")));
                return;
            }
            Debug.Log("Supersonic: initRewardedVideo for user " + userId);
            SupersonicEvents.Post(0f, () =>
            {
                initialised = true;
                SupersonicEvents.RaiseInitSuccess();
                SupersonicEvents.RaiseAvailabilityChanged(true);
            });
        }

        public static void showRewardedVideo()
        {
            if (!initialised)
            {
                Debug.LogWarning("Supersonic: showRewardedVideo before rewarded video is initialised");
                return;
            }
            if (SupersonicEvents.AdShowing)
            {
                Debug.LogWarning("Supersonic: showRewardedVideo while an ad is showing");
                return;
            }
            Debug.Log("Supersonic: showRewardedVideo");
            SupersonicPlacement placement = new SupersonicPlacement("DefaultRewardedVideo", "Virtual Item", 1);
            SupersonicEvents.Post(0f, SupersonicEvents.RaiseAdOpened, true);
            SupersonicEvents.Post(StartDelay, SupersonicEvents.RaiseVideoStart, true);
            SupersonicEvents.Post(StartDelay + VideoLength, () =>
            {
                SupersonicEvents.RaiseVideoEnd();
                SupersonicEvents.RaiseAdRewarded(placement);
            }, true);
            SupersonicEvents.Post(StartDelay + VideoLength + CloseDelay, SupersonicEvents.RaiseAdClosed, true);
        }
    }
}

/// <summary>For tests only: back to a fresh start of the SDK: not initialised, no pending events, no subscribers.</summary>
public static class SupersonicTestControls
{
    public static void Reset()
    {
        Supersonic.Agent.initialised = false;
        SupersonicEvents.paused = false;
        SupersonicEvents.DropPending();
        SupersonicEvents.ClearSubscribers();
    }
}
