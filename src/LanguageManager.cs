using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Core;
using DG.DemiLib;
using Firebase.Analytics;
using UnityEngine;

/// <summary>
/// Localisation Manager. Add localisable strings to resources/Languages/. Refer to existing xml file in that folder for more.
/// The Xml is expected to be in the format : <LevelNumber levelNumberLocalised =""/>
/// </summary>
public class LanguageManager : Singleton<LanguageManager>
{
	private XmlElement root;

	[SerializeField]
	public SystemLanguage languageUsed;

	XmlDocument currentLanguage = new XmlDocument();

	/// <summary>
	/// Each of these characters is removed when a phrase becomes an XML tag, so phrases that differ
	/// only by them share one translation entry.
	/// </summary>
	char[] removeFromTag = new char[] { ' ', '*', '!', '’', '\"', ',', '?', '.', '\'', '&', ':', '-', '%', '&' };

	public List<string> AllLanguagesSupported = new List<string>() { "Arabic", "English", "Filipino", "French", "Hindi", "Indonesian", "Malay",  "Portuguese", "Spanish_ES", "Spanish_MX"};
	/// <summary>
	/// Only keys with exactly one entry are picked automatically on first launch. Spanish and
	/// Unknown list several, so they never are.
	/// </summary>
	public Dictionary<SystemLanguage, List<string>> LanguagesSupportedDict = new Dictionary<SystemLanguage, List<string>>
	{
		{SystemLanguage.Arabic,new List<string>{"Arabic"}},
		{SystemLanguage.English,new List<string>{"English"}},
		{SystemLanguage.Portuguese,new List<string>{"Portuguese"}},
		{SystemLanguage.Spanish,new List<string>{"Spanish_ES","Spanish_MX"}},
		{SystemLanguage.French, new List<string>{"French"}},
		{SystemLanguage.Indonesian, new List<string>{"Indonesian"}},
		{ SystemLanguage.Unknown, new List<string>{"English","Hindi","Filipino","Malay"}}
	};

	/// <summary>
	/// Awake writes this backing field directly so that restoring the saved value does not write it
	/// back to PlayerPrefs.
	/// </summary>
	string languageSelected = string.Empty;
	/// <summary>
	/// Every assignment is persisted. An empty string means no language is chosen, and Localise
	/// then returns phrases unchanged.
	/// </summary>
	public string LanguageSelected
	{
		get
		{
			return languageSelected;
		}

		set
		{
			languageSelected = value;
			PlayerPrefs.SetString("LanguageSelected", languageSelected);
		}
	}

	void Awake()
	{
		languageSelected = PlayerPrefs.GetString("LanguageSelected");

		// A stored choice counts only while the LanguageSelectedExplicitly flag is non-zero.
		// Otherwise the device language decides again on every launch.
		if (PlayerPrefs.GetInt("LanguageSelectedExplicitly") == 0)
			languageSelected = string.Empty;

		languageUsed = Application.systemLanguage;

		if (languageSelected == string.Empty)
		{
			foreach (var item in LanguagesSupportedDict)
			{
				// The chosen name is SystemLanguage.ToString(), such as "French", and it must also
				// be the resource file name loaded by ChangeLanguage.
				if (item.Key == languageUsed && item.Value.Count == 1)
				{
					LanguageSelected = languageUsed.ToString();
					ChangeLanguage();
				}
			}
		}
		else
		{
			ChangeLanguage();
		}
	}

	/// <summary>
	/// English loads no file, because Localise returns English phrases before the loaded document
	/// is read.
	/// </summary>
	public void ChangeLanguage()
	{

		if (LanguageSelected != SystemLanguage.English.ToString())
		{
			StreamReader sr;
			// Loads Resources/Languages/<LanguageSelected>, for example Languages/Hindi.
			TextAsset xmlFile = Resources.Load<TextAsset>("Languages/" + LanguageSelected + "");
			try
			{
				sr = new StreamReader(new MemoryStream(xmlFile.bytes));
			}
			catch (FileNotFoundException)
			{
				sr = new StreamReader(new MemoryStream(xmlFile.bytes));
			}

			// Loading replaces the whole document, so no entries from a previous language remain.
			currentLanguage.Load(sr);
			root = currentLanguage.DocumentElement;

			sr.Close();
		}

		// The event name carries the language, for example "ChangeLanguage_French".
		FirebaseAnalytics.LogEvent("ChangeLanguage_" + LanguageSelected);
	}

