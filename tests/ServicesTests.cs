// Services: updates from Remote Config, push and the TestCases scene, analytics rows, exit, share and rate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class ServicesTests
	{
		/// <summary>What the game logs while the commands run.</summary>
		static List<string> Logged(Session s, params string[] commands)
		{
			var lines = new List<string>();
			Action<string> add = lines.Add;
			Debug.logged += add;
			try { s.Do(commands); }
			finally { Debug.logged -= add; }
			return lines;
		}

		[Fact]
		public void RemoteConfigValuesDriveTheForceAndSoftUpdateAndTheComingSoonScreens()
		{
			using var online = new Online(false);
			var game = Online.NewUser();
			string settings = Path.Combine(game.folder, "remote-config.json");
			File.WriteAllText(settings, "{\"ForceUpdate_ForceUpdate\": true, \"ForceUpdate_Android\": true, \"ForceUpdate_Version\": 2.1, \"ForceUpdate_Build\": 140," +
				" \"SoftUpdate_Android\": true, \"SoftUpdate_Version\": 3, \"SoftUpdate_Title\": \"Version 3\", \"SoftUpdate_Text\": \"New:[]boards\"," +
				" \"ComingSoon_Show\": true, \"ComingSoon_TitleText\": \"Soon\", \"ComingSoon_Text\": \"Clubs[]Cups\", \"ComingSoon_Version\": 2}");
			Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE", settings);

			// A fetch made on entering the main screen is applied the next time, when the update screens also show.
			game.Do("tap UiManager/mainScreen/SettingsButton", "tap UiManager/settingsScreen/homeButton");
			Assert.False(game.Shown("UiManager/forceUpdateScreen"));
			game.Do("tap UiManager/mainScreen/SettingsButton", "tap UiManager/settingsScreen/homeButton");
			Assert.Equal("True", PlayerPrefs.GetString("ForceUpdate.ForceUpdate"));
			Assert.Equal(2.1f, PlayerPrefs.GetFloat("ForceUpdate.Version"));
			Assert.Equal(140, PlayerPrefs.GetInt("ForceUpdate.Build"));
			Assert.True(game.Shown("UiManager/forceUpdateScreen"));
			Assert.True(game.Shown("UiManager/softUpdateScreen"));
			Assert.Equal("Version 3", game.Text("UiManager/softUpdateScreen/titleTextBox"));
			Assert.Equal("New:\n• boards", game.Text("UiManager/softUpdateScreen/textBox"));
			Assert.Contains("Application.OpenURL: https://store-link.example/update", Logged(game, "call UiManager/forceUpdateScreen ForceUpdateScreen.NavigateToStore"));
			game.Do("tap UiManager/softUpdateScreen/laterButton");
			Assert.False(game.Shown("UiManager/softUpdateScreen"));

			Assert.True(game.Shown("UiManager/mainScreen/comingSoonNotification"));
			game.Do("tap UiManager/mainScreen/comingSoonButton");
			Assert.Equal("Soon", game.Text("UiManager/comingSoonScreen/title"));
			Assert.Equal("Clubs\n\n• Cups", game.Text("UiManager/comingSoonScreen/content"));
			Assert.Equal(2, PlayerPrefs.GetInt("ComingSoon.StoredVersion"));

			// The soft update shows at most once a day; without the remote flags nothing is forced.
			Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE", null);
			game.Do("tap UiManager/comingSoonScreen/okButton", "tap UiManager/mainScreen/SettingsButton", "tap UiManager/settingsScreen/homeButton");
			Assert.False(game.Shown("UiManager/softUpdateScreen"));
			Assert.Equal("False", PlayerPrefs.GetString("ForceUpdate.ForceUpdate"));
			Assert.False(Singleton<ForceUpdate>.Instance.ShouldUpdateBeForced());
		}

		[Fact]
		public void TheTestCasesSceneOpensItsScreensAndHosts()
		{
			using var online = new Online(false);
			var game = new Session();
			game.player.Quit();

			UiManager.Instance = null;   // the TestCases scene starts alone, as in a new process
			var scene = new Session(game.folder, "TestCases");
			Assert.True(scene.Shown("UIManager/MainScreen"));
			scene.Do("call UIManager/MainScreen MainScreen.OnPushNotificationClicked");
			Assert.False(scene.Shown("UIManager/MainScreen"));
			Assert.True(scene.Shown("UIManager/PushNotification"));
			scene.Do("call UIManager/PushNotification PushNotification.OnBackClicked");
			Assert.True(scene.Shown("UIManager/MainScreen"));
			scene.Do("call UIManager/MainScreen MainScreen.OnTurnBasedMultiplayerClicked");
			Assert.True(scene.Shown("UIManager/TurnBasedMultiplayer"));
			// Without the Game scene's UiManager: hosting names the room, a wrong code fails to join.
			scene.Do("call UIManager/TurnBasedMultiplayer TurnBasedMultiplayer.OnHostClicked");
			Assert.StartsWith("Room Name: ", scene.Text("UIManager/TurnBasedMultiplayer/status"));
			scene.Do("call UIManager/TurnBasedMultiplayer TurnBasedMultiplayer.OnQuitClicked");
			Assert.Contains("Multiplayer:OnPhotonJoinRoomFailed", Logged(scene, "call UIManager/TurnBasedMultiplayer TurnBasedMultiplayer.OnJoinClicked 999999X"));

			// A screen that is gone (its scene loaded again, or its object destroyed) hears no more hosting: neither the
			// TestCases one nor the one outside a namespace.
			var gone = new[] { scene.At("UIManager/TurnBasedMultiplayer/status").GetComponent<UnityEngine.UI.Text>(), null };
			Engine.Run(() => gone[1] = new GameObject("copy").AddComponent<TurnBasedMultiplayer>().status);
			scene.Do("wait 1");
			Engine.Run(() => { UnityEngine.Object.Destroy(gone[1].transform.parent.gameObject); Application.LoadLevelAsync("TestCases"); });
			var shown = gone.Select(t => t.text).ToArray();
			scene.Do("wait 1", "call UIManager/MainScreen MainScreen.OnTurnBasedMultiplayerClicked", "call UIManager/TurnBasedMultiplayer TurnBasedMultiplayer.OnQuitClicked",
				"call UIManager/TurnBasedMultiplayer TurnBasedMultiplayer.OnHostClicked");
			Assert.StartsWith("Room Name: ", scene.Text("UIManager/TurnBasedMultiplayer/status"));
			Assert.Equal(shown, gone.Select(t => t.text));
		}

		[Fact]
		public void AfterAMatchTheAnalyticsRowsLandInTheDatabase()
		{
			using var online = new Online(false);
			var game = Online.NewUser();
			Assert.Null(Online.Db(game)["RunByRunData"]);

			// What the winner screen calls when a match ends, after a share from the main menu.
			game.Do("tap UiManager/mainScreen/shareButton");
			Engine.Run(() => Singleton<Metrics>.Instance.SyncWithDatabase());
			var db = Online.Db(game);
			foreach (var table in new[] { "RunByRunData", "UserInfoLog", "UserInfoLogDaily" })
				Assert.Single(db[table].AsObject());
			var user = db["UserInfo"]["stand-in-device-0001"];
			Assert.Equal("stand-in-device-0001", (string)user["DUID"]);
			Assert.Equal(20, (int)user["GemWallet"]);
			Assert.Equal(1, (int)user["TotalShares"]);   // the shares made, which a restore reads back
			// The built-in avatar by its name without the prefix (a Facebook picture would be "FBImage").
			Assert.Equal("TYRION", (string)user["CurrentAvatar"]);
			Assert.Equal("TYRION", (string)db["UserInfoLog"].AsObject().Single().Value["CurrentAvatar"]);
			Assert.Null(db["BlackList"]);

			// Gems that no earning accounts for put the device on the black list.
			Singleton<Wallet>.Instance.GemCount += 7;
			Engine.Run(() => Singleton<Metrics>.Instance.SyncWithDatabase());
			Assert.Equal("stand-in-device-0001", (string)Online.Db(game)["BlackList"]["Gems"]["ID"]);
			Assert.Equal(2, Online.Db(game)["RunByRunData"].AsObject().Count);
		}

		[Fact]
		public void APassAndPlayRowKeepsEveryRuleNumberAndCallsAFasterPawnCustom()
		{
			using var online = new Online(false);
			string settings = Path.Combine(Directory.CreateTempSubdirectory("ludo-config").FullName, "remote-config.json");
			File.WriteAllText(settings, "{\"CustomRules_Enable\": true}");
			Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE", settings);
			var game = Online.NewUser();
			const string Setup = "UiManager/LocalPlayScreen/";
			game.Do("tap UiManager/mainScreen/LocalPlayButton", "tap " + Setup + "player2Button", "tap " + Setup + "customizeButton",
				"call " + Setup + "customizeScreen/pawnSpeedSlider Slider.set_value 1", "tap " + Setup + "customizeScreen/customizeScreenBackButton",
				"tap " + Setup + "playButton", "wait 3");
			Engine.Run(() => Singleton<Metrics>.Instance.SyncWithDatabase());
			var row = Online.Db(game)["RunByRunData"].AsObject().Single().Value;
			Assert.Equal("1,6", (string)row["Rule3_StartRollNumbers"]);
			Assert.Equal("1,6", (string)row["Rule3_ExtraRollNumbers"]);
			Assert.Equal("Custom", (string)row["Rules"]);
		}

		[Fact]
		public void PlayTimeLeavesOutAPauseTheGameEndsInAndAStartWithNoHostingOrJoiningAddsNoSetupTime()
		{
			using var online = new Online(false);
			var game = Online.NewUser();
			var state = GameStateManager.Instance;
			// A friends' game that starts as a rematch does: no hosting or joining before it.
			Engine.Run(() => { state.CurrentGameMode = GameStateManager.GameMode.OnlineSpecific; state.GameStart(); });
			Assert.Equal(TimeSpan.Zero, Singleton<Metrics>.Instance.TotalOnlineFriendsGameSetupTime);
			// Played a moment, paused, then ended from the pause a second later.
			System.Threading.Thread.Sleep(50);
			Engine.Run(state.GamePause);
			System.Threading.Thread.Sleep(1000);
			Engine.Run(state.GameEnd);
			Assert.InRange(Singleton<Metrics>.Instance.OneTimePlayTime, TimeSpan.FromMilliseconds(50), TimeSpan.FromMilliseconds(900));
		}

		[Fact]
		public void BackOnTheMainScreenAsksToExitShareAndRateOpenTheirTargets()
		{
			using var online = new Online(false);
			var game = Online.NewUser();
			game.Do("tap UiManager/interstitialPopUp/okButton", "back");
			Assert.True(game.Shown("UiManager/exitScreen"));
			game.Do("tap UiManager/exitScreen/homeButton");
			Assert.False(game.Shown("UiManager/exitScreen"));
			game.Do("back", "back");
			Assert.False(game.Shown("UiManager/exitScreen"));

			var shared = Logged(game, "tap UiManager/mainScreen/shareButton");
			Assert.Contains(shared, l => l.Contains("ACTION_SEND") && l.Contains("https://share.example/invite"));
			Assert.Contains("Firebase Analytics: event HomeScren_Share", shared);
			Assert.Equal(1, Singleton<NativeShare>.Instance.MainMenuShares);
			Assert.Equal(1, Singleton<NativeShare>.Instance.TotalShares);
			Assert.Contains("Application.OpenURL: https://play.google.com/store/apps/details?id=com.evtetor.ludo", Logged(game, "tap UiManager/mainScreen/rateButton"));
		}
	}
}
