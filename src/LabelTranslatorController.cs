/*
 * Localises a UI Text label when it is enabled, using the text it had at Awake as the English
 * lookup key. labelLanguage remembers the language last applied, so the label is re-translated
 * only when the selected language has changed since then. A label with a cutTextContainer shows
 * that container instead of its own text in English and hides it in other languages. For Arabic,
 * left-anchored alignment is mirrored to the right; any other language restores the alignment from
 * Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class LabelTranslatorController : MonoBehaviour 
{
    public GameObject cutTextContainer;

    private string englishWord;
    /// <summary>
    /// Starts as English, so a label first enabled while English is selected keeps its authored
    /// text untouched.
    /// </summary>
    private string labelLanguage = SystemLanguage.English.ToString();
    private TextAnchor initialAlignment;
    public bool changeAlignmentForArabic = true;

    void Awake()
    {
        // Captured once, so later localised text never becomes the lookup key.
        this.englishWord = gameObject.GetComponent<Text>().text;
        this.initialAlignment = gameObject.GetComponent<Text>().alignment;
    }

    void OnEnable()
    {
        // A switch back to English also passes through here, re-translating englishWord through
        // Localise.
        if (LanguageManager.Instance.LanguageSelected != labelLanguage)
        {
            if (cutTextContainer != null)
            {
                cutTextContainer.SetActive(false);
                ChangeAlpha(1.0f);
                gameObject.GetComponent<Text>().text = LanguageManager.Instance.Localise(englishWord);
                labelLanguage = LanguageManager.Instance.LanguageSelected;
            }
            else
            {
                if (gameObject.GetComponent<LetterSpacing>() != null)
                    gameObject.GetComponent<LetterSpacing>().enabled = false;
                ChangeAlpha(1.0f);
                gameObject.GetComponent<Text>().text = LanguageManager.Instance.Localise(englishWord);
                labelLanguage = LanguageManager.Instance.LanguageSelected;
                gameObject.GetComponent<Text>().resizeTextForBestFit = true;
            }
        }

        // In English the label's own text is made fully transparent and the container is shown in
        // its place; the alpha set to 1 above undoes this in other languages.
        if (LanguageManager.Instance.LanguageSelected == SystemLanguage.English.ToString() &&
           cutTextContainer != null)
        {
            ChangeAlpha(0);
            cutTextContainer.SetActive(true);
        }

        if (LanguageManager.Instance.LanguageSelected == SystemLanguage.Arabic.ToString())
        {
            if (changeAlignmentForArabic)
            {
                // Only the left anchors are mirrored, so re-enabling in Arabic never flips a label
                // twice; centred and right anchors stay as they are.
                if (gameObject.GetComponent<Text>().alignment == TextAnchor.UpperLeft)
                    gameObject.GetComponent<Text>().alignment = TextAnchor.UpperRight;
                if (gameObject.GetComponent<Text>().alignment == TextAnchor.MiddleLeft)
                    gameObject.GetComponent<Text>().alignment = TextAnchor.MiddleRight;
                if (gameObject.GetComponent<Text>().alignment == TextAnchor.LowerLeft)
                    gameObject.GetComponent<Text>().alignment = TextAnchor.LowerRight;
            }
        }
        else
        {
            gameObject.GetComponent<Text>().alignment = initialAlignment;
        }
    }

    private void ChangeAlpha(float value)
    {
        // Text.color returns a Color struct copy, so the changed copy must be assigned back for
        // the alpha to take effect.
        Color color = gameObject.GetComponent<Text>().color;
        color.a = value;
        gameObject.GetComponent<Text>().color = color;
    }
}
