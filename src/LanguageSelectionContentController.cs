/*
 * One entry in the language selection list: it shows a display name, and clicking it selects its
 * language. Select clears every entry in the screen's allShownLanguages, highlights this one and
 * writes its language key into the screen's languageSelected, which the OK button later applies.
 * Hindi display names have a character reordered before display.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelectionContentController : MonoBehaviour 
{
    public Text languageNameText;
    public Image tickImage;
    public Image flagImage;
    public Image BgImage;

    public Color selectedColor;
    public Color unselectedColor;

    private string language;

	// Use this for initialization
	void Awake () 
    {
        this.gameObject.GetComponent<Button>().onClick.AddListener(Select);
	}
    

    public void PopulateContent(string languageName, string displayName)
    {
        if(languageName == "Hindi")
        {
            languageNameText.text = changeHindiGlyph(displayName);
        }
        else
        {
            languageNameText.text = displayName;
        }
        // The stored key, not the display text, is what Select reports, so it must match the keys
        // used by LanguageManager.
        this.language = languageName;
    }

    string changeHindiGlyph(string originalText)
    {
        string[] wordArray = originalText.Split(' ');
        for (int i = 0; i < wordArray.Length; i++)
        {
            if (wordArray[i].Contains("ि"))
            {
                char[] letters = wordArray[i].ToCharArray();
                // Each character 2367 found is swapped with the character before it, moving it one
                // place earlier; e.g. letters [k, 2367, x] become [2367, k, x].
                for (int j = 0; j < letters.Length - 1; j++)
                {
                    if (letters[j] == (char)2367)
                    {
                        letters[j] = letters[j - 1];
                        letters[j - 1] = (char)2367;
                    }
                }
                wordArray[i] = new string(letters);
            }
        }
        originalText = string.Join(" ", wordArray);
        return originalText;
    }

    public void Select()
    {
        // Deselecting every entry first, this one included, leaves exactly one highlighted entry
        // when it is in the list.
        foreach (var otherLanguageButton in UiManager.Instance.languageSelectionScreen.allShownLanguages)
        {
            otherLanguageButton.GetComponent<LanguageSelectionContentController>().Deselect();
        }
        BgImage.color = selectedColor;
        this.tickImage.gameObject.SetActive(true);
        UiManager.Instance.languageSelectionScreen.languageSelected = this.language;
    }

    public void Deselect()
    {
        BgImage.color = unselectedColor;
        this.tickImage.gameObject.SetActive(false);
    }
}
