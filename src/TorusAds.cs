using UnityEngine;
using System;
using System.Collections;

namespace Briteto
{
    /// <summary>
    /// This class also requires a Supersonic prefab
    /// </summary>
    public class TorusAds : TorusBehaviour
    {
        /// <summary>
        /// Result passed to the completion callback; the code here only ever reports Finished or
        /// Failed.
        /// </summary>
        public enum AdResult
        {
            Failed,
            Skipped,
            Finished,
            Unsupported
        }

        public enum SupersonicStatus
        {
            Uninitialized,
            Success,
            Failed
        }
        protected delegate void TorusMessagingDisplay(TorusMessage message);

        /// <summary>
        /// The Android key is the only one passed to initRewardedVideo; appKeyIOS is never read
        /// here.
        /// </summary>
        public string appKeyAndroid = "ANDROID_APPLICATION_KEY";
        public string appKeyIOS = "IOS_APPLICATION_KEY";
        public Action<AdResult> onAdvertisementCompleteCallback;

        public GameObject waitingScreen;

        protected TorusMessagingDisplay torusMessageDisplayCallback;
        protected Coroutine timeoutCoroutine;

        public float timeOutTime = 15f;

        public static TorusAds Instance
        {
            get;
            protected set;
        }
        public SupersonicStatus SupersonicInitialisationStatus
        {
            get;
            protected set;
        }
        public bool AdsAvailable
        {
            get;
            protected set;
        }
        public bool SupersonicInitialised
        {
            get { return SupersonicStatus.Success == SupersonicInitialisationStatus; }
        }
        public string uniqueUserID
        {
            get;
            protected set;
        }

        protected override void Awake()
        {
            // Set without any check, so the most recently woken instance becomes Instance.
            Instance = this;
            AdsAvailable = false;
            SupersonicInitialisationStatus = SupersonicStatus.Uninitialized;
            uniqueUserID = SystemInfo.deviceUniqueIdentifier;


            // Added here if missing so that the SDK events have a receiver object.
            if (null == GetComponent<SupersonicEvents>())
            {
                TDebug.LogWarning(gameObject.name + " needs the SuperSonicEvents.cs script attached to it! Attaching now, but please fix.");
                gameObject.AddComponent<SupersonicEvents>();
            }

            //Bind the Supersonic events to their appropriate methods
            SupersonicEvents.onRewardedVideoInitSuccessEvent += OnRewardedVideoInitSuccess;
            SupersonicEvents.onRewardedVideoInitFailEvent += OnRewardedVideoInitFail;
            SupersonicEvents.onRewardedVideoAdOpenedEvent += OnRewardedVideoAdOpened;
            SupersonicEvents.onRewardedVideoAdClosedEvent += OnRewardedVideoAdClosed;
            SupersonicEvents.onRewardedVideoAdRewardedEvent += OnRewardedVideoAdRewarded;


            SupersonicEvents.onVideoAvailabilityChangedEvent += OnVideoAvailabilityChanged;
            SupersonicEvents.onVideoStartEvent += OnVideoStart;
            SupersonicEvents.onVideoEndEvent += OnVideoEnd;




            // The agent is started before rewarded video is initialised.
            Supersonic.Agent.start();
            Initialise();
        }

        public void OnApplicationPause(bool pause)
        {
            OnPause(pause);
        }

        /// <summary>
        /// Static, so it can forward pause and resume to the SDK without an instance.
        /// </summary>
        public static void OnPause(bool paused)
        {
            if (paused)
            {
                Supersonic.Agent.onPause();
            }
            else
            {
                Supersonic.Agent.onResume();
            }
        }

        /// <summary>
        /// Shows an ad at once when one is available; otherwise waits for initialisation, retrying
        /// it after a failure, or reports a timeout. Every path ends in the callback with Finished
        /// or Failed, except a closed ad with no reward.
        /// </summary>
        public virtual void ShowRewardedVideoAd(Action<AdResult, object> onAdvertisementComplete, object attachedData = null)
        {
            //Store this to be called later since the Supersonic event declaration doesn't support this
            //The attachedData isn't modified here, just passed on to the advertisementComplete callback
            onAdvertisementCompleteCallback = (result) => { onAdvertisementComplete(result, attachedData); };

            if (AdsAvailable)
            {
                // Started before the show call so the waiting screen and timer are running if the
                // SDK does not respond.
                timeoutCoroutine = StartCoroutine(WaitForTimeout());

                Supersonic.Agent.showRewardedVideo();
            }
            else
            {
                if (!SupersonicInitialised)
                {
                    if (SupersonicStatus.Failed == SupersonicInitialisationStatus)
                    {
                        Initialise();
                    }

                    StartCoroutine(WaitForAdInitialisation());
                }
                else
                {
                    // Initialised but with no ad available, the failure is reported straight away
                    // using the timeout message.
                    AdvertisementFailed(LocalisationManager.Get("hud_timeout"), LocalisationManager.Get("hud_ads_timeout"), onAdvertisementCompleteCallback);
                }
            }
        }

        protected virtual void OnRewardedVideoInitSuccess()
        {
            SupersonicInitialisationStatus = SupersonicStatus.Success;
        }

        /// <summary>
        /// Occurs after the init() method has failed to complete
        /// </summary>
        /// <param name="error">Error.</param>
        protected virtual void OnRewardedVideoInitFail(SupersonicError error)
        {
            TDebug.LogError("Supersonic Ads failed to initialise. Error: " + error.getErrorCode() + "\nError description: " + error.getDescription());
            SupersonicInitialisationStatus = SupersonicStatus.Failed;
        }

