/*
 * Keeps game settings in Firebase Remote Config and copies them into PlayerPrefs. Start checks the
 * Firebase dependencies and then InitializeFirebaseRemoteConfig runs. It registers a default for
 * every remote key and starts the first fetch. When a fetch completes, its continuation sets
 * isUpdateAvailable. A later call to ApplyUpdate then activates the fetched values, writes each
 * one to PlayerPrefs, saves, raises ReloadConfig and clears the flag. The one required order is
 * Start, then a completed fetch, then ApplyUpdate; calls to ApplyUpdate before a fetch completes
 * do nothing.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Core;

using Firebase;
using Firebase.Analytics;
using Firebase.RemoteConfig;

using System.Threading.Tasks;

/// <summary>
/// All reads and writes go through static FirebaseRemoteConfig, FirebaseAnalytics and PlayerPrefs
/// calls, so each instance holds only the defaults dictionary, the dependency status, the update
/// flag and the ReloadConfig event.
/// </summary>
public class RemoteConfig : Core.Singleton<RemoteConfig>
{
	// When the app starts, check to make sure that we have
	// the required dependencies to use Firebase, and if not,
	// add them if possible.
	private void Start()
	{
		// dependencyStatus starts as UnavailableOther and is first set here, so it cannot read
		// Available before Start has run.
		dependencyStatus = FirebaseApp.CheckDependencies();
		if (dependencyStatus != DependencyStatus.Available) 
		{
			// When dependencies are missing, FixDependenciesAsync tries to repair them and the
			// continuation checks again. Start returns at once, so in this branch the defaults and
			// the first fetch come later than in the Available branch.
			FirebaseApp.FixDependenciesAsync().ContinueWith(task => {
				dependencyStatus = FirebaseApp.CheckDependencies();
				if (dependencyStatus == DependencyStatus.Available) 
				{
					InitializeFirebaseRemoteConfig ();
				} 
				else 
				{
					// On this path neither defaults nor a fetch are set up, so isUpdateAvailable
					// stays false and every ApplyUpdate call returns without writing anything.
					Debug.LogError(
						"Could not resolve all Firebase dependencies: " + dependencyStatus);
				}
			});
		} 
		else 
		{
			// Dependencies were already available, so defaults are registered and the first fetch
			// starts during Start itself.
			InitializeFirebaseRemoteConfig();
		}
	}

	// Call to fetch the remote configurations.
	public void FetchAsync()
	{
		// A cache expiration of TimeSpan.Zero accepts no cached result, so each call asks the
		// server again. Fetched values stay inactive until ApplyUpdate calls ActivateFetched.
		Task fetchTask = FirebaseRemoteConfig.FetchAsync(TimeSpan.Zero);
		fetchTask.ContinueWith(t => 
		{
			// The continuation is the only place that sets isUpdateAvailable, and it is the only
			// link between a fetch and a later ApplyUpdate.
			if (t.IsCompleted)
			{
				isUpdateAvailable = true;
			}
		});
	}

	// Apply the fetched remote configurations.
	public void ApplyUpdate()
	{
		// If no fetch has completed, or if one was already applied and no newer fetch has
		// completed, the method returns here: nothing is written, saved or raised.
		if (!isUpdateAvailable)
			return;

		// Activation comes first so that each GetValue below returns the fetched value. A key
		// absent from the fetch falls back to the default that InitializeFirebaseRemoteConfig
		// registered.
		FirebaseRemoteConfig.ActivateFetched();

		// Remote keys use underscores, while PlayerPrefs keys mostly use dots and some keep
		// underscores (FBLogin_Show, ComingSoon_Text, LoadingScreen_Hints). Readers must use the
		// PlayerPrefs name exactly as written here. Whole numbers are read as long and cast to
		// int.
		PlayerPrefs.SetInt ("AdPolicyManager.InterstitialAdFrequencyInRuns", (int)FirebaseRemoteConfig.GetValue("AdPolicyManager_InterstitialAdFrequencyInRuns").LongValue);
		PlayerPrefs.SetInt ("AdPolicyManager.RewardAdFrequencyInRuns", (int)FirebaseRemoteConfig.GetValue("AdPolicyManager_RewardAdFrequencyInRuns").LongValue);	
		// Booleans are stored as text from bool.ToString, so true becomes "True" and false becomes
		// "False". Readers have to parse that string; GetInt on these keys does not return the
		// flag.
		PlayerPrefs.SetString ("AdPolicyManager.IsRewardAdEnabled", FirebaseRemoteConfig.GetValue("AdPolicyManager_IsRewardAdEnabled").BooleanValue.ToString ());
		PlayerPrefs.SetString ("AdPolicyManager.IsSaveMeAdEnabled", FirebaseRemoteConfig.GetValue("AdPolicyManager_IsSaveMeAdEnabled").BooleanValue.ToString ());
		PlayerPrefs.SetInt ("AdPolicyManager.VideoAdsPerDay", (int)FirebaseRemoteConfig.GetValue("AdPolicyManager_VideoAdsPerDay").LongValue);
		PlayerPrefs.SetInt ("AdPolicyManager.GemsForRewardAd", (int)FirebaseRemoteConfig.GetValue("AdPolicyManager_GemsForRewardAd").LongValue);
		PlayerPrefs.SetInt ("AdPolicyManager.OrbsForRewardAdVariation", (int)FirebaseRemoteConfig.GetValue("AdPolicyManager_OrbsForRewardAdVariation").LongValue);
		PlayerPrefs.SetInt ("AdPolicyManager.PaidInterstatialAdsAppearancePercentage", (int)FirebaseRemoteConfig.GetValue("AdPolicyManager_PaidInterstatialAdsAppearancePercentage").LongValue);
		PlayerPrefs.SetInt ("AdPolicyManager.CrossPromotionalInterstatialAdsAppearancePercentage", (int)FirebaseRemoteConfig.GetValue("AdPolicyManager_CrossPromotionalInterstatialAdsAppearancePercentage").LongValue);

		PlayerPrefs.SetString ("AdManager.EnableUnityAdSystem", FirebaseRemoteConfig.GetValue("AdManager_EnableUnityAdSystem").BooleanValue.ToString ());
		PlayerPrefs.SetString ("AdManager.EnableChartboostAdSystem", FirebaseRemoteConfig.GetValue("AdManager_EnableChartboostAdSystem").BooleanValue.ToString ());
		PlayerPrefs.SetString ("AdManager.EnableVungleAdSystem", FirebaseRemoteConfig.GetValue("AdManager_EnableVungleAdSystem").BooleanValue.ToString ());
		PlayerPrefs.SetString ("AdManager.EnableGoogleAdSystem", FirebaseRemoteConfig.GetValue("AdManager_EnableGoogleAdSystem").BooleanValue.ToString ());

		PlayerPrefs.SetString ("ForceUpdate.ForceUpdate", FirebaseRemoteConfig.GetValue("ForceUpdate_ForceUpdate").BooleanValue.ToString ());
		// Version numbers arrive as double and are narrowed to float, so PlayerPrefs keeps only
		// float precision.
		PlayerPrefs.SetFloat ("ForceUpdate.Version", (float)FirebaseRemoteConfig.GetValue("ForceUpdate_Version").DoubleValue);
		PlayerPrefs.SetInt ("ForceUpdate.Build", (int)FirebaseRemoteConfig.GetValue("ForceUpdate_Build").LongValue);
		PlayerPrefs.SetString ("ForceUpdate.iOS", FirebaseRemoteConfig.GetValue("ForceUpdate_iOS").BooleanValue.ToString ());
		PlayerPrefs.SetString ("ForceUpdate.Android", FirebaseRemoteConfig.GetValue("ForceUpdate_Android").BooleanValue.ToString ());

		PlayerPrefs.SetFloat ("SoftUpdate.Version", (float)FirebaseRemoteConfig.GetValue("SoftUpdate_Version").DoubleValue);
		PlayerPrefs.SetInt ("SoftUpdate.Build", (int)FirebaseRemoteConfig.GetValue("SoftUpdate_Build").LongValue);
		PlayerPrefs.SetString ("SoftUpdate.SoftUpdate", FirebaseRemoteConfig.GetValue("SoftUpdate_Android").BooleanValue.ToString ());
		// Title and Text are stored as raw strings. With no remote value they hold the defaults,
		// "Cool new features available!" and "Upgrade the app  for a better game experience".
		PlayerPrefs.SetString ("SoftUpdate.Title", FirebaseRemoteConfig.GetValue("SoftUpdate_Title").StringValue);
		PlayerPrefs.SetString ("SoftUpdate.Text", FirebaseRemoteConfig.GetValue("SoftUpdate_Text").StringValue);

		PlayerPrefs.SetInt ("CheatDice.Code", (int)FirebaseRemoteConfig.GetValue("CheatDice_Code").LongValue);

		// Copied as a string without parsing, so its format is whatever the remote value or
		// GameConfig.defaultBotQuitProbabilityString holds.
		PlayerPrefs.SetString ("BotQuitProbability", FirebaseRemoteConfig.GetValue("BotQuitProbability").StringValue);
		PlayerPrefs.SetInt ("InGameInterstitialAd.TimeFrequency", (int)FirebaseRemoteConfig.GetValue("InGameInterstitialAd_TimeFrequency").LongValue);
		PlayerPrefs.SetInt ("InGameInterstitialAd.AdCapPerGame", (int)FirebaseRemoteConfig.GetValue("InGameInterstitialAd_AdCapPerGame").LongValue);
		PlayerPrefs.SetInt ("InGameInterstitialAd.MinimumTime", (int)FirebaseRemoteConfig.GetValue("InGameInterstitialAd_MinimumTime").LongValue);
		PlayerPrefs.SetInt ("InGameInterstitialAd.MinimumGames", (int)FirebaseRemoteConfig.GetValue("InGameInterstitialAd_MinimumGames").LongValue);

		PlayerPrefs.SetString ("FBLogin_Show", FirebaseRemoteConfig.GetValue("FBLogin_Show").BooleanValue.ToString ());
		PlayerPrefs.SetInt ("FBLogin_GameCounter", (int)FirebaseRemoteConfig.GetValue("FBLogin_GameCounter").LongValue);

		PlayerPrefs.SetString ("RateUs.Show", FirebaseRemoteConfig.GetValue("RateUs_Show").BooleanValue.ToString ());
		PlayerPrefs.SetInt ("RateUs.GameCounter", (int)FirebaseRemoteConfig.GetValue("RateUs_GameCounter").LongValue);
		PlayerPrefs.SetInt ("RateUs.DayCounter", (int)FirebaseRemoteConfig.GetValue("RateUs_DayCounter").LongValue);	

		PlayerPrefs.SetString ("ComingSoon_Show", FirebaseRemoteConfig.GetValue("ComingSoon_Show").BooleanValue.ToString ());
		PlayerPrefs.SetString ("ComingSoon_TitleText", FirebaseRemoteConfig.GetValue("ComingSoon_TitleText").StringValue);
		PlayerPrefs.SetString ("ComingSoon_Text", FirebaseRemoteConfig.GetValue("ComingSoon_Text").StringValue);
		PlayerPrefs.SetInt ("ComingSoon.Version", (int)FirebaseRemoteConfig.GetValue("ComingSoon_Version").LongValue);

		PlayerPrefs.SetString ("CustomRules.Enable", FirebaseRemoteConfig.GetValue("CustomRules_Enable").BooleanValue.ToString ());
		PlayerPrefs.SetString ("LoadingScreen_Hints", FirebaseRemoteConfig.GetValue("LoadingScreen_Hints").StringValue);
		PlayerPrefs.SetInt ("BotNameMemoryLimit", (int)FirebaseRemoteConfig.GetValue("BotNameMemoryLimit").LongValue);

		PlayerPrefs.SetString ("Color1_SchemeName", FirebaseRemoteConfig.GetValue("Color1_SchemeName").StringValue);
		PlayerPrefs.SetString ("Color2_SchemeName", FirebaseRemoteConfig.GetValue("Color2_SchemeName").StringValue);

		// For each of Bot0 to Bot3, the four rank percentages and BotChance are stored as floats
		// under dotted keys, such as Bot2.ThirdRankPercentage.
		PlayerPrefs.SetFloat ("Bot0.FirstRankPercentage", (float)FirebaseRemoteConfig.GetValue("Bot0_FirstRankPercentage").DoubleValue);
		PlayerPrefs.SetFloat ("Bot1.FirstRankPercentage", (float)FirebaseRemoteConfig.GetValue("Bot1_FirstRankPercentage").DoubleValue);
		PlayerPrefs.SetFloat ("Bot2.FirstRankPercentage", (float)FirebaseRemoteConfig.GetValue("Bot2_FirstRankPercentage").DoubleValue);
		PlayerPrefs.SetFloat ("Bot3.FirstRankPercentage", (float)FirebaseRemoteConfig.GetValue("Bot3_FirstRankPercentage").DoubleValue);

		PlayerPrefs.SetFloat ("Bot0.SecondRankPercentage", (float)FirebaseRemoteConfig.GetValue("Bot0_SecondRankPercentage").DoubleValue);
		PlayerPrefs.SetFloat ("Bot1.SecondRankPercentage", (float)FirebaseRemoteConfig.GetValue("Bot1_SecondRankPercentage").DoubleValue);
		PlayerPrefs.SetFloat ("Bot2.SecondRankPercentage", (float)FirebaseRemoteConfig.GetValue("Bot2_SecondRankPercentage").DoubleValue);
		PlayerPrefs.SetFloat ("Bot3.SecondRankPercentage", (float)FirebaseRemoteConfig.GetValue("Bot3_SecondRankPercentage").DoubleValue);	

		PlayerPrefs.SetFloat ("Bot0.ThirdRankPercentage", (float)FirebaseRemoteConfig.GetValue("Bot0_ThirdRankPercentage").DoubleValue);
		PlayerPrefs.SetFloat ("Bot1.ThirdRankPercentage", (float)FirebaseRemoteConfig.GetValue("Bot1_ThirdRankPercentage").DoubleValue);
		PlayerPrefs.SetFloat ("Bot2.ThirdRankPercentage", (float)FirebaseRemoteConfig.GetValue("Bot2_ThirdRankPercentage").DoubleValue);
		PlayerPrefs.SetFloat ("Bot3.ThirdRankPercentage", (float)FirebaseRemoteConfig.GetValue("Bot3_ThirdRankPercentage").DoubleValue);	

		PlayerPrefs.SetFloat ("Bot0.FourthRankPercentage", (float)FirebaseRemoteConfig.GetValue("Bot0_FourthRankPercentage").DoubleValue);
		PlayerPrefs.SetFloat ("Bot1.FourthRankPercentage", (float)FirebaseRemoteConfig.GetValue("Bot1_FourthRankPercentage").DoubleValue);
		PlayerPrefs.SetFloat ("Bot2.FourthRankPercentage", (float)FirebaseRemoteConfig.GetValue("Bot2_FourthRankPercentage").DoubleValue);
		PlayerPrefs.SetFloat ("Bot3.FourthRankPercentage", (float)FirebaseRemoteConfig.GetValue("Bot3_FourthRankPercentage").DoubleValue);

		PlayerPrefs.SetFloat ("Bot0.BotChance", (float)FirebaseRemoteConfig.GetValue("Bot0_BotChance").DoubleValue);
		PlayerPrefs.SetFloat ("Bot1.BotChance", (float)FirebaseRemoteConfig.GetValue("Bot1_BotChance").DoubleValue);
		PlayerPrefs.SetFloat ("Bot2.BotChance", (float)FirebaseRemoteConfig.GetValue("Bot2_BotChance").DoubleValue);
		PlayerPrefs.SetFloat ("Bot3.BotChance", (float)FirebaseRemoteConfig.GetValue("Bot3_BotChance").DoubleValue);	

		// The same remote string goes to PlayerPrefs and to the analytics user property
		// BotAssigned, so both report the same assigned bot.
		PlayerPrefs.SetString ("ABTesting.BotAssigned", FirebaseRemoteConfig.GetValue("ABTesting_BotAssigned").StringValue);	
		FirebaseAnalytics.SetUserProperty ("BotAssigned", FirebaseRemoteConfig.GetValue("ABTesting_BotAssigned").StringValue);
		// The country comes from Location.Instance at the moment ApplyUpdate runs, so
		// Location.Instance must be available by then.
		FirebaseAnalytics.SetUserProperty ("Country", Location.Instance.CountryName);

		// Three timer values are kept: an unsuffixed one, one for _3p and one for _4p. In
		// PlayerPrefs their keys drop the underscore between Blitz and Timer.
		PlayerPrefs.SetFloat ("BlitzTimer", (float)FirebaseRemoteConfig.GetValue("Blitz_Timer").DoubleValue);	
		PlayerPrefs.SetFloat ("BlitzTimer_3p", (float)FirebaseRemoteConfig.GetValue("Blitz_Timer_3p").DoubleValue);	
		PlayerPrefs.SetFloat ("BlitzTimer_4p", (float)FirebaseRemoteConfig.GetValue("Blitz_Timer_4p").DoubleValue);	

		PlayerPrefs.SetInt ("MaximumDoubleRollCount.PerGame", (int)FirebaseRemoteConfig.GetValue("MaximumDoubleRollCount_PerGame").LongValue);	

		PlayerPrefs.SetInt ("ReferralManager.ReferralBonusInGemsForEachReferral", (int)FirebaseRemoteConfig.GetValue("Referral_ReferralBonusInGemsForEachReferral").LongValue);
		PlayerPrefs.SetInt ("ReferralManager.ReferralBonusLimitInGems", (int)FirebaseRemoteConfig.GetValue("Referral_ReferralBonusLimitInGems").LongValue);	

		PlayerPrefs.SetString ("Leaderboard.Global.Show", FirebaseRemoteConfig.GetValue("Leaderboard_Global_Show").BooleanValue.ToString ());
		PlayerPrefs.SetString ("Leaderboard.Global.Backdoor", FirebaseRemoteConfig.GetValue("Leaderboard_Global_Backdoor").BooleanValue.ToString ());	

		PlayerPrefs.SetString ("Ads.Settings.Show", FirebaseRemoteConfig.GetValue("Show_Ads_From_Settings").BooleanValue.ToString ());	
		PlayerPrefs.SetString ("Ads.LB.Show", FirebaseRemoteConfig.GetValue("Show_Ads_From_LB").BooleanValue.ToString ());	

		// Saving happens before ReloadConfig, so listeners that read PlayerPrefs see the new
		// values, and those values are already on disk even if a listener throws.
		PlayerPrefs.Save ();

		// The event is null when no one has subscribed. Otherwise every listener runs
		// synchronously on the thread that called ApplyUpdate.
		if (ReloadConfig != null) {
			ReloadConfig ();
		}
			
		// The flag is cleared last. If any step above throws, it stays true and the next
		// ApplyUpdate repeats the whole copy.
		isUpdateAvailable = false;
	}

	/// <summary>
	/// Registers every default and then starts the first fetch. Dictionary.Add throws on a key
	/// already present, so a second call on the same instance, or a duplicated key in this list,
	/// raises an exception before SetDefaults runs.
	/// </summary>
	private void InitializeFirebaseRemoteConfig()
	{
		// Each key here should match a key that ApplyUpdate reads. A key with no default gives
		// GetValue nothing to fall back on when the fetch omits it.
		defaultConfig.Add ("AdPolicyManager_InterstitialAdFrequencyInRuns", 1);
		defaultConfig.Add ("AdPolicyManager_RewardAdFrequencyInRuns", 0);
		defaultConfig.Add ("AdPolicyManager_IsRewardAdEnabled", false);
		defaultConfig.Add ("AdPolicyManager_IsSaveMeAdEnabled", false);
		defaultConfig.Add ("AdPolicyManager_VideoAdsPerDay", 0);
		defaultConfig.Add ("AdPolicyManager_GemsForRewardAd", 0);	
		defaultConfig.Add ("AdPolicyManager_OrbsForRewardAdVariation", 0);
		defaultConfig.Add ("AdPolicyManager_PaidInterstatialAdsAppearancePercentage", 100);
		defaultConfig.Add ("AdPolicyManager_CrossPromotionalInterstatialAdsAppearancePercentage", 0);

		defaultConfig.Add ("AdManager_EnableUnityAdSystem", false);
		defaultConfig.Add ("AdManager_EnableVungleAdSystem", false);
		defaultConfig.Add ("AdManager_EnableGoogleAdSystem", false);
		defaultConfig.Add ("AdManager_EnableChartboostAdSystem", false);

		defaultConfig.Add ("ForceUpdate_ForceUpdate", false);
		defaultConfig.Add ("ForceUpdate_Version", 0);
		defaultConfig.Add ("ForceUpdate_Build", 0);
		defaultConfig.Add ("ForceUpdate_iOS", false);
		defaultConfig.Add ("ForceUpdate_Android", false);

		defaultConfig.Add ("SoftUpdate_Version", 0);
		defaultConfig.Add ("SoftUpdate_Build", 0);
		defaultConfig.Add ("SoftUpdate_iOS", false);
		defaultConfig.Add ("SoftUpdate_Android", false);
		defaultConfig.Add ("SoftUpdate_Text", "Upgrade the app  for a better game experience");
		defaultConfig.Add ("SoftUpdate_Title", "Cool new features available!");

		defaultConfig.Add ("CheatDice_Code", 7777);

		// Several defaults come from GameConfig, so their values are set there rather than in this
		// list.
		defaultConfig.Add ("BotQuitProbability", GameConfig.defaultBotQuitProbabilityString);
		// Each bot's four rank percentage defaults add up to 100. Bot0 puts all 100 on first rank,
		// Bot1 is 82+10+5+3, Bot2 is 65+20+10+5 and Bot3 is 50+25+20+5.
		defaultConfig.Add ("Bot0_FirstRankPercentage", 100);
		defaultConfig.Add ("Bot1_FirstRankPercentage", 82);
		defaultConfig.Add ("Bot2_FirstRankPercentage", 65);
		defaultConfig.Add ("Bot3_FirstRankPercentage", 50);	
		defaultConfig.Add ("Bot0_SecondRankPercentage", 0);	
		defaultConfig.Add ("Bot1_SecondRankPercentage", 10);	
		defaultConfig.Add ("Bot2_SecondRankPercentage", 20);	
		defaultConfig.Add ("Bot3_SecondRankPercentage", 25);	
		defaultConfig.Add ("Bot0_ThirdRankPercentage", 0);	
		defaultConfig.Add ("Bot1_ThirdRankPercentage", 5);	
		defaultConfig.Add ("Bot2_ThirdRankPercentage", 10);	
		defaultConfig.Add ("Bot3_ThirdRankPercentage", 20);	
		defaultConfig.Add ("Bot0_FourthRankPercentage", 0);	
		defaultConfig.Add ("Bot1_FourthRankPercentage", 3);	
		defaultConfig.Add ("Bot2_FourthRankPercentage", 5);	
		defaultConfig.Add ("Bot3_FourthRankPercentage", 5);	
		// The BotChance defaults across the four bots also add up to 100: 0+45+45+10.
		defaultConfig.Add ("Bot0_BotChance", 0);	
		defaultConfig.Add ("Bot1_BotChance", 45);	
		defaultConfig.Add ("Bot2_BotChance", 45);	
		defaultConfig.Add ("Bot3_BotChance", 10);	
		// The default names Bot0, the same prefix that the Bot0 keys above use.
		defaultConfig.Add ("ABTesting_BotAssigned", "Bot0");	

		defaultConfig.Add ("InGameInterstitialAd_TimeFrequency", GameConfig.defaultInGameInterstitialAd_TimeFrequency);
		defaultConfig.Add ("InGameInterstitialAd_AdCapPerGame", GameConfig.defaultInGameInterstitialAd_AdCapPerGame);
		defaultConfig.Add ("InGameInterstitialAd_MinimumTime", GameConfig.defaultInGameInterstitialAd_MinimumTime);
		defaultConfig.Add ("InGameInterstitialAd_MinimumGames", GameConfig.defaultInGameInterstitialAd_MinimumGames);
	
		defaultConfig.Add ("FBLogin_Show", true);
		defaultConfig.Add ("FBLogin_GameCounter", 10);

		defaultConfig.Add ("RateUs_Show", true);
		defaultConfig.Add ("RateUs_GameCounter", 2);
		defaultConfig.Add ("RateUs_DayCounter", 10);

		defaultConfig.Add ("ComingSoon_Show", true);
		// With no remote values, ApplyUpdate stores an empty title and empty text, while
		// ComingSoon_Show defaults to true.
		defaultConfig.Add ("ComingSoon_TitleText", string.Empty);
		defaultConfig.Add ("ComingSoon_Text", string.Empty);
		defaultConfig.Add ("ComingSoon_Version", 0);

		defaultConfig.Add ("LoadingScreen_Hints", "Have you tried double roll yet?");

		defaultConfig.Add ("Blitz_Timer", GameConfig.defautBlitzTimer);
		defaultConfig.Add ("Blitz_Timer_3p", GameConfig.defautBlitzTimer_3p);
		defaultConfig.Add ("Blitz_Timer_4p", GameConfig.defautBlitzTimer_4p);

		defaultConfig.Add ("MaximumDoubleRollCount_PerGame", 5);	

		defaultConfig.Add("Referral_ReferralBonusInGemsForEachReferral", 5);
		defaultConfig.Add("Referral_ReferralBonusLimitInGems", 50);

		defaultConfig.Add ("Leaderboard_Global_Show", true);
		defaultConfig.Add ("Leaderboard_Global_Backdoor", true);

		defaultConfig.Add ("CustomRules_Enable", false);	

		defaultConfig.Add ("Show_Ads_From_Settings", false);	
		defaultConfig.Add ("Show_Ads_From_LB", false);

		defaultConfig.Add ("BotNameMemoryLimit", 10);	

		defaultConfig.Add ("Color1_SchemeName", "BLOOM");	
		defaultConfig.Add ("Color2_SchemeName", "SOMBER");	

		// Defaults are set before the fetch starts, so every key listed here has a value even if
		// the fetch fails or leaves some keys out.
		FirebaseRemoteConfig.SetDefaults(defaultConfig);

		// This starts only the fetch. The values still reach PlayerPrefs only through a separate
		// ApplyUpdate call.
		FetchAsync ();
	}

	/// <summary>
	/// The delegate takes no arguments, so listeners read the new values from PlayerPrefs
	/// themselves.
	/// </summary>
	public delegate void ReloadEvent ();

	/// <summary>
	/// Starts false. FetchAsync's continuation sets it, and ApplyUpdate clears it after a full
	/// copy.
	/// </summary>
	private bool isUpdateAvailable;

	/// <summary>
	/// Raised once for each ApplyUpdate that gets past the guard, after PlayerPrefs.Save.
	/// </summary>
	public event ReloadEvent ReloadConfig;

	// Default values for the remote configurations.
	private Dictionary<string,object> defaultConfig = new Dictionary<string,object> ();

	// The dependency status necessary to use Firebase.
	private DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;
}
