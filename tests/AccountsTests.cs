// Accounts: Facebook sign-in and logout, referrals, the profile process with backup and restore, compensation.
using System;
using System.IO;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading;
using Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>A server on this machine that answers every request, so the game's connection checks pass
	/// (STANDIN_HTTP_SERVER), and the settings a test changes, put back when it ends.</summary>
	sealed class Online : IDisposable
	{
		/// <summary>
		/// Dispose clears every variable on this list whether or not it was set, so a test may set
		/// any of them directly (as FB_LOGIN_CANCEL or DEVICE_ID are set) and rely on the using
		/// block to remove it.
		/// </summary>
		readonly string[] names = { "STANDIN_HTTP_SERVER", "DEVICE_ID", "GPGS_USER_ID", "GPGS_USER_NAME", "FB_LOGIN_CANCEL", "FIREBASE_REMOTE_CONFIG_FILE" };

		/// <summary>
		/// With serve false STANDIN_HTTP_SERVER stays unset, and NewUser then neither waits for the
		/// profile process nor closes the referral offer.
		/// </summary>
		public Online(bool serve = true)
		{
			if (serve) Environment.SetEnvironmentVariable("STANDIN_HTTP_SERVER", LoopbackServer.Url);
		}

		public void Dispose()
		{
			// The manager is reached through Singleton, so logging out here keeps one test's
			// Facebook sign-in from carrying into the next.
			if (Singleton<FacebookManager>.Instance.IsLoggedIn()) Singleton<FacebookManager>.Instance.Logout();
			foreach (var name in names) Environment.SetEnvironmentVariable(name, null);
		}

		/// <summary>The database stand-in's file, as the game left it.</summary>
		public static JsonNode Db(Session s)
		{
			string file = Path.Combine(s.folder, "database.json");
			// A missing file gives an empty object, so a lookup such as Db(s)["Compensation"]
			// yields null instead of throwing.
			return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : new JsonObject();
		}

		/// <summary>Runs frames until the condition holds: the replies of the server come in real time.</summary>
		public static void Until(Session s, Func<bool> condition)
		{
			// The condition is checked before every round, so nothing runs if it already holds;
			// otherwise at most 1000 rounds of 10 ms real sleep and 0.1 s of game time, about 10 s
			// of waiting, before the assert below fails the test instead of hanging.
			for (int i = 0; i < 1000 && !condition(); i++) { Thread.Sleep(10); s.Do("wait 0.1"); }
			Assert.True(condition());
		}

		/// <summary>A new user's first start: English, guest, a name and the first avatar; closes the referral offer.</summary>
		public static Session NewUser(string folder = null, string name = "Asha")
		{
			var s = Session.Named(folder, name);
			if (Environment.GetEnvironmentVariable("STANDIN_HTTP_SERVER") != null)
			{
				// The profile process only finishes against the server, which is why this wait and
				// the closing of the referral offer happen only when STANDIN_HTTP_SERVER is set.
				Until(s, () => Singleton<UserProfileManager>.Instance.IsProcessCompleted());
				s.Do("wait 1", "tap UiManager/referralScreen/enterAndShareScreenCloseButton");
			}
			return s;
		}

		/// <summary>A new user's first start: English, then the login screen's Facebook button.</summary>
		public static Session FacebookUser()
		{
			var s = new Session();
			s.Do("tap UiManager/languageSelectionScreen/contentContainer/languageChoicePrefab(Clone)[0]", "tap UiManager/languageSelectionScreen/okButton",
				"tap UiManager/LoginScreen/facebookButton", "wait 2");
			return s;
		}

	}

	public class AccountsTests
	{
		/// <summary>
		/// The Facebook id the tests expect in PicName after a Facebook sign-in.
		/// </summary>
		const string Fb = "100000000000001";

		[Fact]
		public void FacebookLoginFromTheLoginScreenMakesTheProfileNameAndPictureThePlayers()
		{
			using var online = new Online(false);
			var game = Online.FacebookUser();
			Assert.False(game.Shown("UiManager/LoginScreen"));
			Assert.Equal("PLAYER", game.Text("UiManager/mainScreen/nameChangeButtonAndText"));
			Assert.Equal(Fb, PlayerPrefs.GetString("PicName"));
			Assert.Equal("false", PlayerPrefs.GetString("MainScreen_NewUser"));

			// The next start fetches the picture while loading; the name screen's Done still finds it.
			game.player.Quit();
			var again = new Session(game.folder);
			again.Do("call UiManager/mainScreen MainScreenController.OnNameButtonClicked", "wait 2", "tap UiManager/nameScreen/doneButton");
			Assert.False(again.Shown("UiManager/nameScreen"));
		}

		[Fact]
		public void ACancelledLoginLeavesTheLoginScreenReadyToTryAgain()
		{
			using var online = new Online(false);
			Environment.SetEnvironmentVariable("FB_LOGIN_CANCEL", "1");
			var game = Online.FacebookUser();
			Assert.True(game.Shown("UiManager/LoginScreen/initialContainer"));
			Assert.False(game.Shown("UiManager/LoginScreen/loggingInText"));
			Assert.False(Singleton<FacebookManager>.Instance.IsLoggedIn());
		}

		[Fact]
		public void SettingsLogoutKeepsABuiltInAvatarAndTurnsTheFacebookPictureToTheAnonymousOne()
		{
			using var online = new Online(false);
			var game = Online.FacebookUser();
			// Until the profile screen has been seen, the main screen puts the Facebook picture back a second after it shows.
			PlayerPrefs.SetInt("ProfileScreenVisited.IsSet", 1);
			game.Do("call UiManager/mainScreen MainScreenController.OnNameButtonClicked", "tap UiManager/nameScreen/PP_KAPU_TYRION", "tap UiManager/nameScreen/doneButton",
				"wait 2", "tap UiManager/mainScreen/SettingsButton");
			// Picking a built-in avatar makes PicName that avatar's name; the logout below must
			// leave it alone.
			Assert.Equal("PP_KAPU_TYRION", PlayerPrefs.GetString("PicName"));
			game.Do("tap UiManager/settingsScreen/facebookLogoutButton");
			Assert.Equal("PP_KAPU_TYRION", PlayerPrefs.GetString("PicName"));
			Assert.True(game.Shown("UiManager/settingsScreen/facebookLoginButton"));

			// Signed in from the settings, the picture is the Facebook one; logging out turns it to the anonymous one.
			game.Do("tap UiManager/settingsScreen/facebookLoginButton", "wait 2");
			Assert.True(game.Shown("UiManager/settingsScreen/facebookLogoutButton"));
			Assert.Equal(Fb, PlayerPrefs.GetString("PicName"));
			game.Do("tap UiManager/settingsScreen/facebookLogoutButton");
			Assert.Equal("BP_KAPU_ANON", PlayerPrefs.GetString("PicName"));
			Assert.Equal("BP_KAPU_ANON", game.At("UiManager/mainScreen").GetComponent<MainScreenController>().profilePic.sprite.name);
		}

		[Fact]
		public void TheLoginPromptAppearsAfterMoreOfflineGamesThanTheCounterAndLogsIn()
		{
			using var online = new Online(false);
			var first = Online.NewUser();
			first.player.Quit();
			PlayerPrefs.SetString("Metrics.TotalGamesWhenFBIsOffline", "11");
			// Save is needed because the value is set after Quit, and the next Session reads the
			// prefs from the folder.
			PlayerPrefs.Save();
			var game = new Session(first.folder);
			Assert.True(game.Shown("UiManager/LoginFBScreen"));
			game.Do("tap UiManager/LoginFBScreen/facebookButton", "wait 2");
			Assert.False(game.Shown("UiManager/LoginFBScreen"));
			Assert.Equal(Fb, PlayerPrefs.GetString("PicName"));
		}

		[Fact]
		public void TheProfileProcessRunsAtStartToProcessCompletedAndBacksTheDeviceUp()
		{
			using var online = new Online();
			var game = Online.NewUser();
			Assert.Equal("ProcessCompleted", PlayerPrefs.GetString("UserProfileManager.CurrentState"));
			string userId = PlayerPrefs.GetString("UserProfileManager.UserID");
			string code = Singleton<ReferralManager>.Instance.MyReferralID;
			Assert.Equal(8, userId.Length);
			Assert.Equal(8, code.Length);
			var db = Online.Db(game);
			// User is keyed by the user id, Referral by the referral code and UserInfo by the
			// device id; g0000000001 is the Google id the first user has while GPGS_USER_ID is
			// unset.
			Assert.Equal("g0000000001", (string)db["User"][userId]["SocialID"]);
			Assert.Equal("g0000000001", (string)db["Referral"][code]["SocialIDOfReferee"]);
			Assert.Equal(code, (string)db["UserInfo"]["stand-in-device-0001"]["MyReferralID"]);
			var saved = JsonNode.Parse(File.ReadAllText(Path.Combine(game.folder, "saved-games.json")));
			// The device backup stores the device id base64-encoded under "Ludo".
			Assert.Equal("stand-in-device-0001", System.Text.Encoding.ASCII.GetString(Convert.FromBase64String((string)saved["Ludo"])));
			game.Do("tap UiManager/mainScreen/SettingsButton");
			Assert.Equal("ID : " + userId, game.Text("UiManager/settingsScreen/userID"));
		}

		[Fact]
		public void OfflineThePlayWithFriendsProfilePopupOffersItsButtonsAndCancelGoesBackToTheMainScreen()
		{
			const string Popup = "UiManager/userProfileRestoreScreen";
			// No Online here, so no server is set and the popup shows the offline message.
			var game = Session.Named();
			game.Do("tap UiManager/mainScreen/PlayFriendsButton", "wait 1");
			Assert.Equal("Please connect to internet & check again.", game.Text(Popup + "/messageText"));
			Assert.True(game.Shown(Popup + "/okayButton") && game.Shown(Popup + "/cancelButton"));
			game.Do("call " + Popup + " UserProfileRestoreScreen.OnCloseButtonClicked");
			Assert.False(game.Shown(Popup));
			Assert.True(game.Shown("UiManager/mainScreen"));
		}

		[Theory]
		[InlineData(true, 30)]
		[InlineData(false, 20)]
		public void ASecondDeviceOfTheSameUserChoosesBetweenTheSavedProfileAndANewOne(bool useOld, int gems)
		{
			using var online = new Online();
			var first = Online.NewUser();
			// A new user starts with 20 gems, so this makes 30, and logging the UserInfo puts that
			// count into the saved profile the second device finds.
			Singleton<Wallet>.Instance.GemCount += 10;
			new UserInfo().Log();
			string userId = PlayerPrefs.GetString("UserProfileManager.UserID");
			first.player.Quit();

			// Deleting the prefs and giving a new DEVICE_ID makes the next start a fresh device of
			// the same Google user, while database.json stays, so the saved profile is found.
			File.Delete(Path.Combine(first.folder, "prefs.json"));
			Environment.SetEnvironmentVariable("DEVICE_ID", "second-device");
			var game = new Session(first.folder);
			const string Choice = "UiManager/userProfileRestoreSelectionScreen";
			Online.Until(game, () => game.Shown(Choice));
			Assert.Equal("30", game.Text(Choice + "/oldGems"));
			Assert.Equal("20", game.Text(Choice + "/newGems"));
			game.Do("call " + Choice + " UserProfileRestoreSelectionScreen." + (useOld ? "OnClickUseOldProfile" : "OnClickUseNewProfile"));
			Online.Until(game, () => Singleton<UserProfileManager>.Instance.IsProcessCompleted());
			Assert.False(game.Shown(Choice));
			// Using the old profile restores its 30 gems; a new profile keeps the fresh 20, as the
			// InlineData pairs say.
			Assert.Equal(gems, Singleton<Wallet>.Instance.GemCount);
			Assert.Equal(userId, PlayerPrefs.GetString("UserProfileManager.UserID"));
			Assert.Equal("stand-in-device-0001", PlayerPrefs.GetString("UserProfileManager.DUID"));
			Assert.Equal("ProcessCompleted", PlayerPrefs.GetString("UserProfileManager.CurrentState"));
		}

		[Fact]
		public void CompensationAddsWhatTheDatabaseHoldsForThePlayerOnce()
		{
			using var online = new Online();
			var game = Online.NewUser();
			// Wins are set before the fetch so the trophy check below can tell the fetched wins
			// apart from the merged totals.
			Singleton<Metrics>.Instance.TotalOnlineRandomGameWins = 4;
			Singleton<Metrics>.Instance.BlitzOnlineRandomGameWins = 1;
			long trophies = Singleton<Metrics>.Instance.Trophies;
			Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference.Child("Compensation/g0000000001")
				.SetValueAsync(new System.Collections.Generic.Dictionary<string, object> { ["GemWallet"] = 100L, ["TotalGames"] = 3L,
					["TotalOnlineRandomGameWins"] = 6L, ["BlitzOnlineRandomGameWins"] = 2L });
			Engine.Run(() => Singleton<Compensation>.Instance.FetchAsync());
			game.Do("wait 1");
			// 20 starting gems plus the 100 held in the database gives 120.
			Assert.Equal(120, Singleton<Wallet>.Instance.GemCount);
			Assert.Equal(3, Singleton<Metrics>.Instance.TotalGames);
			// Trophies grow by the fetched wins, not by the merged totals.
			Assert.Equal(trophies + 8, Singleton<Metrics>.Instance.Trophies);
			// The Compensation node is removed after it is applied, which is what keeps it from
			// being added twice.
			Assert.Null(Online.Db(game)["Compensation"]);
		}

		[Fact]
		public void AFriendsCodeRecordsTheReferralAndTheBonusReachesTheReferrer()
		{
			using var online = new Online();
			var referrer = Online.NewUser();
			string code = Singleton<ReferralManager>.Instance.MyReferralID;
			referrer.player.Quit();

			// The friend plays on another device with its own Google account and the same database.
			string friendFolder = Directory.CreateTempSubdirectory("ludo-test").FullName;
			// The friend's database starts as a copy of the referrer's, so the referrer's code
			// exists for the friend to enter.
			File.Copy(Path.Combine(referrer.folder, "database.json"), Path.Combine(friendFolder, "database.json"));
			Environment.SetEnvironmentVariable("DEVICE_ID", "friend-device");
			Environment.SetEnvironmentVariable("GPGS_USER_ID", "g0000000002");
			var friend = Online.NewUser(friendFolder, "Bilal");
			const string Status = "UiManager/referralScreen/referralStatusMessage";
			foreach (var (entered, message) in new[] {
				((string)null, "You can't enter your own referral ID. You need to enter your friend's referral ID."),
				("NoSuchId", "The referral ID entered was invalid.") })
			{
				friend.Do("wait 1", "tap UiManager/mainScreen/earnGemsButton");
				Assert.True(friend.Shown("UiManager/referralScreen/okay"));
				friend.Do("type UiManager/referralScreen/referralIDOfThePersonWhoReferredMe " + (entered ?? Singleton<ReferralManager>.Instance.MyReferralID), "tap UiManager/referralScreen/okay");
				Online.Until(friend, () => friend.Text(Status) == message);
				friend.Do("tap UiManager/referralScreen/referralStatusInvalidOkay");
				Assert.False(friend.Shown("UiManager/referralScreen"));
			}
			friend.Do("tap UiManager/mainScreen/earnGemsButton", "type UiManager/referralScreen/referralIDOfThePersonWhoReferredMe " + code,
				"tap UiManager/referralScreen/okay");
			// The friend's 20 starting gems plus the 5 of the referral make the 25 checked next.
			Online.Until(friend, () => friend.Text("UiManager/referralScreen/referralSuccessScreenMessage") == "You got 5 Gems");
			Assert.Equal(25, Singleton<Wallet>.Instance.GemCount);
			Assert.True(Singleton<Wallet>.Instance.DoesGemsCountTally());
			// The referral record sits under the referrer's code, keyed by the friend's Google id,
			// with the 5 gems it gave.
			Assert.Equal(5, (int)Online.Db(friend)["Referral"][code]["g0000000002"]);
			friend.player.Quit();

			// Copying the friend's database back (overwrite true) is how the referrer's next start
			// sees the referral.
			File.Copy(Path.Combine(friendFolder, "database.json"), Path.Combine(referrer.folder, "database.json"), true);
			// Clearing both ids returns the next start to the referrer's default device and Google
			// account.
			Environment.SetEnvironmentVariable("DEVICE_ID", null);
			Environment.SetEnvironmentVariable("GPGS_USER_ID", null);
			var again = new Session(referrer.folder);
			Online.Until(again, () => Singleton<ReferralManager>.Instance.ReferralBonusEarnedInGems == 5);
			// The pending bonus screen only shows on returning to the main screen, hence the trip
			// to the settings and back.
			again.Do("tap UiManager/mainScreen/SettingsButton", "tap UiManager/settingsScreen/homeButton");
			const string Bonus = "UiManager/referralEarnedPendingNotificationScreen";
			Assert.True(again.Shown(Bonus));
			Assert.Equal("Your friend(s) used your code. You received 5 gems", again.Text(Bonus + "/message"));
			// Credited once: the next start, with the screen never closed, adds nothing.
			again.player.Quit();
			again = new Session(referrer.folder);
			Assert.False(again.Shown(Bonus));
			Assert.Equal(25, Singleton<Wallet>.Instance.GemCount);
			Assert.True(Singleton<Wallet>.Instance.DoesGemsCountTally());
			Assert.Equal(5, Singleton<ReferralManager>.Instance.ReferralBonusEarnedInGems);
			// The pending count drops to 0 once credited, so 20 + 5 = 25 gems stay and no second
			// credit follows.
			Assert.Equal(0, Singleton<ReferralManager>.Instance.ReferralBonusEarnedInGemsPendingNotification);
		}

		[Theory]
		[InlineData(0UL, "0")]
		[InlineData(ulong.MaxValue, "LygHa16AHYF")]
		public void CodesAreWrittenInBase62(ulong value, string code)
		{
			// 0 is the single digit "0"; the largest 64-bit value needs 11 digits, since 62^10 is
			// about 8.4e17, below 2^64 (about 1.8e19), and 62^11 is about 5.2e19.
			Assert.Equal(code, Util.ULongToBase62String(value));
		}
	}
}
