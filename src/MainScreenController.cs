using Core;
using UnityEngine;
using UnityEngine.UI;
using System;

public class MainScreenController : MonoBehaviour
{
    public delegate void GameType(GameStateManager.GameType GameType);
    public event GameType OnGameTypeButtonClicked;

    public GameObject QuickPlayButton;//Play with Computer button
    public GameObject LocalPlayButton;//Play with Friends on Local Network button
    public GameObject GlobalPlayButton;// Play with Random Players online button
    public GameObject PlayFriendsButton; // Play with Selected Friends button
    public GameObject SettingsButton; // Shows Volumes, Credits, Toggles,
    public GameObject rateButton;
    public GameObject shareButton;
    public GameObject statsButton;//Shows the player's profile pic, name and stats
    public GameObject comingSoonButton;
    public GameObject leaderboardButton;
    public GameObject videoAdButton;
    public GameObject GC;
    public GameObject adRewardInfo;
    public GameObject adRewardInfoCloseButton;
    public Text nameChangeButtonAndText;
    public Text winsTextBox;//shows wins and losses
    public Text gemCountText;

    public Text videoAdRewardText;

    public GameObject storeButton;
    public GameObject blitzButton;
    public GameObject normalButton;
    public Image profilePic;

    private GameObject statsButtonBg;

    public bool directJoin;
    public GameObject indicator;
    private bool firstTime = true;

    public int gameCounter;
    public bool FBLogin_Show;
    public bool rateUs_Show;
    public int rateUsGameCounter;

    private DateTime lastRatedDate;
    private DateTime currentDate;

    public bool showGameEndAd;
    public bool showScreenChangeAd;

    public GameObject BlitzLogo;
    public GameObject classicLogo;

    public Button earnGemsButton;

    public GameObject comingSoonNotification;

    public GameObject profilePicButton;

    public GameObject classicModeOn;

    public GameObject blitzModeOn;

    private string ANDROID_URL_STORE = "https://play.google.com/store/apps/details?id=com.evtetor.ludo";
    private string IOS_URL_STORE = "https://itunes.apple.com/in/app/ludo-gold-evtetor/id1226392454";


    /// <summary>
    /// Opens referrals when the profile process is complete, or when the state is past the restore
    /// stage. Before RestoredProfile, the restore screen opens first and is flagged as
    /// called from referrals.
    /// </summary>
    private void OnEarnGemsButtonClicked()
    {
        if (Singleton<UserProfileManager>.Instance.IsProcessCompleted())
        {
            UiManager.Instance.referralScreen.SetActive(true);
        }
        else if (Singleton<UserProfileManager>.Instance.currentState < UserProfileManager.StateEnum.RestoredProfile)
        {
            UserProfileRestoreScreen.isCalledFromReferralScreen = true;
            UiManager.Instance.userProfileRestoreScreen.SetActive(true);
        }
        else
        {
            Debug.Log("MainScreenController" + ":" + "OnEarnGemsButtonClicked");
            UiManager.Instance.referralScreen.SetActive(true);
        }
    }

    private void UserProfileManager_Instance_OnUserIDAvailable()
    {
        Debug.Log("MainScreenController" + ":" + "UserProfileManager_Instance_OnUserIDAvailable");
        UiManager.Instance.referralScreen.SetActive(true);
    }


