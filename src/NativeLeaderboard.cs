using System;
using Core;
using GooglePlayGames;
using UnityEngine;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Native Leaderboard for GPGS and Game Center.
/// </summary>
public class NativeLeaderboard : Core.Singleton<NativeLeaderboard>
{
	const string leaderboardId = "YOUR_LEADERBOARD_ID";

	/// <summary>
	/// Awake this instance.
	/// Called when Unity script instance is created
  /// Config GPGS with debugMode if needed
  /// Called GooglePlayGames.PlayGamesPlatform.Activate()
  /// Authenticate method is done for the local user
	/// </summary>
	public new void Awake()
	{
		// InitializeInstance must run before Activate so the platform starts with this
		// configuration.
		var config = new PlayGamesClientConfiguration.Builder().Build();
		PlayGamesPlatform.InitializeInstance(config);

		// recommended for debugging:
		PlayGamesPlatform.DebugLogEnabled = true;
		// Activate the Google Play Games platform
		PlayGamesPlatform.Activate();
		// The authentication result is only logged here; ProcessAuthentication is not passed to
		// Authenticate.
		Social.localUser.Authenticate((bool success) =>
		{
			if (success)
			{
				Debug.Log("You've successfully logged in");
			}
			else
			{
				Debug.Log("Login failed for some reason");
			}
		});
	}

	/// <summary>
	/// Process the GPGS authentication result.
  /// If successful ,CreateLeaderboard() is done
	/// </summary>
	/// <param name="success">If set to <c>true</c> success.</param>
	void ProcessAuthentication(bool success)
	{
		if (success)
		{
			//Step 2: Ask plugin to create leaderboards for each platforms
			Debug.Log("Authentication successful");
			Social.CreateLeaderboard();
			Social.CreateLeaderboard().id = "Leaders";
		}
		else
		{
			Debug.Log("Failed to authenticate");
		}
	}

  /// <summary>
  /// Show the leaderboard depending on the platform
  /// </summary>
  public void ShowLeaderboard()
  {
		// The current win total is submitted first, so the leaderboard UI opens after a fresh
		// score report.
		ReportScore();
    GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardId);
  }

  /// <summary>
  /// Score will be updated in the leaderboard.
  /// </summary>
  public void ReportScore()
  {
    //Step 4: Submit score to the leaderboard.
    Social.ReportScore(Singleton<Metrics>.Instance.TotalOnlineRandomGameWins, leaderboardId, (bool success) =>
    {
      HighScoreCheck(success);
    });
	}
	/// <summary>
	/// Callback for the score report.
	/// </summary>
  void HighScoreCheck(bool result)
  {

  }
}
