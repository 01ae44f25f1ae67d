/*
 * Decides when reward, save-me and interstitial ads may appear, and keeps their counters and
 * tunable settings in PlayerPrefs. Start seeds PlayerPrefs on first install, then reads every
 * value back and subscribes to game start/end, video-finished and remote-config reload events.
 * Game start opens one save-me slot per run, and game end closes it and advances the run counters
 * that gate interstitials. ShowRewardAd and ShowSaveMeAd record which video is pending in
 * currentAdType before asking AdManager to play it. HandleOnAdFinished reads that field to pay
 * gems or raise OnSaveMeAdFinished.
 */
using System;
using Core;
using UnityEngine;
using ChartboostSDK;
using Firebase.Analytics;
public class AdPolicyManager :Singleton<AdPolicyManager>{

	/// <summary>
	/// Tells HandleOnAdFinished which kind of video just ended; None means the finish is only
	/// counted and persisted.
	/// </summary>
	private enum AdType{ None,RewardAd,SaveMeAd}
	public delegate void GenericEvent();
	public event GenericEvent OnSaveMeAdFinished;
	public event GenericEvent OnRewardAdReady;
	/// <summary>
	/// Percentages are compared against a roll of 1 to 100; run counters count finished games since
	/// the last ad of that kind; adsShownCount counts finished videos in the current 24-hour
	/// window, capped by videoAdsPerDay.
	/// </summary>
	private int interstitialAdFrequencyInRuns = 1,
				paidInterstatialAdsAppearancePercentage = 50,
				crossPromotionalInterstatialAdsAppearancePercentage,
				rewardAdFrequencyInRuns,
				ChartboostInterstatialAdsAppearancePercentage = 50,
				videoAdsPerDay = 3,
				adsShownCount,
				runsSinceLastInterstitialAd,
				runsSinceLastRewardAd,
				adsAvailableForThisRun;

	private bool isRewardAdEnabled = true,isSaveMeAdEnabled;

	private AdType currentAdType;
	private DateTime lastAdFinishedAt;

	private int version = 1;
	private int gemsForRewardAd = 2;
	private int orbsForRewardAdVariation = 5;

	private const string INTERSTITIAL_AD_FREQUENCY_IN_RUNS = "AdPolicyManager.InterstitialAdFrequencyInRuns";
	private const string CHARTBOOST_INTERSTITIAL_AD_FREQUENCY_IN_RUNS = "AdPolicyManager.ChartboostInterstitialAdFrequencyInRuns";
	private const string PAID_INTERSTITIAL_ADS_APPEARANCE_PERCENTAGE = "AdPolicyManager.PaidInterstatialAdsAppearancePercentage";
	private const string CROSS_PROMOTIONAL_INTERSTITIAL_ADS_APPEARANCE_PERCENTAGE = "AdPolicyManager.CrossPromotionalInterstatialAdsAppearancePercentage";
	private const string REWARD_AD_FREQUENCY_IN_RUNS  = "AdPolicyManager.RewardAdFrequencyInRuns";
	private const string ADS_PER_DAY = "AdPolicyManager.VideoAdsPerDay";
	private const string IS_REWARD_AD_ENABLED = "AdPolicyManager.IsRewardAdEnabled";
	private const string IS_SAVEME_AD_ENABLED = "AdPolicyManager.IsSaveMeAdEnabled";
	private const string GAMES_SINCE_LAST_INTERSTITIAL_AD = "AdPolicyManager.GamesSinceLastInterstitialAd";
	private const string GAMES_SINCE_LAST_REWARD_AD = "AdPolicyManager.GamesSinceLastRewardAd";
	private const string LAST_AD_FINISHED_AT = "AdPolicyManager.LastAdFinishedAt";
	private const string ADS_SHOWN_COUNT = "AdPolicyManager.AdsShownCount";
	private const string GEMS_FOR_REWARD_AD = "AdPolicyManager.GemsForRewardAd";
	private const string ORBS_FOR_REWARD_AD_VARIATION = "AdPolicyManager.OrbsForRewardAdVariation";

	/// <summary>
	/// Kept under its own key, outside WriteToPlayerPrefs, and saved on every set.
	/// </summary>
	public int TotalVideosWatched
	{
		get{
			return PlayerPrefs.GetInt("AdManager.TotalVideosWatched",0);
		}

		set{
			PlayerPrefs.SetInt("AdManager.TotalVideosWatched",value);
			PlayerPrefs.Save();
		}
	}
	public int orbsForAd;
	public int GemsCountForRewardAd(){ return gemsForRewardAd; }

