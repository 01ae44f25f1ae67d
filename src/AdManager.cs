/*
 * Picks among interstitial, rewarded video and cross-promotion ad providers and relays their
 * callbacks as its own events. Each provider has an on/off flag kept in PlayerPrefs. Start seeds
 * the flags once per install, loads them, and loads them again whenever the remote config raises
 * its reload event. Callers ask an Is...Ready method and then call the matching Show method, which
 * repeats the readiness check itself. The AdMob and Chartboost wrappers start loading as soon as
 * the field initializers run, while the Unity video and cross-promotion objects only exist after
 * Start.
 */
using UnityEngine;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using Core;

public class AdManager : Singleton<AdManager> 
{
	/// <summary>
	/// Defaults to false, unlike the other flags, so the first install stores False for this key.
	/// </summary>
	bool enabledVungleAdSystem;
	UnityAd unityAd;
	/// <summary>
	/// Built with the field, so its first interstitial request starts when the manager object is
	/// created, before Start runs.
	/// </summary>
	AdMobAd adMobAd = new AdMobAd("YOUR_ADMOB_INTERSTITIAL_AD_UNIT_ID");
	ChartboostAdMob chartboostAd = new ChartboostAdMob("YOUR_CHARTBOOST_APP_ID");
	CrossPromotionalAd crossPromotionalAd;

	public delegate void GenericEvent();
	public event GenericEvent OnVideoAdFinished;
	public event GenericEvent OnInterstitialAdClosed;
	public event GenericEvent OnInterstitialAdTapped;
	public event GenericEvent OnInterstitialAdShown;
	public event GenericEvent OnCrossPromotionalAdShow;

	Dictionary<string, object> options = new Dictionary<string, object>();

	#region Ad Setups
	/// <summary>
	/// These defaults are only what the first install writes to PlayerPrefs; after that
	/// ReadFromPlayerPrefs overwrites them with the stored strings.
	/// </summary>
	bool enabledChartboostAdSystem = true;
	bool enabledUnityAdSystem = true;
	bool enabledGoogleAdSystem = true;
	bool enabledCrossPromotionalAdSystem = true;
	const string ENABLE_UNITY_AD_SYSTEM = "AdManager.EnableUnityAdSystem";
	const string ENABLE_CHARTBOOST_AD_SYSTEM = "AdManager.EnableChartboostAdSystem";
	const string ENABLE_VUNGLE_AD_SYSTEM = "AdManager.EnableVungleAdSystem";
	const string ENABLE_GOOGLE_AD_SYSTEM = "AdManager.EnableGoogleAdSystem";
	const string ENABLE_CROSS_PROMOTIONAL_AD_SYSTEM = "AdManager.EnableCrossPromotionalAdSystem";
	#endregion

	void Awake () 
	{
	}

	/// <summary>
	/// The AdMob and Chartboost relays below raise the same public events; the null check skips
	/// raising an event when nobody has subscribed.
	/// </summary>
	void AdMobAd_OnAdClosed ()
	{
		if(OnInterstitialAdClosed != null)
		{
			OnInterstitialAdClosed ();
		}
	}

	void AdMobAd_OnAdTapped ()
	{
		if(OnInterstitialAdTapped != null)
		{
			OnInterstitialAdTapped ();
		}
	}

	void AdMobAd_OnAdShown ()
	{
		if(OnInterstitialAdShown != null)
		{
			OnInterstitialAdShown ();
		}
	}

	void ChartboostAdMob_OnAdClosed ()
	{
		if(OnInterstitialAdClosed != null)
		{
			OnInterstitialAdClosed ();
		}
	}

	void ChartboostAdMob_OnAdTapped ()
	{
		if(OnInterstitialAdTapped != null)
		{
			OnInterstitialAdTapped ();
		}
	}

	void ChartboostAdMob_OnAdShown ()
	{
		if(OnInterstitialAdShown != null)
		{
			OnInterstitialAdShown ();
		}
	}

	void HandleOnVideoAdFinished ()
	{
		if(OnVideoAdFinished != null)
		{
			OnVideoAdFinished ();
		}
	}

