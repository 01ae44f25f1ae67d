/*
 * Fills the profile screen with the stored name, picture, user ID and game statistics, and lets
 * the user page through Overall, Classic and Blitz views with the arrow buttons. Each OnEnable
 * reloads everything and calls ChangeMode, which reads totals from Metrics and shows the streak
 * and weekly texts for the selected view. The picture comes from AvatarManager's cache, or through
 * its OnAcquiringAnImage event when it is not cached yet. Medal counts come from
 * DatabaseWeeklyLeaderboard only when its global leaderboard is on. Visits and view changes are
 * logged to Firebase Analytics.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Core;

public class ProfileScreenController : MonoBehaviour {

    public Image profilePic;
    public Text nameText, playerIdText;
    public Text playedText, totalWinsText;
    public Text playedTextClassic, totalWinsTextClassic;
    public Text no_of_2PgamesPlayed, no_of_4PgamesPlayed, no_of_2PgamesWon, no_of_4PgamesWon;

    public Text playedTextBlitz, totalWinsTextBlitz;
    public Text scoreClassic, scoreBlitz,score2P,score4P;
    public Text trophiesOverall;
	public Text currentWeekWinsText,currentWinStreakText,longestWinStreakText;

    public Text currentWeekRankText, bestWeekRankText;
    public Text currentWeekRankTitleText, bestWeekRankTitleText;
    public GameObject medalsWonText;

    public GameObject statsBG1, statsBG2;

    public Text currentWeekRankTextClassic, bestWeekRankTextClassic;
    public Text currentWeekRankTextBlitz, bestWeekRankTextBlitz;

    public Image diamondMedal;
    public Image goldMedal;
    public Image silverMedal;
    public Image bronzeMedal;

    public Text diamondMedalWinsText;
    public Text goldMedalWinsText;
    public Text silverMedalWinsText;
    public Text bronzeMedalWinsText;


    public Text modeText;
    public Button backButton;
    public Button leftArrow, rightArrow;
    public Button changePictureButton,changeNameButton;

    public Animator changingValuesAnimator;

    /// <summary>
    /// Index into modeOrder. It is not reset in OnEnable, so the screen reopens on the last view
    /// chosen.
    /// </summary>
    int modeNumber;

    public GameObject[] ScoreModeImages;

    public enum ScoreModes{
        Classic,Blitz,Overall
    };

    /// <summary>
    /// The arrows step through this order, so index 0, the starting view, is Overall.
    /// </summary>
    ScoreModes[] modeOrder = new ScoreModes[]{ScoreModes.Overall, ScoreModes.Classic, ScoreModes.Blitz};

	void Update () {
        // Unity reports the Android back button as Escape, so both act like the on-screen back
        // button.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnBackButtonClicked();
        }
	}
    

    void Start () {

        // Subscribed once in Start and not removed in OnDisable; the handler forwards the event to
        // NotifyPendingReferralBonusGemsEarned.
        ReferralManager.Instance.OnReferralBonusAvailable+=Core_ReferralManager_Instance_OnReferralBonusAvailable;

	
        backButton.onClick.AddListener(OnBackButtonClicked);
        leftArrow.onClick.AddListener(OnLeftArrowClicked);
        rightArrow.onClick.AddListener(OnRightArrowClicked);
        changePictureButton.onClick.AddListener(OnEditPictureButtonClicked);
        changeNameButton.onClick.AddListener(OnEditNameButtonClicked);

        modeNumber=0;

	}

    private void Core_ReferralManager_Instance_OnReferralBonusAvailable()
    {
        ReferralManager.Instance.NotifyPendingReferralBonusGemsEarned();
    }

    void OnEnable(){
        nameText.text = PlayersManager.Instance.UserName.ToUpper();
        GetProfilePic();
        playerIdText.text = UserProfileManager.Instance.UserID;

        // On the first enable this runs before Start, so modeNumber is still its default 0, which
        // is the Overall view.
        ChangeMode();

        // Both branches set the same backgrounds; only the medal row and its counts depend on the
        // global leaderboard flag.
        if(DatabaseWeeklyLeaderboard.Instance.ShowGlobalLB){
            statsBG1.SetActive(true);
            statsBG2.SetActive(false);
            currentWeekWinsText.gameObject.SetActive(false);
            medalsWonText.gameObject.SetActive(true);
            diamondMedal.gameObject.SetActive(true);
            goldMedal.gameObject.SetActive(true);
            silverMedal.gameObject.SetActive(true);
            bronzeMedal.gameObject.SetActive(true);
            OnAllPreviousResultsFetched();
            GetTrophiesWon();
        }else{
            statsBG1.SetActive(true);
            statsBG2.SetActive(false);
            currentWeekWinsText.gameObject.SetActive(false);
            medalsWonText.gameObject.SetActive(false);
            diamondMedal.gameObject.SetActive(false);
            goldMedal.gameObject.SetActive(false);
            silverMedal.gameObject.SetActive(false);
            bronzeMedal.gameObject.SetActive(false);
        }

        // The PlayerPrefs flag fires the first-time event only on the first recorded visit; the
        // total-visit event fires on every enable.
        if(PlayerPrefs.GetInt("ProfileScreenVisited.IsSet", 0)==0){
            PlayerPrefs.SetInt("ProfileScreenVisited.IsSet", 1);
            Firebase.Analytics.FirebaseAnalytics.LogEvent("ProfileScreenVisited_FirstTime");
        }
        Firebase.Analytics.FirebaseAnalytics.LogEvent("ProfileScreenTotalVisit");
    }

    public void GetProfilePic()
    {

        // A cache miss subscribes GetImage, which retries on each acquired image and unsubscribes
        // itself once this picture name is found.
        Sprite image=AvatarManager.Instance.GetImageFromDict( PlayersManager.Instance.PicName,true);
        if(image==null){
            AvatarManager.Instance.OnAcquiringAnImage+=GetImage;
        }else{
            profilePic.GetComponent<Image>().sprite=image;
            CheckFrame();
        }

    }

    public void GetImage(){

        Sprite image=AvatarManager.Instance.GetImageFromDict( PlayersManager.Instance.PicName,true);
        if(image!=null){
            profilePic.GetComponent<Image>().sprite=image;
            CheckFrame();
            AvatarManager.Instance.OnAcquiringAnImage-=GetImage;
        }

    }

	public void  CheckFrame(){
	}

    void OnAllPreviousResultsFetched() {

        GetTrophiesWon();
    }



    void OnRightArrowClicked() {
        modeNumber++;
        // Wraps from the last view back to the first: with three views, 2 + 1 becomes 0.
        if (modeNumber >= modeOrder.Length) {
            modeNumber = 0;
        }
        ChangeMode();
    }

    void GetTrophiesWon(){

        // The dictionary indexer throws KeyNotFoundException if any of the four medal keys is
        // missing.
        Dictionary<string,long> medalData= DatabaseWeeklyLeaderboard.Instance.GetMedals();
        diamondMedalWinsText.text=medalData["DiamondMedalCount"].ToString();
        goldMedalWinsText.text=medalData["GoldMedalCount"].ToString();
        silverMedalWinsText.text=medalData["SilverMedalCount"].ToString();
        bronzeMedalWinsText.text=medalData["BronzeMedalCount"].ToString();
    }


    void OnLeftArrowClicked() {
        modeNumber--;
        if (modeNumber < 0) {
            // Wraps the other way: stepping back from 0 lands on index 2, which is Blitz.
            modeNumber = modeOrder.Length - 1;
        }
        ChangeMode();
    }

    /// <summary>
    /// Fills the combined, classic and blitz fields; the weekly and streak texts, the mode label and
    /// the mode image show the selected mode.
    /// </summary>
    void ChangeMode() {
        
        // The mode name stays visible only for Overall; the Classic and Blitz branches clear it
        // and show a mode image instead.
        modeText.text = modeOrder[modeNumber].ToString();

        playedText.text = Metrics.Instance.TotalOnlineRandomGames.ToString();
        totalWinsText.text = Metrics.Instance.TotalOnlineRandomGameWins.ToString();

        if (modeOrder[modeNumber] == ScoreModes.Overall) {
		currentWeekWinsText.text=Metrics.Instance.WeeklyHighScore.ToString();
		currentWinStreakText.text=Metrics.Instance.CurrentWinningStreakCombined.ToString();
		longestWinStreakText.text=Metrics.Instance.BestWinningStreakCombined.ToString();
        foreach(GameObject g in ScoreModeImages)
        {
            g.SetActive(false);
        }
        }

        // Classic figures are totals minus Blitz; for example, 10 games with 3 Blitz games shows 7
        // Classic.
        playedTextClassic.text = (Metrics.Instance.TotalOnlineRandomGames - Metrics.Instance.BlitzOnlineRandomGames).ToString();

        no_of_2PgamesPlayed.text = Metrics.Instance.Total2PgamesPlayed.ToString();

        no_of_2PgamesWon.text = Metrics.Instance.Total2PgamesWins.ToString();

        no_of_4PgamesPlayed.text = Metrics.Instance.Total4PgamesPlayed.ToString();

        no_of_4PgamesWon.text = Metrics.Instance.Total4PgamesWins.ToString();

        score2P.text = Metrics.Instance.TotalTrophy2P.ToString();

        score4P.text = Metrics.Instance.TotalTrophy4P.ToString();

        scoreClassic.text = Metrics.Instance.TotalTrophyClassic.ToString();

        scoreBlitz.text = Metrics.Instance.TotalTrophyBlitz.ToString();

        // Shows the larger of the Firebase trophy total and the online random win count; for
        // example, 4 trophies with 6 wins shows 6.
        long Trophies=Metrics.Instance.TotalTrophiesFirebase;

        if(Trophies<Metrics.Instance.TotalOnlineRandomGameWins){
            Trophies=Metrics.Instance.TotalOnlineRandomGameWins;
        }

        string TrophyWord=" TROPHIES";
        // A count of 0 or 1 uses the singular word.
        if(Trophies<=1){
            TrophyWord=" TROPHY";
        }

        trophiesOverall.text = Trophies.ToString()+TrophyWord;

        totalWinsTextClassic.text = (Metrics.Instance.TotalOnlineRandomGameWins - Metrics.Instance.BlitzOnlineRandomGameWins).ToString();

        if (modeOrder[modeNumber] == ScoreModes.Classic) {
		currentWeekWinsText.text=Metrics.Instance.WeeklyHighScoreClassic.ToString();
		currentWinStreakText.text=Metrics.Instance.CurrentWinningStreakClassic.ToString();
		longestWinStreakText.text=Metrics.Instance.BestWinningStreakClassic.ToString();

        modeText.text = string.Empty;

        ScoreModeImages[0].SetActive(true);
        ScoreModeImages[1].SetActive(false);
        }

        playedTextBlitz.text = Metrics.Instance.BlitzOnlineRandomGames.ToString();

        totalWinsTextBlitz.text = Metrics.Instance.BlitzOnlineRandomGameWins.ToString();

        if (modeOrder[modeNumber] == ScoreModes.Blitz) {
		currentWeekWinsText.text=Metrics.Instance.WeeklyHighScoreBlitz.ToString();
		currentWinStreakText.text=Metrics.Instance.CurrentWinningStreakBlitz.ToString();
		longestWinStreakText.text=Metrics.Instance.BestWinningStreakBlitz.ToString();

        modeText.text = string.Empty;

        ScoreModeImages[1].SetActive(true);
        ScoreModeImages[0].SetActive(false);
        }

        // Logs one event per view change, named after the selected ScoreModes value.
        Firebase.Analytics.FirebaseAnalytics.LogEvent("ProfileScreenVisit_"+modeOrder[modeNumber].ToString());
    }

    /// <summary>
    /// Also selects the name input field so typing can start at once; the picture button opens the
    /// same screen without selecting it.
    /// </summary>
    void OnEditNameButtonClicked() {
        this.gameObject.SetActive(false);
        UiManager.Instance.nameScreen.SetActive(true);
        UiManager.Instance.nameScreen.GetComponent<NameScreenController>().nameField.Select();
    }


    void OnEditPictureButtonClicked() {
        this.gameObject.SetActive(false);
        UiManager.Instance.nameScreen.SetActive(true);
    }

    void OnBackButtonClicked() {
        this.gameObject.SetActive(false);
        UiManager.Instance.mainScreen.SetActive(true);
    }

    void OnDisable(){

    }



}
