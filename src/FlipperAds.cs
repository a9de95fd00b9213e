/*
 * Runs the rewarded-ad flow on top of TorusAds. While it waits for ads to become available, it
 * shows a waiting screen and spins a progress indicator every frame. If the wait runs out, it
 * reports failure through AdvertisementFailed with localised texts. Otherwise it starts a second
 * timed wait, keeps that coroutine's handle in timeoutCoroutine, and asks Supersonic.Agent to show
 * a rewarded video. While an ad is open, music and sound effects are muted without saving, and on
 * close they are restored from the saved settings.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
    public class FlipperAds : TorusAds
    {
        public Image progressIndicator;
        public float progressRotationSpeed = 360f;

        protected override void Awake()
        {
            base.Awake();

            // Sends the base class's messages to the offline messages list of the screen messages
            // UI. This is set after base.Awake has run.
            torusMessageDisplayCallback = UI.Instance.ScreenMessages.AddOfflineMessages;
        }

        public override IEnumerator WaitForAdInitialisation()
        {
            waitingScreen.SetActive(true);

            float timer = 0.0f;

            RectTransform progressIndicatorRectTransform = progressIndicator.GetComponent<RectTransform>();
            // The loop ends when ads become available or when timer passes timeOutTime, whichever
            // comes first. For example, a timeOutTime of 10 at 60 fps is about 600 frames, and a
            // speed of 360 turns the indicator once per second.
            while (timer <= timeOutTime && !AdsAvailable)
            {
                progressIndicatorRectTransform.Rotate(Vector3.forward, progressRotationSpeed * Time.deltaTime);
                timer += Time.deltaTime;
                yield return null;
            }

            waitingScreen.SetActive(false);

            // Reports failure only when the wait ended without an ad.
            if (timer > timeOutTime && !AdsAvailable)
            {
                AdvertisementFailed(HelperFunctions.Localise("hud_timeout"), HelperFunctions.Localise("hud_ads_timeout"), onAdvertisementCompleteCallback);
            }
            else
            {
                // The handle is stored so the running timeout is reachable from outside this
                // coroutine.
                timeoutCoroutine = StartCoroutine(WaitForTimeout());
                Supersonic.Agent.showRewardedVideo();
            }
        }

        public override IEnumerator WaitForTimeout()
        {
            waitingScreen.SetActive(true);

            float timer = 0.0f;

            RectTransform progressIndicatorRectTransform = progressIndicator.GetComponent<RectTransform>();
            while (timer <= timeOutTime)
            {
                progressIndicatorRectTransform.Rotate(Vector3.forward, progressRotationSpeed * Time.deltaTime);
                timer += Time.deltaTime;
                yield return null;
            }

            waitingScreen.SetActive(false);

            // The loop above exits only once timer exceeds timeOutTime, so this branch is taken
            // whenever the coroutine gets this far.
            if (timer > timeOutTime)
            {
                AdvertisementFailed(HelperFunctions.Localise("hud_timeout"), HelperFunctions.Localise("hud_ads_timeout"), onAdvertisementCompleteCallback);
                // Clearing the callback and the handle leaves no completion pending after a
                // timeout.
                onAdvertisementCompleteCallback = null;
                timeoutCoroutine = null;
            }
        }

        protected override void OnRewardedVideoAdOpened()
        {
            FlipperAudioManager audioManager = FlipperAudioManager.Instance;

            // Only channels that are currently on get switched off. Passing false keeps the saved
            // settings unchanged, so the close handler can restore from them.
            if (audioManager.playMusic)
            {
                audioManager.ToggleMusic(false);
            }

            if (audioManager.playSFX)
            {
                audioManager.ToggleSFX(false);
            }

            base.OnRewardedVideoAdOpened();
        }

        protected override void OnRewardedVideoAdClosed()
        {
            FlipperAudioManager audioManager = FlipperAudioManager.Instance;

            // Restores from the saved settings rather than the playMusic and playSFX flags, which
            // the opening handler changed. ToggleMusic and ToggleSFX with their default argument
            // also write the state back to the save.
            if (SaveGameManager.Active.Music)
            {
                audioManager.ToggleMusic();
            }

            if (SaveGameManager.Active.SFX)
            {
                audioManager.ToggleSFX();
            }

            base.OnRewardedVideoAdClosed();
        }
    }
}
