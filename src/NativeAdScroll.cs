/*
 * Shows a native ad whose panels follow the renderer's visibility, falling back to a cross-promo
 * panel filled from GlobalVariables.dualNativeAd. Only one ad is loaded successfully per instance;
 * after that, RequestNativeAd just sets showAd and shows the loading panel. OnBecameInvisible
 * calls RequestNativeAd. OnBecameVisible then shows the ad panel if showAd is set, and the
 * cross-promo panel otherwise. canRequestNewAd keeps a second load from starting while one is in
 * flight.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GoogleMobileAds.Api;

[RequireComponent(typeof(NativeAdFixer))]
[RequireComponent(typeof(SpriteRenderer))]
public class NativeAdScroll : NativeAdBase
{
	private UnifiedNativeAd appInstallAd;

	private bool appInstallAdLoaded;

	/// <summary>
	/// When set, Awake requests an ad at once, and the first good load shows the ad panel directly
	/// if the object is visible; the flag is then cleared.
	/// </summary>
	public bool requestAdAtAwake;

	private bool objectVisible;

	private bool showAd;

	private bool adLoadedOnce;

	private bool adAnalysisOk = true;

	/// <summary>
	/// False while a load is in flight; set back by Update after a load or by the failure handler.
	/// </summary>
	private bool canRequestNewAd = true;

	void Awake()
	{
		// Replaces the inspector value, so AdsManager.Instance must exist before this Awake runs.
		placementID = AdsManager.Instance.chapterNativeAdMobId;

		if (requestAdAtAwake)
		{
			loadingHolder.SetActive(false);
			admobNativeAdHolder.SetActive(false);
			crossPromoNativeAdHolder.SetActive(true);

			RequestNativeAd();
		}

		// The three child paths must exist under the cross-promo holder, or Find returns null and
		// this line throws.
		if (GlobalVariables.allowDualAd)
		{
			crossPromoNativeAdHolder.transform.Find("NativeAdButtonHolder/Icon").GetComponent<Image>().sprite = GlobalVariables.dualNativeAd.icon;

			crossPromoNativeAdHolder.transform.Find("NativeAdButtonHolder/Title").GetComponent<Text>().text = GlobalVariables.dualNativeAd.appName;

			dualAdUrl = GlobalVariables.dualNativeAd.URL;

			if (hasCoverPhoto)
			{
				crossPromoNativeAdHolder.transform.Find("NativeAdButtonHolder/Cover").GetComponent<Image>().sprite = GlobalVariables.dualNativeAd.cover;
			}
		}

		// Set after the panel is filled, so ShowCrosspromoNativeAd shows that panel only when a
		// dual ad was assigned and otherwise shows the loading panel.
		hasDualAd = GlobalVariables.allowDualAd;
	}

	// Update is called once per frame
	void Update()
    {

        if (appInstallAdLoaded)
        {
            appInstallAdLoaded = false;

            List<Texture2D> cover = appInstallAd.GetImageTextures();
            string title = appInstallAd.GetHeadlineText();
            Texture2D iconTexture = appInstallAd.GetIconTexture();
            string calltoaction = appInstallAd.GetCallToActionText();
            Texture2D adChoice = appInstallAd.GetAdChoicesLogoTexture();

			// Unlike the other checks, a missing icon only hides the icon object; RequestNativeAd
			// turns it back on.
			if (iconTexture == null)
			{
				icon.SetActive(false);
			}
			else
			{
				icon.GetComponent<RawImage>().texture = appInstallAd.GetIconTexture();

				if (!appInstallAd.RegisterIconImageGameObject(icon))
				{
					adAnalysisOk = false;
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
				}
			}
				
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
				
			if (!adAnalysisOk)
			{
				canRequestNewAd = true;
				ShowCrosspromoNativeAd();
			}
			else
			{
				// If the object is not visible, or the ad was not requested at Awake, the loading
				// panel stays until OnBecameVisible shows the ad.
				showAd = true;
				canRequestNewAd = true;
				adLoadedOnce = true;
				if (requestAdAtAwake && objectVisible)
				{
					requestAdAtAwake = false;
					ShowAdmobNative();
				}
			}
                
        }
    }

	void HandleUnifiedNativeAdLoaded(object sender, UnifiedNativeAdEventArgs args)
	{
		appInstallAd = args.nativeAd;
		appInstallAdLoaded = true;
	}

	void HandleNativeAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		canRequestNewAd = true;
		// Invoke looks the method up by name and runs it 0.1 seconds later, so renaming
		// ShowCrosspromoNativeAd breaks this call.
		Invoke("ShowCrosspromoNativeAd", 0.1f);
	}

	public void RequestNativeAd()
	{
		// For example, after one good ad the object scrolls off screen, this sets showAd and shows
		// the loading panel, and when the object returns OnBecameVisible shows the same ad.
		if (adLoadedOnce)
		{
			showAd = true;
			ShowAdLoading();
			return;
		}

		if (canRequestNewAd)
		{
			canRequestNewAd = false;
			// Cleared so that OnBecameVisible shows the cross-promo panel while this load is
			// pending.
			showAd = false;
			
			ShowAdLoading();

			icon.SetActive(true);

			if (appInstallAd != null)
			{
				appInstallAd.Destroy();
			}

			adAnalysisOk = true;

			icon.GetComponent<RawImage>().texture = null;
			titleText.GetComponent<Text>().text = null;
			callToActionText.GetComponent<Text>().text = null;
			adChoice.GetComponent<RawImage>().texture = null;

			if (hasCoverPhoto)
			{
				cover[0].GetComponent<RawImage>().texture = null;
			}

			AdLoader adLoader = new AdLoader.Builder(placementID)
				.ForUnifiedNativeAd()
				.Build();

			adLoader.OnUnifiedNativeAdLoaded += this.HandleUnifiedNativeAdLoaded;
			adLoader.OnAdFailedToLoad += this.HandleNativeAdFailedToLoad;

			adLoader.LoadAd(new AdRequest.Builder().Build());
		}
	}

	public void ShowCrosspromoNativeAd()
	{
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

	void OnBecameVisible()
	{
		objectVisible = true;
		if (showAd)
		{
			ShowAdmobNative();
		}
		else
		{
			ShowCrosspromoNativeAd();
		}
	}

	void OnBecameInvisible() {
		objectVisible = false;
		RequestNativeAd();
	}
}
