/*
 * Tests for the three native ad views, the ads placed in the main scene's chapter list and the
 * chapter banner, each driven by queuing answers on AdNetwork and then running frames through
 * Player. Each test starts the game first; the ones that need the cross-promotion fall-back also
 * set up the dual ad. The View helper builds a view inactive, sets its fields, then activates it.
 * Showing reduces a view to the one holder it displays, so each assertion names a single state.
 */
using System.Collections.Generic;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The native ad views, the chapter list's ads and the banner on the ad network stand-in.</summary>
public class AdsTests
{
    /// <summary>
    /// Builds an ad with every asset by default, using 1x1 textures. Each false flag leaves that
    /// asset null, and a false cover flag gives an empty cover list. The failure cases below turn
    /// off one asset at a time this way.
    /// </summary>
    static UnifiedNativeAd Ad(bool headline = true, bool callToAction = true, bool icon = true, bool adChoices = true, bool cover = true)
    {
        return new UnifiedNativeAd(headline ? "Play now" : null, callToAction ? "Install" : null, icon ? new Texture2D(1, 1) : null,
            adChoices ? new Texture2D(1, 1) : null, cover ? new List<Texture2D> { new Texture2D(1, 1) } : new List<Texture2D>());
    }

    /// <summary>A view built as the scenes build it, activated as a scene object.</summary>
    static T View<T>(bool requestAdAtAwake = false) where T : NativeAdBase, new()
    {
        // Unity defers Awake on a component added to an inactive object until activation. Because
        // the object starts inactive, the reflected requestAdAtAwake value is already set when
        // Awake reads it.
        GameObject go = new GameObject("AdView");
        go.SetActive(false);
        // Only the scroll view gets a SpriteRenderer before it is built.
        if (typeof(T) == typeof(NativeAdScroll)) go.AddComponent<SpriteRenderer>();
        T view = Scenes.BuildNativeAdView(go.AddComponent<T>());
        // The null-conditional skips view types that have no requestAdAtAwake field, so the
        // argument is ignored for them.
        typeof(T).GetField("requestAdAtAwake")?.SetValue(view, requestAdAtAwake);
        go.SetActive(true);
        Player.Frame();
        return view;
    }

    /// <summary>
    /// Checks the holders in a fixed order, admob, then cross-promo, then loading. If more than one
    /// were active, the earlier one would be reported.
    /// </summary>
    static string Showing(NativeAdBase view)
    {
        return view.admobNativeAdHolder.activeSelf ? "admob" : view.crossPromoNativeAdHolder.activeSelf ? "crosspromo" : view.loadingHolder.activeSelf ? "loading" : "none";
    }

    static void AllowDualAd()
    {
        // Turning on the dual ad gives the views a cross-promotion to fall back to. The URL is
        // what the cross-promo button is expected to open.
        GlobalVariables.allowDualAd = true;
        GlobalVariables.dualNativeAd = new GlobalVariables.DualNativeAds { appName = "Other game", URL = "https://example.org/other-game" };
    }

    static void StartMainScene(bool dualAd = false)
    {
        Game.Start();
        if (dualAd) AllowDualAd();
    }

    [Fact]
    public void StaticViewShowsAFilledAdWithItsAssetsRegistered()
    {
        StartMainScene();
        NativeAdStatic view = View<NativeAdStatic>();
        UnifiedNativeAd ad = Ad();
        AdNetwork.nativeAnswers.Enqueue(ad);

        view.RequestNativeAd();
        Player.Run(1f);

        Assert.Equal("admob", Showing(view));
        Assert.Equal(AdsManager.Instance.popupNativeAdMobId, AdNetwork.requestedAdUnits.Last());
        Assert.Equal("Play now", view.titleText.GetComponent<Text>().text);
        Assert.Equal("Install", view.callToActionText.GetComponent<Text>().text);
        // The asset views must be registered in exactly this order: icon, AdChoices, title, call
        // to action, first cover.
        Assert.Equal(new[] { view.icon, view.adChoice, view.titleText, view.callToActionText, view.cover[0] }, ad.registered);

        // Going back to loading and requesting again shows the ad that is already held. The
        // request count does not change, so no new ad unit is asked for.
        int requests = AdNetwork.requestedAdUnits.Count;
        view.ShowAdLoading();
        view.RequestNativeAd();
        Assert.Equal("admob", Showing(view));
        Assert.Equal(requests, AdNetwork.requestedAdUnits.Count);
    }