    /// <summary>
    /// Wires every button and wallet/profile event once for the object's lifetime; these handlers
    /// are never removed here.
    /// </summary>
    private void Awake()
    {
        LocalPlayButton.GetComponent<Button>().onClick.AddListener(OnPlayLocalButtonClicked);
        GlobalPlayButton.GetComponent<Button>().onClick.AddListener(OnPlayGlobalButtonClicked);
        QuickPlayButton.GetComponent<Button>().onClick.AddListener(OnQuickPlayButtonClicked);
        PlayFriendsButton.GetComponent<Button>().onClick.AddListener(OnPlayFriendsButtonClicked);
        SettingsButton.GetComponent<Button>().onClick.AddListener(OnSettingsButtonClicked);
        rateButton.GetComponent<Button>().onClick.AddListener(OnRateButtonClicked);
        shareButton.GetComponent<Button>().onClick.AddListener(OnShareButtonClicked);
        statsButton.GetComponent<Button>().onClick.AddListener(OnStatsButtonClicked);
        storeButton.GetComponent<Button>().onClick.AddListener(OnStoreButtonClicked);
        blitzButton.GetComponent<Button>().onClick.AddListener(OnBlitzButtonClicked);
        normalButton.GetComponent<Button>().onClick.AddListener(OnNormalButtonClicked);
        comingSoonButton.GetComponent<Button>().onClick.AddListener(OnComingSoonClicked);
        leaderboardButton.GetComponent<Button>().onClick.AddListener(OnLeadersButtonClicked);
        earnGemsButton.onClick.AddListener(OnEarnGemsButtonClicked);
        profilePicButton.GetComponent<Button>().onClick.AddListener(OnStatsButtonClicked);
        videoAdButton.GetComponent<Button>().onClick.AddListener(OnVideoAdClicked);
        adRewardInfoCloseButton.GetComponent<Button>().onClick.AddListener(CloseAdRewardInfoPopUp);
        Singleton<Wallet>.Instance.OnGemsCountChanged += OnWalletGemCountChanged;
        Singleton<UserProfileManager>.Instance.OnRestoreProfileSucceded += UserProfileManager_Instance_OnRestoreProfileSucceded;

        // An empty selection means no language has been chosen yet. The picker opens without its
        // back button, preselecting the device language if supported, else English.
        if (Singleton<LanguageManager>.Instance.LanguageSelected == string.Empty)
        {
            UiManager.Instance.languageSelectionScreen.gameObject.SetActive(true);
            UiManager.Instance.languageSelectionScreen.backButton.transform.parent.gameObject.SetActive(false);
            if (Singleton<LanguageManager>.Instance.LanguagesSupportedDict.ContainsKey(Singleton<LanguageManager>.Instance.languageUsed))
            {
                UiManager.Instance.languageSelectionScreen.ShowChoices(Singleton<LanguageManager>.Instance.LanguagesSupportedDict[Singleton<LanguageManager>.Instance.languageUsed]);
            }
            else
            {  // default to English
                UiManager.Instance.languageSelectionScreen.ShowChoices(Singleton<LanguageManager>.Instance.LanguagesSupportedDict[SystemLanguage.English]);
            }

            gameObject.SetActive(true);
        }

        // A new user who isn't logged in to Facebook sees the login screen. The key is only read
        // here, so it stays "true" until written elsewhere.
        bool newUser = bool.Parse(PlayerPrefs.GetString("MainScreen_NewUser", "true"));
        if (newUser && !Singleton<Core.FacebookManager>.Instance.IsLoggedIn())
        {
            UiManager.Instance.LoginScreen.SetActive(true);
        }

        // The name screen is toggled on and off at once, so its own Awake/OnEnable setup runs
        // before it is first opened.
        UiManager.Instance.nameScreen.SetActive(true);
        UiManager.Instance.nameScreen.SetActive(false);
        statsButtonBg = statsButton.transform.Find("ButtonBg").gameObject;
    }

    /// <summary>
    /// After a profile restore, the trophy total is raised to at least the online random-game win
    /// count and copied into Trophies.
    /// </summary>
    private void UserProfileManager_Instance_OnRestoreProfileSucceded()
    {
        if (Singleton<Metrics>.Instance.TotalOnlineRandomGameWins > Singleton<Metrics>.Instance.TotalTrophiesFirebase)
        {
            Singleton<Metrics>.Instance.TotalTrophiesFirebase = Singleton<Metrics>.Instance.TotalOnlineRandomGameWins;
        }

        winsTextBox.text = Singleton<Metrics>.Instance.TotalTrophiesFirebase.ToString();
        Singleton<Metrics>.Instance.Trophies = Singleton<Metrics>.Instance.TotalTrophiesFirebase;
    }

    /// <summary>
    /// Waits one second, then, if logged in to Facebook, uses the Facebook user ID as the picture
    /// name and reloads the picture. The indicator is shown either way.
    /// </summary>
    System.Collections.IEnumerator WaitAndPop()
    {
        yield return new WaitForSeconds(1.0f);
        if (Singleton<Core.FacebookManager>.Instance.IsLoggedIn())
        {
            Singleton<PlayersManager>.Instance.PicName = Singleton<Core.FacebookManager>.Instance.UserID;
            GetProfilePic();
        }
        indicator.SetActive(true);
    }