	/// <summary>
	/// Runs once per install. While the Installed marker is below 1, the current field defaults are
	/// written out; the marker is then set to 1 and saved so later launches skip this step.
	/// </summary>
	void HandleClassVersion () 
	{
		if(PlayerPrefs.GetInt("AdManager.Installed", 0) < 1)
		{
			WriteToPlayerPrefs();
			PlayerPrefs.SetInt("AdManager.Installed", 1);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Order matters here: HandleClassVersion must run before ReadFromPlayerPrefs so that every
	/// flag key already holds a True/False string that bool.Parse accepts.
	/// </summary>
	void Start () 
	{
		HandleClassVersion();

		// unityAd and crossPromotionalAd stay null until these lines run, so the readiness and
		// show methods must not be called before Start.
		crossPromotionalAd = new CrossPromotionalAd();
		
		unityAd = new UnityAd("YOUR_UNITY_ADS_GAME_ID");
		
		unityAd.OnAdFinished += HandleOnVideoAdFinished;
		
		adMobAd.OnAdClosed += AdMobAd_OnAdClosed;
		adMobAd.OnAdTapped += AdMobAd_OnAdTapped;
		adMobAd.OnAdShown += AdMobAd_OnAdShown;
		
		// Reloads the flags whenever ReloadConfig fires, so changes to the stored keys take effect
		// without a restart.
		RemoteConfig.Instance.ReloadConfig += ReadFromPlayerPrefs;

		ReadFromPlayerPrefs();
	}

	/// <summary>
	/// bool.ToString yields "True" or "False", which is the form ReadFromPlayerPrefs parses back.
	/// </summary>
	void WriteToPlayerPrefs()
	{
		PlayerPrefs.SetString(ENABLE_UNITY_AD_SYSTEM, enabledUnityAdSystem.ToString());
		PlayerPrefs.SetString(ENABLE_VUNGLE_AD_SYSTEM, enabledVungleAdSystem.ToString());
		PlayerPrefs.SetString(ENABLE_CHARTBOOST_AD_SYSTEM, enabledChartboostAdSystem.ToString());
		PlayerPrefs.SetString(ENABLE_GOOGLE_AD_SYSTEM, enabledGoogleAdSystem.ToString());
		PlayerPrefs.SetString(ENABLE_CROSS_PROMOTIONAL_AD_SYSTEM, enabledCrossPromotionalAdSystem.ToString());
		PlayerPrefs.Save();
	}

	/// <summary>
	/// A stored value that is not True/False (case-insensitive) makes bool.Parse throw, and the
	/// flags after it stay unread.
	/// </summary>
	void ReadFromPlayerPrefs ()
	{
		enabledUnityAdSystem = bool.Parse(PlayerPrefs.GetString(ENABLE_UNITY_AD_SYSTEM));
		enabledChartboostAdSystem = bool.Parse(PlayerPrefs.GetString(ENABLE_CHARTBOOST_AD_SYSTEM));
		enabledVungleAdSystem = bool.Parse(PlayerPrefs.GetString(ENABLE_VUNGLE_AD_SYSTEM));
		enabledGoogleAdSystem = bool.Parse(PlayerPrefs.GetString(ENABLE_GOOGLE_AD_SYSTEM));
		enabledCrossPromotionalAdSystem = bool.Parse(PlayerPrefs.GetString(ENABLE_CROSS_PROMOTIONAL_AD_SYSTEM));
	}
	
	public bool IsInterstitialAdReady () 
	{
		if(enabledGoogleAdSystem && adMobAd.IsInterstitialAdReady())
		{
			return true;
		}

		if(enabledChartboostAdSystem && adMobAd.IsInterstitialAdReady())
		{
			return true;
		}
		
		return false;
	}
	
	public void ShowInterstitialAd()
	{
		if(IsInterstitialAdReady())
		{
			adMobAd.ShowInterstitialAd();
			ChartboostSDK.Chartboost.showInterstitial (ChartboostSDK.CBLocation.Default);
		}
	}

	/// <summary>
	/// Ready only when the flag is on and the object reports an ad; with the flag off, the object
	/// is never asked.
	/// </summary>
	public bool IsCrossPromotionalAdReady()
	{
		if(enabledCrossPromotionalAdSystem && crossPromotionalAd.IsAdReady())
		{
			return true;
		}

		return false;
	}

	public void ShowCrossPromotionalAd()
	{
		if(IsCrossPromotionalAdReady())
		{
			crossPromotionalAd.ShowAd();
		}
	}
	
	/// <summary>
	/// Unity Ads is tried first. If its flag is off or no video is loaded, the Chartboost flag
	/// alone decides the result.
	/// </summary>
	public bool IsVideoAdReady () 
	{
		if(enabledUnityAdSystem && unityAd.IsVideoAdReady())
		{
			return true;
		}

		if(enabledChartboostAdSystem)
		{
			return true;
		}

		return false;
	}
	
	public void ShowVideoAd()
	{
		if(IsVideoAdReady())
		{
			unityAd.ShowVideoAd();
			ChartboostSDK.Chartboost.showRewardedVideo (ChartboostSDK.CBLocation.Default);
		}
	}
	
	void OnApplicationPause(bool pauseStatus)
	{
		
	}
}
