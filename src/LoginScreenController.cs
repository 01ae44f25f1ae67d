using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the login screen, either continuing as a guest or starting a Facebook login and reacting to
/// its result events.
/// </summary>
public class LoginScreenController : MonoBehaviour
{
    public Button guestButton;
    public Button facebookButton;
    public Button backButton;
    /// <summary>
    /// initialContainer holds the login choices and loggingInText is shown instead while a Facebook
    /// attempt is pending.
    /// </summary>
    public GameObject initialContainer, loggingInText;
    // Use this for initialization

    void Awake()
    {
        // Listeners are added in Awake rather than OnEnable, so showing the screen again does not
        // register them twice.
        guestButton.onClick.AddListener(OnGuestButtonClicked);
        facebookButton.onClick.AddListener(OnFaceBookButtonClicked);
        backButton.onClick.AddListener(OnBackButtonClicked);
    }

    void OnEnable()
    {
        // Resets on every enable, so a screen hidden mid-login reopens with the choices visible.
        initialContainer.SetActive (true);

        loggingInText.SetActive (false);

    }

    // Update is called once per frame
    void Update()
    {
        //To handle back button press
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape is ignored while the interstitial popup is active in the hierarchy.
            if (!UiManager.Instance.interstitialPopUp.activeInHierarchy)
            {
                OnBackButtonClicked();
            }
        }
    }

    #region Button Click handlers

    void OnGuestButtonClicked()
    {
        // Only an exactly empty name opens the name screen; a null name does not match this
        // comparison.
        if (Core.Singleton<PlayersManager>.Instance.UserName == string.Empty)
        {
            //If user name is not null, then he is authorised to play the game with his name. Otherwise Name screen is opened
            UiManager.Instance.nameScreen.SetActive(true);
        }
      
        gameObject.SetActive(false);

        AudioManager.Instance.Click();

        //Trigger screen animation transition
        TriggerScreenAnimations();
    }

    void OnFaceBookButtonClicked()
    {
        //Iniate a login attempt to FB
        initialContainer.SetActive (false);

        loggingInText.SetActive (true);

        // The handlers are attached on each click; the profile, cancel and failure handlers are
        // detached again in OnDisable.
        Core.Singleton<Core.FacebookManager>.Instance.OnFBProfileDataFetched += HandleOnFBProfileDataFetched;

        Core.Singleton<Core.FacebookManager>.Instance.OnLoginCancelled += Core_FacebookManager_Instance_OnLoginCancelled;

        Core.Singleton<Core.FacebookManager>.Instance.OnLoginSucceeded += OnLoginSucceed;

        Core.Singleton<Core.FacebookManager>.Instance.OnLoginFailed += HandleOnFBLoginFailed;

        // The player manager's sign-in is called before the Facebook login request starts.
        Core.Singleton<PlayersManager>.Instance.FBSignIn();
        Core.Singleton<Core.FacebookManager>.Instance.Login();

        AudioManager.Instance.Click();
    }
  
    void OnLoginSucceed()
    {
        PlayerPrefs.SetString("MainScreen_NewUser", "false");
    }

    void Core_FacebookManager_Instance_OnLoginCancelled()
    {
        //Activating the initial buttons.
        initialContainer.SetActive (true);

        loggingInText.SetActive (false);

    }

    /// <summary>
    /// Handles the  event from Facebook manager
    /// </summary>
    void HandleOnFBProfileDataFetched()
    {
        UiManager.Instance.nameScreen.SetActive(false);
        // Deactivating this object runs OnDisable, which removes the event handlers.
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Handles the  event from Facebook Manager
    /// </summary>
    void HandleOnFBLoginFailed()
    {
        // A failed login falls back to the name screen and shows an alert.
        UiManager.Instance.nameScreen.SetActive(true);
        gameObject.SetActive(false);
        UiManager.Instance.alertScreen.gameObject.SetActive(true);
        UiManager.Instance.alertScreen.DisplayMessage("Please Check Internet Settings");
        // Removing a handler that is not attached does nothing, so the later removal in OnDisable
        // is harmless.
        Core.Singleton<Core.FacebookManager>.Instance.OnLoginFailed -= HandleOnFBLoginFailed;
    }

    void OnBackButtonClicked()
    {
        gameObject.SetActive(false);

        // Back also hides both play screens before returning to the main screen.
        UiManager.Instance.FriendsPlayScreen.SetActive(false);

        UiManager.Instance.GlobalPlayScreen.SetActive(false);

        UiManager.Instance.mainScreen.SetActive(true);
        AudioManager.Instance.Click();
    }
    void TriggerScreenAnimations()
    {
    }
    #endregion

    void OnDisable()
    {
        Core.Singleton<Core.FacebookManager>.Instance.OnFBProfileDataFetched -= HandleOnFBProfileDataFetched;
        Core.Singleton<Core.FacebookManager>.Instance.OnLoginCancelled -= Core_FacebookManager_Instance_OnLoginCancelled;
       
        Core.Singleton<Core.FacebookManager>.Instance.OnLoginFailed -= HandleOnFBLoginFailed;
    }
}
