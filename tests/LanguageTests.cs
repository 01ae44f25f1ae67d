using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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

		/// <summary>The phrases that the code passes to Localise as literals, and the scene's translated labels.</summary>
		static IEnumerable<string> Phrases()
		{
			string src = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src"));
			foreach (var file in Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories))
				foreach (Match m in Regex.Matches(File.ReadAllText(file), "Localise\\(\"((?:[^\"\\\\]|\\\\.)*)\"\\)"))
					yield return Regex.Unescape(m.Groups[1].Value);
			foreach (var label in UnityEngine.Object.FindObjectsOfType<LabelTranslatorController>())
				yield return label.GetComponent<Text>().text;
		}

		[Theory]
		[InlineData("Arabic")] [InlineData("Filipino")] [InlineData("French")] [InlineData("Hindi")] [InlineData("Indonesian")]
		[InlineData("Malay")] [InlineData("Portuguese")] [InlineData("Spanish_ES")] [InlineData("Spanish_MX")]
		public void EachLanguageFileTranslatesEveryPhraseTheCodeLocalises(string language)
		{
			var lm = Loaded(language);
			var phrases = Phrases().Distinct().ToList();
			Assert.True(phrases.Count > 40);
			var failed = new List<string>();
			Action<string> log = l => { if (l.Contains("FAILED TRANSLATING")) failed.Add(l); };
			Debug.logged += log;
			try { foreach (var p in phrases) lm.Localise(p); }
			finally { Debug.logged -= log; }
			Assert.Empty(failed);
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

		[Theory]
		// Joined forms (initial, medial, final, isolated) in visual order, right to left.
		[InlineData("العربية", false, true, "\uFE94\uFEF4\uFE91\uFEAE\uFECC\uFEDF\uFE8D")]
		// Lam and alef make one ligature, final here after a letter that joins it.
		[InlineData("سلام", false, true, "\uFEE1\uFEFC\uFEB3")]
		// Letters that join only the one before break the word (dal, waw); Latin keeps its order.
		[InlineData("Ludo لودو", false, true, "\uFEED\uFEA9\uFEEE\uFEDF Ludo")]
		// Digits keep left-to-right order, as Hindu (Arabic-Indic) digits when asked.
		[InlineData("رقم 12", false, true, "\u0661\u0662 \uFEE2\uFED7\uFEAD")]
		[InlineData("رقم 12", false, false, "12 \uFEE2\uFED7\uFEAD")]
		// Tashkeel stays on its letter when shown and is dropped otherwise; it never breaks a join.
		[InlineData("بَاب", true, true, "\uFE8F\uFE8E\uFE91\u064E")]
		[InlineData("بَاب", false, true, "\uFE8F\uFE8E\uFE91")]
		public void ArabicFixerShapesLettersIntoTheirJoinedFormsRightToLeft(string text, bool showTashkeel, bool useHinduNumbers, string shown)
		{
			Assert.Equal(shown, ArabicSupport.ArabicFixer.Fix(text, showTashkeel, useHinduNumbers));
		}
	}
}
