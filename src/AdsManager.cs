/*
 * Manages a top banner and a rewarded video through the Google Mobile Ads API. Start hooks the
 * video's reward and close events and requests the first video, and each close requests the next,
 * so a video is usually loaded by the time IsVideoRewardAvailable is called. A reward of type
 * Choice unlocks the answer stored in ChoiceButton.currentAnswerForUnlocking, which must be set
 * before the video is shown. Each banner load stores the banner's pixel height in
 * GlobalVariables.realBannerHeight and asks StoryManager, when one exists, to fit its interface to
 * it.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;

/// <summary>
/// AdMob ids, the banner and the rewarded video. Kept across scene loads with the other persistent
/// objects. An empty native ad id turns those ads off.
/// </summary>
public class AdsManager : MonoBehaviour
{
    public string chapterNativeAdMobId = "ca-app-pub-3940256099942544/2247696110";
    public string popupNativeAdMobId = "ca-app-pub-3940256099942544/2247696110";
    public string bannerAdMobId = "ca-app-pub-3940256099942544/6300978111";
    public string rewardedVideoAdMobId = "ca-app-pub-3940256099942544/5224354917";

    /// <summary>
    /// Static, so the loaded state outlives this component; Start resets it to false.
    /// </summary>
    public static bool bannerShowing;

    public enum RewardVideoType { Choice }

    private BannerView bannerView;
    private RewardBasedVideoAd rewardBasedVideo;
    private RewardVideoType currentRewardVideoType;

    private static AdsManager instance;

    public static AdsManager Instance
    {
        get
        {
            if (instance == null)
            {
                // Looked up once and cached; it stays null while no AdsManager exists, so the next
                // access searches again.
                instance = FindObjectOfType(typeof(AdsManager)) as AdsManager;
            }
            return instance;
        }
    }

    void Start()
    {
        bannerShowing = false;
        rewardBasedVideo = RewardBasedVideoAd.Instance;
        rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
        rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
        RequestRewardBasedVideo();
    }

    public void ShowBanner()
    {
        if (GlobalVariables.removeAdsBought || !GlobalVariables.allowBannerShowing)
        {
            return;
        }

        if (bannerView == null)
        {
            // Created once and reused, so the loaded handler is attached only once.
            bannerView = new BannerView(bannerAdMobId, AdSize.SmartBanner, AdPosition.Top);
            bannerView.OnAdLoaded += HandleBannerLoaded;
        }

        // A banner that never loaded is requested again.
        if (bannerShowing)
        {
            bannerView.Show();
            // Show does not raise OnAdLoaded, so the handler is called directly to refresh the
            // stored height and the layout.
            HandleBannerLoaded(bannerView, EventArgs.Empty);
        }
        else
        {
            bannerView.LoadAd(new AdRequest.Builder().Build());
        }
    }

    public float GetBannerHeight()
    {
        return GlobalVariables.realBannerHeight;
    }

    /// <summary>
    /// Shows the rewarded video when one is loaded; otherwise tells the player there is none.
    /// </summary>
    public void IsVideoRewardAvailable(RewardVideoType type)
    {
        if (rewardBasedVideo.IsLoaded())
        {
            // Stored before Show so the reward handler knows what the video was for.
            currentRewardVideoType = type;
            rewardBasedVideo.Show();
        }
        else
        {
            StoryManager.Instance.VideoNotAvailablePopup();
            RequestRewardBasedVideo();
        }
    }

    void RequestRewardBasedVideo()
    {
        rewardBasedVideo.LoadAd(new AdRequest.Builder().Build(), rewardedVideoAdMobId);
    }

    void HandleBannerLoaded(object sender, EventArgs args)
    {
        bannerShowing = true;
        GlobalVariables.realBannerHeight = bannerView.GetHeightInPixels();
        if (StoryManager.Instance != null)
        {
            StoryManager.Instance.RegulateInterfaceHeight(true);
        }
    }

    void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        if (currentRewardVideoType == RewardVideoType.Choice)
        {
            ChoiceButton.currentAnswerForUnlocking.AnswerUnlocked();
        }
    }

    void HandleRewardBasedVideoClosed(object sender, EventArgs args)
    {
        RequestRewardBasedVideo();
    }
}
