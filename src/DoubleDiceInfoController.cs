/*
 * Popup explaining double dice: each enable fills three localised step labels and logs an
 * analytics event, and the OK button or Escape hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using Firebase.Analytics;

public class DoubleDiceInfoController : MonoBehaviour
{
    public Button okButton;
    public Text step1Text;
    public Text step2Text;
    public Text step3Text;

    private void Awake()
    {
        okButton.onClick.AddListener(OnOKButtonClicked);
    }

    private void OnEnable()
    {
        // Only the word "Step" is localised; the number is appended as a literal.
        step1Text.text = Singleton<LanguageManager>.Instance.Localise("Step") + " " + "1";
        step2Text.text = Singleton<LanguageManager>.Instance.Localise("Step") + " " + "2";
        step3Text.text = Singleton<LanguageManager>.Instance.Localise("Step") + " " + "3";

        FirebaseAnalytics.LogEvent("DoubleDicePopUpSeen");
    }

    /// <summary>
    /// Escape acts like OK, closing the popup.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            OnOKButtonClicked();
    }

    private void OnOKButtonClicked()
    {
        gameObject.SetActive(false);
    }
}
