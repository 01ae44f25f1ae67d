/*
 * Wraps one Google Mobile Ads interstitial and relays its opening, leaving-app and closed
 * callbacks as parameterless events. The constructor starts the first load, and each close
 * replaces the ad with a freshly loading one, so an ad object always exists to query. Callers
 * check IsInterstitialAdReady and then call ShowInterstitialAd, which checks again before showing.
 */
using UnityEngine;
using GoogleMobileAds;
using GoogleMobileAds.Api;

public class AdMobAd
{
	string adUnitId = string.Empty;
	public delegate void AdEvent();
	public event AdEvent OnAdClosed;
	public event AdEvent OnAdTapped;
	public event AdEvent OnAdShown;

	InterstitialAd interstitialAd;
	bool isLoadedInterstitialAdShown = false;

	public AdMobAd(string adUnitId) 
	{
		this.adUnitId = "YOUR_ADMOB_INTERSTITIAL_AD_UNIT_ID";

		LoadNewInterstitialAd();
	}
	
	/// <summary>
	/// Any previous ad is destroyed first. Handlers are attached to the new instance only, so each
	/// ad object carries exactly one set of them.
	/// </summary>
	public void LoadNewInterstitialAd() 
	{
		if (interstitialAd != null)
		{
			interstitialAd.Destroy ();
		}

		interstitialAd = new InterstitialAd(adUnitId);

		AdRequest request = new AdRequest.Builder().Build();
		
		interstitialAd.LoadAd(request);
		
		interstitialAd.OnAdOpening += HandleOnInterstitialAdOpening;
		
		interstitialAd.OnAdFailedToLoad += InterstitialAd_OnAdFailedToLoad;
		
		interstitialAd.OnAdLoaded += InterstitialAd_OnAdLoaded;
		
		interstitialAd.OnAdClosed += InterstitialAd_OnAdClosed;
		
		interstitialAd.OnAdLeavingApplication += InterstitialAd_OnAdLeavingApplication;
	}
	
	/// <summary>
	/// Leaving the app from an interstitial is reported as a tap.
	/// </summary>
	void InterstitialAd_OnAdLeavingApplication(object sender, System.EventArgs e)
	{
		if(OnAdTapped != null)
		{
			OnAdTapped();
		}
	}
	
	/// <summary>
	/// Subscribers hear about the close before the replacement request starts.
	/// </summary>
	void InterstitialAd_OnAdClosed(object sender, System.EventArgs e)
	{
		if(OnAdClosed != null)
		{
			OnAdClosed();
		}

		LoadNewInterstitialAd();
	}
	
	void InterstitialAd_OnAdLoaded(object sender, System.EventArgs e)
	{
		
	}
	
	void InterstitialAd_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
	{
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