        /// <summary>
        /// Occurs when an ad has successfully loaded and the ad window has been opened
        /// </summary>
        protected virtual void OnRewardedVideoAdOpened()
        {
            //If this event has fired, it means that something acknowledged the ad request, so stop waiting for the ad to load
            if (null != timeoutCoroutine)
            {
                StopCoroutine(timeoutCoroutine);
            }
        }

        /// <summary>
        /// Occurs when the ad window has been closed
        /// </summary>
        protected virtual void OnRewardedVideoAdClosed()
        {
            if (null != waitingScreen)
            {
                waitingScreen.SetActive(false);
            }
        }

        /// <summary>
        /// Occurs when the user fulfills the ad's requirements and receives the defined reward
        /// </summary>
        /// <param name="placement">Placement.</param>
        protected virtual void OnRewardedVideoAdRewarded(SupersonicPlacement placement)
        {
            if (null != waitingScreen)
            {
                waitingScreen.SetActive(false);
            }

            if (null != onAdvertisementCompleteCallback)
            {
                onAdvertisementCompleteCallback(AdResult.Finished);
                // Cleared so that a repeated reward event cannot fire the callback twice.
                onAdvertisementCompleteCallback = null;
            }
        }

        /// <summary>
        /// Occurs when video availability changes from available to unavailable or unavailable to available
        /// </summary>
        /// <param name="available">True when video is available, false if not</param>
        protected virtual void OnVideoAvailabilityChanged(bool available)
        {
            AdsAvailable = available;
        }

        /// <summary>
        /// Occurs when the Supersonic Ad Video experience starts.
        /// </summary>
        protected virtual void OnVideoStart()
        {
        }

        /// <summary>
        /// Occurs when the Supersonic Ad Video experience ends.
        /// </summary>
        protected virtual void OnVideoEnd()
        {
        }

        /// <summary>
        /// Polls every frame for up to timeOutTime seconds for an ad (initialisation and
        /// availability), then either shows the ad or reports failure.
        /// </summary>
        public virtual IEnumerator WaitForAdInitialisation()
        {
            if (null != waitingScreen)
            {
                waitingScreen.SetActive(true);
            }

            float timer = 0f;
            while (timer <= timeOutTime && !AdsAvailable)
            {
                timer += Time.deltaTime;
                yield return null;
            }

            if (null != waitingScreen)
            {
                waitingScreen.SetActive(false);
            }

            // The timer check separates a timeout from an ad becoming available on the last
            // frame.
            if (timer > timeOutTime && !AdsAvailable)
            {
                AdvertisementFailed(LocalisationManager.Get("hud_timeout"), LocalisationManager.Get("hud_ads_timeout"), onAdvertisementCompleteCallback);
            }
            else
            {
                // Shown once initialisation has succeeded and an ad is available, with the same
                // timeout as an ad shown at once.
                timeoutCoroutine = StartCoroutine(WaitForTimeout());
                Supersonic.Agent.showRewardedVideo();
            }
        }

        /// <summary>
        /// Always runs the full timeOutTime unless stopped from outside, then reports failure;
        /// OnRewardedVideoAdOpened is what stops it.
        /// </summary>
        public virtual IEnumerator WaitForTimeout()
        {
            if (null != waitingScreen)
            {
                waitingScreen.SetActive(true);
            }

            float timer = 0f;

            do
            {
                timer += Time.deltaTime;
                yield return null;
            }
            while (timer <= timeOutTime);

            if (null != waitingScreen)
            {
                waitingScreen.SetActive(false);
            }

            if (timer > timeOutTime)
            {
                AdvertisementFailed(LocalisationManager.Get("hud_timeout"), LocalisationManager.Get("hud_ads_timeout"), onAdvertisementCompleteCallback);
                // Cleared so that an ad the SDK still opens and rewards later cannot report Finished too.
                onAdvertisementCompleteCallback = null;
                timeoutCoroutine = null;
            }
        }

        /// <summary>
        /// The message is shown only if a display callback has been assigned; the caller's callback
        /// still runs without one.
        /// </summary>
        protected virtual void AdvertisementFailed(string msgTitle, string msgBody, Action<AdResult> callback)
        {
            TorusMessage message = new TorusMessage();

            message.body = msgBody;
            message.heading = msgTitle;

            if (torusMessageDisplayCallback != null)
            {
                torusMessageDisplayCallback(message);
            }

            if (null != callback)
            {
                callback(AdResult.Failed);
            }
        }

        protected void Initialise()
        {
            Supersonic.Agent.initRewardedVideo(appKeyAndroid, uniqueUserID);
        }

        /// <summary>
        /// Unbinds the Supersonic events bound in Awake, so a destroyed instance gets none.
        /// </summary>
        protected override void OnDestroy()
        {
            SupersonicEvents.onRewardedVideoInitSuccessEvent -= OnRewardedVideoInitSuccess;
            SupersonicEvents.onRewardedVideoInitFailEvent -= OnRewardedVideoInitFail;
            SupersonicEvents.onRewardedVideoAdOpenedEvent -= OnRewardedVideoAdOpened;
            SupersonicEvents.onRewardedVideoAdClosedEvent -= OnRewardedVideoAdClosed;
            SupersonicEvents.onRewardedVideoAdRewardedEvent -= OnRewardedVideoAdRewarded;
            SupersonicEvents.onVideoAvailabilityChangedEvent -= OnVideoAvailabilityChanged;
            SupersonicEvents.onVideoStartEvent -= OnVideoStart;
            SupersonicEvents.onVideoEndEvent -= OnVideoEnd;
            base.OnDestroy();
        }

        protected override void OnEnable()
        {
        }
        protected override void OnDisable()
        {
        }
    }
}
