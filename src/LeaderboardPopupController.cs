/*
 * Drives the Facebook connect popup on the leaderboard. HandleStates picks the view from login
 * state, publish permissions and a PlayerPrefs reward flag: full access grants the one-time reward
 * and closes after three seconds, or closes at once if the reward was already given. Logged in
 * without publish permissions shows the permission button, and logged out shows the big popup
 * while the reward is unclaimed and the small one afterwards. It runs on enable and again when
 * FacebookManager reports login or permission success, through handlers added in OnEnable and
 * removed in OnDisable.
 */
using Core;
using Firebase.Analytics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardPopupController : MonoBehaviour {

    public GameObject fbConnectButton;
    public GameObject fbGivePermissionButton;
    public GameObject fbReconnectButton;

    public GameObject smallPopUp;
    public GameObject bigPopUp;
    public GameObject rewardInfo;
    public GameObject rewardConfirmation;


    void Awake()
    {
        // Connect and reconnect both lead to the same login flow.
        fbConnectButton.GetComponent<Button>().onClick.AddListener(OnFBButtonClicked);
        fbGivePermissionButton.GetComponent<Button>().onClick.AddListener(OnFbPermissionsClicked);
        fbReconnectButton.GetComponent<Button>().onClick.AddListener(OnFBButtonClicked);
      
    }

    void OnEnable()
    {        
        HandleStates();
        
        Singleton<FacebookManager>.Instance.OnAcquiringPublicPermissionsSucceeded += HandleStates;
        Singleton<FacebookManager>.Instance.OnAcquiringPublicPermissionsSucceeded += LogStageOneSuccessFBEvent;
        Singleton<FacebookManager>.Instance.OnLoginSucceeded += HandleStates;

    }
    
    void Start()
    {

    }

    void Update()
    {

    }

    /// <summary>
    /// Does nothing if already logged in. The result handlers are attached before Login so a quick
    /// callback is not missed.
    /// </summary>
    public void OnFBButtonClicked()
    {
        if (!Singleton<FacebookManager>.Instance.IsLoggedIn())
        {           
            FirebaseAnalytics.LogEvent("Leaderboard_FBLogin");

            UiManager.Instance.leaderScreen.loginOverlay.SetActive(true);
            Singleton<FacebookManager>.Instance.OnFBProfileDataFetched += HandleOnFBProfileDataFetched;
            Singleton<FacebookManager>.Instance.OnLoginCancelled += Core_FacebookManager_Instance_OnLoginCancelled;
            Singleton<FacebookManager>.Instance.OnLoginFailed += HandleOnFBLoginFailed;
            Singleton<FacebookManager>.Instance.Login();
            Singleton<PlayersManager>.Instance.FBSignIn();
        }
    }

    public void OnFbPermissionsClicked()
    {
        // The result comes back through OnAcquiringPublicPermissionsSucceeded, which re-runs
        // HandleStates.
        if (Singleton<FacebookManager>.Instance.IsLoggedIn() && !Singleton<FacebookManager>.Instance.HasPublishPermissions())
        {
            Singleton<FacebookManager>.Instance.RequestPublishPermissions();
        }
    }
   
    /// <summary>
    /// Only hides the overlay and the connect button; the popup state is updated by HandleStates
    /// through OnLoginSucceeded.
    /// </summary>
    void HandleOnFBProfileDataFetched()
    {      
        UiManager.Instance.leaderScreen.loginOverlay.SetActive(false);        
        fbConnectButton.SetActive(false);
    }

    /// <summary>
    /// Failure leaves the leaderboard entirely: back to the main screen, with an alert shown.
    /// </summary>
    void HandleOnFBLoginFailed()
    {
        UiManager.Instance.mainScreen.SetActive(true);
        UiManager.Instance.leaderScreen.loginOverlay.SetActive(false);
        gameObject.SetActive(false);
        UiManager.Instance.leaderScreen.gameObject.SetActive(false);
        UiManager.Instance.alertScreen.gameObject.SetActive(true);

        FirebaseAnalytics.LogEvent("Leaderboard_FBLogin_Fail_NIN");

        UiManager.Instance.alertScreen.DisplayMessage("Please Check Internet Settings");

    }

    void Core_FacebookManager_Instance_OnLoginCancelled()
    {
        UiManager.Instance.leaderScreen.loginOverlay.SetActive(false);
    }

    void HandleStates()
    {
        if (Singleton<FacebookManager>.Instance.IsLoggedIn() && Singleton<FacebookManager>.Instance.HasPublishPermissions())
        {
            // A missing key reads as 0, meaning the login reward has not been given yet.
            if (PlayerPrefs.GetInt(Singleton<Wallet>.Instance.FB_CONNECT_REWARD_RECIEVED, 0) == 0)
            {
                FirebaseAnalytics.LogEvent("Leaderboard_FBLogin_FullSuccess");

                Singleton<Wallet>.Instance.GiveFBLoginReward();
                rewardInfo.SetActive(false);
                rewardConfirmation.SetActive(true);
                fbConnectButton.SetActive(false);
                // The coroutine belongs to this object, so the close happens only if the popup
                // stays active for the full wait.
                StartCoroutine(WaitAndClose());
            }
            else
            {
                ClosePopUp();
            }
        }
        else if (Singleton<FacebookManager>.Instance.IsLoggedIn() && !Singleton<FacebookManager>.Instance.HasPublishPermissions())
        {
            // Logged in but missing publish permissions swaps the connect button for the
            // permission request.
            fbConnectButton.SetActive(false);
            fbGivePermissionButton.SetActive(true);
        }
        else if (PlayerPrefs.GetInt(Singleton<Wallet>.Instance.FB_CONNECT_REWARD_RECIEVED, 0) == 0)
        {
            bigPopUp.SetActive(true);
            smallPopUp.SetActive(false);
        }
        else
        {
            bigPopUp.SetActive(false);
            smallPopUp.SetActive(true);
        }
    }

    void LogStageOneSuccessFBEvent()
    {
        FirebaseAnalytics.LogEvent("Leaderboard_FBLogin_Stage1_Success");
    }

    /// <summary>
    /// Closing hands control back to the leader screen, which shows the invite button and loads the
    /// leaderboard.
    /// </summary>
    void ClosePopUp()
    {
        gameObject.SetActive(false);
        UiManager.Instance.leaderScreen.ShowInviteButtonAndLoadLB();    
    }

    IEnumerator WaitAndClose()
    {
        // WaitForSeconds counts scaled time, so a paused time scale delays the close.
        yield return new WaitForSeconds(3f);
        ClosePopUp();
    }

    void OnDisable()
    {
        Singleton<FacebookManager>.Instance.OnAcquiringPublicPermissionsSucceeded -= HandleStates;
        Singleton<FacebookManager>.Instance.OnAcquiringPublicPermissionsSucceeded -= LogStageOneSuccessFBEvent;
        Singleton<FacebookManager>.Instance.OnLoginSucceeded -= HandleStates;
    }

}
