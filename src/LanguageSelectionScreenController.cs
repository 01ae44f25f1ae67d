/*
 * Language picker screen: ShowChoices rebuilds the list of entries from the given language keys
 * and preselects the saved language, or the first entry when none is saved. Entries write their
 * key into languageSelected when clicked; OK applies that key through LanguageManager, and Back or
 * the Escape key returns to settings without applying it. After applying, OK toggles the open
 * screens off and on so their children's OnEnable handlers, such as label localisation, run again
 * in the new language.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Core;

public class LanguageSelectionScreenController : MonoBehaviour
{
    public LanguageSelectionContentController languageChoicePrefab;
    public Button okButton;
    public Button backButton;
    public GameObject contentContainer;
    public List<GameObject> allShownLanguages;
    /// <summary>
    /// Maps language keys to names shown in their own script; every key passed to ShowChoices must
    /// be present here, or the lookup throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, string> langaugeMap = new Dictionary<string, string>()
    {
        {"Arabic", "العربية"},
        {"English", "English"},
        {"Portuguese", "Português"},
        {"Spanish_ES", "Español"},
        {"Spanish_MX", "Español Mexicano"},
        {"French", "Français"},
        {"Indonesian", "Indonesia"},
        {"Hindi", "हिंदी"},
        {"Filipino", "Filipino"},
        {"Malay", "Melayu"},
    };
    /// <summary>
    /// Holds the key of the entry currently highlighted; OK copies it to LanguageManager even when
    /// still empty.
    /// </summary>
    public string languageSelected = string.Empty;

    void Awake()
    {
        okButton.onClick.AddListener(OnOkButtonClicked);
        backButton.onClick.AddListener(OnBackButtonClicked);
    }


    public void ShowChoices(List<string> langToShow)
    {
        List<GameObject> children = new List<GameObject>();
        // Children are gathered into a list first, then destroyed, rather than destroyed while the
        // transform is being enumerated.
        foreach (Transform child in contentContainer.transform)
        {
            children.Add(child.gameObject);
        }
        children.ForEach(child => Destroy(child));
        allShownLanguages.Clear();
        // With no saved language only the first listed entry is selected.
        bool isDefaultSelected = false;
        foreach (string language in langToShow)
        {
            LanguageSelectionContentController choice = Instantiate(languageChoicePrefab);
            choice.transform.SetParent(contentContainer.transform);
            // The prefab's scale is restored after parenting, since SetParent keeps world
            // transform and may change local scale.
            choice.transform.localScale = languageChoicePrefab.transform.localScale;
            choice.gameObject.SetActive(true);
            if (language == "Arabic")
            {
                // Arabic display text is passed through ArabicFixer before display.
                choice.PopulateContent(language, ArabicSupport.ArabicFixer.Fix(langaugeMap[language]));
            }
            else
            {
                choice.PopulateContent(language, langaugeMap[language]);
            }

            // Each Select call overwrites languageSelected, so the last selected entry in list
            // order wins.
            if (LanguageManager.Instance.LanguageSelected == string.Empty && !isDefaultSelected)
            {
                isDefaultSelected = true;
                choice.Select();
            }
            else if (LanguageManager.Instance.LanguageSelected == language)
            {
                choice.Select();
            }
            this.allShownLanguages.Add(choice.gameObject);
        }
    }

    void Update()
    {
        // Escape is also the key Unity reports for the Android back button.
        if (Input.GetKeyDown(KeyCode.Escape))
            OnBackButtonClicked();
    }

    private void OnOkButtonClicked()
    {
        LanguageManager.Instance.LanguageSelected = this.languageSelected;
        // Records that the user chose a language, as opposed to a default being used.
        PlayerPrefs.SetInt("LanguageSelectedExplicitly", 1);
        LanguageManager.Instance.ChangeLanguage();
        this.gameObject.SetActive(false);
        // Off then on fires OnEnable again on active children, re-localising screens already open.
        if (UiManager.Instance.userProfileRestoreSelectionScreen.activeInHierarchy)
        {
            UiManager.Instance.userProfileRestoreSelectionScreen.SetActive(false);
            UiManager.Instance.userProfileRestoreSelectionScreen.SetActive(true);
        }
        if (UiManager.Instance.LoginScreen.activeInHierarchy)
        {
            UiManager.Instance.LoginScreen.SetActive(false);
            UiManager.Instance.LoginScreen.SetActive(true);
        }

        // mainScreen is toggled unconditionally, so it always ends active.
        UiManager.Instance.mainScreen.SetActive(false);
        UiManager.Instance.mainScreen.SetActive(true);
    }

    private void OnBackButtonClicked()
    {
        UiManager.Instance.settingsScreen.SetActive(true);
        this.gameObject.SetActive(false);
    }
    
}
