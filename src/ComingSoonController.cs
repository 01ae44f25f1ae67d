/*
 * Shows an announcement screen whose title and body come from PlayerPrefs, and returns to the main
 * screen on OK or Escape. Opening it copies ComingSoon.Version into ComingSoon.StoredVersion. It
 * also answers referral-bonus events from ReferralManager by notifying the earned gems.
 */
using UnityEngine;
using UnityEngine.UI;

public class ComingSoonController : MonoBehaviour
{
    public Button okButton;
    public Text title;
    public Text content;
    private string titleText;
    private string textToFill;

    private void Awake()
    {
        okButton.onClick.AddListener(OnBackButtonClicked);
    }

    private void OnEnable()
    {
        titleText = PlayerPrefs.GetString("ComingSoon_TitleText", "COMING SOON");
        title.text = titleText;
        // Each [] in the stored text becomes a blank line and a bullet, turning a single-line
        // string into a list.
        textToFill = PlayerPrefs.GetString("ComingSoon_Text", string.Empty).Replace("[]", "\n\n• ");
        content.text = textToFill;
        int version = PlayerPrefs.GetInt("ComingSoon.Version", 0);
        PlayerPrefs.SetInt("ComingSoon.StoredVersion", version);

    }

    private void Start()
    {
        Core.Singleton<Core.ReferralManager>.Instance.OnReferralBonusAvailable += Core_ReferralManager_Instance_OnReferralBonusAvailable;
    }

    void Core_ReferralManager_Instance_OnReferralBonusAvailable()
    {
        Core.Singleton<Core.ReferralManager>.Instance.NotifyPendingReferralBonusGemsEarned();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnBackButtonClicked();
        }
    }

    private void OnBackButtonClicked()
    {
        UiManager.Instance.mainScreen.SetActive(true);

        this.gameObject.SetActive(false);
    }
}
