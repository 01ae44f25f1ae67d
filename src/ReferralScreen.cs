using Core;
using UnityEngine;
using UnityEngine.UI;
using Firebase.Analytics;
using UnityEngine.SceneManagement;

/// <summary>
/// Referral screen.
/// </summary>
public class ReferralScreen : MonoBehaviour
{
  /// <summary>
  /// Text for my referral ID on the enter and share screen
  /// </summary>
  public Text myReferralIDForEnterAndShareScreen;
  /// <summary>
  /// Text for my referral ID on the share screen
  /// </summary>
  public Text myReferralIDForShareScreen;

  /// <summary>
  /// The referral ID of the person who referred me.
  /// </summary>
  public InputField referralIDOfThePersonWhoReferredMe;

  /// <summary>
  /// The okay.
  /// </summary>
  public Button okay;
  /// <summary>
  /// The referral status screen.
  /// </summary>
  public GameObject referralStatusScreen;
  /// <summary>
  /// The referral status screen title.
  /// </summary>
  public Text referralStatusTitle;
  /// <summary>
  /// The referral status screen message.
  /// </summary>
  public Text referralStatusMessage;
  /// <summary>
  /// The referral status okay.
  /// </summary>
  public Button referralStatusOkay;
  /// <summary>
  /// The referral status okay button for invalid referral code.
  /// </summary>
  public Button referralStatusInvalidOkay;
  /// <summary>
  /// The referral status cancel button.
  /// </summary>
  public Button referralStatusCancel;

  /// <summary>
  /// The referral success screen.
  /// </summary>
  public GameObject referralSuccessScreen;
  /// <summary>
  /// The referral success screen message.
  /// </summary>
  public Text referralSuccessScreenMessage;
  /// <summary>
  /// The referral screen close button.
  /// </summary>
  public Button referralScreenCloseButton;

  /// <summary>
  /// The enter code and refferal screen.
  /// </summary>
  public GameObject enterAndShareScreen;
  /// <summary>
  /// The share screen.
  /// </summary>
  public GameObject shareScreen;
  /// <summary>
  /// The share code button.
  /// </summary>
  public Button shareCodeButton;
  /// <summary>
  /// The share button in share panel.
  /// </summary>
  public Button sharePanelShareButton;
  /// <summary>
  /// The referral success close button.
  /// </summary>
  public Button referralSuccessCloseButton;
  /// <summary>
  /// The enter and share screen close button.
  /// </summary>
  public Button enterAndShareScreenCloseButton;
  /// <summary>
  /// The share screen close button.
  /// </summary>
  public Button shareScreenCloseButton;

  void DisplayMyReferralID(string referralID)
  {
    myReferralIDForShareScreen.text = referralID;
    myReferralIDForEnterAndShareScreen.text = referralID;
  }

	void Awake()
	{
    if (null == myReferralIDForEnterAndShareScreen)
		{
			throw new System.NullReferenceException("myReferralIDForEnterAndShareScreen");
		}
		if (null == referralIDOfThePersonWhoReferredMe)
		{
			throw new System.NullReferenceException("referralIDOfThePersonWhoReferredMe");
		}
    if (null == okay)
    {
      throw new System.NullReferenceException("okay");
    }

		if (null == referralStatusScreen)
		{
			throw new System.NullReferenceException("referralStatusScreen");
		}
		if (null == referralStatusTitle)
		{
			throw new System.NullReferenceException("referralStatusTitle");
		}
    if (null == referralStatusMessage)
    {
      throw new System.NullReferenceException("referralStatusMessage");
    }
    if (null == referralStatusOkay)
    {
      throw new System.NullReferenceException("referralStatusOkay");
    }
		if (null == referralStatusCancel)
		{
			throw new System.NullReferenceException("referralStatusCancel");
		}

		if (null == referralSuccessScreen)
		{
			throw new System.NullReferenceException("referralSuccessScreen");
		}
    if (null == referralSuccessScreenMessage)
    {
      throw new System.NullReferenceException("referralSuccessScreenMessage");
    }
    if (null == referralScreenCloseButton)
    {
      throw new System.NullReferenceException("referralScreenCloseButton");
    }

		if (null == enterAndShareScreen)
		{
			throw new System.NullReferenceException("enterAndShareScreen");
		}

		if (null == shareScreen)
		{
			throw new System.NullReferenceException("shareScreen");
		}

    if (null == referralSuccessCloseButton)
    {
      throw new System.NullReferenceException("referralSuccessCloseButton");
    }

    if (null == enterAndShareScreenCloseButton)
    {
      throw new System.NullReferenceException("enterAndShareScreenCloseButton");
    }

    if (null == shareScreenCloseButton)
    {
      throw new System.NullReferenceException("shareScreenCloseButton");
    }

    if (null == shareCodeButton)
    {
      throw new System.NullReferenceException("shareCodeButton");
    }

    if (null == sharePanelShareButton)
    {
      throw new System.NullReferenceException("sharePanelShareButton");
    }

    okay.onClick.AddListener(OnOkayButtonClicked);
    referralStatusOkay.onClick.AddListener(OnReferralStatusScreenOkayButtonClicked);
    // This is never null-checked in Awake, unlike the other fields, so a missing reference fails
    // here with a plain null dereference.
    referralStatusInvalidOkay.onClick.AddListener(OnReferralStatusScreenOkayButtonClicked);
    referralScreenCloseButton.onClick.AddListener(OnReferralScreenCloseButtonClicked);
    referralSuccessCloseButton.onClick.AddListener(OnReferralSuccesCloseButtonClicked);
    enterAndShareScreenCloseButton.onClick.AddListener(OnEnterAndShareScreenCloseButtonClicked);
    shareScreenCloseButton.onClick.AddListener(OnShareScreenCloseButtonClicked);
    shareCodeButton.onClick.AddListener(OnShareReferralCode);
    sharePanelShareButton.onClick.AddListener(OnShareReferralCode);
	}

