using System.Linq;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void FirstStartOffersTheLanguagesAndPickingOneClosesTheScreen()
		{
			var game = new Session();
			Assert.True(game.Shown("UiManager/mainScreen"));
			Assert.True(game.Shown("UiManager/languageSelectionScreen"));
			var choices = game.At("UiManager/languageSelectionScreen/contentContainer").GetComponentsInChildren<Text>().Select(t => t.text).ToList();
			Assert.Equal(new[] { "English", "िहंदी", "Filipino", "Melayu" }, choices);

			game.Do("tap UiManager/languageSelectionScreen/contentContainer/languageChoicePrefab(Clone)[0]", "tap UiManager/languageSelectionScreen/okButton");
			Assert.False(game.Shown("UiManager/languageSelectionScreen"));
			Assert.Equal("English", UnityEngine.PlayerPrefs.GetString("LanguageSelected"));
		}
	}
}