    private void Start()
    {
        // Pools are built once at start so the leaderboard opens without creating its entry bars
        // then.
        Singleton<ReferralManager>.Instance.OnReferralBonusAvailable += Core_ReferralManager_Instance_OnReferralBonusAvailable;
        Singleton<AdManager>.Instance.OnVideoAdFinished += HandleOnAdFinished;
        UiManager.Instance.leaderScreen.GenerateGlobalLBEntryBarPool();
        UiManager.Instance.leaderScreen.GenerateSocialLBEntryBarPool();
        UiManager.Instance.leaderScreen.GenerateRankHeaderPool();
    }

    private void Core_ReferralManager_Instance_OnReferralBonusAvailable()
    {
        Singleton<ReferralManager>.Instance.NotifyPendingReferralBonusGemsEarned();
    }

    private void HandleOnAdFinished()
    {
        adRewardInfo.SetActive(true);
    }

    private void CloseAdRewardInfoPopUp()
    {
        adRewardInfo.SetActive(false);
    }

    private void OnEnable()
    {
        Debug.Log("Entered Main Screen is active");
        PlayersManager.Instance.screenEnabledOnApplicationPause = this.gameObject;

        if (PlayerPrefs.GetString("RoomNumberFromDeepLink", string.Empty) != string.Empty)
        {
            PlayersManager.Instance.JoinDeepLink();
        }

        Singleton<DBWeeklyLeaderboardProfileFetcher>.Instance.BeginProcessAsync();

        // Any live or pending Photon connection is dropped on return to the menu. The reason is
        // set to Quit first so disconnect handling can tell it apart from a network failure.
        if (PhotonNetwork.connected ||
            PhotonNetwork.connecting ||
            PhotonNetwork.connectedAndReady)
        {
            Multiplayer.Instance.DisconnectReason = Multiplayer.DisconnectReasonEnum.Quit;
            PhotonNetwork.Disconnect();
        }
        // Subscribed on every enable and removed in OnDisable, so only one handler stays attached.
        // It opens the referral screen when the ID arrives.
        Singleton<UserProfileManager>.Instance.OnUserIDAvailable += UserProfileManager_Instance_OnUserIDAvailable;
        Singleton<GameStateManager>.Instance.MainMenuDisplay();
        Core.Singleton<ReferralManager>.Instance.NotifyPendingReferralBonusGemsEarned();
        // "NewUser" differs from "MainScreen_NewUser" read in Awake. This one seeds defaults once:
        // Somber colours, classic game type, and the rules tip off. It flips to "false" at once,
        // so the defaults are never reapplied.
        bool isNewUser = bool.Parse(PlayerPrefs.GetString("NewUser", "true"));
        int numCustomRuleGames = PlayerPrefs.GetInt("NoCustomRulesGames", 0);

        if (isNewUser)
        {  // new user, so set default data:
            PlayerPrefs.SetString("ColorMode", "Somber");
            PlayerPrefs.SetString("GameType", "Normal");   // for new players set default game to classic
            PlayerPrefs.SetString("NewUser", "false");
            PlayerPrefs.SetString("Show_RulesFTUENotification", "false");
        }
        else if (numCustomRuleGames > 3)
        {
            PlayerPrefs.SetString("Show_RulesFTUENotification", "true");
        }

        // Despite the names, a stored "Normal" routes to OnBlitzButtonOnEnable, which shows the
        // classic UI and sets GameType Normal; any other value routes to OnNormalButtonOnEnable,
        // which sets Blitz. Each method names the button it hides, not the mode it selects.
        if (PlayerPrefs.GetString("GameType", "Normal") == "Normal")
        {
            OnBlitzButtonOnEnable();
        }
        else
        {
            OnNormalButtonOnEnable();
        }

        // Any ColorMode other than "Bloom" falls to Somber. The value is written back so
        // PlayerPrefs always holds one of the two exact strings.
        if (PlayerPrefs.GetString("ColorMode", "Bloom") == "Bloom")
        {
            Singleton<GamePlayManager>.Instance.colorMode = GamePlayManager.ColorMode.bloom;
            PlayerPrefs.SetString("ColorMode", "Bloom");
            UiManager.Instance.settingsScreen.GetComponent<SettingsScreen>().SetBloomMaterials();

        }
        else
        {
            Singleton<GamePlayManager>.Instance.colorMode = GamePlayManager.ColorMode.somber;
            PlayerPrefs.SetString("ColorMode", "Somber");
            UiManager.Instance.settingsScreen.GetComponent<SettingsScreen>().SetSomberMaterials();

        }

        // The update fetched on an earlier run is applied before a new fetch starts, so this
        // session uses the values from the previous fetch.
        Singleton<RemoteConfig>.Instance.ApplyUpdate();
        Singleton<RemoteConfig>.Instance.FetchAsync();

        gemCountText.text = Singleton<Wallet>.Instance.GemCount.ToString();
        nameChangeButtonAndText.text = Singleton<PlayersManager>.Instance.UserName.ToUpper();
        // firstTime is still true on the first enable, so the forced and soft update screens only
        // appear when the menu is re-entered, not at launch.
        if (Singleton<ForceUpdate>.Instance.ShouldUpdateBeForced()
            && firstTime == false)
        {
            UiManager.Instance.forceUpdateScreen.SetActive(true);
        }
        if (Singleton<SoftUpdate>.Instance.ShouldUIBeShown()
            && firstTime == false)
        {
            UiManager.Instance.softUpdateScreen.SetActive(true);
            Singleton<SoftUpdate>.Instance.StoreLastLogDate();
        }
        // The displayed trophies are recomputed on every enable as online plus offline trophies.
        // This overwrites any value set by the restore handler.
        Singleton<Metrics>.Instance.TotalTrophiesFirebase = Singleton<Metrics>.Instance.Trophies + Singleton<Metrics>.Instance.OfflineTrophies;
        winsTextBox.text = Singleton<Metrics>.Instance.TotalTrophiesFirebase.ToString();

        // First enable with a picture name that has no built-in avatar prefix: subscribe for
        // Facebook profile data so the name and picture can refresh once it arrives. Both branches
        // still load the picture now.
        if (firstTime &&
            !Singleton<PlayersManager>.Instance.PicName.Contains("PP_KAPU_") &&
            !Singleton<PlayersManager>.Instance.PicName.Contains("BP_KAPU_"))
        {
            Singleton<Core.FacebookManager>.Instance.OnFBProfileDataFetched += Core_FacebookManager_Instance_OnFBProfileDataFetched;
            // A Facebook first name is only a fallback; a name the player already has is never
            // overwritten.
            if (Singleton<PlayersManager>.Instance.UserName == string.Empty && Singleton<Core.FacebookManager>.Instance.IsLoggedIn())
            {
                Singleton<PlayersManager>.Instance.UserName = Singleton<Core.FacebookManager>.Instance.UserFirstName.ToString();
            }

            nameChangeButtonAndText.text = Singleton<PlayersManager>.Instance.UserName.ToUpper();
            GetProfilePic();
        }
        else
        {
            Debug.LogError("OnEnable.GetProfilePic");
            GetProfilePic();
        }
        firstTime = false;

        // Until the profile screen has been visited, the profile indicator is shown after a
        // one-second delay (WaitAndPop).
        if (PlayerPrefs.GetInt("ProfileScreenVisited.IsSet", 0) == 0)
        {
            StartCoroutine(WaitAndPop());
        }
        else
        {
            indicator.SetActive(false);
        }

        // The Facebook login prompt needs the remote flag on, no login, and more offline games
        // than the stored counter. A missing counter reads as 0, so one offline game is enough.
        FBLogin_Show = bool.Parse(PlayerPrefs.GetString("FBLogin_Show", "false"));
        gameCounter = PlayerPrefs.GetInt("FBLogin_GameCounter");
        if (FBLogin_Show && !Singleton<Core.FacebookManager>.Instance.IsLoggedIn() && Singleton<Metrics>.Instance.TotalGamesWhenFBIsOffline > gameCounter)
        {
            UiManager.Instance.LoginFBScreen.SetActive(true);
        }

        String storedDateRateUs;
        currentDate = DateTime.Now;
        // With no stored date, today is used, so daysDiff is 0 on first run. Dates are kept as
        // "dd/MM/yyyy" with the invariant culture; a stored string in another format makes
        // ParseExact throw.
        storedDateRateUs = PlayerPrefs.GetString("LastRateUsDisplayDate", currentDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture));
        lastRatedDate = DateTime.ParseExact(storedDateRateUs, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            TimeSpan diff = currentDate.Subtract(lastRatedDate);
            // Truncates toward zero, e.g. 9.8 elapsed days counts as 9, so the popup waits for the
            // full day count.
            int daysDiff = (int)diff.TotalDays;
            rateUs_Show = bool.Parse(PlayerPrefs.GetString("RateUs.Show", "false"));
            bool rateUsDisplayed = bool.Parse(PlayerPrefs.GetString("RateUsDisplayed", "false"));
            bool playerRated = bool.Parse(PlayerPrefs.GetString("PlayerRated", "false"));
            rateUsGameCounter = PlayerPrefs.GetInt("RateUs.GameCounter", 2);
            int rateUsDaysCounter = PlayerPrefs.GetInt("RateUs.DayCounter", 10); ;
            // The first showing needs only enough wins since rating (default 2). Once it has been
            // displayed, it also needs at least RateUs.DayCounter days (default 10) since
            // LastRateUsDisplayDate.
            if (rateUs_Show && !playerRated)
            {
                if (rateUsDisplayed)
                {
                    if (daysDiff >= rateUsDaysCounter && Singleton<Metrics>.Instance.TotalWinsWithoutRating >= rateUsGameCounter)
                    {
                        UiManager.Instance.rateUsScreen.SetActive(true);
                        Firebase.Analytics.FirebaseAnalytics.LogEvent("HomeScren_ShowRateUsPopUp");
                    }
                }
                else
                {
                    if (Singleton<Metrics>.Instance.TotalWinsWithoutRating >= rateUsGameCounter)
                    {
                        UiManager.Instance.rateUsScreen.SetActive(true);
                        Firebase.Analytics.FirebaseAnalytics.LogEvent("HomeScren_ShowRateUsPopUp");
                    }
                }
            }

       bool comingSoonButtonShow = bool.Parse(PlayerPrefs.GetString("ComingSoon_Show", "false"));
       int comingSoonCurrentVersion = PlayerPrefs.GetInt("ComingSoon.Version", 0);
       int comingSoonStoredVersion = PlayerPrefs.GetInt("ComingSoon.StoredVersion",0);
        // Any mismatch between current and stored versions shows the badge; this code never writes
        // the stored version.
        if(comingSoonCurrentVersion != comingSoonStoredVersion)
        {
            comingSoonNotification.SetActive(true);
        }
        else
        {
            comingSoonNotification.SetActive(false);
        }
        comingSoonButton.SetActive(comingSoonButtonShow);
        
        // Shown once per install, and only after a game has finished in this session. The flag is
        // set immediately so a later enable won't repeat it.
        if (PlayerPrefs.GetInt("DoubleDiceInfo.Shown", 0) == 0 && Singleton<Metrics>.Instance.OneGameCompletedThisSession)
        {
            UiManager.Instance.doubleDiceInfoScreen.SetActive(true);
            PlayerPrefs.SetInt("DoubleDiceInfo.Shown", 1);
        }

        // The gameplay screen's internet-check coroutine is stopped through this component.
        // StopCoroutine only stops coroutines started on this same MonoBehaviour.
        if (UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().checkinternet != null)
        {
            StopCoroutine(UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().checkinternet);
        }

        videoAdRewardText.text = "You got " + Singleton<AdPolicyManager>.Instance.GemsCountForRewardAd().ToString() + " gems";

        // The interstitial info popup shows once; the flag is written before the popup opens.
        bool showInterstitialScreen = bool.Parse(PlayerPrefs.GetString("ShowInterstitialScreen", "false"));
        if(!showInterstitialScreen)
        {
            PlayerPrefs.SetString("ShowInterstitialScreen", "true");
            UiManager.Instance.interstitialPopUp.SetActive(true);
        }
    }