  /// <summary>
  /// Escape is Android's back key. It hides only this object and shows the main screen without
  /// resetting the sub-panels.
  /// </summary>
  void Update()
	{
		// For Android phone's back button
		if (Input.GetKeyDown(KeyCode.Escape)) { OnBackButtonClicked(); }
	}

	/// <summary>
	/// Callback to process back button.
	/// </summary>
	void OnBackButtonClicked()
	{
		gameObject.SetActive(false);
		UiManager.Instance.mainScreen.SetActive(true);
	}

  /// <summary>
  /// The sub-panels are hidden before the root, so they start hidden the next time OnEnable shows
  /// one of them.
  /// </summary>
  void SetActiveFalseTheWholeGameObject()
  {
    referralStatusScreen.SetActive(false);
    enterAndShareScreen.SetActive(false);
    shareScreen.SetActive(false);
    gameObject.SetActive(false);
    UiManager.Instance.mainScreen.SetActive(true);
  }

  void OnReferralStatusScreenOkayButtonClicked()
  {
    SetActiveFalseTheWholeGameObject();
  }

  void OnReferralScreenCloseButtonClicked()
  {
    SetActiveFalseTheWholeGameObject();
  }

  void OnReferralSuccesCloseButtonClicked()
  {
    referralStatusScreen.SetActive(false);
    enterAndShareScreen.SetActive(false);
    referralSuccessScreen.SetActive(false);
    // After a successful code entry only the share panel stays visible, because the player can no
    // longer enter a referrer code.
    shareScreen.SetActive(true);
    referralStatusOkay.gameObject.SetActive(false);
  }

  void OnEnterAndShareScreenCloseButtonClicked()
  {
    SetActiveFalseTheWholeGameObject();
  }

  void OnShareScreenCloseButtonClicked()
  {
    SetActiveFalseTheWholeGameObject();
  }

  void OnEnable()
	{
    FirebaseAnalytics.LogEvent("User_FreeGems_Open");
    Singleton<GameStateManager>.Instance.OnReferralScreen();
    // Each += here is paired with a -= in OnDisable. Without that pairing, handlers would pile up
    // across opens and touch hidden UI.
    Singleton<ReferralManager>.Instance.OnConnectionUnAvailable += Core_ReferralManager_Instance_OnConnectionUnAvailable;
    Singleton<ReferralManager>.Instance.OnRefereeIDAdded += Core_ReferralManager_Instance_OnRefereeIDAdded;
    Singleton<ReferralManager>.Instance.OnRefereeIDInvalid += Core_ReferralManager_Instance_OnRefereeIDInvalid;
    Singleton<ReferralManager>.Instance.OnReferralIDAvailable += Core_ReferralManager_Instance_OnReferralIDAvailable;
    //If we do not have my referral ID then display the Getting your Referral ID Screen
    if (string.IsNullOrEmpty(Singleton<ReferralManager>.Instance.MyReferralID))
    {
      referralStatusTitle.text = Singleton<LanguageManager>.Instance.Localise("Referral Status");
      referralStatusOkay.gameObject.SetActive(false);
      referralStatusInvalidOkay.gameObject.SetActive(false);
      referralStatusCancel.gameObject.SetActive(false);
      referralStatusScreen.SetActive(true);
      if (Singleton<UserProfileManager>.Instance.isOldUser)
      {
        // Only old users get the generating message. Otherwise the message text stays as it was
        // last set.
        referralStatusMessage.text = Singleton<LanguageManager>.Instance.Localise("Generating your referral code...");
      }
      Singleton<UserProfileManager>.Instance.BeginProcess();
    }
    else
    {
      DisplayMyReferralID(Singleton<ReferralManager>.Instance.MyReferralID);
    }

    //If we do not have the person who referred us, then activate the enter and share screen
    if (!string.IsNullOrEmpty(Singleton<ReferralManager>.Instance.ReferralIDOfThePersonWhoReferredMe))
    {
      shareScreen.SetActive(true);
    }
    else
    {
      enterAndShareScreen.SetActive(true);
    }
	}

