/*
 * Decides, once per enable, whether the end-of-game interstitial ad should be flagged. OnEnable
 * resets the per-game count and reads the ad settings and the stored elapsed time from
 * PlayerPrefs, falling back to GameConfig defaults. It then checks eligibility only in local
 * single-player and local multiplayer modes. When the player is eligible, the next Update sets
 * showGameEndAd on the main screen controller and clears startTimer, so the flag is raised once;
 * OnDisable writes the elapsed total back.
 */
using UnityEngine;

public class InGameAdsController : MonoBehaviour {

    private bool startTimer = false;
    private int timeFreq, adCapPerGame, timeAlreadyElapsedOverall, timesShownThisGame, timeElapsedThisGame;

    private float timerStartTime;

    void OnEnable ()
    {
        startTimer = false;
        timesShownThisGame = 0;
        timeFreq = PlayerPrefs.GetInt("InGameInterstitialAd.TimeFrequency", GameConfig.defaultInGameInterstitialAd_TimeFrequency);
		adCapPerGame = PlayerPrefs.GetInt("InGameInterstitialAd.AdCapPerGame", GameConfig.defaultInGameInterstitialAd_AdCapPerGame);
        timeAlreadyElapsedOverall = PlayerPrefs.GetInt("InGameInterstitialAd.TimerElapsed", 0);
        if(Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer
			|| Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer)
		{
			StartAdCounter ();
		}
    }

    void Update()
    {
        if (startTimer)
        {
            UiManager.Instance.mainScreen.GetComponent<MainScreenController>().showGameEndAd = true;
            this.startTimer = false;
        }
    }

    void StartAdCounter()
    {
        // Both minimums must be met: total play minutes and total games played, each read from
        // PlayerPrefs with a GameConfig default.
        if ((Core.Singleton<Metrics>.Instance.TotalPlayTime.TotalMinutes >= PlayerPrefs.GetInt("InGameInterstitialAd.MinimumTime", GameConfig.defaultInGameInterstitialAd_MinimumTime))
            && (Core.Singleton<Metrics>.Instance.TotalGames >= PlayerPrefs.GetInt("InGameInterstitialAd.MinimumGames", GameConfig.defaultInGameInterstitialAd_MinimumGames)))
        {
            // setup countdown
            timerStartTime = Time.realtimeSinceStartup;
            startTimer = true;
            UnityEngine.Debug.LogError("StartTimer" + startTimer);
        }
    }

    void OnDisable()
    {
        // The stored overall time is kept and this game's added; timeElapsedThisGame is never
        // assigned in this class, so it adds nothing.
        PlayerPrefs.SetInt("InGameInterstitialAd.TimerElapsed", timeAlreadyElapsedOverall + timeElapsedThisGame);
    }
}
