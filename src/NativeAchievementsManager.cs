using Core;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

/// <summary>
/// Native achievements manager.
/// </summary>
public class NativeAchievementsManager : Core.Singleton<NativeAchievementsManager>
{
	const string achievement1Key = "YOUR_ACHIEVEMENT_1_ID";
	const string achievement2Key = "YOUR_ACHIEVEMENT_2_ID";
	const string achievement3Key = "YOUR_ACHIEVEMENT_3_ID";
	const string achievement4Key = "YOUR_ACHIEVEMENT_4_ID";
	const string achievement5Key = "YOUR_ACHIEVEMENT_5_ID";

	/// <summary>
  /// 1 if achievement1 unlocked
  /// </summary>
	int achievement1;
	/// <summary>
  /// 1 if achievement2 unlocked
  /// </summary>
	int achievement2;
	/// <summary>
  /// 1 if achievement3 unlocked
  /// </summary>
	int achievement3;
	/// <summary>
  /// 1 if achievement4 unlocked
  /// </summary>
	int achievement4;
	/// <summary>
  /// 1 if achievement5 unlocked
  /// </summary>
	int achievement5;
	/// <summary>
  /// Counter for number of six rolls
  /// </summary>
	long highRoller = 0;
	/// <summary>
  /// Counter for number of bot beater wins
  /// </summary>
	long botBeater = 0;
	/// <summary>
  /// Counter for number of new habibs you kept in touch
  /// </summary>
	int socialite = 0;

	/// <summary>
  /// Counter for number of 2008 matches played
  /// </summary>
	public long oldSchooler = 0;

	/// <summary>
  /// Counter for number of multiplayer matches played
  /// </summary>
	public long multiMaster = 0;

	/// <summary>
  /// Counter for number of time high score achievement has been reached
  /// </summary>
	int achievementHighScoreTimes = 0;

	/// <summary>
	/// Raising this number makes Awake treat the next launch as a first launch again and reset
	/// every stored achievement flag to 0.
	/// </summary>
	int version = 1;
	/// <summary>
	/// Awake this instance.
	/// </summary>
	public new void Awake()
	{
		// The key defaults to 0, so a fresh install always passes this check once; after the
		// SetInt below it passes again only when version is raised.
		if (PlayerPrefs.GetInt("NativeAchievementsManager.Installed", 0) < version)
		{
			OnGameFirstLaunch();
			PlayerPrefs.SetInt("NativeAchievementsManager.Installed", version);
		}
		achievement1 = PlayerPrefs.GetInt("achievement1", 0);
		achievement2 = PlayerPrefs.GetInt("achievement2", 0);
		achievement3 = PlayerPrefs.GetInt("achievement3", 0);
		achievement4 = PlayerPrefs.GetInt("achievement4", 0);
		achievement5 = PlayerPrefs.GetInt("achievement5", 0);
	}

	/// <summary>
	/// Start this instance.
  /// Called when Unity script instance is created
	/// </summary>
	void Start()
    {
        GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
    }

	/// <summary>
	/// Show the unlocked achievement list.
	/// </summary>
    public void ShowAchievement()
    { 
        GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
        Social.CreateAchievement().id = achievement1Key;
        Social.CreateAchievement().id = achievement2Key;
        Social.CreateAchievement().id = achievement3Key;
        Social.CreateAchievement().id = achievement4Key;
        Social.CreateAchievement().id = achievement5Key;
    }

	/// <summary>
	/// Track when user rolls six 50 times,then achievement1 unlocked
	/// </summary>
	public void TrackRollSixes()
	{
		// The counter lives only in memory and starts at 0, so it counts sixes from this run only,
		// not across launches.
		highRoller++;
		// The flag check, stored and loaded in Awake, makes the report fire once; after it, later
		// calls skip the block.
		if (achievement1 != 1 && highRoller >= 50)
		{
			Social.ReportProgress(achievement1Key, 100, (bool success) => Reported(success));
			// The field is set without waiting for the report callback, so a failed report is not
			// retried.
			achievement1 = 1;
			PlayerPrefs.SetInt("achievement1", 1);
		}
	}

	/// <summary>
	/// Track when user beat bot players 20 times,then achievement2 unlocked; 50 times unlocks achievement4
	/// </summary>
	public void BeatBotPlayers()
	{
		botBeater++;
		// The thresholds 20 and 50 are checked one after the other on the same counter. At
		// botBeater 50 with neither flag set, both achievements are reported in the same call.
		if (achievement2 != 1 && botBeater >= 20)
		{
			Social.ReportProgress(achievement2Key, 100, (bool success) => Reported(success));
			achievement2 = 1;
			PlayerPrefs.SetInt("achievement2", 1);
		}

		if (achievement4 != 1 && botBeater >= 50)
		{
			Social.ReportProgress(achievement4Key, 100, (bool success) => Reported(success));
			achievement4 = 1;
			PlayerPrefs.SetInt("achievement4", 1);
		}
	}

	/// <summary>
	/// Track when user meet the new habibs for 20 times,then achievement3 unlocked
	/// </summary>
	public void TrackSocialite()
	{
		socialite++;
		// socialite is an int, unlike the long counters, and also starts at 0 each run.
		if (achievement3 != 1 && socialite >= 20)
		{
			Social.ReportProgress(achievement3Key, 100, (bool success) => Reported(success));
			achievement3 = 1;
			PlayerPrefs.SetInt("achievement3", 1);
		}
	}

	/// <summary>
	/// Track when user play online 20 time,then achievement5 unlocked
	/// </summary>
	public void TrackMultiMaster()
	{
		multiMaster++;
		// multiMaster is public, so other code can change it directly and move this threshold
		// check.
		if (achievement5 != 1 && multiMaster >= 20)
		{
			Social.ReportProgress(achievement5Key, 100, (bool success) => Reported(success));
			achievement5 = 1;
			PlayerPrefs.SetInt("achievement5", 1);
		}
	}

	// Callback function when the achievement is reported success or not
	void Reported(bool result)
	{
		if (result)
		{
			Debug.Log("Report submission successful");
		}
		else
		{
			Debug.Log("Report submission failed");
		}
	}

	// Resets the stored achievement flags
	public void OnGameFirstLaunch()
	{
		// Only the stored keys are zeroed. The in-memory flags and counters keep their current
		// values.
		PlayerPrefs.SetInt("achievement1", 0);
		PlayerPrefs.SetInt("achievement2", 0);
		PlayerPrefs.SetInt("achievement3", 0);
		PlayerPrefs.SetInt("achievement4", 0);
		PlayerPrefs.SetInt("achievement5", 0);
	}
}
