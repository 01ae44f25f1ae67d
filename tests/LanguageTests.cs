using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class LanguageTests
	{
		const string Languages = "UiManager/languageSelectionScreen";
		const string Play = "UiManager/mainScreen/QuickPlayButton/Text";
		const string Rules = "UiManager/settingsScreen/rulesButton/Text";

		/// <summary>A fresh start with that language's file loaded, as the language screen's OK does.</summary>
		static LanguageManager Loaded(string language)
		{
			new Session();
			var lm = LanguageManager.Instance;
			lm.LanguageSelected = language;
			lm.ChangeLanguage();
			return lm;
		}

		/// <summary>From the settings, the language screen lists every language; picking one relabels the screens.</summary>
		static void Pick(Session game, string language)
		{
			game.Do("tap UiManager/mainScreen/SettingsButton", "tap UiManager/settingsScreen/languageChangeButton");
			var names = LanguageManager.Instance.AllLanguagesSupported;
			Assert.Equal(names.Count, game.At(Languages + "/contentContainer").transform.childCount);
			game.Do("tap " + Languages + "/contentContainer/languageChoicePrefab(Clone)[" + names.IndexOf(language) + "]", "tap " + Languages + "/okButton");
		}

		[Fact]
		public void PickingALanguageFromTheSettingsRelabelsTheScreensAndSurvivesARestart()
		{
			var game = new Session();
			game.Do("tap " + Languages + "/okButton", "tap UiManager/LoginScreen/guestButton", "type UiManager/nameScreen/nameField Asha",
				"tap UiManager/nameScreen/PP_KAPU_TYRION", "tap UiManager/nameScreen/doneButton");
			Assert.Equal("PLAY WITH COMPUTER", game.Text(Play));

			Pick(game, "French");
			Assert.False(game.Shown(Languages));
			Assert.Equal("JOUER CONTRE L'ORDINATEUR", game.Text(Play));
			game.Do("tap UiManager/mainScreen/SettingsButton");
			Assert.Equal("RÈGLES", game.Text(Rules));
			game.Do("tap UiManager/settingsScreen/homeButton");
			game.player.Quit();

			var again = new Session(game.folder);
			Assert.Equal("French", LanguageManager.Instance.LanguageSelected);
			Assert.Equal("JOUER CONTRE L'ORDINATEUR", again.Text(Play));

			// Arabic is shaped and its left-aligned labels turn right-aligned; English brings back the scene's text.
			Pick(again, "Arabic");
			Assert.Equal(ArabicSupport.ArabicFixer.Fix("العب ضد الكمبيوتر"), again.Text(Play));
			Assert.Equal(TextAnchor.UpperRight, again.At(Play).GetComponent<Text>().alignment);
			Pick(again, "English");
			Assert.Equal("PLAY WITH COMPUTER", again.Text(Play));
			Assert.Equal(TextAnchor.UpperLeft, again.At(Play).GetComponent<Text>().alignment);
		}

		[Fact]
		public void OpeningTheLanguageScreenWithoutPickingLeavesTheDeviceLanguageInCharge()
		{
			var device = Application.systemLanguage;
			Application.systemLanguage = SystemLanguage.French;
			try
			{
				var game = new Session();
				Assert.Equal("French", LanguageManager.Instance.LanguageSelected);
				game.Do("tap UiManager/mainScreen/SettingsButton", "tap UiManager/settingsScreen/languageChangeButton", "back");
				game.player.Quit();

				Application.systemLanguage = SystemLanguage.Portuguese;
				new Session(game.folder);
				Assert.Equal("Portuguese", LanguageManager.Instance.LanguageSelected);
			}
			finally { Application.systemLanguage = device; }
		}

		[Fact]
		public void LocaliseMakesOneTagOfEachPhraseAndKeepsItsCasing()
		{
			var lm = Loaded("French");
			// A single word is title-cased for the tag; a phrase with no lower-case letter gets an upper-cased translation.
			Assert.Equal(new[] { "SEMAINE", "Semaine", "Semaine" }, new[] { "WEEK", "week", "Week" }.Select(lm.Localise));
			// Digits and hyphens leave the tag ("2 Players Supported" is spelt out first); spaces, punctuation and newlines too.
			Assert.Equal("1 jour restant", lm.Localise("7 day left"));
			Assert.Equal("Deux joueurs possibles", lm.Localise("2 Players Supported"));
			Assert.Equal("Échec de l'achat.", lm.Localise("Purchase failed!"));
			Assert.Equal("Touchez pour ajouter\nun joueur", lm.Localise("Tap to add\nplayer "));
			// A phrase whose own casing has no tag is looked up in upper case.
			Assert.Equal("Jouer en ligne", lm.Localise("Play Online"));
			// What the file lacks, and any phrase in English or with no language chosen, comes back as it was.
			Assert.Equal("No such phrase", lm.Localise("No such phrase"));
			lm.LanguageSelected = "English";
			Assert.Equal("WEEK", lm.Localise("WEEK"));
			lm.LanguageSelected = "";
			Assert.Equal("WEEK", lm.Localise("WEEK"));
		}

		[Fact]
		public void HindiMovesTheShortIVowelSignInFrontOfTheLetterItFollows()
		{
			var lm = Loaded("Hindi");
			Assert.Equal("िमनट का खेल", lm.Localise("Minutes Game"));
			Assert.Equal("िडवाइस की यूिनक आईडी नहीं िमल सकी।", lm.Localise("Fetching device unique ID failed."));
			Assert.Equal("रत्न", lm.Localise("Gems"));
		}
	}
}