  void OnDisable()
  {
    Singleton<GameStateManager>.Instance.OffReferralScreen();
    Singleton<ReferralManager>.Instance.OnConnectionUnAvailable -= Core_ReferralManager_Instance_OnConnectionUnAvailable;
    Singleton<ReferralManager>.Instance.OnRefereeIDAdded -= Core_ReferralManager_Instance_OnRefereeIDAdded;
    Singleton<ReferralManager>.Instance.OnRefereeIDInvalid -= Core_ReferralManager_Instance_OnRefereeIDInvalid;
    Singleton<ReferralManager>.Instance.OnReferralIDAvailable -= Core_ReferralManager_Instance_OnReferralIDAvailable;
  }

  void Core_ReferralManager_Instance_OnConnectionUnAvailable(string errorMessage)
  {
    // The error text is used as a localisation key, and the invalid-okay button is the only way
    // out of the status panel.
    referralStatusMessage.text = Singleton<LanguageManager>.Instance.Localise(errorMessage);
    referralStatusInvalidOkay.gameObject.SetActive(true);
  }

  void Core_ReferralManager_Instance_OnReferralIDAvailable()
  {
    DisplayMyReferralID(Singleton<ReferralManager>.Instance.MyReferralID);
    referralStatusScreen.SetActive(false);
  }

	/// <summary>
	/// The callback for the event of OkayButtonClicked.
	/// </summary>
	public void OnOkayButtonClicked()
	{
		// This title is set directly, while OnEnable sets the same title through Localise.
		referralStatusTitle.text = "Referral Status";
    referralStatusOkay.gameObject.SetActive(false);
    referralStatusCancel.gameObject.SetActive(false);
		referralStatusMessage.text = Singleton<LanguageManager>.Instance.Localise("Verifying referral code...");
		referralStatusScreen.SetActive(true);
		// The raw input text is passed unchecked; empty input is left to ReferralManager to report
		// as invalid.
		Singleton<ReferralManager>.Instance.UseReferralIDOfThePersonWhoReferredMe(referralIDOfThePersonWhoReferredMe.text);
	}

	void Core_ReferralManager_Instance_OnRefereeIDAdded()
	{
    // This shows the per-referral bonus from ReferralManager; the credit itself is not done in
    // this method.
    referralSuccessScreenMessage.text = Singleton<LanguageManager>.Instance.Localise("You got") + " " + Singleton<ReferralManager>.Instance.ReferralBonusInGemsForEachReferral + " " + Singleton<LanguageManager>.Instance.Localise("Gems");
    referralStatusScreen.SetActive(false);
    enterAndShareScreen.SetActive(false);
    shareScreen.SetActive(true);
    referralSuccessScreen.SetActive(true);
	}

	void Core_ReferralManager_Instance_OnRefereeIDInvalid(string reason)
	{
    referralStatusMessage.text = Singleton<LanguageManager>.Instance.Localise(reason);
    referralStatusOkay.gameObject.SetActive(false);
    referralStatusInvalidOkay.gameObject.SetActive(true);
	}

  void OnShareReferralCode()
	{
    // The share count rises even if the share sheet is dismissed without sharing.
    ++Singleton<ReferralManager>.Instance.TotalShares;
    FirebaseAnalytics.LogEvent("User_FreeGems_Share");
    Singleton<NativeShare>.Instance.ShareReferralCode(Singleton<ReferralManager>.Instance.MyReferralID);
	}
}