    [Theory]
    [InlineData("headline", false, "loading")]
    [InlineData("callToAction", true, "crosspromo")]
    [InlineData("adChoices", false, "loading")]
    [InlineData("cover", true, "crosspromo")]
    [InlineData("icon", false, "admob")]
    [InlineData("failed load", true, "crosspromo")]
    [InlineData("failed load", false, "loading")]
    public void StaticViewFallsBackWhenARequiredAssetIsMissingOrTheLoadFails(string missing, bool dualAd, string shown)
    {
        StartMainScene(dualAd);
        NativeAdStatic view = View<NativeAdStatic>();
        if (missing != "failed load")
        {
            // Each row drops one asset. Headline, AdChoices, call to action and cover are
            // required, so a missing one gives the cross-promo when a dual ad exists and loading
            // when it does not. A missing icon still shows the ad.
            AdNetwork.nativeAnswers.Enqueue(Ad(missing != "headline", missing != "callToAction", missing != "icon", missing != "adChoices", missing != "cover"));
        }

        view.RequestNativeAd();
        Player.Run(1f);

        Assert.Equal(shown, Showing(view));
    }

    [Fact]
    public void LoadingWithPriorityHoldsAFilledAdBack()
    {
        StartMainScene();
        NativeAdStatic view = View<NativeAdStatic>();
        AdNetwork.nativeAnswers.Enqueue(Ad());

        // With priority loading on, a filled ad stays behind the loading holder even after a full
        // second. Disabling priority shows it at once, with no further frames run.
        view.ShowAdLoadingWithPriority();
        view.RequestNativeAd();
        Player.Run(1f);
        Assert.Equal("loading", Showing(view));

        view.DisablePriorityAndRequestNativeAd();
        Assert.Equal("admob", Showing(view));
    }

    [Fact]
    public void StaticViewTurnsItselfOffInAChapterAndDoesNothingWithoutAnAdIdOrDualAd()
    {
        StartMainScene();
        // With an empty ad id and no dual ad, a request asks for no ad unit, and the view stays on
        // loading.
        AdsManager.Instance.popupNativeAdMobId = string.Empty;
        NativeAdStatic idle = View<NativeAdStatic>();
        int requests = AdNetwork.requestedAdUnits.Count;
        idle.RequestNativeAd();
        Assert.Equal(requests, AdNetwork.requestedAdUnits.Count);
        Assert.Equal("loading", Showing(idle));

        AdsManager.Instance.popupNativeAdMobId = "popup-id";
        Game.PlayChapter(1, "Short");
        // Inside a chapter, a view that requests at Awake deactivates its own object.
        NativeAdStatic inChapter = View<NativeAdStatic>(requestAdAtAwake: true);
        Assert.False(inChapter.gameObject.activeSelf);
    }

    [Fact]
    public void ScrollViewTakesTheChapterAdIdAndTheDualAd()
    {
        StartMainScene(dualAd: true);
        NativeAdScroll view = View<NativeAdScroll>();

        Assert.Equal(AdsManager.Instance.chapterNativeAdMobId, view.placementID);
        Assert.Equal("Other game", view.crossPromoNativeAdHolder.transform.Find("NativeAdButtonHolder/Title").GetComponent<Text>().text);
        Assert.True(view.hasDualAd);

        // The cross-promo button is invoked directly. Exactly one URL must have been opened, and
        // it is the dual ad's.
        view.crossPromoNativeAdHolder.transform.Find("NativeAdButtonHolder").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("https://example.org/other-game", Application.openedURLs.Single());
    }

