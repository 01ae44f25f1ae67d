// Stand-in for the Google Play Games plugin for Unity (GooglePlayGames): the social platform that Social.Active
// is set to. Sign-in succeeds as one local stand-in user: id from GPGS_USER_ID (default "g0000000001"), name from
// GPGS_USER_NAME (default "Player"). Scores and achievement progress are recorded for this run and logged, then
// reported as accepted; the leaderboard and achievement screens only log that they would show. Saved games are in
// SavedGame.cs. Every callback comes one frame later on the main loop.
using System;
using System.Collections;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform instance;

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get { return instance ?? (instance = new PlayGamesPlatform()); }
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			if (instance != null)
			{
				Debug.LogWarning("Google Play Games: PlayGamesPlatform already initialized, the new configuration is ignored");
				return;
			}
			instance = new PlayGamesPlatform();
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			Debug.Log("Google Play Games: activated as the social platform");
			return Instance;
		}

		readonly LocalUser user = new LocalUser();
		readonly Dictionary<string, long> scores = new Dictionary<string, long>();
		readonly Dictionary<string, double> progress = new Dictionary<string, double>();

		PlayGamesPlatform() { SavedGame = new SavedGameClient(user); }

		public ILocalUser localUser { get { return user; } }
		public ISavedGameClient SavedGame { get; }

		public IAchievement CreateAchievement() { return new Achievement(); }
		public ILeaderboard CreateLeaderboard() { return new Leaderboard(); }

		/// <summary>Keeps the best score of each leaderboard, as the service does.</summary>
		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (!Signed("ReportScore", callback)) return;
			if (!scores.TryGetValue(board, out long best) || score > best) scores[board] = score;
			Debug.Log("Google Play Games: score " + score + " reported to leaderboard " + board + " (best " + scores[board] + ")");
			Engine.NextFrame(() => callback?.Invoke(true));
		}

		/// <summary>100 unlocks the achievement; progress never goes back.</summary>
		public void ReportProgress(string achievementID, double progressDone, Action<bool> callback)
		{
			if (!Signed("ReportProgress", callback)) return;
			if (!progress.TryGetValue(achievementID, out double done) || progressDone > done) progress[achievementID] = progressDone;
			Debug.Log("Google Play Games: achievement " + achievementID + " at " + progress[achievementID] + "%" + (progress[achievementID] >= 100 ? " (unlocked)" : ""));
			Engine.NextFrame(() => callback?.Invoke(true));
		}

		public void ShowAchievementsUI() { Debug.Log("Google Play Games: would show the achievements screen"); }
		public void ShowLeaderboardUI(string leaderboardId) { Debug.Log("Google Play Games: would show leaderboard " + leaderboardId); }

		bool Signed(string call, Action<bool> callback)
		{
			if (user.authenticated) return true;
			Debug.LogError("Google Play Games: " + call + " can only be called after authentication");
			Engine.NextFrame(() => callback?.Invoke(false));
			return false;
		}

		sealed class LocalUser : ILocalUser
		{
			public bool authenticated { get; private set; }
			public string id { get { return authenticated ? Env("GPGS_USER_ID", "g0000000001") : string.Empty; } }
			public string userName { get { return authenticated ? Env("GPGS_USER_NAME", "Player") : string.Empty; } }

			public void Authenticate(Action<bool> callback)
			{
				Engine.NextFrame(() =>
				{
					authenticated = true;
					Debug.Log("Google Play Games: signed in as " + id + " (" + userName + ")");
					callback?.Invoke(true);
				});
			}

			static string Env(string name, string fallback)
			{
				string value = Environment.GetEnvironmentVariable(name);
				return string.IsNullOrEmpty(value) ? fallback : value;
			}
		}
	}

}

namespace GooglePlayGames.BasicApi
{
	/// <summary>The code builds the default configuration; nothing in it changes what the stand-in does.</summary>
	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}

	public enum DataSource { ReadCacheOrNetwork }
}
