/*
 * Holds the inspector settings shared by both native ad views. These are the placement id for ad
 * requests, the three panels the views switch between (ad, cross-promo and loading), the objects
 * that show each ad asset, and the dual ad settings. OpenDualAd sends the player to dualAdUrl
 * through Application.OpenURL.
 */
using System.Collections.Generic;
using UnityEngine;

public class NativeAdBase : MonoBehaviour
{
    [SpaceAttribute]
    [Header("Placement ID:")]
    public string placementID = "ca-app-pub-3940256099942544/2247696110";

    [Header("Admob Native Ad Holder")]
    public GameObject admobNativeAdHolder;
    [Header("CrossPromo Native Ad Holder")]
    public GameObject crossPromoNativeAdHolder;
    [Header("Admob Native Ad Holder")]
    public GameObject loadingHolder;
    [Space]
    [Header("Title Text:")]
    [Tooltip("GameObject koji predstavlja naslov reklame i na sebi ima componentu Text i BoxCollider")]
    public GameObject titleText;
    [Header("CallToAction Text:")]
    [Tooltip("GameObject koji predstavlja callToAction text reklame i na sebi ima componentu Text i BoxCollider")]
    public GameObject callToActionText;
    [Header("Icon:")]
    [Tooltip("GameObject koji predstavlja ikonu reklame i na sebi ima componentu RawImage i BoxCollider")]
    public GameObject icon;
    [Header("Cover:")]
    [Tooltip("Flag koji obelezava da li postoji ili ne objekat koji predstavlja cover image reklame")]
    public bool hasCoverPhoto;
    [Tooltip("GameObject koji predstavlja cover reklame i na sebi ima componentu RawImage i BoxCollider")]
    public List<GameObject> cover;
    [Space]
    [Tooltip("GameObject koji predstavlja cover reklame i na sebi ima componentu RawImage i BoxCollider")]
    public GameObject adChoice;

    [Space]
    [Header("Dual Ad")]
    public bool hasDualAd = true;
    [Space]
    [Tooltip("Url za dual ad")]
    public string dualAdUrl;


    public void OpenDualAd()
    {
        Application.OpenURL(dualAdUrl);
    }
}