	/// <summary>
	/// Gets the translation for the input phrase. Strips any spaces and special characters and makes an Xml Tag which is
	/// looked up in the loaded language file.
	/// </summary>
	/// <returns>The localise.</returns>
	/// <param name="originalPhrase">Original phrase.</param>
	public string Localise(string originalPhrase)
	{
		if (LanguageSelected == SystemLanguage.English.ToString() || LanguageSelected == string.Empty)
		{
			return originalPhrase;
		}

		if (originalPhrase == string.Empty)
		{
			Debug.LogError("empty space");
			return originalPhrase;
		}

		string stripAndMakedXMLTag = string.Empty;

		// Single words are title-cased so that "PLAY" and "play" both look up the tag "Play".
		string originalPhraseInTitleCase = ConvertToTitleCaseForSingleWord(originalPhrase);

		if (ContainsDigits(originalPhraseInTitleCase))
		{
			// Without this, the digit would be stripped and the tag would become
			// "PlayersSupported".
			if (originalPhraseInTitleCase == "2 Players Supported")
				originalPhraseInTitleCase = "Two Players Supported";
			// Digits and hyphens are dropped, so "Level 12" gives "Level " and then the tag
			// "Level".
			string strippedNumbers = Regex.Replace(originalPhraseInTitleCase, @"[\d-]", string.Empty);
			stripAndMakedXMLTag = StripAndMakeXMLTag(strippedNumbers);
			if (stripAndMakedXMLTag == string.Empty)
			{
				Debug.LogError("empty space");
				return originalPhrase;
			}
		}
		else
		{
			stripAndMakedXMLTag = StripAndMakeXMLTag(originalPhraseInTitleCase);
			if (stripAndMakedXMLTag == string.Empty)
			{
				Debug.LogError("empty space");
				return originalPhrase;
			}
		}

		// The tag is used as an XPath relative to the root, so it must form a valid element name.
		XmlNode localisedNode = root.SelectSingleNode(stripAndMakedXMLTag);

		if (localisedNode != null)
		{
			string translatedText = localisedNode.InnerText;

			// The case test uses the untouched phrase. A phrase with no lowercase letters, such as
			// "OK!", gets an upper-cased translation.
			if (CheckCase(originalPhrase) == Casing.ALL_CAPS)
				translatedText = translatedText.ToUpperInvariant();

			// Trimming comes before the script fixes so that surrounding whitespace from the XML
			// does not produce empty words.
			return makeLanguageSpecificChanges(translatedText.Trim());
		}
		else if (StripAndMakeXMLTag(stripAndMakedXMLTag.ToUpper()) != string.Empty && root.SelectSingleNode(StripAndMakeXMLTag(stripAndMakedXMLTag.ToUpper())) != null)
		{
			localisedNode = root.SelectSingleNode(StripAndMakeXMLTag(stripAndMakedXMLTag.ToUpper()));

			string translatedText = localisedNode.InnerText;

			if (CheckCase(originalPhrase) == Casing.ALL_CAPS)
				translatedText = translatedText.ToUpperInvariant();

			return makeLanguageSpecificChanges(translatedText.Trim());
		}
		else
		{
			Debug.LogError("FAILED TRANSLATING : " + stripAndMakedXMLTag + " " + StripAndMakeXMLTag(originalPhraseInTitleCase.ToUpper()));
			return originalPhrase;
		}
	}

	/// <summary>
	/// Applies language specific fixes: for Hindi the short i vowel sign is moved in front of the character it follows,
	/// for Arabic the text is passed through the Arabic fixer.
	/// </summary>
	/// <returns>The language specific changes.</returns>
	/// <param name="originalText">Original text.</param>
	private string makeLanguageSpecificChanges(string originalText)
	{
		if (LanguageSelected == "Hindi")
		{

			// Each short i sign (2367) swaps places with the character before it. The loop then
			// moves past it, so a sign is never moved twice.
			string[] words = originalText.Split(' ');

			for (int i = 0; i < words.Length; i++)
			{
				if (words[i].Contains('ि'))
				{
					char[] myWord = words[i].ToCharArray();

					for (int j = 0; j < myWord.Length; j++)
					{
						if (myWord[j] == 2367)
						{
							myWord[j] = myWord[j - 1];
							myWord[j - 1] = 'ि';
						}
					}
					words[i] = new string(myWord);
				}
			}

			originalText = string.Join(" ", words);

		}
		else if (LanguageSelected == SystemLanguage.Arabic.ToString())
		{
			originalText= ArabicSupport.ArabicFixer.Fix(originalText);
		}

		return originalText;
	}

	private string ConvertToTitleCaseForSingleWord(string phrase)
	{
		string[] words = phrase.Split(' ');

		// Multi-word phrases keep their own casing, so their XML tags must match it exactly.
		if (words.Length == 1)
		{
			string lowerCaseString = phrase.ToLowerInvariant();
			// A fixed en-US culture keeps tags the same whatever the device locale is.
			System.Globalization.TextInfo textInfo = new System.Globalization.CultureInfo("en-US", false).TextInfo;
			phrase = textInfo.ToTitleCase(lowerCaseString);
		}

		return phrase;
	}

	public enum Casing
	{
		ALL_CAPS,
		NORMAL
	}

	/// <summary>
	/// Returns ALL_CAPS when there is no lowercase letter, including for empty or digit-only text.
	/// </summary>
	Casing CheckCase(string phrase)
	{
		foreach (char c in phrase)
		{
			if (char.IsLower(c))
			{
				return Casing.NORMAL;
			}

		}
		return Casing.ALL_CAPS;
	}


	/// <summary>
	/// Checks the given phrase for digits like 1, 2, 3,etc
	/// </summary>
	/// <returns><c>true</c>, if digits was containsed, <c>false</c> otherwise.</returns>
	/// <param name="str">String.</param>
	bool ContainsDigits(string str)
	{
		foreach (char c in str)
		{
			// Only ASCII 0 to 9 count as digits.
			if (c >= 48 && c <= 57)
			{
				return true;
			}

		}
		return false;
	}

	/// <summary>
	/// Strips any special character and spaces. Converts the string to the form suitable for an XML TAG i.e
	/// Check Special Offer! -> CheckSpecialOffer
	/// </summary>
	/// <returns>The and make xml tag.</returns>
	/// <param name="text">Text.</param>
	string StripAndMakeXMLTag(string text)
	{
		// Only the platform's newline sequence is removed, so multi-line phrases match single-line
		// tags.
		if (text.Contains(Environment.NewLine))
		{
			text = text.Replace(Environment.NewLine, string.Empty);
		}

		// This runs after Localise has stripped digits, so the "100" it inserts stays in the tag.
		if (text.Contains("qwerty"))
			text = text.Replace("qwerty", "100");

		for (int i = 0; i < removeFromTag.Length; i++)
		{
			text = text.Replace(removeFromTag[i].ToString(), string.Empty);
		}
		return text;
	}

}