    /// <summary>
    /// Runs once: the handler unsubscribes itself after refreshing the name and picture.
    /// </summary>
    private void Core_FacebookManager_Instance_OnFBProfileDataFetched()
    {
        if (Singleton<PlayersManager>.Instance.UserName == string.Empty && Singleton<Core.FacebookManager>.Instance.IsLoggedIn())
        {
            Singleton<PlayersManager>.Instance.UserName = Singleton<Core.FacebookManager>.Instance.UserFirstName.ToString();
        }

        nameChangeButtonAndText.text = Singleton<PlayersManager>.Instance.UserName.ToUpper();
        GetProfilePic();
        Singleton<Core.FacebookManager>.Instance.OnFBProfileDataFetched -= Core_FacebookManager_Instance_OnFBProfileDataFetched;
        Debug.LogError("Core_FacebookManager_Instance_OnFBProfileDataFetched");
    }

    /// <summary>
    /// Escape opens the exit dialog only when none of the listed overlays is open; if the ad reward
    /// popup is open, Escape closes that instead.
    /// </summary>
    private void Update()
    {
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape) &&
            !UiManager.Instance.nameScreen.activeSelf &&
            !UiManager.Instance.referralScreen.activeInHierarchy &&
            !UiManager.Instance.blitzInfoScreen.activeInHierarchy &&
            !UiManager.Instance.doubleDiceInfoScreen.activeInHierarchy &&
            !UiManager.Instance.alertScreen.gameObject.activeInHierarchy &&
            !UiManager.Instance.interstitialPopUp.activeInHierarchy &&
            !UiManager.Instance.rateUsScreen.activeInHierarchy)
        {
            if (adRewardInfo.activeInHierarchy)
            {
                CloseAdRewardInfoPopUp();
            }
            else
            {
                UiManager.Instance.exitScreen.SetActive(true);
            }
        }

        // Flags set elsewhere defer an interstitial until the blocking screens close. Each flag is
        // cleared before the ad call so it fires once.
        if (showGameEndAd &&
            UiManager.Instance.winnerScreen.activeInHierarchy == false &&
            !UiManager.Instance.doubleDiceInfoScreen.activeInHierarchy)
        {
            showGameEndAd = false;
            Debug.LogError("triggering show ad from mainscreen");
            Singleton<AdPolicyManager>.Instance.ShowInterstitialAd(false);
        }
        if (showScreenChangeAd &&
            UiManager.Instance.leaderScreen.gameObject.activeInHierarchy == false &&
          UiManager.Instance.settingsScreen.activeInHierarchy == false)
        {
            showScreenChangeAd = false;
            Singleton<AdPolicyManager>.Instance.ShowScreenChangeInterstitialAd();
        }

        // Polled every frame so the video button follows reward-ad readiness.
        videoAdButton.SetActive(Singleton<AdPolicyManager>.Instance.IsRewardAdReady());
    }

    private void OnWalletGemCountChanged()
    {
        gemCountText.text = Singleton<Wallet>.Instance.GemCount.ToString();
    }
    private void OnPlayLocalButtonClicked()
    {
        gameObject.SetActive(false);
        UiManager.Instance.LocalPlayScreen.SetActive(true);
        AudioManager.Instance.Click();
        Firebase.Analytics.FirebaseAnalytics.LogEvent("HomeScren_LocalMultiplayer");
    }

    private void OnQuickPlayButtonClicked()
    {
        gameObject.SetActive(false);
        UiManager.Instance.QuickPlayScreen.SetActive(true);
        AudioManager.Instance.Click();
        Firebase.Analytics.FirebaseAnalytics.LogEvent("HomeScren_LocalSinglePlayer");
    }

    private void OnPlayGlobalButtonClicked()
    {
        UiManager.Instance.GlobalPlayScreen.SetActive(true);
        gameObject.SetActive(false);
        UiManager.Instance.GPSChooseColorScreen.GetComponent<Animator>().SetTrigger("GPSColorTrigger");
        AudioManager.Instance.Click();
        Firebase.Analytics.FirebaseAnalytics.LogEvent("HomeScren_OnlineRandomGame");
    }

    private void OnPlayFriendsButtonClicked()
    {
        UiManager.Instance.FriendsPlayScreen.SetActive(true);
        gameObject.SetActive(false);
        UiManager.Instance.FPSChooseColorScreen.GetComponent<Animator>().SetTrigger("FPSColorTrigger");
        AudioManager.Instance.Click();

        Firebase.Analytics.FirebaseAnalytics.LogEvent("HomeScren_OnlineSpecificGame");
    }

    public void OnNameButtonClicked()
    {
        AudioManager.Instance.Click();
        UiManager.Instance.nameScreen.SetActive(true);
        gameObject.SetActive(false);
    }

    private void OnSettingsButtonClicked()
    {
        UiManager.Instance.settingsScreen.SetActive(true);
        gameObject.SetActive(false);
        AudioManager.Instance.Click();
        Firebase.Analytics.FirebaseAnalytics.LogEvent("HomeScren_Settings");

    }

    private void OnShareButtonClicked()
    {
        Singleton<Core.NativeShare>.Instance.ShareLink();
        AudioManager.Instance.Click();
        Firebase.Analytics.FirebaseAnalytics.LogEvent("HomeScren_Share");
    }

    private void OnRateButtonClicked()
    {
#if UNITY_IOS
        Application.OpenURL(IOS_URL_STORE);
#else
        Application.OpenURL(ANDROID_URL_STORE);
#endif
        AudioManager.Instance.Click();
        Firebase.Analytics.FirebaseAnalytics.LogEvent("HomeScren_RateUs");
    }

    public void OnGCClicked()
    {
        AudioManager.Instance.Click();
        Singleton<NativeLeaderboard>.Instance.ShowLeaderboard();
    }

    public void OnStatsButtonClicked()
    {
        AudioManager.Instance.Click();
        UiManager.Instance.profileScreen.SetActive(true);
        gameObject.SetActive(false);
    }

    public void OnStoreButtonClicked()
    {
        AudioManager.Instance.Click();
        UiManager.Instance.storeScreen.SetActive(true);
        gameObject.SetActive(false);
    }

    private void OnComingSoonClicked()
    {
        AudioManager.Instance.Click();
        UiManager.Instance.comingSoonScreen.SetActive(true);
        gameObject.SetActive(false);
    }

    public void GetProfilePic()
    {


        // The anonymous placeholder is swapped for the Facebook ID only when logged in.
        if (Singleton<PlayersManager>.Instance.PicName.Contains("BP_KAPU_ANON"))
        {
            if (Singleton<Core.FacebookManager>.Instance.IsLoggedIn())
            {
                Singleton<PlayersManager>.Instance.PicName = Singleton<Core.FacebookManager>.Instance.UserID;
            }
        }
        // A null result means the image isn't cached yet. GetImage is subscribed and unsubscribes
        // itself once the image arrives; OnDisable also removes it.
        var profileSprite = Singleton<AvatarManager>.Instance.GetImageFromDict(Singleton<PlayersManager>.Instance.PicName, true);
        if (profileSprite == null)
        {
            Singleton<AvatarManager>.Instance.OnAcquiringAnImage += GetImage;
        }
        else
        {
            profilePic.GetComponent<Image>().sprite = profileSprite;
            CheckFrame();
        }
    }

    public void GetImage()
    {
        var profileSprite = Singleton<AvatarManager>.Instance.GetImageFromDict(Singleton<PlayersManager>.Instance.PicName, true);
        if (profileSprite != null)
        {
            profilePic.GetComponent<Image>().sprite = profileSprite;
            CheckFrame();
            Singleton<AvatarManager>.Instance.OnAcquiringAnImage -= GetImage;
        }
    }

    /// <summary>
    /// Built-in "PP_KAPU_" avatars show without the frame; every other picture gets it. The profile
    /// picture must already have a sprite.
    /// </summary>
    public void CheckFrame()
    {
        if (profilePic.GetComponent<Image>().sprite.name.Contains("PP_KAPU_"))
        {
            profilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(false);
        }
        else
        {
            profilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(true);
        }
    }

    public void OnLeadersButtonClicked()
    {
        AudioManager.Instance.Click();
        UiManager.Instance.leaderScreen.gameObject.SetActive(true);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Only the per-enable subscriptions are removed; the Awake and Start subscriptions stay for
    /// the object's lifetime.
    /// </summary>
    private void OnDisable()
    {
        Singleton<UserProfileManager>.Instance.OnUserIDAvailable -= UserProfileManager_Instance_OnUserIDAvailable;
        Singleton<AvatarManager>.Instance.OnAcquiringAnImage -= GetImage;
    }

    /// <summary>
    /// Applies Blitz mode on enable without animation or first-time analytics: shows the Blitz
    /// logo, hides the normal button, sets CurrentGameType to Blitz, raises OnGameTypeButtonClicked
    /// and persists "Blitz".
    /// </summary>
    private void OnNormalButtonOnEnable()
    {
        BlitzLogo.SetActive(true);
        classicLogo.SetActive(false);
        normalButton.SetActive(false);
        blitzButton.SetActive(true);
        classicModeOn.SetActive(false);
        blitzModeOn.SetActive(true);

        Singleton<GameStateManager>.Instance.CurrentGameType = GameStateManager.GameType.Blitz;
        if (OnGameTypeButtonClicked != null)
        {
            OnGameTypeButtonClicked(GameStateManager.GameType.Blitz);
        }
        PlayerPrefs.SetString("GameType", "Blitz");
        transform.Find("BG").GetComponent<Bg>().OnEnable();
    }

    /// <summary>
    /// Applies classic (Normal) mode on enable: shows the classic logo and the button that switches
    /// to Blitz, sets CurrentGameType to Normal, raises OnGameTypeButtonClicked and persists
    /// "Normal".
    /// </summary>
    private void OnBlitzButtonOnEnable()
    {
        normalButton.SetActive(true);
        blitzButton.SetActive(false);
        BlitzLogo.SetActive(false);
        classicLogo.SetActive(true);
        classicModeOn.SetActive(true);
        blitzModeOn.SetActive(false);
        Singleton<GameStateManager>.Instance.CurrentGameType = GameStateManager.GameType.Normal;
        if (OnGameTypeButtonClicked != null)
        {
            OnGameTypeButtonClicked(GameStateManager.GameType.Normal);
        }

        PlayerPrefs.SetString("GameType", "Normal");
        transform.Find("BG").GetComponent<Bg>().OnEnable();
    }

    /// <summary>
    /// Click handler for the normal button, which is visible while classic mode is on, so clicking
    /// it switches to Blitz. Animator "Switch" = 1 plays the transition to Blitz.
    /// </summary>
    private void OnNormalButtonClicked()
    {
        AudioManager.Instance.Click();
        normalButton.SetActive(false);
        blitzButton.SetActive(true);
        classicModeOn.SetActive(false);
        blitzModeOn.SetActive(true);
        BlitzLogo.SetActive(true);
        classicLogo.SetActive(true);

        Singleton<GameStateManager>.Instance.CurrentGameType = GameStateManager.GameType.Blitz;
        if (OnGameTypeButtonClicked != null)
        {
            OnGameTypeButtonClicked(GameStateManager.GameType.Blitz);
        }

        PlayerPrefs.SetString("GameType", "Blitz");
        transform.Find("BG").GetComponent<Bg>().OnEnable();

        gameObject.GetComponent<Animator>().SetInteger("Switch", 1);
        // The info screen and "FirstTime" event fire once per install; the PlayerPrefs flag is set
        // to 1 right away so later clicks only log the total.
        if (PlayerPrefs.GetInt("FirstTimeBlitzButtonClicked", 0) == 0)
        {
            Firebase.Analytics.FirebaseAnalytics.LogEvent("BlitzButtonClicked_FirstTime");
            PlayerPrefs.SetInt("FirstTimeBlitzButtonClicked", 1);
            UiManager.Instance.blitzInfoScreen.SetActive(true);
        }
        Firebase.Analytics.FirebaseAnalytics.LogEvent("BlitzButtonClicked_Total");
    }

    /// <summary>
    /// Click handler for the Blitz button, visible while Blitz is on, so clicking it switches back
    /// to Normal. Animator "Switch" = 2 plays the reverse transition.
    /// </summary>
    private void OnBlitzButtonClicked()
    {

        AudioManager.Instance.Click();
        normalButton.SetActive(true);
        blitzButton.SetActive(false);
        blitzModeOn.SetActive(false);
        classicModeOn.SetActive(true);
        BlitzLogo.SetActive(true);
        classicLogo.SetActive(true);

        Singleton<GameStateManager>.Instance.CurrentGameType = GameStateManager.GameType.Normal;
        if (OnGameTypeButtonClicked != null)
        {
            OnGameTypeButtonClicked(GameStateManager.GameType.Normal);
        }

        PlayerPrefs.SetString("GameType", "Normal");
        transform.Find("BG").GetComponent<Bg>().OnEnable();


        gameObject.GetComponent<Animator>().SetInteger("Switch", 2);
    }

    public void OnVideoAdClicked()
    {
        Firebase.Analytics.FirebaseAnalytics.LogEvent("Videos_Start_Watch");
        Singleton<AdPolicyManager>.Instance.ShowRewardAd();
    }
}
