/*
 * Shows the player's online random-game totals, reads them again from Metrics on every enable, and
 * leaves for the main screen when the home button or Escape is pressed. Each enable also records
 * this screen's GameObject with PlayersManager as the screen that was open on application pause.
 * Start subscribes once to the referral-bonus event, which forwards straight to ReferralManager's
 * pending-bonus notification.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using Firebase.Analytics;

public class StatsScreen : MonoBehaviour
{
    #region Public Data

    public GameObject homeButton;
    public Text gamesPlayed;
    public Text gamesWon;
    public Text gamesLost;

    #endregion

    #region Global Methods

    void Awake()
    {
        homeButton.GetComponent<Button>().onClick.AddListener(OnHomeButtonClicked);
    }

	void OnEnable() {
		Singleton<PlayersManager>.Instance.screenEnabledOnApplicationPause = this.gameObject;
		gamesPlayed.text = Singleton<Metrics>.Instance.TotalOnlineRandomGames.ToString ();
		gamesWon.text = Singleton<Metrics>.Instance.TotalOnlineRandomGameWins.ToString ();
		// Losses are derived rather than stored: played minus won, so 10 played with 4 wins shows
		// 6.
		gamesLost.text = (Singleton<Metrics>.Instance.TotalOnlineRandomGames - Singleton<Metrics>.Instance.TotalOnlineRandomGameWins).ToString ();
	}

	void Start(){
		Singleton<ReferralManager>.Instance.OnReferralBonusAvailable += Core_ReferralManager_Instance_OnReferralBonusAvailable;
	}

	private void Core_ReferralManager_Instance_OnReferralBonusAvailable()
	{
		Singleton <ReferralManager>.Instance.NotifyPendingReferralBonusGemsEarned();
	}

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnHomeButtonClicked();
        }
    }

    void OnHomeButtonClicked()
    {

        // The main screen is switched on before this one is switched off, so some screen stays
        // active throughout.
        UiManager.Instance.mainScreen.SetActive(true);
        gameObject.SetActive(false);
        AudioManager.Instance.Click();

    }
    #endregion

}
