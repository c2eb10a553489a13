/*
 * Requests an AdMob unified native ad and shows either that ad or the cross-promo panel.
 * RequestNativeAd switches to the loading panel, destroys the previous ad, clears the asset views
 * and starts a load. The loader callbacks only set flags, and Update acts on them in a later
 * frame. For a loaded ad, Update copies the headline, icon, call-to-action, AdChoices logo and, if
 * enabled, the first cover image into their objects and registers each with the ad. Any missing
 * asset or failed registration sends the display to the cross-promo panel instead.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using GoogleMobileAds.Api;

[RequireComponent(typeof(NativeAdFixer))]
public class NativeAdMask : NativeAdBase
{
    private UnifiedNativeAd appInstallAd;

    /// <summary>
    /// Set by the load callback and cleared by Update before use, so each loaded ad is applied
    /// once.
    /// </summary>
    private bool appInstallAdLoaded;

    /// <summary>
    /// Set by the failure callback and consumed in Update, so the fallback, like a loaded ad, is
    /// shown from Update.
    /// </summary>
    private bool appInstallAdFailed;

    /// <summary>
    /// Reset to true by each request and cleared by any missing or unregistered asset; it decides
    /// between the ad panel and the cross-promo panel.
    /// </summary>
    private bool adAnalysisOk = true;

    // Update is called once per frame
    void Update()
    {
        if (appInstallAdFailed)
        {
            appInstallAdFailed = false;
            ShowCrosspromoNativeAd();
        }

        if (appInstallAdLoaded)
        {
            appInstallAdLoaded = false;

            // These locals shadow the cover and adChoice fields, which is why the fields are
            // reached through this.
            List<Texture2D> cover = appInstallAd.GetImageTextures();
            string title = appInstallAd.GetHeadlineText();
            Texture2D iconTexture = appInstallAd.GetIconTexture();
            string calltoaction = appInstallAd.GetCallToActionText();
            Texture2D adChoice = appInstallAd.GetAdChoicesLogoTexture();

			if (iconTexture == null)
			{
				adAnalysisOk = false;	
			}
			else
			{
				icon.GetComponent<RawImage>().texture = appInstallAd.GetIconTexture();

				if (!appInstallAd.RegisterIconImageGameObject(icon))
				{
					adAnalysisOk = false;
					Debug.Log("Handle failure to register ad asset icon.");
				}
			}

			if (adChoice == null)
			{
				adAnalysisOk = false;
			}
			else
			{
				this.adChoice.GetComponent<RawImage>().texture = adChoice;

				if (!appInstallAd.RegisterAdChoicesLogoGameObject(this.adChoice))
				{
					adAnalysisOk = false;
					Debug.Log("Handle failure to register ad asset adChoicesLogo.");
				}
			}

			if (title == null)
			{
				adAnalysisOk = false;
			}
			else
			{
				titleText.GetComponent<Text>().text = title;

				if (!appInstallAd.RegisterHeadlineTextGameObject(titleText))
				{
					adAnalysisOk = false;
					Debug.Log("Handle failure to register ad asset title.");
				}
			}

			if (calltoaction == null)
			{
				adAnalysisOk = false;
			}
			else
			{
				callToActionText.GetComponent<Text>().text = calltoaction;
				if (!appInstallAd.RegisterCallToActionGameObject(callToActionText))
				{
					adAnalysisOk = false;
					Debug.Log("Handle failure to register ad asset callToAction.");
				}
			}
				
			// Only the first image texture is shown, in cover[0], but the whole cover list is
			// registered; an ad with no image fails the check.
			if (hasCoverPhoto)
			{
				if (cover.Count > 0)
				{
					if (cover[0] == null)
					{
						adAnalysisOk = false;
					}
					else
					{
						this.cover[0].GetComponent<RawImage>().texture = cover[0];
						
						appInstallAd.RegisterImageGameObjects(this.cover);
					}
				}
				else
				{
					adAnalysisOk = false;
				}
			}
				
			// For example, an ad with a headline, icon and call-to-action but no AdChoices logo
			// ends here with adAnalysisOk false and shows the cross-promo panel.
			if (!adAnalysisOk)
			{
				ShowCrosspromoNativeAd();
			}
			else
			{
				ShowAdmobNative();
			}
                
        }
    }

    void HandleUnifiedNativeAdLoaded(object sender, UnifiedNativeAdEventArgs args)
    {
        Debug.Log("App install ad loaded.");
        appInstallAd = args.nativeAd;
        appInstallAdLoaded = true;
    }

    void HandleNativeAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        // A failed load always falls back, in Update. With hasDualAd false, the loading panel stays
        // up.
        appInstallAdFailed = true;
        Debug.Log("Native ad failed to load: " + args.Message);
    }

    public void RequestNativeAd()
    {
        ShowAdLoading();
        
        if (appInstallAd != null)
        {
            appInstallAd.Destroy();
        }

		// Without this reset, one failed ad would send every later ad to the cross-promo panel.
		adAnalysisOk = true;

        icon.GetComponent<RawImage>().texture = null;
        titleText.GetComponent<Text>().text = null;
        callToActionText.GetComponent<Text>().text = null;
        adChoice.GetComponent<RawImage>().texture = null;

		if (hasCoverPhoto)
		{
			// Throws if hasCoverPhoto is set while the cover list is empty.
			cover[0].GetComponent<RawImage>().texture = null;
		}
        
        // A new loader is built per request, with both handlers attached before LoadAd starts.
        AdLoader adLoader = new AdLoader.Builder(placementID)
            .ForUnifiedNativeAd()
            .Build();
        adLoader.OnUnifiedNativeAdLoaded += this.HandleUnifiedNativeAdLoaded;
        adLoader.OnAdFailedToLoad += this.HandleNativeAdFailedToLoad;

        adLoader.LoadAd(new AdRequest.Builder().Build());

    }

	private void ShowCrosspromoNativeAd()
	{
		adAnalysisOk = false;	
		if (hasDualAd)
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
		loadingHolder.SetActive(false);
		crossPromoNativeAdHolder.SetActive(false);

		admobNativeAdHolder.SetActive(true);
	}
	
	private void ShowAdLoading()
	{
		admobNativeAdHolder.SetActive(false);
		crossPromoNativeAdHolder.SetActive(false);

		loadingHolder.SetActive(true);
	}
}
