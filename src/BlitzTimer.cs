/*
 * Runs the countdown for online blitz games and ends the game when it runs out. OnEnable stamps
 * the UTC start, reads the duration in minutes from PlayerPrefs by player count and subscribes to
 * multiplayer sync. Update recomputes the remaining time each frame, shifts the start once by the
 * network offset, and fires the 60, 30 and 10 second animations, the leader banner and the audio
 * countdown. On expiry a timeout flag is raised by the local turn holder, the bot rule, a sync
 * message or a five-second buffer, and ShowWinnerScreen ranks players through SetUpResult and
 * Lost.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Core;

public class BlitzTimer : MonoBehaviour {

    /// <summary>
    /// UTC moment the countdown is measured from; reset in OnEnable and moved once by the sync
    /// offset in Update.
    /// </summary>
    public DateTime gameStartTime;
    public GameObject blitzTimer;
    public Text timer;
    public bool timerEnabled;
    private TimeSpan timeRemaining;
    /// <summary>
    /// The three displayed flags latch each warning animation so it fires once per enable; later
    /// warnings also set the earlier ones.
    /// </summary>
    private bool displayedSixtySeconds;
    private bool displayedThirtySeconds;
    private bool displayedCountDown;
    /// <summary>
    /// Raised by the local turn holder, the bot rule, the five-second buffer or a BlitzTimeOut sync
    /// key; Update only acts on it after expiry.
    /// </summary>
    private bool blitzTimeOut;
    /// <summary>
    /// Seconds accumulated after expiry while waiting for a timeout to arrive from the network.
    /// </summary>
    private float bufferTime;
    /// <summary>
    /// Duration in minutes, since Update passes it to AddMinutes; OnEnable overwrites it from
    /// PlayerPrefs.
    /// </summary>
    private float blitzGameTime = 3f;
    /// <summary>
    /// Guards the end sequence so ShowWinnerScreen starts once, and stops the audio countdown.
    /// </summary>
    private bool endGame;
    public GameObject timeUp;
    /// <summary>
    /// Next whole-second threshold for a countdown beep; counts down from 11.
    /// </summary>
    private int countDownTimeForAudio;

    /* Team Lead */
    public Text leadsText;
    public Image leadsBG;
    /// <summary>
    /// Latch for the leader banner so it shows once per 30-second mark.
    /// </summary>
    public bool thirtySecondsAlert;
    /// <summary>
    /// Indexed by the integer value of Utility.ColorChoices parsed from the leader's colour name.
    /// </summary>
    public Color[] colours;
    public bool timerSynced;
    private Player previousLeader;

    void OnEnable()
    {
        gameStartTime = DateTime.UtcNow;
        Multiplayer.Instance.OnSync += Core_Multiplayer_Instance_OnSync;
        timerEnabled = false;
        displayedSixtySeconds = false;
        displayedThirtySeconds = false;
        displayedCountDown = false;

        // Only the three online modes enable the timer; otherwise Update skips all of its work.
        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific)
        {
            timerEnabled = true;
        }
        blitzTimeOut = false;
        bufferTime = 0;
        endGame = false;
        timeUp.SetActive(false);

        // A player count not matched here keeps the previous blitzGameTime, which starts at 3.
        switch (Multiplayer.Instance.NoOfPlayers)
        {
            case Multiplayer.NoOfPlayersGame.Two:
                blitzGameTime = PlayerPrefs.GetFloat("BlitzTimer", GameConfig.defautBlitzTimer);
                break;
            case Multiplayer.NoOfPlayersGame.Three:
                blitzGameTime = PlayerPrefs.GetFloat("BlitzTimer_3p", GameConfig.defautBlitzTimer);
                break;
            case Multiplayer.NoOfPlayersGame.Four:
                blitzGameTime = PlayerPrefs.GetFloat("BlitzTimer_4p", GameConfig.defautBlitzTimer);
                break;
        }
        countDownTimeForAudio = 11;

        // Team Leads
        thirtySecondsAlert = false;
    }

    void Disable()
    {
        blitzTimer.SetActive(false);
        timerEnabled = false;
        timeUp.SetActive(false);
        Multiplayer.Instance.OnSync -= Core_Multiplayer_Instance_OnSync;
    }

    // Matches the subscription in OnEnable; Disable above is no engine message, so it never ran.
    void OnDisable()
    {
        Multiplayer.Instance.OnSync -= Core_Multiplayer_Instance_OnSync;
    }

    void BlinkLeadingPlayerPercentage()
    {
        Player leader = GetLeadingPlayer();
        if (leader == null)
        {
            return;
        }
        // Turns the leader's seat into a HUD slot relative to the local player's turn, wrapping at
        // 4; e.g. seat 1 with local turn 3 gives (1+4-3)%4 = 2.
        int playerHud = (leader.playerNo + 4 - (int)Multiplayer.Instance.playerTurnDict[Multiplayer.Instance.playerNo]) % 4;
        previousLeader = leader;
        UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().playerHUDs[playerHud].percentDoneText.gameObject.GetComponent<Animator>().SetTrigger("FinalAlert");
    }

    void Update()
    {
        if (timerEnabled && !GameStateManager.Instance.IsGameCompleted)
        {
            // Negative once time is up; e.g. a 3-minute game after 170 seconds leaves 10 seconds.
            timeRemaining = gameStartTime.AddMinutes(blitzGameTime) - DateTime.UtcNow;
            // Minutes and Seconds are the TimeSpan components, so negative values after expiry
            // clamp to 00:00.
            timer.text = String.Format("{0:00}:{1:00}", Mathf.Clamp(timeRemaining.Minutes, 0, 60), Mathf.Clamp(timeRemaining.Seconds, 0, 60));

            if (!timerSynced && !GamePlayManager.Instance.isThisARematch)
            {
                // Waits 5 seconds, then moves the start back by the reported difference once; a
                // difference of 2 makes the remaining time 2 seconds shorter. Rematches skip this.
                if ((DateTime.UtcNow - gameStartTime).TotalSeconds > 5)
                {
                    gameStartTime = gameStartTime.AddSeconds(-Multiplayer.Instance.blitzGameStartTimeDifference);
                    print(-Multiplayer.Instance.blitzGameStartTimeDifference + " start time difference");
                    timerSynced = true;
                }
            }

            // The checks run from the shortest threshold up and set the longer flags, so a timer
            // first seen at 20 seconds plays only Thirty, not Sixty as well.
            if (timeRemaining.TotalSeconds <= 11 && !displayedCountDown)
            {
                displayedCountDown = true;
                blitzTimer.GetComponent<Animator>().SetTrigger("Ten");
                BlinkLeadingPlayerPercentage();
                displayedThirtySeconds = true;
                displayedSixtySeconds = true;
            }

            if (timeRemaining.TotalSeconds < 30 && !displayedThirtySeconds)
            {
                displayedThirtySeconds = true;
                blitzTimer.GetComponent<Animator>().SetTrigger("Thirty");
                BlinkLeadingPlayerPercentage();
                displayedSixtySeconds = true;
            }

            if (timeRemaining.TotalSeconds < 60 && !displayedSixtySeconds)
            {
                displayedSixtySeconds = true;
                blitzTimer.GetComponent<Animator>().SetTrigger("Sixty");
                BlinkLeadingPlayerPercentage();
            }

            // Team Leads
            if (Mathf.Ceil((float)timeRemaining.TotalSeconds) % 30 == 0 && !thirtySecondsAlert && timeRemaining.TotalSeconds + 5 < (blitzGameTime * 60) && timeRemaining.TotalSeconds > 0)
            {
                thirtySecondsAlert = true;
                Player leader = GetLeadingPlayer();
                if (leader != null)
                {
                    leadsText.text = LanguageManager.Instance.Localise(leader.PlayerColour.ToString()) + " " + LanguageManager.Instance.Localise("Leads");
                    blitzTimer.GetComponent<Animator>().SetTrigger("Leads");
                    // Enum.Parse throws unless PlayerColour is a name in Utility.ColorChoices.
                    leadsText.color = colours[(int)Enum.Parse(typeof(Utility.ColorChoices), leader.PlayerColour)];
                    if (null != blitzTimer)
                    {
                        blitzTimer.GetComponent<TeamLeads>().currentColour = (int)Enum.Parse(typeof(Utility.ColorChoices), leader.PlayerColour);
                    }
                }
            }
            // Clears the latch about a second after a banner, e.g. 148.4 rounds to 149, and 149 %
            // 30 = 29, which is more than 5; no new banner comes before the next multiple of 30.
            if (Mathf.Ceil((float)timeRemaining.TotalSeconds) % 30 > 5)
            {
                thirtySecondsAlert = false;
            }

            // One beep per threshold crossed: at 10.98 seconds the threshold 11 beeps and drops to
            // 10, so the next beep waits for 10 seconds or less.
            if (timeRemaining.TotalSeconds <= countDownTimeForAudio && !endGame && timeRemaining.TotalSeconds > 0)
            {
                AudioManager.Instance.PlayCountDown();
                countDownTimeForAudio--;
            }
            // Expiry is handled only while GamePlayManager is not in move mode, so a move in
            // progress finishes first.
            if (timeRemaining.TotalSeconds < 0 && !GameStateManager.Instance.IsGameCompleted && GamePlayManager.Instance.gameMode != GamePlayManager.GameMode.move)
            {
                // Only the client whose player holds the turn sends the online timeout, and
                // blitzTimeOut keeps it to one send.
                if (PlayersManager.Instance.players[(int)PlayersManager.Instance.playerTurn] == PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor])
                {
                    if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific)
                    {
                        if (!blitzTimeOut)
                        {
                            Multiplayer.Instance.BlitzTimeOut();
                            blitzTimeOut = true;
                        }
                    }
                }
                // Bot games time out right away; other games wait up to 5 seconds of frame time
                // for the synced timeout before forcing it.
                if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot && !blitzTimeOut)
                {
                    blitzTimeOut = true;
                }
                else if (!blitzTimeOut)
                {
                    bufferTime += Time.deltaTime;
                    if (bufferTime > 5)
                    {
                        blitzTimeOut = true;
                    }
                }

                // endGame stops this block, the audio beeps and a second coroutine from running
                // again.
                if (blitzTimeOut && !endGame)
                {
                    timeUp.SetActive(true);
                    endGame = true;
                    GamePlayManager.Instance.GameTimedOut = true;
                    StartCoroutine(ShowWinnerScreen());
                }
            }

        }
    }

    IEnumerator ShowWinnerScreen()
    {
        // Hides the exit button and the confirmation screen so the player cannot leave during the
        // 2-second pause that shows the time-up banner.
        UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().exitButton.gameObject.SetActive(false);
        UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().confirmationScreen.gameObject.SetActive(false);
        Metrics.Instance.OneGameCompletedThisSession = true;
        yield return new WaitForSeconds(2f);
        if (Lost())
        {
            // Winner values are 1-based; the opponent seat comes from GameConfig.opponentPosDict.
            GamePlayManager.Instance.winner = GameConfig.opponentPosDict[(int)GamePlayManager.Instance.playerSelectedColor] + 1;
            if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
            {
                Metrics.Instance.CurrentWinningStreakBlitz = 0;
            }
        }
        // The room progress state is only set in the two networked room modes.
        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific)
            UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().SetRoomProgressState("Done");
        
        // SetUpResult writes placings but never Quitter, so the second Lost call below sees the
        // same quit state as the first.
        SetUpResult();
        if (!Lost())
        {
            GamePlayManager.Instance.winner = (int)GamePlayManager.Instance.playerSelectedColor + 1;
            if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
            {
                // Online random win stats are added only when the local player was ranked Winner
                // and the screen's winnerIndex is 0.
                if (PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult == GameResultEnum.Winner && UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerIndex == 0)
                {
                    GamePlayManager.Instance.AddAllStatsOnWinForOnlineRandom();
                }
            }
            else if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific)
            {
                if (PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult == GameResultEnum.Winner)
                {
                    Metrics.Instance.BlitzOnlineFriendsGameWins++;
                }
                NativeAchievementsManager.Instance.TrackSocialite();
            }
            else if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer)
            {
                if (PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult == GameResultEnum.Winner)
                {
                    Metrics.Instance.BlitzOfflineVSComputerGameWins++;
                }
            }
        }
        timeUp.SetActive(false);
        UiManager.Instance.winnerScreen.SetActive(true);
        UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().diceObject.diceParticles.SetActive(false);
    }
    void Core_Multiplayer_Instance_OnSync(ExitGames.Client.Photon.Hashtable properties)
    {
        // Any sync carrying this key counts, whatever its value; Update ends the game once the
        // time is also up.
        if (properties.ContainsKey("BlitzTimeOut"))
        {
            blitzTimeOut = true;
        }
    }
    /* Team Leads */
    private Player GetLeadingPlayer()
    {
        // Picks the non-Off player with the highest progression above 0, then counts every player
        // at that value, Off ones included. Any tie returns null, e.g. 40, 40, 10; when all are 0
        // the leader stays null.
        Player leadingPlayer = null;
        int highestProgression = 0;
        int count = 0;

        foreach (Player player in PlayersManager.Instance.players)
        {
            if (player.mode != PlayerMode.Off && player.playerProgression > highestProgression)
            {
                leadingPlayer = player;
                highestProgression = player.playerProgression;
            }
        }
        foreach (Player player in PlayersManager.Instance.players)
        {
            if (player.playerProgression == highestProgression)
            {
                count++;
            }
        }
        if (count > 1)
        {
            return null;
        }
        return leadingPlayer;
    }

    /// <summary>
    /// True only when the local player alone has the lowest progression among players who are
    /// active or have reached 100. 101 sits above any progression, and any Quitter makes it false.
    /// E.g. 30, 50, 30 gives a count of 2, so false.
    /// </summary>
    private bool Lost()
    {
        int lowestProgression = 101;
        int count = 0;

        foreach (Player player in PlayersManager.Instance.players)
        {
            if (player.GameResult == GameResultEnum.Quitter)
            {
                return false;
            }
            if (player.mode != PlayerMode.Off || player.playerProgression == 100)
            {
                if (player.playerProgression < lowestProgression)
                {
                    lowestProgression = player.playerProgression;
                }
            }
        }
        foreach (Player player in PlayersManager.Instance.players)
        {
            if ((player.mode != PlayerMode.Off || player.playerProgression == 100) && player.playerProgression == lowestProgression)
            {
                count++;
            }
        }

        if (PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].playerProgression == lowestProgression && count == 1)
        {
            return true;
        }

        return false;
    }

    private void SetUpResult()
    {
        // Caps how many players can be placed: the NoOfPlayers enum value plus 2.
        int noOfPlayers = (int)Multiplayer.Instance.NoOfPlayers + 2;

        // Distinct progressions of non-quitting players with a PlayerID, sorted high to low; each
        // index is one placing tier. It must not be empty, or the indexing below throws.
        List<int> progressionList = new List<int>();
        bool anyIsQuitter = false;
        foreach (Player player in PlayersManager.Instance.players)
        {
            if (player.GameResult != GameResultEnum.Quitter && player.PlayerID != null)
            {
                if (!progressionList.Contains(player.playerProgression))
                {
                    progressionList.Add(player.playerProgression);
                }
            }
            else if (player.GameResult == GameResultEnum.Quitter)
            {
                anyIsQuitter = true;
            }
        }


        progressionList.Sort();
        progressionList.Reverse();

        int firstCount = 0;
        int secondCount = 0;
        int thirdCount = 0;
        int fourthCount = 0;

        int tierIndex = 0;
        bool noMoreTiers = false;

        int resultCounter = 0;
        for(int p =0; p< progressionList.Count;++p)
        {
            print(progressionList[p]); 
        }
        foreach (Player player in PlayersManager.Instance.players)
        {
            // Top tier: every eligible player with the highest progression is a Winner, so ties
            // share first place.
            if ((player.playerProgression == progressionList[tierIndex]) && resultCounter < noOfPlayers && player.GameResult != GameResultEnum.Quitter && player.PlayerID != null)
            {
                player.GameResult = GameResultEnum.Winner;
                firstCount++;
                resultCounter++;
            }

        }
        tierIndex++;
        // Each later tier is filled only if one exists. tierIndex ends at the number of tiers, up
        // to 3, and with four tiers the fourth is marked Loser.
        if (tierIndex < progressionList.Count)
        {
            foreach (Player player in PlayersManager.Instance.players)
            {
                if ((player.playerProgression == progressionList[tierIndex]) && resultCounter < noOfPlayers && player.GameResult != GameResultEnum.Quitter && player.PlayerID != null)
                {
                    player.GameResult = GameResultEnum.FirstRunnerUp;
                    secondCount++;
                    resultCounter++;
                }

            }
        }
        else
        {
            noMoreTiers = true;
        }
        if (!noMoreTiers)
        {
            tierIndex++;
            if (tierIndex < progressionList.Count)
            {
                foreach (Player player in PlayersManager.Instance.players)
                {
                    if ((player.playerProgression == progressionList[tierIndex]) && resultCounter < noOfPlayers && player.GameResult != GameResultEnum.Quitter && player.PlayerID != null)
                    {
                        player.GameResult = GameResultEnum.SecondRunnerUp;
                        thirdCount++;
                        resultCounter++;
                    }

                }
            }
            else
            {
                noMoreTiers = true;
            }
        }
        if (!noMoreTiers)
        {
            tierIndex++;
            if (tierIndex < progressionList.Count)
            {
                foreach (Player player in PlayersManager.Instance.players)
                {
                    if ((player.playerProgression == progressionList[tierIndex]) && resultCounter < noOfPlayers && player.GameResult != GameResultEnum.Quitter && player.PlayerID != null)
                    {
                        player.GameResult = GameResultEnum.Loser;
                        fourthCount++;
                        resultCounter++;
                    }

                }
            }
        }
        int counterforAgonyLoser = 0;
        // A single tier means everyone tied: each player with a PlayerID gets Draw, the opponent
        // becomes winner and the online streak resets.
        if(tierIndex == 1)
        {
            foreach (Player player in PlayersManager.Instance.players)
            {
                if (player.PlayerID != null)
                { 
                player.GameResult = GameResultEnum.Draw;
                    GamePlayManager.Instance.winner = GameConfig.opponentPosDict[(int)GamePlayManager.Instance.playerSelectedColor] + 1;
                    if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
                    {
                        Metrics.Instance.CurrentWinningStreakBlitz = 0;
                    }
                }
            }
        }      
        else if (tierIndex == 2 && secondCount == 1)
        {
            foreach (Player player in PlayersManager.Instance.players)
            {
                if (player.playerProgression == progressionList[progressionList.Count - 1] && !anyIsQuitter && player.PlayerID != null)
                {
                    player.GameResult = GameResultEnum.Loser;
                }
                ++counterforAgonyLoser;
            }
        }
        else if (tierIndex == 3 && thirdCount == 1 && !anyIsQuitter)
        {
            foreach (Player player in PlayersManager.Instance.players)
            {
                if (player.playerProgression == progressionList[progressionList.Count - 1] && player.PlayerID != null)
                {
                    player.GameResult = GameResultEnum.Loser;
                }
                ++counterforAgonyLoser;
            }
        }
    }
}
