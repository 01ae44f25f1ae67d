using Core;
using UnityEngine;
using UnityEngine.UI;
#if UNITY_ANDROID
using UnityEngine.Advertisements.Android;
#endif

public class LoginFBController : MonoBehaviour {
    public Button facebookButton;
    public Button backButton;
    public GameObject initialContainer;
    public GameObject loggingInText;

    private void Awake() {
        facebookButton.onClick.AddListener(OnFaceBookButtonClicked);
        backButton.onClick.AddListener(OnBackButtonClicked);
    }

    private void OnEnable() {
        initialContainer.SetActive(true);
        loggingInText.SetActive(false);
    }

    // Use this for initialization
    private void Start() {
    }

    // Update is called once per frame
    private void Update() {
#if UNITY_ANDROID
        //If Back button on mobile is clicked, Quit to Main Menu
        if (Input.GetKeyDown(KeyCode.Escape)) {
            OnBackButtonClicked();
        }
#endif
    }

    private void OnFaceBookButtonClicked() {
        initialContainer.SetActive(false);
        loggingInText.SetActive(true);

        FacebookManager.Instance.OnFBProfileDataFetched += HandleOnFBProfileDataFetched;
        FacebookManager.Instance.OnLoginCancelled += Core_FacebookManager_Instance_OnLoginCancelled;
        FacebookManager.Instance.OnLoginFailed += HandleOnFBLoginFailed;

        PlayersManager.Instance.FBSignIn();
        FacebookManager.Instance.Login();
        AudioManager.Instance.Click();
    }

    private void Core_FacebookManager_Instance_OnLoginCancelled() {
        initialContainer.SetActive(true);
        loggingInText.SetActive(false);
    }

    private void HandleOnFBProfileDataFetched() {
        gameObject.SetActive(false);
    }

    private void HandleOnFBLoginFailed() {
        UiManager.Instance.mainScreen.SetActive(true);
        gameObject.SetActive(false);

        UiManager.Instance.alertScreen.gameObject.SetActive(true);
        UiManager.Instance.alertScreen.DisplayMessage("Please Check Internet Settings");
    }

    private void OnBackButtonClicked() {
        gameObject.SetActive(false);
        UiManager.Instance.FriendsPlayScreen.SetActive(false);
        UiManager.Instance.GlobalPlayScreen.SetActive(false);
        UiManager.Instance.mainScreen.SetActive(true);
        var gameCounter = PlayerPrefs.GetInt("FBLogin_GameCounter");
        Debug.LogError("FBLOgin.GameCounter = " + gameCounter);
        if (Metrics.Instance.TotalGamesWhenFBIsOffline >= gameCounter) {
            Metrics.Instance.TotalGamesWhenFBIsOffline = 0;
        }
        Debug.LogError("FBLOgin.Metrics.Instance.TotalGamesWhenFBIsOffline = " + Metrics.Instance.TotalGamesWhenFBIsOffline);
        AudioManager.Instance.Click();
    }

    private void OnDisable() {
        FacebookManager.Instance.OnFBProfileDataFetched -= HandleOnFBProfileDataFetched;
        FacebookManager.Instance.OnLoginCancelled -= Core_FacebookManager_Instance_OnLoginCancelled;
        FacebookManager.Instance.OnLoginFailed -= HandleOnFBLoginFailed;
    }
}
