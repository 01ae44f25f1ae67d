/*
 * Runs the settings screen. Awake wires every button and toggle once. Each OnEnable rebuilds the
 * controls from PlayerPrefs, AudioManager, FacebookManager and GamePlayManager, and subscribes to
 * profile and referral events that OnDisable removes again. The custom-rules panel keeps two lists
 * of die faces in step with four toggles: LoadRulesOptions fills them from storage, and
 * OnBackCustomizeClicked lets the panel close, through SaveRulesOptions, only once both lists hold
 * a value. The color scheme is applied by copying properties from the bloom or somber materials
 * into the shared default materials.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using Core;
using Firebase.Analytics;

/// <summary>
/// Every field below is assigned in the Inspector; Awake checks only eight of them and throws on a
/// missing one, so the rest fail later on first use.
/// </summary>
public class SettingsScreen : MonoBehaviour 
{
	public GameObject creditsPanel;
	public GameObject GCAchievement;
	public GameObject facebookLoginButton;
	public GameObject facebookLogoutButton;
	public GameObject creditsButton;
	public GameObject rulesButton;
	public GameObject termsServicesButton;
	public GameObject privacyPolicyButton;
	public GameObject homeButton;
	public GameObject backButton;
	public GameObject soundONButton;
	public GameObject soundOFFButton;
	public GameObject musicONButton;
	public GameObject musicOFFButton;
	public GameObject colorONButton;
	public GameObject colorOFFButton;
	public GameObject loginOverlay;
	public GameObject languageChangeButton;

	public Text versionNumText;
	public Button profileSync;
	public Text userID;
	public Button fbLikeButton;

	//Color Scheme
	//Default
	public Material redPawnMat_default;
	/// <summary>
	/// SetBloomMaterials and SetSomberMaterials rewrite these *_default materials in place; the
	/// _new and _old sets below are only read from, as property sources.
	/// </summary>
	public Material yellowPawnMat_default;
	public Material greenPawnMat_default;
	public Material bluePawnMat_default;
	//Bloom
	public Material redPawnMat_new;
	public Material yellowPawnMat_new;
	public Material greenPawnMat_new;
	public Material bluePawnMat_new;
	//Somber
	public Material redPawnMat_old;
	public Material yellowPawnMat_old;
	public Material greenPawnMat_old;
	public Material bluePawnMat_old;

	//Default
	public Material redBoardMat_default;
	public Material yellowBoardMat_default;
	public Material greenBoardMat_default;
	public Material blueBoardMat_default;
	//Bloom
	public Material redBoardMat_new;
	public Material yellowBoardMat_new;
	public Material greenBoardMat_new;
	public Material blueBoardMat_new;
	//Somber
	public Material redBoardMat_old;
	public Material yellowBoardMat_old;
	public Material greenBoardMat_old;
	public Material blueBoardMat_old;

	public GameObject customRules;

	public Button customizeButton;
	public Button customizeScreenBackButton;
	public GameObject customizeScreen;
	/// <summary>
	/// Read again from the CustomRules.Enable string preference on every OnEnable; it decides
	/// whether the customize button and the custom rules area are shown at all.
	/// </summary>
	bool isCustomRulesEnabled;


	public Button botLvl1Button;
	public Button botLvl2Button;
	public Button botLvl3Button;
	public Button botLvl4Button;
	public Text botOne;
	public Text botTwo;
	public Text botThree;
	public Text botFour;
	public Sprite selectedBotImg;
	public Sprite unselectedBotImg;
	public Color selectedColor;
	public Color unselectedColor;
	/// <summary>
	/// Last level passed to SelectBot, 0 to 3 when it comes from the bot buttons; SaveRulesOptions
	/// stores it under BotLvl.
	/// </summary>
	int selectedBotLvl;

	//To collect all the numbers for an extra turn
	public List<int> customNumbersForExtraTurn = new List<int> ();
	//To collect all the numbers to exit the base
	public List<int> customNumbersToExitBase = new List<int> ();

    /// <summary>
    /// Each toggle's onValueChanged adds or removes one die face, 1 or 6, in one of the two lists
    /// above, so each list mirrors its pair of toggles.
    /// </summary>
    public Toggle startRollOne_toggle;
    public Toggle startRollSix_toggle;
    public Toggle extraRollOne_toggle;
    public Toggle extraRollSix_toggle;

	/// <summary>
	/// Its value is stored as it is under PawnSpeed and is mapped onto a speed range only in
	/// SaveRulesOptions.
	/// </summary>
	public Slider pawnSpeedSlider;

	/// <summary>
	/// Filled by OnBackCustomizeClicked, which shows one of the two stars beside it to point at the
	/// rule group that still has no number selected.
	/// </summary>
	public Text warningText; 
	public GameObject warningStar_StartRoll;
	public GameObject warningStar_ExtraRoll;
    
    public Text colorAText;
    public Text colorBText;

	public Button colorSchemeA_Button;
	public Button colorSchemeB_Button;

	public Image colorAOutline;
	public Image colorBOutline;

	/// <summary>
	/// These strings are passed to Application.OpenURL by ShowTermsURL, OpenPrivacyURL and
	/// OnFBLikedClicked.
	/// </summary>
	string URL_PRIVACY = "http://www.studio.example/privacypolicy.html";
	string URL_TERMS = "http://www.studio.example/privacypolicy.html";
	/// <summary>
	/// OnFBLikedClicked uses the app-scheme link when checkPackageAppIsPresent finds the native app
	/// installed, and the browser link otherwise.
	/// </summary>
	string URL_FB_INSTALLED = "fb://page/000000000000000";
	string URL_FB_BROWSER = "https://www.facebook.com/ExampleGamePage/";

	/// <summary>
	/// Listeners are added here, not in OnEnable, because Awake runs once per object; adding them
	/// on every enable would stack duplicate handlers on each button.
	/// </summary>
	void Awake () 
	{
        if (null == rulesButton)
        {
            throw new System.NullReferenceException("RulesButton");
        }

        if (null == creditsButton)
        {
            throw new System.NullReferenceException("CreditsButton");
        }

        if (null == termsServicesButton)
        {
            throw new System.NullReferenceException("Terms&ServicesButton");
        }
        if (null == privacyPolicyButton)
        {
            throw new System.NullReferenceException("PrivacyPolicy");
        }

        if (null == homeButton)
        {
            throw new System.NullReferenceException("HomeButton");
        }

        if (null == backButton)
        {
            throw new System.NullReferenceException("BackButton");
        }

        if (null == profileSync)
        {
            throw new System.NullReferenceException("profileSync");
        }

        if (null == userID)
        {
            throw new System.NullReferenceException("userID");
        }

        // The GameObject fields go through GetComponent<Button>, so each of these objects must
        // carry a Button component or the AddListener call throws.
        rulesButton.GetComponent<Button>().onClick.AddListener(OnRulesBtnClicked);
		creditsButton.GetComponent<Button> ().onClick.AddListener (OnCreditsBtnClicked);
		termsServicesButton.GetComponent<Button> ().onClick.AddListener (ShowTermsURL);
		privacyPolicyButton.GetComponent<Button> ().onClick.AddListener (OpenPrivacyURL);
		homeButton.GetComponent<Button> ().onClick.AddListener (OnHomeBtnClicked);
		backButton.GetComponent<Button> ().onClick.AddListener (OnBackBtnClicked);
		colorSchemeA_Button.GetComponent<Button> ().onClick.AddListener (OnColorASelected);
		colorSchemeB_Button.GetComponent<Button> ().onClick.AddListener (OnColorBSelected);
		soundONButton.GetComponent<Button> ().onClick.AddListener (OnSoundOnToggled);
		soundOFFButton.GetComponent<Button> ().onClick.AddListener (OnSoundOffToggled);
		musicONButton.GetComponent<Button> ().onClick.AddListener (OnMusicOnToggled);
		musicOFFButton.GetComponent<Button> ().onClick.AddListener (OnMusicOffToggled);
		facebookLoginButton.GetComponent<Button> ().onClick.AddListener (OnFaceBookButtonClicked);
		facebookLogoutButton.GetComponent<Button> ().onClick.AddListener (OnFacebookLogoutClicked);
		languageChangeButton.GetComponent<Button> ().onClick.AddListener (OnLanguageChangeButtonClicked);
		fbLikeButton.onClick.AddListener (OnFBLikedClicked);
        // The version label is set only once, since it cannot change while the app runs.
        versionNumText.text = BuildInfo.Instance.GetVersionString();
		customizeButton.onClick.AddListener(OnCustomizeClicked);
		customizeScreenBackButton.onClick.AddListener(OnBackCustomizeClicked);

		//Handling the toggle of the starting numbers
		startRollOne_toggle.onValueChanged.AddListener(OnStartRollSelectedOne);
		startRollSix_toggle.onValueChanged.AddListener(OnStartRollSelectedSix);
		//Handling the toggle of the extra turn number
		extraRollOne_toggle.onValueChanged.AddListener(OnExtraTurnSelectedOne);
		extraRollSix_toggle.onValueChanged.AddListener(OnExtraTurnSelectedSix);

		// Button numbers run opposite to the level passed on: the first button sends 3 and the
		// fourth sends 0. SelectBot's switch highlights the same button for each level, so both
		// places must change together.
		botLvl1Button.onClick.AddListener (() => SelectBot (3));
		botLvl2Button.onClick.AddListener (() => SelectBot (2));
		botLvl3Button.onClick.AddListener (() => SelectBot (1));
		botLvl4Button.onClick.AddListener (() => SelectBot (0));
    }

    /// <summary>
    /// Shows exactly one of the sync button and the user ID label, depending on whether
    /// UserProfileManager reports its process as completed.
    /// </summary>
    private void ShowProfileSyncButtonAndText()
    {
        if (UserProfileManager.Instance.IsProcessCompleted())
        {
            profileSync.gameObject.SetActive(false);
            userID.gameObject.SetActive(true);
            userID.text = "ID : " + UserProfileManager.Instance.UserID;
        }
        else
        {
            profileSync.gameObject.SetActive(true);
            userID.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Runs each time the screen is shown. It registers this object as the screen to restore after
	/// an application pause, then subscribes to three manager events and rebuilds every control
	/// from current state.
	/// </summary>
	void OnEnable()
	{
        PlayersManager.Instance.screenEnabledOnApplicationPause = this.gameObject;
        GameStateManager.Instance.OnSettingsScreen();

        UserProfileManager.Instance.OnUserIDAvailable += UserProfileManager_Instance_OnUserIDAvailable;
        UserProfileManager.Instance.OnProcessCompleted += UserProfileManager_Instance_OnProcessCompleted;
        ReferralManager.Instance.OnReferralBonusAvailable += Core_ReferralManager_Instance_OnReferralBonusAvailable;

		creditsPanel.SetActive (false);

		// LoadRulesOptions also calls SelectBot, so the stored bot level is handed to CPU again
		// every time this screen opens.
		LoadRulesOptions();

		customizeScreen.SetActive (false);
		warningStar_StartRoll.SetActive (false);
		warningStar_ExtraRoll.SetActive (false);

		// bool.Parse accepts "true" or "false" in any casing, and throws FormatException for any
		// other stored string.
		isCustomRulesEnabled = bool.Parse(PlayerPrefs.GetString ("CustomRules.Enable", "false"));

		if (isCustomRulesEnabled) 
		{
			customizeButton.gameObject.SetActive(true);
			customRules.SetActive(true);
		} 
		else 
		{
			customizeButton.gameObject.SetActive(false);
			customRules.SetActive(false);
		}

		if (!FacebookManager.Instance.IsLoggedIn()) 
		{
			facebookLoginButton.SetActive(true);
			facebookLogoutButton.SetActive(false);
		} 
		else 
		{
			facebookLoginButton.SetActive(false);
			facebookLogoutButton.SetActive(true);
		}

		// The ON button is hidden while sound is enabled, so the visible button is always the one
		// that would flip the current state.
		if (AudioManager.Instance.IsSoundEffectsEnabled == true) 
		{
			soundONButton.SetActive(false);
			soundOFFButton.SetActive(true);
		} 
		else 
		{
			soundONButton.SetActive(true);
			soundOFFButton.SetActive(false);
		}

		if (AudioManager.Instance.IsMusicEnabled == true) 
		{
			musicONButton.SetActive(false);
			musicOFFButton.SetActive(true);
		} 
		else 
		{
			musicONButton.SetActive(true);
			musicOFFButton.SetActive(false);
		}
        
        ShowProfileSyncButtonAndText();

		// Any mode other than somber, bloom included, outlines button B.
		if(GamePlayManager.Instance.colorMode == GamePlayManager.ColorMode.somber)
		{
			colorAOutline.enabled = true;
			colorBOutline.enabled = false;
		}
		else 
		{
			colorAOutline.enabled = false;
			colorBOutline.enabled = true;
		}            
        // The labels come from PlayerPrefs, with these defaults when no name is stored: A is
        // labelled with the somber name (Color2) and B with the bloom name (Color1).
        colorAText.text = PlayerPrefs.GetString("Color2_SchemeName", "SOMBER");
        colorBText.text = PlayerPrefs.GetString("Color1_SchemeName", "BLOOM");
    }

    /// <summary>
    /// Removes the three subscriptions made in OnEnable, so a hidden screen no longer reacts to
    /// profile or referral events.
    /// </summary>
    void OnDisable()
    {
        UserProfileManager.Instance.OnUserIDAvailable -= UserProfileManager_Instance_OnUserIDAvailable;
        UserProfileManager.Instance.OnProcessCompleted -= UserProfileManager_Instance_OnProcessCompleted;
        ReferralManager.Instance.OnReferralBonusAvailable -= Core_ReferralManager_Instance_OnReferralBonusAvailable;

        GameStateManager.Instance.OffSettingsScreen();

		// Copies the Ads.Settings.Show preference into the main screen each time this screen
		// closes; bool.Parse throws if the stored string is not a boolean literal.
		UiManager.Instance.mainScreen.GetComponent<MainScreenController> ().showScreenChangeAd = bool.Parse(PlayerPrefs.GetString ("Ads.Settings.Show", "false"));
    }

    void Start () 
	{
		
	}

    /// <summary>
    /// Raised only while this screen is enabled; it opens the referral screen on top without hiding
    /// this one.
    /// </summary>
    private void UserProfileManager_Instance_OnUserIDAvailable()
    {
        Debug.Log("SettingsScreen:UserProfileManager_Instance_OnUserIDAvailable");
        UiManager.Instance.referralScreen.SetActive(true);
    }

    /// <summary>
    /// Mirrors the completed branch of ShowProfileSyncButtonAndText, so the label updates if the
    /// profile process finishes while the screen is open.
    /// </summary>
    private void UserProfileManager_Instance_OnProcessCompleted()
    {
		userID.text = "ID : " + UserProfileManager.Instance.UserID;
		profileSync.gameObject.SetActive (false);
		userID.gameObject.SetActive (true);
    }

    private void Core_ReferralManager_Instance_OnReferralBonusAvailable()
    {
        ReferralManager.Instance.NotifyPendingReferralBonusGemsEarned();
    }

    /// <summary>
    /// Escape closes the innermost layer first: the credits panel, then the customize screen, and
    /// only then leaves for the main screen.
    /// </summary>
    void Update () 
	{
		if (Input.GetKeyDown (KeyCode.Escape)) {
			if (creditsPanel.activeInHierarchy) {
				creditsPanel.SetActive (false);
			} else if (customizeScreen.activeInHierarchy) {
				// OnBackCustomizeClicked keeps the customize screen open and shows a warning when
				// either list is empty, so Escape can leave the user where they are.
				OnBackCustomizeClicked ();
			} else {
				OnHomeBtnClicked ();
			}
		}
	}

	/// <summary>
	/// The rules screen is activated before this object is disabled, so OnDisable runs while the
	/// next screen is already up.
	/// </summary>
	void OnRulesBtnClicked()
	{
		FirebaseAnalytics.LogEvent ("SettingsScreen_RulesButtonTapped");

		UiManager.Instance.rulesScreen.SetActive (true);
		gameObject.SetActive (false);
		AudioManager.Instance.Click ();
	}

	void OnCreditsBtnClicked()
	{
		FirebaseAnalytics.LogEvent ("SettingsScreen_CreditsButtonTapped");

		creditsPanel.SetActive (true);

		AudioManager.Instance.Click ();
	}

	void ShowTermsURL()
	{
		FirebaseAnalytics.LogEvent ("SettingsScreen_TermsButtonTapped");

		Application.OpenURL (URL_TERMS);

		AudioManager.Instance.Click ();
	}

	void OpenPrivacyURL()
	{
		FirebaseAnalytics.LogEvent ("SettingsScreen_PrivacyPolicyButtonTapped");

		Application.OpenURL (URL_PRIVACY);

		AudioManager.Instance.Click ();
	}

	void OnHomeBtnClicked()
	{
		UiManager.Instance.mainScreen.SetActive (true);
		gameObject.SetActive (false);

		AudioManager.Instance.Click ();
	}

	/// <summary>
	/// Closes only the credits panel; the settings screen itself stays open.
	/// </summary>
	void OnBackBtnClicked()
	{
		FirebaseAnalytics.LogEvent ("SettingsScreen_BackButtonTapped");

		creditsPanel.SetActive (false);

		AudioManager.Instance.Click ();
	}

	/// <summary>
	/// Sets the runtime mode, saves "Bloom" under ColorMode and recolors the shared materials, so
	/// the choice applies at once and is stored for later runs.
	/// </summary>
	void OnColorBSelected()
	{
		GamePlayManager.Instance.colorMode = GamePlayManager.ColorMode.bloom;
		PlayerPrefs.SetString ("ColorMode", "Bloom");

		SetBloomMaterials();

		colorAOutline.enabled = false;
		colorBOutline.enabled = true;
	}

	/// <summary>
	/// Counterpart of OnColorBSelected for the somber scheme, saving "Somber" under ColorMode.
	/// </summary>
	void OnColorASelected()
	{
		GamePlayManager.Instance.colorMode = GamePlayManager.ColorMode.somber;
		PlayerPrefs.SetString ("ColorMode", "Somber");

		SetSomberMaterials();

		colorAOutline.enabled = true;
		colorBOutline.enabled = false;
	}

	/// <summary>
	/// Overwrites the four board and four pawn default materials with the bloom set. Every renderer
	/// that shares these materials changes at once, with no material reassignment needed.
	/// </summary>
	public void SetBloomMaterials()
	{
		redBoardMat_default.CopyPropertiesFromMaterial (redBoardMat_new);
		yellowBoardMat_default.CopyPropertiesFromMaterial (yellowBoardMat_new);
		greenBoardMat_default.CopyPropertiesFromMaterial (greenBoardMat_new);
		blueBoardMat_default.CopyPropertiesFromMaterial (blueBoardMat_new);

		redPawnMat_default.CopyPropertiesFromMaterial(redPawnMat_new);
		yellowPawnMat_default.CopyPropertiesFromMaterial(yellowPawnMat_new);
		greenPawnMat_default.CopyPropertiesFromMaterial(greenPawnMat_new);
		bluePawnMat_default.CopyPropertiesFromMaterial(bluePawnMat_new);
	}

	public void SetSomberMaterials()
	{
		redBoardMat_default.CopyPropertiesFromMaterial (redBoardMat_old);
		yellowBoardMat_default.CopyPropertiesFromMaterial (yellowBoardMat_old);
		greenBoardMat_default.CopyPropertiesFromMaterial (greenBoardMat_old);
		blueBoardMat_default.CopyPropertiesFromMaterial (blueBoardMat_old);

		redPawnMat_default.CopyPropertiesFromMaterial(redPawnMat_old);
		yellowPawnMat_default.CopyPropertiesFromMaterial(yellowPawnMat_old);
		greenPawnMat_default.CopyPropertiesFromMaterial(greenPawnMat_old);
		bluePawnMat_default.CopyPropertiesFromMaterial(bluePawnMat_old);
	}

	/// <summary>
	/// Only the flag changes here; unlike the music handlers, no sound is started or stopped
	/// directly.
	/// </summary>
	void OnSoundOnToggled()
	{
		FirebaseAnalytics.LogEvent ("SettingsScreen_SoundEffectsOn");

		soundONButton.SetActive (false);
		soundOFFButton.SetActive (true);

		AudioManager.Instance.IsSoundEffectsEnabled = true;
	}

	void OnSoundOffToggled()
	{
		FirebaseAnalytics.LogEvent ("SettingsScreen_SoundEffectsOff");

		soundONButton.SetActive (true);
		soundOFFButton.SetActive (false);

		AudioManager.Instance.IsSoundEffectsEnabled = false;
	}

	/// <summary>
	/// Sets the flag before calling PlayMusic, so AudioManager already sees music as enabled when
	/// playback starts.
	/// </summary>
	void OnMusicOnToggled()
	{
		FirebaseAnalytics.LogEvent ("SettingsScreen_MusicOn");

		musicONButton.SetActive (false);
		musicOFFButton.SetActive (true);

		AudioManager.Instance.IsMusicEnabled = true;
		AudioManager.Instance.PlayMusic ();
	}

	void OnMusicOffToggled()
	{
		FirebaseAnalytics.LogEvent ("SettingsScreen_MusicOff");

		musicONButton.SetActive (true);
		musicOFFButton.SetActive (false);

		AudioManager.Instance.IsMusicEnabled = false;
		AudioManager.Instance.StopMusic ();
	}

	/// <summary>
	/// Shows a blocking overlay, subscribes to the three outcome events, then starts the login.
	/// Subscribing before Login() means a result raised during that call still reaches the
	/// handlers. One of HandleOnFBProfileDataFetched, the cancel handler or HandleOnFBLoginFailed
	/// hides the overlay again.
	/// </summary>
	void OnFaceBookButtonClicked()
	{
		loginOverlay.SetActive (true);

		FacebookManager.Instance.OnFBProfileDataFetched += HandleOnFBProfileDataFetched;
		FacebookManager.Instance.OnLoginCancelled += Core_FacebookManager_Instance_OnLoginCancelled;
        FacebookManager.Instance.OnLoginFailed += HandleOnFBLoginFailed;
		FacebookManager.Instance.Login ();

        PlayersManager.Instance.FBSignIn();

		AudioManager.Instance.Click ();
	}

	/// <summary>
	/// The buttons switch right away, without waiting for any event from FacebookManager.
	/// </summary>
	void OnFacebookLogoutClicked()
	{
		FacebookManager.Instance.Logout ();
		AvatarManager.Instance.OnFBLogout ();

		facebookLoginButton.SetActive (true);
		facebookLogoutButton.SetActive (false);

		AudioManager.Instance.Click ();
	}

	/// <summary>
	/// Opens the language screen with its back button's parent visible and all supported languages
	/// listed, then hides this screen.
	/// </summary>
	void OnLanguageChangeButtonClicked()
	{
		UiManager.Instance.languageSelectionScreen.gameObject.SetActive (true);
		UiManager.Instance.languageSelectionScreen.backButton.transform.parent.gameObject.SetActive (true);
		UiManager.Instance.languageSelectionScreen.ShowChoices(LanguageManager.Instance.AllLanguagesSupported);

		gameObject.SetActive (false);
	}

	void OnRestoreButtonClicked()
	{
		
	}

	void Core_FacebookManager_Instance_OnLoginCancelled ()
	{
		loginOverlay.SetActive (false);
	}

	/// <summary>
	/// A login counts as done only once profile data arrives; that is when the logout button
	/// replaces the login button.
	/// </summary>
	void HandleOnFBProfileDataFetched ()
	{
		loginOverlay.SetActive (false);
		facebookLoginButton.SetActive (false);
		facebookLogoutButton.SetActive (true);
    }

    /// <summary>
    /// On failure the app goes back to the main screen and shows an alert. Disabling this object
    /// also runs OnDisable.
    /// </summary>
    void HandleOnFBLoginFailed ()
    {
        UiManager.Instance.mainScreen.SetActive(true);
        gameObject.SetActive(false);

        loginOverlay.SetActive (false);
        UiManager.Instance.alertScreen.gameObject.SetActive(true);
        UiManager.Instance.alertScreen.DisplayMessage("Please Check Internet Settings");
    }

    public void GCAchievementButton()
	{
		NativeAchievementsManager.Instance.ShowAchievement ();
	}

	public void OnProfileSyncClicked()
	{
        // This compares enum values by their declared order. Every state declared up to
        // FetchedDUID opens the restore screen, so reordering the enum changes this
        // branch.
        if (UserProfileManager.Instance.currentState <= UserProfileManager.StateEnum.FetchedDUID) 
        {
            UiManager.Instance.userProfileRestoreScreen.SetActive (true);
        } 
        else 
        {
            // Once the state is past FetchedDUID, the referral screen opens instead of the restore
            // screen.
            Debug.Log("SettingsScreen:OnProfileSyncClicked");
            UiManager.Instance.referralScreen.SetActive(true);
        }
	}

	/// <summary>
	/// The Android package name decides which of the two links opens; either way a click sound
	/// plays afterwards.
	/// </summary>
	void OnFBLikedClicked()
	{
		if (checkPackageAppIsPresent ("com.facebook.katana")) 
		{
			Application.OpenURL (URL_FB_INSTALLED);
		} 
		else 
		{
			Application.OpenURL (URL_FB_BROWSER);
		}

		AudioManager.Instance.Click ();

	}

	/// <summary>
	/// Uses Android Java interop to reach the current activity's PackageManager, so it only works
	/// on Android. It walks the whole list from getInstalledPackages(0) one JNI call at a time and
	/// returns true on the first packageName equal to the argument. It returns false when nothing
	/// matches, the empty list included.
	/// </summary>
	bool checkPackageAppIsPresent(string package)
	{
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

		AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

		AndroidJavaObject PackageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");

		AndroidJavaObject appList = PackageManager.Call<AndroidJavaObject>("getInstalledPackages",0);

		int packageCount = appList.Call<int>("size");

		for(int i = 0 ; i < packageCount ; i++)
		{
			AndroidJavaObject appInfo = appList.Call<AndroidJavaObject>("get",i);
			String installedPackage = appInfo.Get<string>("packageName");

			// String.CompareTo compares by the current culture; a result of 0 is treated as a
			// match.
			if(installedPackage.CompareTo(package) == 0)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Keeps 1 in customNumbersToExitBase at most once: it is added when the toggle turns on and
	/// removed when it turns off. Repeating the same value changes nothing. The next three handlers
	/// follow the same pattern for 6 and for the extra-turn list.
	/// </summary>
	void OnStartRollSelectedOne(bool isOn)
	{
		if (isOn == true) 
		{
			if (!customNumbersToExitBase.Contains (1)) 
			{
				customNumbersToExitBase.Add (1);
			}
		}
		else 
		{
			if (customNumbersToExitBase.Contains (1)) 
			{
				customNumbersToExitBase.Remove (1);
			}
		}
	}


	void OnStartRollSelectedSix(bool isOn)
	{
		if (isOn == true) 
		{
			if (!customNumbersToExitBase.Contains (6)) 
			{
				customNumbersToExitBase.Add (6);
			}
		}
		else 
		{
			if (customNumbersToExitBase.Contains (6)) 
			{
				customNumbersToExitBase.Remove (6);
			}
		}
	}

	void OnExtraTurnSelectedOne(bool isOn)
	{
		if (isOn == true) 
		{
			if (!customNumbersForExtraTurn.Contains (1)) 
			{
				customNumbersForExtraTurn.Add (1);
			}
		}
		else 
		{
			if (customNumbersForExtraTurn.Contains (1)) 
			{
				customNumbersForExtraTurn.Remove (1);
			}
		}
	}

	void OnExtraTurnSelectedSix(bool isOn)
	{
		if (isOn == true) 
		{
			if (!customNumbersForExtraTurn.Contains (6)) 
			{
				customNumbersForExtraTurn.Add (6);
			}
		}
		else 
		{
			if (customNumbersForExtraTurn.Contains (6)) 
			{
				customNumbersForExtraTurn.Remove (6);
			}
		}
	}

	/// <summary>
	/// Passes the level to CPU first, records it for SaveRulesOptions, then highlights one button
	/// and its label. A value outside 0 to 3 still reaches CPU and selectedBotLvl but matches no
	/// case, so the previous highlight stays. Example: the default stored level 1 highlights the
	/// third button and botThree.
	/// </summary>
	public void SelectBot(int botLvl)
	{
		CPU.Instance.SelectUserSelectedBot (botLvl);

		selectedBotLvl = botLvl;

		switch (botLvl) 
		{
			case 0:
				{
					botLvl1Button.image.sprite = unselectedBotImg;
					botLvl2Button.image.sprite = unselectedBotImg;
					botLvl3Button.image.sprite = unselectedBotImg;
					botLvl4Button.image.sprite = selectedBotImg;

					botOne.color = unselectedColor;
					botTwo.color = unselectedColor;
					botThree.color = unselectedColor;
					botFour.color = selectedColor;
					break;
				}
			case 1:
				{
					botLvl1Button.image.sprite = unselectedBotImg;
					botLvl2Button.image.sprite = unselectedBotImg;
					botLvl3Button.image.sprite = selectedBotImg;
					botLvl4Button.image.sprite = unselectedBotImg;

					botOne.color = unselectedColor;
					botTwo.color = unselectedColor;
					botThree.color = selectedColor;
					botFour.color = unselectedColor;
					break;
				}
			case 2:
				{
					botLvl1Button.image.sprite = unselectedBotImg;
					botLvl2Button.image.sprite = selectedBotImg;
					botLvl3Button.image.sprite = unselectedBotImg;
					botLvl4Button.image.sprite = unselectedBotImg;

					botOne.color = unselectedColor;
					botTwo.color = selectedColor;
					botThree.color = unselectedColor;
					botFour.color = unselectedColor;
					break;
				}
			case 3:
				{
					botLvl1Button.image.sprite = selectedBotImg;
					botLvl2Button.image.sprite = unselectedBotImg;
					botLvl3Button.image.sprite = unselectedBotImg;
					botLvl4Button.image.sprite = unselectedBotImg;

					botOne.color = selectedColor;
					botTwo.color = unselectedColor;
					botThree.color = unselectedColor;
					botFour.color = unselectedColor;
					break;
				}

		}
		Debug.LogError ("Bot changed");
	}
		
	/// <summary>
	/// Defaults when nothing is stored: slider 0, all four die options true, and bot level 1. The
	/// handlers are called directly because setting isOn fires onValueChanged only when the value
	/// actually changes. When a toggle already shows the stored value, no event fires and the lists
	/// would otherwise go unfilled.
	/// </summary>
	public void LoadRulesOptions()
	{
		float _pawnSpeed = PlayerPrefs.GetFloat ("PawnSpeed", 0);
		bool _optStartRollOne = bool.Parse (PlayerPrefs.GetString ("StartRollOne", "true"));
		bool _optStartRollSix = bool.Parse (PlayerPrefs.GetString ("StartRollSix", "true"));
		bool _optExtraRollOne = bool.Parse (PlayerPrefs.GetString ("ExtraRollOne", "true"));
		bool _optExtraRollSix = bool.Parse (PlayerPrefs.GetString ("ExtraRollSix", "true"));

		SelectBot (PlayerPrefs.GetInt("BotLvl", 1));

		pawnSpeedSlider.value = _pawnSpeed;

		OnStartRollSelectedOne (_optStartRollOne);
		OnStartRollSelectedSix (_optStartRollSix);
		OnExtraTurnSelectedOne (_optExtraRollOne);
		OnExtraTurnSelectedSix (_optExtraRollSix);

		startRollOne_toggle.isOn = _optStartRollOne;
		startRollSix_toggle.isOn = _optStartRollSix;
		extraRollOne_toggle.isOn = _optExtraRollOne;
		extraRollSix_toggle.isOn = _optExtraRollSix;
	}

	/// <summary>
	/// The toggles are saved with bool.ToString as "True" or "False", which bool.Parse in
	/// LoadRulesOptions reads back.
	/// </summary>
	public void SaveRulesOptions()
	{
		PlayerPrefs.SetFloat ("PawnSpeed", pawnSpeedSlider.value);

		PlayerPrefs.SetString ("StartRollOne", startRollOne_toggle.isOn.ToString());
		PlayerPrefs.SetString ("StartRollSix", startRollSix_toggle.isOn.ToString());

		PlayerPrefs.SetString ("ExtraRollOne", extraRollOne_toggle.isOn.ToString());
		PlayerPrefs.SetString ("ExtraRollSix", extraRollSix_toggle.isOn.ToString());

		PlayerPrefs.SetInt("BotLvl", selectedBotLvl);

		if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Normal) 
		{			
			// The slider value is mapped linearly onto the min to max range: speed = value * (max
			// - min) + min. For example, with min 2 and max 6, a value of 0.5 gives 0.5 * 4 + 2 =
			// 4, and 0 gives the minimum.
			float _pawnMoveSpeed = pawnSpeedSlider.value * (GamePlayManager.Instance.maxPawnMoveSpeed_Classic - GamePlayManager.Instance.minPawnMoveSpeed_Classic);
			_pawnMoveSpeed = _pawnMoveSpeed + GamePlayManager.Instance.minPawnMoveSpeed_Classic;

			GamePlayManager.Instance.pawnMoveSpeed_Classic = _pawnMoveSpeed;
		} 
		else 
		{
			float _pawnMoveSpeed = pawnSpeedSlider.value * (GamePlayManager.Instance.maxPawnMoveSpeed_Blitz - GamePlayManager.Instance.minPawnMoveSpeed_Blitz);
			_pawnMoveSpeed = _pawnMoveSpeed + GamePlayManager.Instance.minPawnMoveSpeed_Blitz;

			GamePlayManager.Instance.pawnMoveSpeed_Blitz = _pawnMoveSpeed;
		}
	}

	/// <summary>
	/// Records under CustomRulesShownToUser that the customize screen has been opened at least
	/// once.
	/// </summary>
	void OnCustomizeClicked()
	{
		FirebaseAnalytics.LogEvent ("Rules_Opened");
		customizeScreen.SetActive (true);
		PlayerPrefs.SetString ("CustomRulesShownToUser", "true");
	}

	/// <summary>
	/// The screen closes only when both lists are non-empty. The exit-base list is checked first,
	/// so when both are empty only its warning shows. Only the success path calls SaveRulesOptions,
	/// so nothing is written while a rule group is still empty.
	/// </summary>
	void OnBackCustomizeClicked()
	{
		if (customNumbersToExitBase.Count <= 0) 
		{
			warningText.text = "Please select numbers to exit base";
			warningStar_StartRoll.SetActive (true);
			warningStar_ExtraRoll.SetActive (false);
		} 
		else if (customNumbersForExtraTurn.Count <= 0) 
		{
			warningText.text = "Please select numbers for extra turn";
			warningStar_StartRoll.SetActive (false);
			warningStar_ExtraRoll.SetActive (true);
		} 
		else 
		{
			warningText.text = string.Empty;
			warningStar_StartRoll.SetActive (false);
			warningStar_ExtraRoll.SetActive (false);
			SaveRulesOptions ();
			customizeScreen.SetActive (false);
		}
	}
}
