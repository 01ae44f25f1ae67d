// The weekly board, its divisions and medals, the connection check before it, and the Google Play Games
// achievements and leaderboard, run from a new user's start through the game's own classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Core;
using Firebase.Database;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class LeaderboardTests : IDisposable
	{
		public void Dispose() { Environment.SetEnvironmentVariable("STANDIN_HTTP_SERVER", null); }

		const string Board = "UiManager/leaderScreen";
		const string Me = "100000000000001";

		/// <summary>A new user: English, then Facebook at the login offer; the connection as given.</summary>
		static Session NewFacebookUser(bool online)
		{
			Environment.SetEnvironmentVariable("STANDIN_HTTP_SERVER", online ? LoopbackServer.Url : null);
			var game = new Session();
			game.Do("tap UiManager/languageSelectionScreen/contentContainer/languageChoicePrefab(Clone)[0]",
				"tap UiManager/languageSelectionScreen/okButton", "tap UiManager/LoginScreen/facebookButton");
			if (online) Assert.True(Until(() => DBWeeklyLeaderboardProfileFetcher.Instance.IsProcessCompleted));
			return game;
		}

		/// <summary>Runs frames while web requests on this machine come back in real time.</summary>
		internal static bool Until(Func<bool> condition)
		{
			for (int i = 0; i < 200 && !condition(); i++) { Engine.Wait(0.1f); Thread.Sleep(5); }
			return condition();
		}

		/// <summary>Other players' rows of a week's table, written as their games would.</summary>
		static void PutRows(long week, IEnumerable<(string id, long score)> rows)
		{
			var table = FirebaseDatabase.DefaultInstance.RootReference.Child("/DatabaseWeeklyLeaderboard/WeekTables/").Child(week.ToString());
			foreach (var row in rows)
			{
				table.Child(row.id).Child("UserName").SetValueAsync(row.id == Me ? "Player" : "P" + row.id.Substring(row.id.Length - 2));
				table.Child(row.id).Child("Score").SetValueAsync(row.score);
			}
		}

		static (string, long) Other(int n, long score) { return ("2000000000000" + n.ToString("00"), score); }

		/// <summary>The global list as drawn: "# TITLE" for a division header, "rank name trophies" for a row, "*" marking the player's own.</summary>
		static List<string> GlobalList()
		{
			var list = new List<string>();
			foreach (Transform child in UiManager.Instance.leaderScreen.globalScrollContainer.transform)
			{
				if (!child.gameObject.activeSelf) continue;
				var header = child.GetComponent<LeaderboardDivisionController>();
				var row = child.GetComponent<LeaderboardContentController>();
				if (child.gameObject.name.StartsWith("divisionPrefab")) list.Add("# " + header.title.text);
				else list.Add(row.rankLabel.text + " " + row.nameLabel.text + " " + row.trophyLabel.text + (row.mineBGFill.gameObject.activeSelf ? " *" : ""));
			}
			return list;
		}

		[Fact]
		public void WonMatchesWriteTheWeeklyScoreAndTheBoardRanksTheTop50InDivisions()
		{
			var game = NewFacebookUser(online: true);
			long week = WeekTables.Instance.CurrentWeek;
			// 4 ahead, one tied with the player's 6, and 50 behind; the six lowest fall off the board of 50.
			var others = new List<(string, long)> { Other(1, 20), Other(2, 9), Other(3, 8), Other(4, 7), Other(5, 6) };
			for (int n = 6; n <= 55; n++) others.Add(Other(n, 5 - (n - 6) / 10));
			PutRows(week, others);

			// What WinnerScreen.ScoreIncrementor calls for each of three two-player wins.
			for (int i = 0; i < 3; i++) { DatabaseWeeklyLeaderboard.Instance.UpdateWinsForTheCurrentLeaderboardWeek(2); game.Do("wait 0.5"); }
			var mine = FirebaseDatabase.DefaultInstance.RootReference.Child("/DatabaseWeeklyLeaderboard/WeekTables/" + week + "/" + Me);
			Assert.True(Until(() => 6L.Equals(mine.Child("Score").GetValueAsync().Result.Value)));
			Assert.Equal("Player", mine.Child("UserName").GetValueAsync().Result.Value);
			Assert.Equal(6L, WeekTables.Instance.CurrentWeekScore);

			game.Do("tap UiManager/mainScreen/leaderboardButton", "tap " + Board + "/globalTabButton");
			Assert.True(Until(() => GlobalList().Count == 54));
			var list = GlobalList();
			Assert.Equal(new[] { "# DIAMOND", "1 P01 20", "2 P02 9", "3 P03 8", "# GOLD", "4 P04 7", "5 P05 6", "6 Player 6 *" }, list.Take(8));
			Assert.Equal(new[] { "# DIAMOND", "# GOLD", "# SILVER", "# BRONZE" }, list.Where(s => s.StartsWith("#")));
			// Rows per division 3, 7, 10, 30: the headers sit before ranks 1, 4, 11 and 21, and the last rank is 50.
			Assert.Equal(new[] { 0, 4, 12, 23 }, list.Select((s, i) => (s, i)).Where(p => p.s.StartsWith("#")).Select(p => p.i));
			var rows = list.Where(s => !s.StartsWith("#")).Select(s => s.Split(' ')).ToList();
			Assert.Equal(Enumerable.Range(1, 50).Select(r => r.ToString()), rows.Select(r => r[0]));
			Assert.Equal(rows.Select(r => long.Parse(r[2])).OrderByDescending(s => s), rows.Select(r => long.Parse(r[2])));
			Assert.Equal("WEEK " + week, UiManager.Instance.leaderScreen.currentWeek.text);
		}

		[Fact]
		public void TwoWinsBeforeTheWeekIsFetchedBothCount()
		{
			var game = NewFacebookUser(online: true);
			long week = WeekTables.Instance.CurrentWeek;
			// Two results in one frame: the second comes before the first one's week fetch returns.
			Engine.Run(() => { DatabaseWeeklyLeaderboard.Instance.UpdateWinsForTheCurrentLeaderboardWeek(2); DatabaseWeeklyLeaderboard.Instance.UpdateWinsForTheCurrentLeaderboardWeek(3); });
			game.Do("wait 0.5");
			Assert.Equal(5L, WeekTables.Instance.CurrentWeekScore);
			var mine = FirebaseDatabase.DefaultInstance.RootReference.Child("/DatabaseWeeklyLeaderboard/WeekTables/" + week + "/" + Me);
			Assert.Equal(5L, mine.Child("Score").GetValueAsync().Result.Value);
		}

		[Fact]
		public void ANewWeekRollsTheTableOverAndLastWeeksRankGivesItsDivisionsMedal()
		{
			var game = NewFacebookUser(online: true);
			long week = WeekTables.Instance.CurrentWeek;
			game.Do("tap UiManager/mainScreen/leaderboardButton");
			// (rank the player had in an earlier week, the medal it gives); each case is one week further back,
			// and the stored week is set back to it as if the player had last played then.
			var cases = new[] { (51, WeekTables.Medal.None), (3, WeekTables.Medal.Diamond), (10, WeekTables.Medal.Gold), (20, WeekTables.Medal.Silver),
				(50, WeekTables.Medal.Bronze) };
			for (int k = 0; k < cases.Length; k++)
			{
				var (rank, medal) = cases[k];
				long last = week - 1 - k;
				PutRows(last, Enumerable.Range(1, 55).Select(n => Other(n, n < rank ? 100 - n : 40 - n)).Append((Me, 50L)));
				PlayerPrefs.SetString("WeekTables.CurrentWeek", last.ToString());
				PlayerPrefs.SetString("WeekTables.CurrentWeekScore", "50");
				game.Do("tap " + Board + "/globalTabButton");
				Assert.True(Until(() => WeekTables.Instance.CurrentWeek == week));
				game.Do("wait 0.5");
				Assert.Equal((rank, medal), (rank, WeekTables.Instance.LastWeekMedal));
				Assert.Equal(medal == WeekTables.Medal.None ? 0 : rank, WeekTables.Instance.LastPlayedWeekRank);
				Assert.Equal(last, WeekTables.Instance.LastPlayedWeek);
				Assert.Equal(50L, WeekTables.Instance.LastPlayedWeekScore);
				Assert.Equal(0L, WeekTables.Instance.CurrentWeekScore);
			}
			Assert.Equal(new Dictionary<string, long> { { "DiamondMedalCount", 1 }, { "GoldMedalCount", 1 }, { "SilverMedalCount", 1 }, { "BronzeMedalCount", 1 } },
				DatabaseWeeklyLeaderboard.Instance.GetMedals());
			var stored = FirebaseDatabase.DefaultInstance.RootReference.Child("/DatabaseWeeklyLeaderboard/Medals/" + Me).GetValueAsync().Result;
			Assert.Equal(new object[] { 1L, 1L, 1L, 1L }, stored.Children.Select(c => c.Value));

			// The new week's table is empty, and the board offers last week's results.
			game.Do("tap " + Board + "/homeButton", "tap UiManager/mainScreen/leaderboardButton", "tap " + Board + "/globalTabButton");
			Assert.Empty(GlobalList());
			Assert.True(game.Shown(Board + "/resultsButton"));
			Assert.Equal("WEEK " + (week - cases.Length), UiManager.Instance.leaderScreen.lastWeek.text);
		}

		[Fact]
		public void WithNoConnectionTheBoardShowsTheAlertAndLeavesAndWithTheServerItOpens()
		{
			// A returning user (its first start made a referral code online) starts with no connection; each open alerts.
			Environment.SetEnvironmentVariable("STANDIN_HTTP_SERVER", LoopbackServer.Url);
			var first = Online.NewUser();
			first.player.Quit();
			Environment.SetEnvironmentVariable("STANDIN_HTTP_SERVER", null);
			var game = new Session(first.folder);
			for (int open = 0; open < 2; open++)
			{
				game.Do("tap UiManager/mainScreen/leaderboardButton", "wait 0.5");
				Assert.False(game.Shown(Board));
				Assert.True(game.Shown("UiManager/mainScreen"));
				Assert.True(game.Shown("UiManager/alertScreen"));
				Assert.Equal("Please Check Internet Settings", UiManager.Instance.alertScreen.messageText.text);
				game.Do("tap UiManager/alertScreen/okButton");
			}
			// Each alert releases the check that raised it, so none is left on Core polling the connection.
			Assert.Empty(GameObject.Find("Core").GetComponents<InternetConnectionNotifier>());

			Environment.SetEnvironmentVariable("STANDIN_HTTP_SERVER", LoopbackServer.Url);
			int asked = LoopbackServer.Requests;
			game.Do("tap UiManager/mainScreen/leaderboardButton");
			// The check repeats only after its result was handled, so a second request means the first came back.
			Assert.True(Until(() => LoopbackServer.Requests >= asked + 2));
			Assert.True(game.Shown(Board));
			Assert.False(game.Shown("UiManager/alertScreen"));
		}

		[Fact]
		public void TheBoardsFacebookPopupGivesItsRewardOnceAndThenTheInviteSendsTheAppInvite()
		{
			Environment.SetEnvironmentVariable("STANDIN_HTTP_SERVER", LoopbackServer.Url);
			var game = Session.Named();
			long gems = Wallet.Instance.GemCount;
			const string Popup = Board + "/fbLoginPopUp";
			game.Do("tap UiManager/mainScreen/leaderboardButton", "tap " + Popup + "/fbConnectButton", "tap " + Popup + "/fbGivePermissionButton");
			Assert.Equal(gems + 10, Wallet.Instance.GemCount);
			Assert.True(game.Shown(Popup));   // its confirmation, for three seconds
			game.Do("wait 3");
			Assert.False(game.Shown(Popup));
			var logged = new List<string>();
			Action<string> log = logged.Add;
			Debug.logged += log;
			try { game.Do("tap " + Board + "/inviteButton", "tap " + Board + "/homeButton", "tap UiManager/mainScreen/leaderboardButton"); }
			finally { Debug.logged -= log; }
			Assert.Contains(logged, l => l.StartsWith("Facebook: app invite sent"));
			Assert.False(game.Shown(Popup));
			Assert.Equal(gems + 10, Wallet.Instance.GemCount);
		}

		[Fact]
		public void ABoardClosedEarlierDoesNotOpenTheNativeLeaderboardWhenGooglePlayGamesSignsInLater()
		{
			Environment.SetEnvironmentVariable("STANDIN_HTTP_SERVER", null);
			var game = Session.Named();
			// Offline, each opening shows the alert and closes the board.
			for (int open = 0; open < 2; open++)
				game.Do("tap UiManager/mainScreen/leaderboardButton", "wait 0.5", "tap UiManager/alertScreen/okButton");
			Environment.SetEnvironmentVariable("STANDIN_HTTP_SERVER", LoopbackServer.Url);
			var logged = new List<string>();
			Action<string> log = logged.Add;
			Debug.logged += log;
			// Earn gems opens the profile restore, whose process signs in to Google Play Games.
			try { game.Do("tap UiManager/mainScreen/earnGemsButton"); Assert.True(Until(() => logged.Contains("You've successfully logged in"))); }
			finally { Debug.logged -= log; }
			Assert.DoesNotContain(logged, l => l.StartsWith("Google Play Games: would show leaderboard"));
		}

		[Fact]
		public void AchievementsAndTheNativeLeaderboardScoreArePostedToGooglePlayGames()
		{
			var game = NewFacebookUser(online: true);
			var log = new StringWriter();
			var console = Console.Out;
			Console.SetOut(log);
			try
			{
				var achievements = NativeAchievementsManager.Instance;
				for (int i = 0; i < 49; i++) achievements.TrackRollSixes();
				for (int i = 0; i < 19; i++) achievements.BeatBotPlayers();
				game.Do("wait 0.5");
				Assert.DoesNotContain("Google Play Games: achievement", log.ToString());
				achievements.TrackRollSixes();
				achievements.BeatBotPlayers();
				game.Do("wait 0.5");
				Assert.Contains("Google Play Games: achievement YOUR_ACHIEVEMENT_1_ID at 100% (unlocked)", log.ToString());
				Assert.Contains("Google Play Games: achievement YOUR_ACHIEVEMENT_2_ID at 100% (unlocked)", log.ToString());
				Assert.Contains("Report submission successful", log.ToString());
				Assert.Equal(new[] { 1, 1, 0 }, new[] { "achievement1", "achievement2", "achievement3" }.Select(k => PlayerPrefs.GetInt(k)));

				// The main screen's Google Play leaderboard button (wired in the scene) posts the wins first.
				Metrics.Instance.TotalOnlineRandomGameWins = 3;
				game.Do("call UiManager/mainScreen MainScreenController.OnGCClicked");
				Assert.Contains("Google Play Games: score 3 reported to leaderboard YOUR_LEADERBOARD_ID", log.ToString());
			}
			finally { Console.SetOut(console); }
		}
	}

	/// <summary>A web server on this machine that answers every request with 200, for the code's connection checks.</summary>
	static class LoopbackServer
	{
		static string url;
		public static int Requests;

		public static string Url
		{
			get
			{
				if (url != null) return url;
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				var listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				listener.Start();
				new Thread(() =>
				{
					while (true)
					{
						var context = listener.GetContext();
						Interlocked.Increment(ref Requests);
						context.Response.StatusCode = 200;
						context.Response.Close();
					}
				}) { IsBackground = true }.Start();
				return url = "http://127.0.0.1:" + port;
			}
		}
	}
}
