// STAND-IN for the Google Mobile Ads plug-in (GoogleMobileAds.Api): only the members the game calls.
// The ad network stand-in (AdNetwork) answers each request, a little later, with what a test queued
// for it, and with "No fill" when nothing is queued; the native ad loader's events come on a thread of
// their own, as the SDK's do on Android. Nothing here reaches a network.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    /// <summary>Stand-in only: what the next requests are answered with.</summary>
    public static class AdNetwork
    {
        public static Queue<object> nativeAnswers = new Queue<object>();
        public static Queue<object> bannerAnswers = new Queue<object>();
        public static Queue<object> rewardedAnswers = new Queue<object>();
        public static List<string> requestedAdUnits = new List<string>();

        /// <summary>A new start of the app: nothing queued, a new rewarded video object.</summary>
        public static void Reset()
        {
            nativeAnswers.Clear();
            bannerAnswers.Clear();
            rewardedAnswers.Clear();
            requestedAdUnits.Clear();
            RewardBasedVideoAd.Instance = new RewardBasedVideoAd();
        }

        internal static void Answer(Queue<object> answers, string adUnitId, Action<object> loaded, Action<string> failed)
        {
            requestedAdUnits.Add(adUnitId);
            object answer = answers.Count > 0 ? answers.Dequeue() : "No fill";
            GameObject timer = new GameObject("AdNetworkAnswer");
            timer.AddComponent<AnswerLater>().Set(0.2f, () =>
            {
                if (answer is string) failed((string)answer); else loaded(answer);
            });
            UnityEngine.Object.DontDestroyOnLoad(timer);
        }

        private class AnswerLater : MonoBehaviour
        {
            private float time;
            private Action answer;
            public void Set(float delay, Action action) { time = Time.time + delay; answer = action; }

            void Update()
            {
                if (Time.time >= time)
                {
                    Destroy(gameObject);
                    answer();
                }
            }
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message;
    }

    public class UnifiedNativeAdEventArgs : EventArgs
    {
        public UnifiedNativeAd nativeAd;
    }

    public class UnifiedNativeAd
    {
        private readonly string headline, callToAction;
        private readonly Texture2D icon, adChoicesLogo;
        private readonly List<Texture2D> images;
        public List<GameObject> registered = new List<GameObject>();

        public UnifiedNativeAd(string headline, string callToAction, Texture2D icon, Texture2D adChoicesLogo, List<Texture2D> images)
        {
            this.headline = headline; this.callToAction = callToAction; this.icon = icon; this.adChoicesLogo = adChoicesLogo; this.images = images;
        }

        public List<Texture2D> GetImageTextures() { return images; }
        public string GetHeadlineText() { return headline; }
        public Texture2D GetIconTexture() { return icon; }
        public string GetCallToActionText() { return callToAction; }
        public Texture2D GetAdChoicesLogoTexture() { return adChoicesLogo; }
        public bool RegisterIconImageGameObject(GameObject go) { return Register(go); }
        public bool RegisterAdChoicesLogoGameObject(GameObject go) { return Register(go); }
        public bool RegisterHeadlineTextGameObject(GameObject go) { return Register(go); }
        public bool RegisterCallToActionGameObject(GameObject go) { return Register(go); }

        public int RegisterImageGameObjects(List<GameObject> gameObjects)
        {
            int count = 0;
            foreach (GameObject go in gameObjects) if (Register(go)) count++;
            return count;
        }

        public void Destroy() { }

        private bool Register(GameObject go)
        {
            if (go == null) return false;
            registered.Add(go);
            return true;
        }
    }

    public class AdLoader
    {
        private readonly string adUnitId;
        public event EventHandler<UnifiedNativeAdEventArgs> OnUnifiedNativeAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        private AdLoader(string adUnitId) { this.adUnitId = adUnitId; }

        public class Builder
        {
            private readonly string adUnitId;
            public Builder(string adUnitId) { this.adUnitId = adUnitId; }
            public Builder ForUnifiedNativeAd() { return this; }
            public AdLoader Build() { return new AdLoader(adUnitId); }
        }

        public void LoadAd(AdRequest request)
        {
            AdNetwork.Answer(AdNetwork.nativeAnswers, adUnitId,
                ad => OnSdkThread(() => OnUnifiedNativeAdLoaded?.Invoke(this, new UnifiedNativeAdEventArgs { nativeAd = (UnifiedNativeAd)ad })),
                message => OnSdkThread(() => OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = message })));
        }

        /// <summary>The SDK's own thread: an exception thrown there is only logged.</summary>
        private static void OnSdkThread(Action callback)
        {
            Thread thread = new Thread(() =>
            {
                try { callback(); }
                catch (Exception e) { Debug.Log(e.Message); }
            });
            thread.Start();
            // Join makes the calling Unity thread wait until the handler has run, so the event is
            // complete before the answer returns. The SDK delivers its events without blocking
            // Unity's thread.
            thread.Join();
        }
    }

    public enum AdPosition { Top }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public class BannerView
    {
        private readonly string adUnitId;
        private float height;
        public event EventHandler<EventArgs> OnAdLoaded;

        /// <summary>
        /// The size and position are ignored here. The SDK uses them to size and place the banner.
        /// </summary>
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { this.adUnitId = adUnitId; }

        /// <summary>A queued banner answer is its height in pixels.</summary>
        public void LoadAd(AdRequest request)
        {
            // A failed load is dropped without any event. The SDK's BannerView reports failures
            // through an OnAdFailedToLoad event, which this class lacks.
            AdNetwork.Answer(AdNetwork.bannerAnswers, adUnitId,
                answer => { height = (float)answer; OnAdLoaded?.Invoke(this, EventArgs.Empty); },
                message => { });
        }

        /// <summary>
        /// Shows nothing, whereas in the SDK this displays the banner.
        /// </summary>
        public void Show() { }
        public float GetHeightInPixels() { return height; }
    }

    public class Reward : EventArgs
    {
    }

    public class RewardBasedVideoAd
    {
        public static RewardBasedVideoAd Instance { get; internal set; } = new RewardBasedVideoAd();
        private Reward loaded;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        /// <summary>A queued rewarded answer is the Reward the video gives when watched.</summary>
        public void LoadAd(AdRequest request, string adUnitId)
        {
            AdNetwork.Answer(AdNetwork.rewardedAnswers, adUnitId,
                answer => { loaded = (Reward)answer; },
                message => { });
        }

        public bool IsLoaded() { return loaded != null; }

        /// <summary>
        /// The reward and close events fire at once inside Show, rewarded first, and no video
        /// plays. The SDK raises them only after the user watches and closes the ad. Show with
        /// nothing loaded still fires both events, passing a null Reward.
        /// </summary>
        public void Show()
        {
            Reward reward = loaded;
            loaded = null;
            OnAdRewarded?.Invoke(this, reward);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