	/// <summary>
	/// Booleans go out as "True"/"False" and the timestamp as a tick count, the forms
	/// ReadFromPlayerPrefs parses back.
	/// </summary>
	void WriteToPlayerPrefs(){
		PlayerPrefs.SetInt(INTERSTITIAL_AD_FREQUENCY_IN_RUNS,interstitialAdFrequencyInRuns);
		PlayerPrefs.SetInt(CHARTBOOST_INTERSTITIAL_AD_FREQUENCY_IN_RUNS,ChartboostInterstatialAdsAppearancePercentage);
		PlayerPrefs.SetInt(PAID_INTERSTITIAL_ADS_APPEARANCE_PERCENTAGE,paidInterstatialAdsAppearancePercentage);
		PlayerPrefs.SetInt(CROSS_PROMOTIONAL_INTERSTITIAL_ADS_APPEARANCE_PERCENTAGE,crossPromotionalInterstatialAdsAppearancePercentage);
		PlayerPrefs.SetInt(REWARD_AD_FREQUENCY_IN_RUNS,rewardAdFrequencyInRuns);
		PlayerPrefs.SetInt(ADS_PER_DAY,videoAdsPerDay);
		PlayerPrefs.SetString(IS_REWARD_AD_ENABLED,isRewardAdEnabled.ToString());
		PlayerPrefs.SetString(IS_SAVEME_AD_ENABLED,isSaveMeAdEnabled.ToString());
        PlayerPrefs.SetInt(GAMES_SINCE_LAST_INTERSTITIAL_AD,runsSinceLastInterstitialAd);
		PlayerPrefs.SetInt(GAMES_SINCE_LAST_REWARD_AD,runsSinceLastRewardAd);
		PlayerPrefs.SetString(LAST_AD_FINISHED_AT,lastAdFinishedAt.Ticks.ToString());
		PlayerPrefs.SetInt(ADS_SHOWN_COUNT,adsShownCount);
		PlayerPrefs.SetInt(GEMS_FOR_REWARD_AD, gemsForRewardAd);
		PlayerPrefs.SetInt(ORBS_FOR_REWARD_AD_VARIATION, orbsForRewardAdVariation);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Runs on the remote-config reload event and rereads only the tunable settings, leaving run
	/// counters, adsShownCount and lastAdFinishedAt as they are in memory.
	/// </summary>
	void ReloadConfig()
	{
		interstitialAdFrequencyInRuns = PlayerPrefs.GetInt(INTERSTITIAL_AD_FREQUENCY_IN_RUNS);
		ChartboostInterstatialAdsAppearancePercentage = PlayerPrefs.GetInt(CHARTBOOST_INTERSTITIAL_AD_FREQUENCY_IN_RUNS);
		paidInterstatialAdsAppearancePercentage = PlayerPrefs.GetInt(PAID_INTERSTITIAL_ADS_APPEARANCE_PERCENTAGE);
		crossPromotionalInterstatialAdsAppearancePercentage = PlayerPrefs.GetInt(CROSS_PROMOTIONAL_INTERSTITIAL_ADS_APPEARANCE_PERCENTAGE);
		rewardAdFrequencyInRuns = PlayerPrefs.GetInt(REWARD_AD_FREQUENCY_IN_RUNS);
		videoAdsPerDay = PlayerPrefs.GetInt(ADS_PER_DAY);
		isRewardAdEnabled = Boolean.Parse(PlayerPrefs.GetString(IS_REWARD_AD_ENABLED));
		isSaveMeAdEnabled = Boolean.Parse(PlayerPrefs.GetString(IS_SAVEME_AD_ENABLED));
		gemsForRewardAd = PlayerPrefs.GetInt(GEMS_FOR_REWARD_AD);
		orbsForRewardAdVariation = PlayerPrefs.GetInt(ORBS_FOR_REWARD_AD_VARIATION);
	}
	//Read values from PlayerPrefs
	void ReadFromPlayerPrefs(){
		interstitialAdFrequencyInRuns = PlayerPrefs.GetInt(INTERSTITIAL_AD_FREQUENCY_IN_RUNS);
		ChartboostInterstatialAdsAppearancePercentage = PlayerPrefs.GetInt(CHARTBOOST_INTERSTITIAL_AD_FREQUENCY_IN_RUNS);
		paidInterstatialAdsAppearancePercentage = PlayerPrefs.GetInt(PAID_INTERSTITIAL_ADS_APPEARANCE_PERCENTAGE);
		crossPromotionalInterstatialAdsAppearancePercentage = PlayerPrefs.GetInt(CROSS_PROMOTIONAL_INTERSTITIAL_ADS_APPEARANCE_PERCENTAGE);
		rewardAdFrequencyInRuns = PlayerPrefs.GetInt(REWARD_AD_FREQUENCY_IN_RUNS);
		videoAdsPerDay = PlayerPrefs.GetInt(ADS_PER_DAY);
		isRewardAdEnabled = Boolean.Parse(PlayerPrefs.GetString(IS_REWARD_AD_ENABLED));
		isSaveMeAdEnabled = Boolean.Parse(PlayerPrefs.GetString(IS_SAVEME_AD_ENABLED));
		runsSinceLastInterstitialAd = PlayerPrefs.GetInt(GAMES_SINCE_LAST_INTERSTITIAL_AD);
		runsSinceLastRewardAd = PlayerPrefs.GetInt(GAMES_SINCE_LAST_REWARD_AD);
		// The finish time is stored as DateTime ticks, so it is rebuilt with the tick constructor.
		lastAdFinishedAt = new DateTime(long.Parse(PlayerPrefs.GetString(LAST_AD_FINISHED_AT,DateTime.UtcNow.ToString())));
		adsShownCount =	PlayerPrefs.GetInt(ADS_SHOWN_COUNT);
		gemsForRewardAd = PlayerPrefs.GetInt(GEMS_FOR_REWARD_AD);
		orbsForRewardAdVariation = PlayerPrefs.GetInt(ORBS_FOR_REWARD_AD_VARIATION);
	}

	/// <summary>
	/// HandleClassVersion must run before ReadFromPlayerPrefs so that every key read there has
	/// already been written once.
	/// </summary>
	void Start () {
		HandleClassVersion();
		ChartboostSDK.Chartboost.cacheInterstitial(ChartboostSDK.CBLocation.Default);
		GameStateManager.Instance.OnGameEnd += HandleOnGameEnd;
		GameStateManager.Instance.OnGameStart += HandleOnGameStart;
		AdManager.Instance.OnVideoAdFinished += HandleOnAdFinished;
		RemoteConfig.Instance.ReloadConfig += ReloadConfig;
		ReadFromPlayerPrefs();
	}

	void HandleClassVersion(){
		// The "Installed" flag makes the defaults in the field initializers reach PlayerPrefs only
		// on the first launch; later launches keep the stored values.
		if(PlayerPrefs.GetInt("AdPolicyManager.Installed") < 1){
			WriteToPlayerPrefs();
			PlayerPrefs.SetInt("AdPolicyManager.Installed",1);
			PlayerPrefs.Save();
		}
    }

	/// <summary>
	/// Shows a Chartboost interstitial only if one is already cached; Start caches one at the
	/// default location.
	/// </summary>
	public void showInterstitial(){
		if (ChartboostSDK.Chartboost.hasInterstitial(ChartboostSDK.CBLocation.Default)) 
			ChartboostSDK.Chartboost.showInterstitial(ChartboostSDK.CBLocation.Default);

	}

	void HandleOnAdFinished(){
		// Every finished video counts against the daily cap, whatever its type.
		adsShownCount++;
		if(adsShownCount == 1) // Set the lastAdFinishedAt date to be the time when it was finished the first time
			lastAdFinishedAt = DateTime.UtcNow;
		// Reward videos reset their run counter and credit gemsForRewardAd to the wallet before
		// the state is persisted.
		if(currentAdType == AdType.RewardAd){
			runsSinceLastRewardAd = 0;
			currentAdType = AdType.None;
			Wallet.Instance.GemCount+=gemsForRewardAd;
			Wallet.Instance.SetGemsEarned(GameConfig.GemsEarnedMode.Videos, gemsForRewardAd);
			WriteToPlayerPrefs();
			TotalVideosWatched +=1; 
			FirebaseAnalytics.LogEvent("Videos_Complete_Watch");
			FirebaseAnalytics.LogEvent("Videos_GemsEarned_" + gemsForRewardAd);
		}
		else if(currentAdType == AdType.SaveMeAd){
			FirebaseAnalytics.LogEvent("Ad_SaveMeAd_Finished");
			adsAvailableForThisRun--;
			currentAdType = AdType.None;
			if(OnSaveMeAdFinished!=null)
				OnSaveMeAdFinished();
			WriteToPlayerPrefs();
		}
		else
			WriteToPlayerPrefs();

	}

	void HandleOnGameStart(){
		// Each run allows one save-me video.
		adsAvailableForThisRun = 1;
	}

	void HandleOnGameEnd(){
		// Run counters are only incremented here; they reach PlayerPrefs at the next
		// WriteToPlayerPrefs.
		adsAvailableForThisRun = 0;
		runsSinceLastRewardAd++;
		runsSinceLastInterstitialAd++;
	}


	public bool IsRewardAdReady(){
		// The window starts at the first finish after a reset. With videoAdsPerDay 3 and a first
		// video at 10:00, a fourth is refused until 10:00 the next day, when the count returns to
		// 0.
		if(lastAdFinishedAt.AddDays(1).CompareTo(DateTime.UtcNow)<=0){
			adsShownCount = 0; //Watched all the ads so far set it back to Zero
			WriteToPlayerPrefs();
		}
		if(isRewardAdEnabled && adsShownCount<videoAdsPerDay)
			return AdManager.Instance.IsVideoAdReady();
		return false;
	}

	public bool IsSaveMeAdReady(){
		// The daily reset happens only in IsRewardAdReady; this check reads adsShownCount as it
		// stands.
		return isSaveMeAdEnabled && adsShownCount<videoAdsPerDay && adsAvailableForThisRun>0?AdManager.Instance.IsVideoAdReady():false;
	}

    public void ShowInterstitialAd(bool byPass = false){//Call this method to try showing an ad if one exists
		if(CheckForAdBlock())
			return;
		
		bool shownOne = false;
		// byPass skips the run-count gate. With a frequency of 1, an ad becomes eligible after
		// every finished game.
		if(byPass || runsSinceLastInterstitialAd>=interstitialAdFrequencyInRuns){
			// Range(1,101) yields 1 to 100. With paid 50 and cross-promo 20, rolls 1–50 try a paid
			// ad, 51–70 a cross-promo ad, and 71–100 show nothing.
			int randNo = UnityEngine.Random.Range(1,101);
			if(randNo<=paidInterstatialAdsAppearancePercentage){
				if(AdManager.Instance.IsInterstitialAdReady()){
					AdManager.Instance.ShowInterstitialAd();
					shownOne = true;

                }
			}
			else if(randNo>paidInterstatialAdsAppearancePercentage && randNo<=(paidInterstatialAdsAppearancePercentage+crossPromotionalInterstatialAdsAppearancePercentage)){
				if(AdManager.Instance.IsCrossPromotionalAdReady()){
					AdManager.Instance.ShowCrossPromotionalAd();
					shownOne = true;
				}
			}
			// The counter resets only when an ad was actually shown, so a roll with nothing ready
			// leaves the next call eligible.
			if(shownOne)
			{
				FirebaseAnalytics.LogEvent("Ad_InterstitialAd_Shown");
                 runsSinceLastInterstitialAd = 0;
			}

		}
		Debug.LogError("Show interstitial ad");
	}

	/// <summary>
	/// Uses the same roll as ShowInterstitialAd with no run-count gate, yet a shown ad still resets
	/// runsSinceLastInterstitialAd.
	/// </summary>
	public void ShowScreenChangeInterstitialAd(){
		if(CheckForAdBlock())
			return;
		
		bool shownOne = false;
		int randNo = UnityEngine.Random.Range(1,101);
        if (randNo <= paidInterstatialAdsAppearancePercentage)
        {
            if (AdManager.Instance.IsInterstitialAdReady())
            {
                AdManager.Instance.ShowInterstitialAd();
                shownOne = true;
            }
        }
        else if (randNo > paidInterstatialAdsAppearancePercentage && randNo <= (paidInterstatialAdsAppearancePercentage + crossPromotionalInterstatialAdsAppearancePercentage))
        {
            if (AdManager.Instance.IsCrossPromotionalAdReady())
            {
                AdManager.Instance.ShowCrossPromotionalAd();
                shownOne = true;
            }
        }
		if(shownOne)
		{
			FirebaseAnalytics.LogEvent("Ad_InterstitialAd_Shown");
			runsSinceLastInterstitialAd = 0;
		}
	}

	public bool CheckForAdBlock()
	{
		// Buyers are excluded from both interstitial paths.
		return Wallet.Instance.IsBuyer == true ? true : false;
	}

	public void ShowRewardAd(){
        //call as required inside the methods
		Debug.LogError("ShowRewardAd");
        if (IsRewardAdReady ()) {
			Debug.LogError("Reward ads ready");
			// currentAdType is set before the video starts so that HandleOnAdFinished can credit
			// the reward.
			currentAdType = AdType.RewardAd;
			AdManager.Instance.ShowVideoAd();
        }
        // orbsForAd is assigned whether or not a video was shown.
        orbsForAd = gemsForRewardAd;
    }

	public void ShowSaveMeAd(){  //call as required inside the methods
		if(IsSaveMeAdReady()){
			currentAdType = AdType.SaveMeAd;
            AdManager.Instance.ShowVideoAd();
        }
	}

	/// <summary>
	/// Saves the counters changed since the last write, such as the run counters from
	/// HandleOnGameEnd.
	/// </summary>
	void OnApplicationQuit(){
		WriteToPlayerPrefs();
	}
}
