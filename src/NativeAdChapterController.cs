/*
 * Creates one native-ad object per configured position when ads are allowed, then parents them
 * into a chapter's content at computed sibling indices. Awake resets the shared static flags,
 * instantiates the ads and starts a coroutine that spends a 2.5 second budget waiting for
 * singleAdLoaded, a public static that other code sets. If the budget runs out first, it marks
 * cannotLoadNativeAd, hides tempSingleNativeAd if one exists, and either starts the scene
 * transition or consumes the one-shot ignoreTimeout flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GoogleMobileAds.Api;

/// <summary>
/// NativeAdChapterController instanciira native ad u samoj sceni chaptera, i namesta ga na pravo mesto
/// </summary>
public class NativeAdChapterController : MonoBehaviour
{
    /// <summary>
    /// Prefab cloned once per position in TryToLoadAds and again by each
    /// InstantiateAdditionalNativeAd call.
    /// </summary>
    public GameObject nativeAdPrefab;
    /// <summary>
    /// Its count sets how many ads are made; with one entry placement follows the last completed
    /// chapter, otherwise entry i is the 1-based position of ad i.
    /// </summary>
    public List<int> positionsForNativeAd;
    [HideInInspector]
    public List<GameObject> nativeAdObjects;
    private string[] adChoiceLink;

    public static bool singleAdLoaded;
    public static bool preloadAd = false;
    private bool singleAdPlaced;
    public static bool cannotLoadNativeAd;
    /// <summary>
    /// Seconds, reduced by each frame's delta time in TimeoutCheck.
    /// </summary>
    private float nativeAdTimeoutLimit = 2.5f;

    private GameObject tempSingleNativeAd;
    private bool enteredDidLoadOnce;

    public static bool ignoreTimeout;

    private void Awake()
    {
        // Statics outlive the instance, so every Awake starts from a clean state.
        cannotLoadNativeAd = false;
        singleAdLoaded = false;

        if(positionsForNativeAd.Count == 0)
        {
            cannotLoadNativeAd = true;
        }

        nativeAdObjects = new List<GameObject>();
        // The list exists before TryToLoadAds adds to it.
        adChoiceLink = new string[positionsForNativeAd.Count];
        TryToLoadAds();

        StartCoroutine("TimeoutCheck");

        Debug.Log("OVO U AWAKE JE OK");
    }

    private IEnumerator TimeoutCheck()
    {
        // Exits on timeout or as soon as singleAdLoaded is set; at 60 fps the budget lasts about
        // 150 frames.
        while(nativeAdTimeoutLimit > 0f && !singleAdLoaded)
        {
            nativeAdTimeoutLimit -= Time.deltaTime;
            yield return null;
        }

        if(nativeAdTimeoutLimit <= 0f && !singleAdLoaded)
        {
            Debug.Log("ULETEO OVDE NE MOZE NATIVE AD VISE NIKAKO!!!!!!");
            cannotLoadNativeAd = true;

            if(tempSingleNativeAd != null)
            {
                tempSingleNativeAd.SetActive(false);
            }

            // ignoreTimeout suppresses one transition and is then cleared.
            if(!ignoreTimeout)
            {
                MainScene.Instance.TransitionDepartingAfterChapter();
            }
            else
            {
                ignoreTimeout = false;
            }
        }
    }

    private void TryToLoadAds()
    {
        // With ads removed nothing is created, so PlaceNativeAdInChapter has nothing to place.
        if(GlobalVariables.removeAdsBought)
        {
            return;
        }

        Debug.Log("NATIVE PLACEMENT CHAPTER: " + AdsManager.Instance.chapterNativeAdMobId);

        // Skipped only when the chapter ID is empty and dual ads are not allowed.
        if(AdsManager.Instance.chapterNativeAdMobId.Equals(string.Empty) && !GlobalVariables.allowDualAd)
        {
            return;
        }

        for(int i = 0; i < positionsForNativeAd.Count; i++)
        {
            GameObject nativeAd = Instantiate(nativeAdPrefab);
            nativeAdObjects.Add(nativeAd);
        }
    }

    public void OpenLink(int index)
    {
        Application.OpenURL(adChoiceLink[index]);
    }

    /// <summary>
    /// Rasporedjuje native ad na prava mesta u tekstu
    /// </summary>
    public void PlaceNativeAdInChapter(Transform parentObject)
    {
        for(int i = 0; i < nativeAdObjects.Count; i++)
        {
            nativeAdObjects[i].transform.SetParent(parentObject);
            nativeAdObjects[i].transform.localScale = Vector3.one;
            nativeAdObjects[i].transform.localPosition = Vector3.zero;

            // childCount is read after SetParent, so it includes the ad; the last two children
            // (three with the coming-soon chapter) are kept below it, e.g. 10 children give maxVal
            // 8.
            int maxVal = parentObject.childCount - 2;

            if(GlobalVariables.enableComingSoonChapter)
            {
                maxVal = parentObject.childCount - 3;
            }

            Debug.Log("parent object child count: " + parentObject.childCount + ", last completed chapter: " + GlobalVariables.lastCompletedChapter + ", max value: " + maxVal); 

            if(positionsForNativeAd.Count == 1)
            {
                // Example: lastCompletedChapter 0 clamps to index 1, and 12 with maxVal 8 clamps
                // to 8.
                nativeAdObjects[i].transform.SetSiblingIndex(Mathf.Clamp(GlobalVariables.lastCompletedChapter, 1, maxVal));
            }
            else
            {
                // Position 3 becomes sibling index 2.
                nativeAdObjects[i].transform.SetSiblingIndex(positionsForNativeAd[i] - 1);
            }

            singleAdPlaced = true;

            Debug.Log("POSTAVLJEN NATIVE AD U CHAPTERU na index: " + nativeAdObjects[i].transform.GetSiblingIndex());
        }
    }

    /// <summary>
    /// The new instance is not added to nativeAdObjects, so the caller must place it.
    /// </summary>
    public GameObject InstantiateAdditionalNativeAd()
    {
        return Instantiate(nativeAdPrefab);
    }
}
