/*
 * Covers the user profile: naming and choosing an avatar on the name screen, the statistics shown
 * on the profile and stats screens, and the settings switches. NewUser starts a Session with a
 * name already saved, while NameAndAvatarRules starts a bare Session and goes through the language
 * and login screens itself. Several tests quit the player and open a new Session on the same
 * folder to check that PlayerPrefs and Metrics values survive a restart. Log lines are captured by
 * subscribing to Debug.logged, and the handler is always removed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class ProfileTests
	{
		const string Name = "UiManager/nameScreen";
		const string Profile = "UiManager/profileScreen";
		const string Settings = "UiManager/settingsScreen";

		/// <summary>A new user's first start: English, no login, a name and the first avatar.</summary>
		static Session NewUser(string name = "Asha") { return Session.Named(null, name); }

		[Fact]
		public void TheNameScreenFromTheMainScreenChangesNameAndAvatarAndTheMainScreenShowsThem()
		{
			var game = NewUser();
			// "call" runs the controller method directly instead of tapping a button.
			game.Do("call UiManager/mainScreen MainScreenController.OnNameButtonClicked");
			Assert.True(game.Shown(Name));
			// The saved name is shown in upper case.
			Assert.Equal("ASHA", game.At(Name + "/nameField").GetComponent<InputField>().text);
			game.Do("type " + Name + "/nameField Ravi", "tap " + Name + "/PP_KAPU_AVATAR2", "tap " + Name + "/doneButton");

			Assert.False(game.Shown(Name));
			Assert.Equal("RAVI", game.Text("UiManager/mainScreen/nameChangeButtonAndText"));
			// The sprite name and PicName carry the full PP_KAPU_ name, while Avatar.CurrentAvatar
			// stores the part without that prefix.
			Assert.Equal("PP_KAPU_AVATAR2", UiManager.Instance.mainScreen.GetComponent<MainScreenController>().profilePic.sprite.name);
			Assert.Equal("PP_KAPU_AVATAR2", PlayersManager.Instance.PicName);
			Assert.Equal("AVATAR2", PlayerPrefs.GetString("Avatar.CurrentAvatar"));
		}

		[Fact]
		public void NameAndAvatarRules()
		{
			// An empty name with none saved is refused: Done stays hidden and can't be pressed.
			var game = new Session();
			game.Do("tap UiManager/languageSelectionScreen/okButton", "tap UiManager/LoginScreen/guestButton", "tap " + Name + "/PP_KAPU_TYRION");
			// Press returns false when the button can't be pressed.
			Assert.False(game.At(Name + "/doneButton").GetComponent<Button>().Press());
			Assert.Equal("", PlayersManager.Instance.UserName);
			game.Do("type " + Name + "/nameField Asha", "tap " + Name + "/doneButton");
			Assert.Equal("ASHA", PlayersManager.Instance.UserName);
			// The first avatar choice writes no history.
			Assert.Equal("", PlayerPrefs.GetString("Avatar.HistoryLog"));
			string firstChange = PlayerPrefs.GetString("Avatar.ChangeTime");
			// ChangeTime holds UTC ticks as a string and must be within one minute of now.
			Assert.True(Math.Abs(DateTime.UtcNow.Ticks - long.Parse(firstChange)) < TimeSpan.TicksPerMinute);

			// With a saved name, an empty field keeps it; Done with the same avatar keeps the change time.
			game.Do("call UiManager/mainScreen MainScreenController.OnNameButtonClicked", "type " + Name + "/nameField", "tap " + Name + "/doneButton");
			Assert.Equal("ASHA", PlayersManager.Instance.UserName);
			Assert.Equal(firstChange, PlayerPrefs.GetString("Avatar.ChangeTime"));
			Assert.Equal("", PlayerPrefs.GetString("Avatar.HistoryLog"));

			// Another avatar logs how long the previous one was kept, in seconds, and restarts the clock.
			PlayerPrefs.SetString("Avatar.ChangeTime", (DateTime.UtcNow.Ticks - TimeSpan.TicksPerHour).ToString());
			game.Do("call UiManager/mainScreen MainScreenController.OnNameButtonClicked", "tap " + Name + "/PP_KAPU_AVATAR2", "tap " + Name + "/doneButton");
			// One hour is 3600 seconds; 3601 allows for a second passing. An entry has the form
			// NAME:seconds;.
			Assert.Matches("^TYRION:360[01];$", PlayerPrefs.GetString("Avatar.HistoryLog"));
			Assert.True(Math.Abs(DateTime.UtcNow.Ticks - long.Parse(PlayerPrefs.GetString("Avatar.ChangeTime"))) < TimeSpan.TicksPerMinute);
		}

		[Fact]
		public void ProfileAndStatsScreensShowWhatMetricsKeptWithTheArrowsCyclingTheModes()
		{
			var game = NewUser();
			// What finished online matches leave in Metrics (set through its members, as a match's end does): 12 played, 5 won, 4 and 1 of them Blitz.
			var metrics = Metrics.Instance;
			metrics.TotalOnlineRandomGames = 12;
			metrics.TotalOnlineRandomGameWins = 5;
			metrics.BlitzOnlineRandomGames = 4;
			metrics.BlitzOnlineRandomGameWins = 1;
			metrics.Total2PgamesPlayed = 9;
			metrics.Total2PgamesWins = 4;
			metrics.Total4PgamesPlayed = 3;
			metrics.TotalTrophyClassic = 4;
			metrics.Trophies = 7;
			metrics.CurrentWinningStreakBlitz = 1;
			// The streak is set to 1 and then to 2, so the longest streak shown below is 2.
			metrics.CurrentWinningStreakBlitz = 2;
			// The player quits before the restart below reads the values back.
			game.player.Quit();

			var again = new Session(game.folder);
			// The main screen shows the Trophies value, 7.
			Assert.Equal("7", again.Text("UiManager/mainScreen/winsTextBox"));
			var logged = new List<string>();
			Action<string> log = logged.Add;
			Debug.logged += log;
			try
			{
				again.Do("tap UiManager/mainScreen/statsButton");
				Assert.True(again.Shown(Profile));
				// Classic values are overall minus Blitz: 12 - 4 = 8 played and 5 - 1 = 4 wins. 4P
				// wins were never set, so 0 is shown.
				var shown = new Dictionary<string, string>
				{
					["nameText"] = "ASHA", ["playedText"] = "12", ["totalWinsText"] = "5", ["playedTextClassic"] = "8",
					["totalWinsTextClassic"] = "4", ["playedTextBlitz"] = "4", ["totalWinsTextBlitz"] = "1",
					["no_of_2PgamesPlayed"] = "9", ["no_of_2PgamesWon"] = "4", ["no_of_4PgamesPlayed"] = "3", ["no_of_4PgamesWon"] = "0",
					["scoreClassic"] = "4", ["scoreBlitz"] = "0", ["trophiesOverall"] = "7 TROPHIES",
					["currentWinStreakText"] = "2", ["longestWinStreakText"] = "2", ["diamondMedalWinsText"] = "0",
				};
				foreach (var p in shown) Assert.Equal(p.Value, again.Text(Profile + "/" + p.Key));
				Assert.Equal("Overall", again.Text(Profile + "/modeText"));

				// Each mode shows its own streak, label and image.
				again.Do("tap " + Profile + "/rightArrow");
				// One right tap from Overall gives Classic: an empty mode label, a Classic streak
				// of 0, and only the classic image shown.
				Assert.Equal(new[] { "", "0", "True", "False" }, new[] { again.Text(Profile + "/modeText"), again.Text(Profile + "/currentWinStreakText"),
					again.Shown(Profile + "/classicScoreModeImage").ToString(), again.Shown(Profile + "/blitzScoreModeImage").ToString() });
				again.Do("tap " + Profile + "/leftArrow");

				// Cleared so only the visit events from these four taps are counted.
				logged.Clear();
				again.Do("tap " + Profile + "/rightArrow", "tap " + Profile + "/rightArrow", "tap " + Profile + "/rightArrow", "tap " + Profile + "/leftArrow");
				var modes = logged.Where(l => l.Contains("event ProfileScreenVisit_")).Select(l => l.Substring(l.LastIndexOf('_') + 1));
				// Right goes Overall, Classic, Blitz and back to Overall, and left from Overall
				// gives Blitz.
				Assert.Equal(new[] { "Classic", "Blitz", "Overall", "Blitz" }, modes);
			}
			finally { Debug.logged -= log; }

			// The stats screen is activated directly with SetActive.
			again.Do("tap " + Profile + "/backButton", "call UiManager/statsScreen GameObject.SetActive true");
			// Games lost is played minus won: 12 - 5 = 7.
			Assert.Equal(new[] { "12", "5", "7" }, new[] { "gamesPlayed", "gamesWon", "gamesLost" }.Select(t => again.Text("UiManager/statsScreen/" + t)));
			again.Do("tap UiManager/statsScreen/homeButton");
			Assert.False(again.Shown("UiManager/statsScreen"));
		}

		[Fact]
		public void SettingsSwitchesChangeAudioAndColoursAndSurviveARestartAndTheLinksAreLogged()
		{
			var game = NewUser();
			game.Do("tap UiManager/mainScreen/SettingsButton");
			Assert.True(AudioManager.Instance.musicSource.isPlaying);
			var logged = new List<string>();
			Action<string> log = logged.Add;
			Debug.logged += log;
			try
			{
				game.Do("tap " + Settings + "/soundOFFButton", "tap " + Settings + "/musicOFFButton", "tap " + Settings + "/colorSchemeB_Button",
					"tap " + Settings + "/termsServicesButton", "tap " + Settings + "/privacyPolicyButton");
			}
			finally { Debug.logged -= log; }
			// The terms button and the privacy button both log this same OpenURL line.
			Assert.Equal(2, logged.Count(l => l == "Application.OpenURL: http://www.studio.example/privacypolicy.html"));
			Assert.False(AudioManager.Instance.IsSoundEffectsEnabled);
			Assert.False(AudioManager.Instance.musicSource.isPlaying);
			Assert.Equal(GamePlayManager.ColorMode.bloom, GamePlayManager.Instance.colorMode);
			// The settings are saved as strings in PlayerPrefs.
			Assert.Equal(new[] { "False", "False", "Bloom" }, new[] { "AudioManager.SoundEffects", "AudioManager.Music", "ColorMode" }.Select(k => PlayerPrefs.GetString(k)));
			game.Do("tap " + Settings + "/homeButton");
			game.player.Quit();

			var again = new Session(game.folder);
			// Checked before settings are opened, so the saved music and colour settings are
			// applied at start.
			Assert.False(AudioManager.Instance.musicSource.isPlaying);
			Assert.Equal(GamePlayManager.ColorMode.bloom, GamePlayManager.Instance.colorMode);
			again.Do("tap UiManager/mainScreen/SettingsButton");
			// With sound and music off, the ON buttons are the ones displayed.
			Assert.True(again.Shown(Settings + "/soundONButton") && again.Shown(Settings + "/musicONButton"));
			Assert.False(again.Shown(Settings + "/soundOFFButton") || again.Shown(Settings + "/musicOFFButton"));
			// The B outline marks scheme B as selected.
			Assert.True(again.At(Settings + "/colorBOutline").GetComponent<Image>().enabled);
			Assert.False(again.At(Settings + "/colorAOutline").GetComponent<Image>().enabled);
			Assert.Equal(new[] { "SOMBER", "BLOOM" }, new[] { "/colorAText", "/colorBText" }.Select(t => again.Text(Settings + t)));
			// Offline the profile process can't complete: the sync button shows instead of the ID.
			Assert.True(again.Shown(Settings + "/profileSync"));
			Assert.False(again.Shown(Settings + "/userID"));
		}

	}
}
