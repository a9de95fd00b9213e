// Stand-in for the Supersonic SDK's event receiver (the real SDK can't be had here): the MonoBehaviour the
// game adds, with the static events it subscribes to; its Update raises the agent's queued events when
// their time (unscaled game time, as an ad plays on while the game is paused) has come, never on the frame
// that queued them, and not while the app is paused.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SupersonicEvents : MonoBehaviour
{
    public static event Action onRewardedVideoInitSuccessEvent;
    public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<bool> onVideoAvailabilityChangedEvent;
    public static event Action onVideoStartEvent;
    public static event Action onVideoEndEvent;

    class Pending
    {
        public int frame;
        public float at;
        public Action raise;
        public bool ad;
    }

    static readonly List<Pending> pending = new List<Pending>();
    internal static bool paused;

    /// <summary>True while a shown ad has events still to come.</summary>
    internal static bool AdShowing
    {
        get
        {
            DropIfEngineReset();
            return pending.Exists(p => p.ad);
        }
    }

    internal static void Post(float delay, Action raise, bool ad = false)
    {
        DropIfEngineReset();
        pending.Add(new Pending { frame = Time.frameCount, at = Time.unscaledTime + delay, raise = raise, ad = ad });
    }

    internal static void DropPending()
    {
        pending.Clear();
    }

    /// <summary>Events queued before the engine's clock was reset (a new scene run) are dropped.</summary>
    static void DropIfEngineReset()
    {
        pending.RemoveAll(p => p.frame > Time.frameCount);
    }

    internal static void ClearSubscribers()
    {
        onRewardedVideoInitSuccessEvent = null;
        onRewardedVideoInitFailEvent = null;
        onRewardedVideoAdOpenedEvent = null;
        onRewardedVideoAdClosedEvent = null;
        onRewardedVideoAdRewardedEvent = null;
        onVideoAvailabilityChangedEvent = null;
        onVideoStartEvent = null;
        onVideoEndEvent = null;
    }

    void Update()
    {
        if (paused) return;
        DropIfEngineReset();
        foreach (Pending p in pending.ToArray())
        {
            if (p.frame >= Time.frameCount || p.at > Time.unscaledTime || !pending.Remove(p)) continue;
            try
            {
                p.raise();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    internal static void RaiseInitSuccess() { Debug.Log("Supersonic: rewarded video initialised"); onRewardedVideoInitSuccessEvent?.Invoke(); }
    internal static void RaiseInitFail(SupersonicError error) { onRewardedVideoInitFailEvent?.Invoke(error); }
    internal static void RaiseAvailabilityChanged(bool available) { Debug.Log("Supersonic: video available " + available); onVideoAvailabilityChangedEvent?.Invoke(available); }
    internal static void RaiseAdOpened() { Debug.Log("Supersonic: ad opened"); onRewardedVideoAdOpenedEvent?.Invoke(); }
    internal static void RaiseVideoStart() { Debug.Log("Supersonic: video started"); onVideoStartEvent?.Invoke(); }
    internal static void RaiseVideoEnd() { Debug.Log("Supersonic: video ended"); onVideoEndEvent?.Invoke(); }
    internal static void RaiseAdRewarded(SupersonicPlacement placement) { Debug.Log("Supersonic: rewarded " + placement); onRewardedVideoAdRewardedEvent?.Invoke(placement); }
    internal static void RaiseAdClosed() { Debug.Log("Supersonic: ad closed"); onRewardedVideoAdClosedEvent?.Invoke(); }
}
