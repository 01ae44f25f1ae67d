/*
 * Holds one interstitial from the Google Mobile Ads library and follows the same load, relay and
 * reload-on-close cycle as the AdMob wrapper. The constructor begins the first request. Every
 * close raises OnAdClosed, destroys the old ad and loads a fresh one. The ready check asks whether
 * the ad has loaded, and the show method repeats that check before calling Show.
 */
using UnityEngine;
using GoogleMobileAds;
using GoogleMobileAds.Api;

public class ChartboostAdMob
{
	string adUnitId = string.Empty;
	public delegate void AdEvent();
	public event AdEvent OnAdClosed;
	public event AdEvent OnAdTapped;
	public event AdEvent OnAdShown;

	GoogleMobileAds.Api.InterstitialAd interstitialAd;
	bool isLoadedInterstitialAdShown = false;

	public ChartboostAdMob(string adUnitId) 
	{
		this.adUnitId = "YOUR_CHARTBOOST_APP_ID";
		
		LoadNewInterstitialAd();
	}
	
	/// <summary>
	/// The previous ad is destroyed before it is replaced, and handlers go on the new instance, so
	/// no object collects duplicate subscriptions.
	/// </summary>
	public void LoadNewInterstitialAd() 
	{
		if (interstitialAd != null)
		{
			interstitialAd.Destroy ();
		}

		interstitialAd = new GoogleMobileAds.Api.InterstitialAd(adUnitId);

		AdRequest request = new AdRequest.Builder().Build();
		
		interstitialAd.LoadAd(request);
		
		interstitialAd.OnAdOpening += HandleOnInterstitialAdOpening;
		
		interstitialAd.OnAdFailedToLoad += InterstitialAd_OnAdFailedToLoad;
		
		interstitialAd.OnAdLoaded += InterstitialAd_OnAdLoaded;
		
		interstitialAd.OnAdClosed += InterstitialAd_OnAdClosed;
		
		interstitialAd.OnAdLeavingApplication += InterstitialAd_OnAdLeavingApplication;
	}
	
	void InterstitialAd_OnAdLeavingApplication(object sender, System.EventArgs e)
	{
		if(OnAdTapped != null)
		{
			OnAdTapped();
		}
	}
	
	void InterstitialAd_OnAdClosed(object sender, System.EventArgs e)
	{
		if(OnAdClosed != null)
		{
			OnAdClosed();
		}

		// Reloading right after a dismissal lets the ready check turn true again once the next ad
		// arrives.
		LoadNewInterstitialAd();
	}
	
	void InterstitialAd_OnAdLoaded(object sender, System.EventArgs e)
	{
		
	}
	
	void InterstitialAd_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
	{
		// Failures are only logged; the ready check stays false until LoadNewInterstitialAd is
		// called again and succeeds.
		Debug.Log("AdMobAd:InterstitialAd_OnAdFailedToLoad:" + e.Message);
	}
	
	void HandleOnInterstitialAdOpening(object sender, System.EventArgs e)
	{
		if(OnAdShown != null)
		{
			OnAdShown();
		}
	}
	
	
	public bool IsInterstitialAdReady()
	{
		Debug.Log("AdMobAd:IsInterstitialAdReady");
		
		if (interstitialAd.IsLoaded()) 
		{
			Debug.Log("AdMobAd:IsInterstitialAdReady:true");
			return true;
		}
		
		return false;
	}
	
	public void ShowInterstitialAd()
	{
		Debug.Log("AdMobAd:ShowInterstitialAd");
		
		if (IsInterstitialAdReady()) 
		{
			Debug.Log("AdMobAd:ShowInterstitialAd:showing");
			interstitialAd.Show();
		}
	}
	
}