    [Fact]
    public void ScrollViewShowsTheAdThatLoadedOffScreenWhenItComesOnScreenAndOnlyReshowsItLater()
    {
        StartMainScene();
        NativeAdScroll view = View<NativeAdScroll>();
        AdNetwork.nativeAnswers.Enqueue(Ad());
        // The ad answer is queued while the view is off screen, so the fill arrives while it is
        // inactive. It is shown only on the next activation.
        view.gameObject.SetActive(false);
        Player.Run(1f);

        view.gameObject.SetActive(true);
        Player.Frame();
        Assert.Equal("admob", Showing(view));

        int requests = AdNetwork.requestedAdUnits.Count;
        // Going off screen with an ad already shown switches the view back to loading. Coming back
        // reshows the same ad without a new request.
        view.gameObject.SetActive(false);
        Player.Frame();
        Assert.Equal("loading", Showing(view));
        view.gameObject.SetActive(true);
        Player.Frame();
        Assert.Equal("admob", Showing(view));
        Assert.Equal(requests, AdNetwork.requestedAdUnits.Count);
    }

    [Fact]
    public void ScrollViewWithoutAnAdShowsTheCrossPromoAndAsksAgainWhenItLeavesTheScreen()
    {
        StartMainScene(dualAd: true);
        NativeAdScroll view = View<NativeAdScroll>(requestAdAtAwake: true);
        Player.Run(1f);
        Assert.Equal("crosspromo", Showing(view));

        int requests = AdNetwork.requestedAdUnits.Count;
        // With only the cross-promo showing, going off screen sends exactly one new request.
        view.gameObject.SetActive(false);
        Player.Frame();
        Assert.Equal(requests + 1, AdNetwork.requestedAdUnits.Count);
    }

    [Theory]
    [InlineData("icon", true, "crosspromo")]
    [InlineData("headline", false, "loading")]
    [InlineData("failed load", false, "loading")]
    [InlineData("failed load", true, "crosspromo")]
    [InlineData("none", false, "admob")]
    public void MaskViewRequiresEveryAsset(string missing, bool dualAd, string shown)
    {
        StartMainScene();
        NativeAdMask view = View<NativeAdMask>();
        // The dual-ad flag is set on the view itself, not through GlobalVariables. The ad keeps
        // its call to action, AdChoices and cover, so only the headline or the icon can be
        // missing. Unlike the static view, the mask view falls back when the icon is missing.
        view.hasDualAd = dualAd;
        if (missing != "failed load")
        {
            AdNetwork.nativeAnswers.Enqueue(Ad(missing != "headline", true, missing != "icon"));
        }

        view.RequestNativeAd();
        Player.Run(1f);

        Assert.Equal(shown, Showing(view));
    }

    [Fact]
    public void ChapterListGetsOneAdAfterTheLastCompletedChapterAndIsRevealedOnTimeout()
    {
        StartMainScene();
        Transform list = MainScene.Instance.chaptersHolder;
        // After a fresh start the list's ad sits at sibling index 1. The list starts hidden.
        Assert.Equal("NativeAdScroll", list.GetChild(1).name);
        Assert.False(list.gameObject.activeSelf);

        // No answer is queued, so after 2.6 s the timeout reveals the list and sets
        // cannotLoadNativeAd.
        Player.Run(2.6f);
        Assert.True(list.gameObject.activeSelf);
        Assert.True(NativeAdChapterController.cannotLoadNativeAd);
    }

    [Fact]
    public void ChapterListShowsTheAdThatArrivedBeforeItWasRevealed()
    {
        StartMainScene();
        // The answer is queued before the scene reloads, so the list's ad fills before the list is
        // revealed. After 3 s the list is visible with that ad's texts.
        AdNetwork.nativeAnswers.Enqueue(new UnifiedNativeAd("Harbor Tours", "Book now", new Texture2D(1, 1), new Texture2D(1, 1), new List<Texture2D> { new Texture2D(1, 1) }));
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainScene");
        Player.Run(3f);

        NativeAdScroll view = MainScene.Instance.chaptersHolder.Find("NativeAdScroll").GetComponent<NativeAdScroll>();
        Assert.True(MainScene.Instance.chaptersHolder.gameObject.activeSelf);
        Assert.Equal("admob", Showing(view));
        Assert.Equal("Harbor Tours", view.titleText.GetComponent<Text>().text);
        Assert.Equal("Book now", view.callToActionText.GetComponent<Text>().text);
    }

    [Fact]
    public void IgnoredTimeoutLeavesTheListHiddenOnce()
    {
        StartMainScene();
        // With ignoreTimeout set, the timeout leaves the list hidden and clears the flag, so it
        // takes effect only once.
        NativeAdChapterController.ignoreTimeout = true;

        Player.Run(3f);

        Assert.False(MainScene.Instance.chaptersHolder.gameObject.activeSelf);
        Assert.False(NativeAdChapterController.ignoreTimeout);
    }

