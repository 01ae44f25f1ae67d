/*
 * Drives the game's start-up through a Session by tapping, typing and waiting on UI paths, then
 * checks what is shown and what PlayerPrefs hold. The first test takes a fresh start through
 * language, guest login and naming, quits, and opens a second Session on the same folder to see
 * the saved choices skip those screens. The other tests check start-up under a German culture and
 * with a saved frame-rate count from an older build.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		const string Languages = "UiManager/languageSelectionScreen";

		[Fact]
		public void FirstStartWalksLanguageLoginAndNameThenTheSecondStartGoesStraightToTheMainScreen()
		{
			var game = new Session();
			Assert.True(game.Shown(Languages));
			var choices = game.At(Languages + "/contentContainer").GetComponentsInChildren<Text>().Select(t => t.text);
			Assert.Equal(new[] { "English", "िहंदी", "Filipino", "Melayu" }, choices);
			// Index [0] taps the first language clone, English, which the last assertion finds
			// saved under LanguageSelected.
			game.Do("tap " + Languages + "/contentContainer/languageChoicePrefab(Clone)[0]", "tap " + Languages + "/okButton");
			Assert.False(game.Shown(Languages));

			game.Do("tap UiManager/LoginScreen/guestButton");
			Assert.True(game.Shown("UiManager/nameScreen"));
			// The done button is hidden until a name and avatar are chosen.
			Assert.False(game.Shown("UiManager/nameScreen/doneButton"));
			game.Do("type UiManager/nameScreen/nameField Asha", "tap UiManager/nameScreen/PP_KAPU_TYRION", "tap UiManager/nameScreen/doneButton");
			Assert.False(game.Shown("UiManager/nameScreen"));
			Assert.Equal("ASHA", game.Text("UiManager/mainScreen/nameChangeButtonAndText"));
			// A newly named player starts with 20 gems.
			Assert.Equal("20", game.Text("UiManager/mainScreen/gemCountText"));
			game.player.Quit();

			// The new Session reuses game.folder, so it starts from what the first run left there.
			var again = new Session(game.folder);
			Assert.False(again.Shown(Languages));
			Assert.False(again.Shown("UiManager/LoginScreen"));
			Assert.Equal("ASHA", again.Text("UiManager/mainScreen/nameChangeButtonAndText"));
			Assert.Equal("English", UnityEngine.PlayerPrefs.GetString("LanguageSelected"));
		}

		[Fact]
		public void OnADeviceWhoseDatesUseDotsTheMainScreenStillFinishesItsSetup()
		{
			var culture = CultureInfo.CurrentCulture;
			// de-DE writes dates with dots; the previous culture is restored in finally so later
			// tests run under it.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try { Assert.True(new Session().Shown("UiManager/interstitialPopUp")); }
			finally { CultureInfo.CurrentCulture = culture; }
		}

		[Fact]
		public void ANewBuildCountsTheFrameRateOfItsRoundsFromZero()
		{
			// An older build had counted eleven rounds, where counting stops.
			string folder = Directory.CreateTempSubdirectory("ludo-test").FullName;
			// gameVersion 2.0 marks these prefs as another build's, so the count of 11 should
			// restart: after one quick-play round it reads 1.
			File.WriteAllText(Path.Combine(folder, "prefs.json"), "{\"gameVersion\": {\"float\": 2.0}, \"FrameRate.NumberOfFPSRuns\": {\"int\": 11}}");
			var game = Session.Named(folder);
			game.Do("tap UiManager/mainScreen/QuickPlayButton", "tap UiManager/QuickPlayScreen/playButton", "wait 5",
				"tap UiManager/gamePlayScreen/exitButton", "tap UiManager/gamePlayScreen/confirmationScreen/yesButton");
			Assert.Equal(1, UnityEngine.PlayerPrefs.GetInt(Core.FrameRate.PlayerPrefsStrings.NUMBER_OF_FPS_RUNS));
		}
	}
}
