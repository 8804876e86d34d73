/*
 * Creates and requests one interstitial ad and one bottom banner in Awake from the unit ids set on
 * the component, which must be filled before Awake runs, and publishes itself through instance.
 */
using UnityEngine;
using GoogleMobileAds.Api;

public class AdsManager : MonoBehaviour
{
    public static AdsManager instance;

    public string interstitialAdUnitId;
    public string bannerAdUnitId;

    public InterstitialAd interstitial;
    public BannerView bannerView;

    void Awake()
    {
        instance = this;

        interstitial = new InterstitialAd(interstitialAdUnitId);
        interstitial.LoadAd(new AdRequest.Builder().Build());

        bannerView = new BannerView(bannerAdUnitId, AdSize.Banner, AdPosition.Bottom);
        bannerView.LoadAd(new AdRequest.Builder().Build());
    }
}