    [Fact]
    public void ControllerPlacesOneAdAtEachConfiguredPosition()
    {
        StartMainScene();
        GameObject go = new GameObject("Controller");
        // The controller is built inactive so that its prefab and positions are in place before
        // its Awake runs. The same applies to the second controller further down.
        go.SetActive(false);
        NativeAdChapterController controller = go.AddComponent<NativeAdChapterController>();
        controller.nativeAdPrefab = MainScene.Instance.nativeAdChapterController.nativeAdPrefab;
        controller.positionsForNativeAd = new List<int> { 1, 3 };
        go.SetActive(true);
        Transform parent = new GameObject("List").transform;
        for (int i = 0; i < 6; i++) new GameObject("Item" + i).transform.SetParent(parent);

        // Over six items, positions 1 and 3 put the ads at sibling indices 0 and 2.
        controller.PlaceNativeAdInChapter(parent);

        Assert.Equal(new[] { 0, 2 }, controller.nativeAdObjects.Select(a => a.transform.GetSiblingIndex()));
    }

    [Fact]
    public void NoChapterListAdsWhenAdsWereRemovedOrThereIsNoAdIdNorDualAd()
    {
        StartMainScene();
        // Setting RADSForever to 1 and restarting leaves the main scene's controller with no ads.
        PlayerPrefs.SetInt("RADSForever", 1);
        PlayerPrefs.Save();
        Game.Restart();
        Assert.Empty(MainScene.Instance.nativeAdChapterController.nativeAdObjects);

        PlayerPrefs.DeleteKey("RADSForever");
        PlayerPrefs.Save();
        Game.Restart();
        // The chapter ad id is emptied only after the restart, so only the new controller sees it.
        // With no dual ad set up either, that controller places nothing.
        AdsManager.Instance.chapterNativeAdMobId = string.Empty;
        GameObject go = new GameObject("Controller");
        go.SetActive(false);
        NativeAdChapterController controller = go.AddComponent<NativeAdChapterController>();
        controller.positionsForNativeAd = new List<int> { 1 };
        go.SetActive(true);
        Assert.Empty(controller.nativeAdObjects);
    }

    static float InterfaceTopY()
    {
        return GameObject.Find("Canvas").transform.Find("MainMenu/AnimationHolder/Interface_Top").position.y;
    }

    [Fact]
    public void BannerShowsInAChapterAndMovesTheTopBarBelowIt()
    {
        StartMainScene();
        // The queued 150 is the banner answer. The top bar is expected at the world y of the
        // screen point 150 pixels below the top edge.
        AdNetwork.bannerAnswers.Enqueue(150f);
        Game.PlayChapter(1, "Short");

        Assert.True(AdsManager.bannerShowing);
        Assert.Equal(Camera.main.ScreenToWorldPoint(new Vector3(0f, UnityEngine.Screen.height - 150f, 10f)).y, InterfaceTopY());
    }

    [Theory]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public void NoBannerWhenAdsWereRemovedOrBannersAreOff(bool removeAds, bool allowBanner)
    {
        StartMainScene();
        // The rows cover ads removed with banners allowed, and banners switched off with ads kept.
        if (removeAds) PlayerPrefs.SetInt("RADSForever", 1);
        PlayerPrefs.Save();
        Game.Restart();
        GlobalVariables.allowBannerShowing = allowBanner;
        AdNetwork.bannerAnswers.Enqueue(150f);
        try
        {
            Game.PlayChapter(1, "Short");
        }
        finally
        {
            // Restoring the flag in finally keeps later tests from starting with banners off, even
            // if the chapter fails to start.
            GlobalVariables.allowBannerShowing = true;
        }

        Assert.False(AdsManager.bannerShowing);
        Assert.DoesNotContain(AdsManager.Instance.bannerAdMobId, AdNetwork.requestedAdUnits);
        // With no banner, the top bar stays at the world y of the screen's top edge.
        Assert.Equal(Camera.main.ScreenToWorldPoint(new Vector3(0f, UnityEngine.Screen.height, 10f)).y, InterfaceTopY());
    }
}
