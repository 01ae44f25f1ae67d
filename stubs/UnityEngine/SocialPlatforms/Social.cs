// Stand-in for UnityEngine's Social API (UnityEngine.Social and UnityEngine.SocialPlatforms, .Impl, .GameCenter):
// Social passes every call to the active platform (Social.Active), which the game sets to Google Play Games.
// Until a platform is activated, the default one signs nobody in and accepts no reports. Game Center is iOS
// only, so its call does nothing on this (Android) player.
using System;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform active;

		public static ISocialPlatform Active
		{
			get { return active ?? (active = new Local()); }
			set { active = value; }
		}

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

	/// <summary>The platform before any is activated: nobody signs in, no report is accepted.</summary>
	sealed class Local : ISocialPlatform, ILocalUser
	{
		public ILocalUser localUser { get { return this; } }
		public string userName { get { return string.Empty; } }
		public string id { get { return string.Empty; } }
		public bool authenticated { get { return false; } }

		public void Authenticate(Action<bool> callback) { Fail("Authenticate", callback); }
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { Fail("ReportProgress", callback); }
		public void ReportScore(long score, string board, Action<bool> callback) { Fail("ReportScore", callback); }
		public IAchievement CreateAchievement() { return new Achievement(); }
		public ILeaderboard CreateLeaderboard() { return new Leaderboard(); }

		static void Fail(string call, Action<bool> callback)
		{
			Debug.Log("Social." + call + ": no social platform is active");
			callback?.Invoke(false);
		}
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
