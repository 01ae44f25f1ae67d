/*
 * Modal that drives UserProfileManager's restore-or-create flow and mirrors each stage in a
 * localised status message. Enabling the object starts the process at once with the buttons
 * hidden. Every failure event shows an explanation and brings back the okay and cancel buttons, so
 * the user can retry or close. Progress messages depend on isOldUser: an existing user is told the
 * profile is being fetched, and a new user that it is being created. The panel hides itself once a
 * user ID is available, or straight away if the manager already reports the process complete.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class UserProfileRestoreScreen : MonoBehaviour {

    /// <summary>
    /// Chosen by outside code before showing the panel, to select the referral wording when there
    /// is no connection; reset on every disable, so it lasts for one showing only.
    /// </summary>
    public static bool isCalledFromReferralScreen = false;
    public Text messageText;
    public Button okayButton;
    public Button cancelButton;

    public delegate void GenericEvent();
    /// <summary>
    /// Static, so subscribers do not depend on any one instance; raised only from the close button.
    /// </summary>
    public static event GenericEvent OnProcessCancelled;

    /// <summary>
    /// Listeners hear the cancel before the panel hides, and hiding also resets the referral flag
    /// through OnDisable.
    /// </summary>
    public void OnCloseButtonClicked() {
        if (OnProcessCancelled != null) {
            OnProcessCancelled();
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Also the retry path: it hides the buttons, shows the waiting text and restarts the process.
    /// If the manager already reports completion, the panel closes without waiting for any event.
    /// </summary>
    public void OnOkayButtonClicked() {
        DisableButtons();
        messageText.text = Singleton<LanguageManager>.Instance.Localise("Retrieving profile info. Please wait...");
        Singleton<UserProfileManager>.Instance.BeginProcess();
        if (Singleton<UserProfileManager>.Instance.IsProcessCompleted()) {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Starts the process every time the panel is shown, so the user does not have to press okay
    /// the first time.
    /// </summary>
    void OnEnable() {
        OnOkayButtonClicked();
    }

    void OnDisable() {
        isCalledFromReferralScreen = false;
    }

    void EnableButtons() {
        okayButton.gameObject.SetActive(true);
        cancelButton.gameObject.SetActive(true);
    }

    void DisableButtons() {
        okayButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Handlers stay subscribed for the object's whole lifetime, not just while it is enabled;
    /// OnDestroy removes exactly the same nine.
    /// </summary>
    void Start() {
        Singleton<UserProfileManager>.Instance.OnAuthenticationSucceded += UserProfileManager_Instance_OnAuthenticationSucceded;
        Singleton<UserProfileManager>.Instance.OnAuthenticationFailed += UserProfileManager_Instance_OnAuthenticationFailed;
        Singleton<UserProfileManager>.Instance.OnFetchProfileSucceded += UserProfileManager_Instance_OnFetchProfileSucceded;
        Singleton<UserProfileManager>.Instance.OnFetchProfileFailed += UserProfileManager_Instance_OnFetchProfileFailed;
        Singleton<UserProfileManager>.Instance.OnFetchDUIDFailed += UserProfileManager_Instance_OnFetchDUIDFailed;
        Singleton<UserProfileManager>.Instance.OnFetchDUIDSucceded += UserProfileManager_Instance_OnFetchDUIDSucceded;
        Singleton<UserProfileManager>.Instance.OnRestoreProfileSucceded += UserProfileManager_Instance_OnRestoreProfileSucceded;
        Singleton<UserProfileManager>.Instance.OnUserIDAvailable += UserProfileManager_Instance_OnUserIDAvailable;
        Singleton<UserProfileManager>.Instance.OnConnectionUnAvailable += UserProfileManager_Instance_OnConnectionUnAvailable;
    }

    void OnDestroy() {
        Singleton<UserProfileManager>.Instance.OnAuthenticationSucceded -= UserProfileManager_Instance_OnAuthenticationSucceded;
        Singleton<UserProfileManager>.Instance.OnAuthenticationFailed -= UserProfileManager_Instance_OnAuthenticationFailed;
        Singleton<UserProfileManager>.Instance.OnFetchProfileSucceded -= UserProfileManager_Instance_OnFetchProfileSucceded;
        Singleton<UserProfileManager>.Instance.OnFetchProfileFailed -= UserProfileManager_Instance_OnFetchProfileFailed;
        Singleton<UserProfileManager>.Instance.OnFetchDUIDFailed -= UserProfileManager_Instance_OnFetchDUIDFailed;
        Singleton<UserProfileManager>.Instance.OnFetchDUIDSucceded -= UserProfileManager_Instance_OnFetchDUIDSucceded;
        Singleton<UserProfileManager>.Instance.OnRestoreProfileSucceded -= UserProfileManager_Instance_OnRestoreProfileSucceded;
        Singleton<UserProfileManager>.Instance.OnUserIDAvailable -= UserProfileManager_Instance_OnUserIDAvailable;
        Singleton<UserProfileManager>.Instance.OnConnectionUnAvailable -= UserProfileManager_Instance_OnConnectionUnAvailable;
    }

    /// <summary>
    /// Every failure handler ends with EnableButtons so okay can retry and cancel can close; the
    /// referral wording applies only when the flag was set for this showing.
    /// </summary>
    void UserProfileManager_Instance_OnConnectionUnAvailable() {
        if (isCalledFromReferralScreen) {
            messageText.text = Singleton<LanguageManager>.Instance.Localise("We need internet to generate a referral code! Please connect to internet & check again.");
        }
        else {
            messageText.text = Singleton<LanguageManager>.Instance.Localise("Please connect to internet & check again.");
        }
        EnableButtons();
    }

    void UserProfileManager_Instance_OnAuthenticationFailed() {
        messageText.text = Singleton<LanguageManager>.Instance.Localise("Google Play Games authentication failed. \nUpdate Google Play Games if needed, login & try again.");
        EnableButtons();
    }

    void UserProfileManager_Instance_OnFetchDUIDFailed() {
        messageText.text = Singleton<LanguageManager>.Instance.Localise("Fetching device unique ID failed.");
        EnableButtons();
    }

    void UserProfileManager_Instance_OnFetchProfileFailed() {
        messageText.text = Singleton<LanguageManager>.Instance.Localise("Fetching profile failed.");
        EnableButtons();
    }

    /// <summary>
    /// Progress handlers change only the text and leave the buttons hidden while the flow
    /// continues.
    /// </summary>
    void UserProfileManager_Instance_OnAuthenticationSucceded() {
        if (Singleton<UserProfileManager>.Instance.isOldUser) {
            messageText.text = Singleton<LanguageManager>.Instance.Localise("Google Play Games Authentication succeded. \nFetching device unique ID. \nPlease wait...");
        }
        else {
            messageText.text = Singleton<LanguageManager>.Instance.Localise("Google Play Games authentication succeded. \nCreating device unique ID. \nPlease wait...");
        }
    }

    void UserProfileManager_Instance_OnFetchDUIDSucceded() {
        if (Singleton<UserProfileManager>.Instance.isOldUser) {
            messageText.text = Singleton<LanguageManager>.Instance.Localise("Fetching device unique ID successful. \nFetching your old profile. \nPlease wait...");
        }
        else {
            messageText.text = Singleton<LanguageManager>.Instance.Localise("Creating device unique ID successful. \nCreating your profile. \nPlease wait...");
        }
    }

    void UserProfileManager_Instance_OnFetchProfileSucceded() {
        if (Singleton<UserProfileManager>.Instance.isOldUser) {
            messageText.text = Singleton<LanguageManager>.Instance.Localise("Fetching your old profile successful. \nRestoring your profile. \nPlease wait...");
        }
        else {
            messageText.text = Singleton<LanguageManager>.Instance.Localise("Creating your profile. \nPlease wait...");
        }
    }

    void UserProfileManager_Instance_OnRestoreProfileSucceded() {
        if (Singleton<UserProfileManager>.Instance.isOldUser) {
            messageText.text = Singleton<LanguageManager>.Instance.Localise("Restoring profile successful. \nRetrieving your user ID. \nPlease wait...");
        }
        else {
            messageText.text = Singleton<LanguageManager>.Instance.Localise("Creating your profile successful. \nCreating your user ID. \nPlease wait...");
        }
    }

    /// <summary>
    /// Final stage: after the message is set, the panel hides, which also clears
    /// isCalledFromReferralScreen through OnDisable.
    /// </summary>
    void UserProfileManager_Instance_OnUserIDAvailable() {
        if (Singleton<UserProfileManager>.Instance.isOldUser) {
            messageText.text = Singleton<LanguageManager>.Instance.Localise("Retrieved your user ID.");
        }
        else {
            messageText.text = Singleton<LanguageManager>.Instance.Localise("Created your user ID.");
        }
        gameObject.SetActive(false);
    }
}
