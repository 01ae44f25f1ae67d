// Stand-in for UnityEngine's Social API (UnityEngine.Social and UnityEngine.SocialPlatforms, .Impl, .GameCenter):
// Social passes every call to the active platform (Social.Active), which the game sets to Google Play Games at
// its start. Game Center is iOS only, so its call does nothing on this (Android) player.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		public static ISocialPlatform Active { get; set; }

		public static ILocalUser localUser { get { return Active.localUser; } }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
		public static IAchievement CreateAchievement() { return Active.CreateAchievement(); }
		public static ILeaderboard CreateLeaderboard() { return Active.CreateLeaderboard(); }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ReportScore(long score, string board, Action<bool> callback);
		IAchievement CreateAchievement();
		ILeaderboard CreateLeaderboard();
	}

	public interface ILocalUser
	{
		string userName { get; }
		string id { get; }
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}

	public interface IAchievement
	{
		string id { get; set; }
	}

	public interface ILeaderboard
	{
		string id { get; set; }
	}
}

namespace UnityEngine.SocialPlatforms.Impl
{
	public class Achievement : IAchievement
	{
		public string id { get; set; }
	}

	public class Leaderboard : ILeaderboard
	{
		public string id { get; set; }
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public class GameCenterPlatform
	{
		public static void ShowDefaultAchievementCompletionBanner(bool value) { }
	}
}
