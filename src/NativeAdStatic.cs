/*
 * Drives one AdMob unified native ad view that switches between loading, AdMob and cross-promo
 * holders. RequestNativeAd clears the views and starts a load; the SDK callbacks only store
 * results and raise flags, and Update then fills and registers the asset views. It falls back to
 * the cross-promo holder when the load fails, a required asset is missing or its registration
 * fails. After one ad passes, later requests just show it again. The loading-priority flag keeps
 * the loading view up while an ad arrives, until ShowAdmobNative or
 * DisablePriorityAndRequestNativeAd clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GoogleMobileAds.Api;
using UnityEngine.UI;

/// <summary>
/// NativeAdStatic class je klasa koja se pali na mnogim ekranima gde je potreban samo jedan admob native ad instantiejt
/// </summary>
[RequireComponent(typeof(NativeAdFixer))]
public class NativeAdStatic : NativeAdBase
{
    /// <summary>
    /// Latest ad from the loader; destroyed before each new request.
    /// </summary>
    private UnifiedNativeAd appInstallAd;

    /// <summary>
    /// Raised by the loaded callback and cleared in Update, so each load is processed once.
    /// </summary>
    private bool appInstallAdLoaded;

    /// <summary>
    /// Set by the failure callback and cleared in Update, so the fallback is shown on the main
    /// thread.
    /// </summary>
    private bool appInstallAdFailed;

    /// <summary>
    /// When set, Awake shows the cross-promo holder and requests right away.
    /// </summary>
    public bool requestAdAtAwake;
    /// <summary>
    /// Once true, RequestNativeAd reshows the held ad instead of loading again.
    /// </summary>
    private bool adLoadedOnce; //kada udje ovde stalno show native ad
    /// <summary>
    /// While true, a passing ad stays hidden behind the loading view.
    /// </summary>
    private bool loadingHasPriority;

    /// <summary>
    /// Reset to true per request; any failed asset check clears it.
    /// </summary>
    private bool adAnalysisOk = true;

    // Use this for initialization
    private void Awake()
    {
        // Every request from this component uses the popup placement ID.
        placementID = AdsManager.Instance.popupNativeAdMobId;

        if(requestAdAtAwake)
        {
            loadingHolder.SetActive(false);
            admobNativeAdHolder.SetActive(false);
            crossPromoNativeAdHolder.SetActive(true);

            RequestNativeAd();
        }
    }

    private void Start()
    {
        // Cross-promo content comes from GlobalVariables.dualNativeAd only in the scene named
        // MainScene; the child paths must exist under the holder.
        if(GlobalVariables.allowDualAd && Application.loadedLevelName.Equals("MainScene"))
        {
            crossPromoNativeAdHolder.transform.Find("NativeAdButtonHolder/Icon").GetComponent<Image>().sprite = GlobalVariables.dualNativeAd.icon;
            crossPromoNativeAdHolder.transform.Find("NativeAdButtonHolder/Title").GetComponent<Text>().text = GlobalVariables.dualNativeAd.appName;
            dualAdUrl = GlobalVariables.dualNativeAd.URL;

            if(hasCoverPhoto)
            {
                crossPromoNativeAdHolder.transform.Find("NativeAdButtonHolder/Cover").GetComponent<Image>().sprite = GlobalVariables.dualNativeAd.cover;
            }
        }

        // Decides in ShowCrosspromoNativeAd whether the fallback is cross-promo or the loading
        // view.
        hasDualAd = GlobalVariables.allowDualAd;
    }

    // Update is called once per frame
    private void Update()
    {
        // The flag is cleared before acting, so the fallback runs once per failure.
        if(appInstallAdFailed)
        {
            appInstallAdFailed = false;
            ShowCrosspromoNativeAd();
        }

        if(appInstallAdLoaded)
        {
            appInstallAdLoaded = false;

            List<Texture2D> images = appInstallAd.GetImageTextures();
            string headline = appInstallAd.GetHeadlineText();
            Texture2D iconTexture = appInstallAd.GetIconTexture();
            string callToAction = appInstallAd.GetCallToActionText();
            Texture2D adChoiceTexture = appInstallAd.GetAdChoicesLogoTexture();

            //Ovaj ad nece moci da se prikaze ukoliko ga calkom ne ispuni! Covera moze i da nema
            
            if(iconTexture == null)
            {
                // A missing icon only hides the icon view; RequestNativeAd reactivates it for the
                // next ad.
                icon.SetActive(false);
            }
            else
            {
                icon.GetComponent<RawImage>().texture = appInstallAd.GetIconTexture();

                if(!appInstallAd.RegisterIconImageGameObject(icon))
                {
                    adAnalysisOk = false;
                }
            }

           // The AdChoices logo, headline and call to action are all required; any one missing
           // fails the check.
           if(adChoiceTexture == null)
            {
                adAnalysisOk = false;
            }
            else
            {
                adChoice.GetComponent<RawImage>().texture = adChoiceTexture;

                if(!appInstallAd.RegisterAdChoicesLogoGameObject(adChoice))
                {
                    adAnalysisOk = false;
                }
            }

            if(headline == null)
            {
                adAnalysisOk = false;
            }
            else
            {
                titleText.GetComponent<Text>().text = headline;

                if(!appInstallAd.RegisterHeadlineTextGameObject(titleText))
                {
                    adAnalysisOk = false;
                }
            }

            if(callToAction == null)
            {
                adAnalysisOk = false;
            }
            else
            {
                callToActionText.GetComponent<Text>().text = callToAction;

                if(!appInstallAd.RegisterCallToActionGameObject(callToActionText))
                {
                    adAnalysisOk = false;
                }
            }

            // Only the first image texture is shown in cover[0], and an empty list fails the
            // check.
            if(hasCoverPhoto)
            {
                if(images.Count > 0)
                {
                    if(images[0] == null)
                    {
                        adAnalysisOk = false;
                    }
                    else
                    {
                        cover[0].GetComponent<RawImage>().texture = images[0];

                        appInstallAd.RegisterImageGameObjects(cover);
                    }
                }
                else
                {
                    adAnalysisOk = false;
                }
            }

            // Example: a headline present but no AdChoices logo leaves adAnalysisOk false, so the
            // fallback is shown.
            if(!adAnalysisOk)
            {
                ShowCrosspromoNativeAd();
            }
            else
            {
                adLoadedOnce = true;

                // With priority set the ad is held; a later RequestNativeAd shows it through
                // adLoadedOnce.
                if(!loadingHasPriority)
                {
                    ShowAdmobNative();
                }
            }
        }
    }

    private void HandleUnifiedNativeAdLoaded(object sender, UnifiedNativeAdEventArgs args)
    {
        // Only stores the ad and raises a flag; the views are touched in Update.
        appInstallAd = args.nativeAd;
        appInstallAdLoaded = true;
    }

    private void HandleNativeAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        // A failed load falls back the same way as an ad missing required assets, from Update like
        // a loaded one.
        appInstallAdFailed = true;
    }

    public void RequestNativeAd()
    {
        if(adLoadedOnce)
        {
            ShowAdmobNative();
            return;
        }

        if(AdsManager.Instance.popupNativeAdMobId.Equals(string.Empty) && !GlobalVariables.allowDualAd)
        {
            return;
        }

        // Only scene build indices 0 to 5 are allowed; elsewhere this object is deactivated.
        if(Application.loadedLevel > 5 || Application.loadedLevel < 0)
        {
            Debug.Log("OTVORIO OVO ZA CHAPTER: " + Application.loadedLevelName + ", TREBA DA IZADJE");
            this.gameObject.SetActive(false);
            return;
        }

        ShowAdLoading();

        icon.SetActive(true);

        // The previous ad is released before its views are reused.
        if(appInstallAd != null)
        {
            appInstallAd.Destroy();
        }

        // Fields are cleared so stale content never shows with a new ad.
        adAnalysisOk = true;

        icon.GetComponent<RawImage>().texture = null;
        titleText.GetComponent<Text>().text = null;
        callToActionText.GetComponent<Text>().text = null;
        adChoice.GetComponent<RawImage>().texture = null;

        if(hasCoverPhoto)
        {
            cover[0].GetComponent<RawImage>().texture = null;
        }

        // Create an empty ad request.
        AdLoader adLoader = new AdLoader.Builder(placementID)
            .ForUnifiedNativeAd()
            .Build();
        // Register the ad loaded event.
        adLoader.OnUnifiedNativeAdLoaded += this.HandleUnifiedNativeAdLoaded;
        // Each request builds a fresh loader with both handlers attached.
        adLoader.OnAdFailedToLoad += this.HandleNativeAdFailedToLoad;

        // Load a app install ad.
        adLoader.LoadAd(new AdRequest.Builder().Build());
    }

    public void ShowCrosspromoNativeAd()
    {
        // Clearing the flag keeps the state consistent when callers invoke this directly.
        adAnalysisOk = false;

        // Without a dual ad the loading view remains as the fallback.
        if(hasDualAd)
        {
            admobNativeAdHolder.SetActive(false);
            loadingHolder.SetActive(false);
            crossPromoNativeAdHolder.SetActive(true);
        }
        else
        {
            ShowAdLoading();
        }
    }

    private void ShowAdmobNative()
    {
        loadingHasPriority = false;
        loadingHolder.SetActive(false);
        crossPromoNativeAdHolder.SetActive(false);
        admobNativeAdHolder.SetActive(true);
    }

    public void ShowAdLoading()
    {
        admobNativeAdHolder.SetActive(false);
        crossPromoNativeAdHolder.SetActive(false);
        loadingHolder.SetActive(true);
    }

    public void ShowAdLoadingWithPriority()
    {
        // Set before showing loading, so an ad that arrives later does not replace it.
        loadingHasPriority = true;
        ShowAdLoading();
    }

    public void DisablePriorityAndRequestNativeAd()
    {
        // Clears priority first, so an ad that already passed is shown immediately.
        loadingHasPriority = false;
        RequestNativeAd();
    }
}
