/*
 * Acts as the hub for game state. It holds the current GameState, the mode and type, the player
 * list, a per-game ID and a list of recorded strings. Each transition method logs a Firebase
 * Analytics event, sets the state and then raises its matching C# event, so listeners already see
 * the new state. LevelManager hooks OnGameStart and OnGameEnd, and FTUEManager checks IsRunning
 * before writing its stored flags. The chat events and the screen methods change no game state.
 * Awake writes default settings to PlayerPrefs once per install.
 */
using UnityEngine;
using Firebase.Analytics;
using System;
using System.Collections.Generic;

public class GameStateManager : Core.Singleton<GameStateManager>
{
    public delegate void GameStateEvent();

    public event GameStateEvent OnFTUEStart;
    public event GameStateEvent OnFTUEEnd;
    public event GameStateEvent OnGameStart;
    public event GameStateEvent OnGamePause;
    public event GameStateEvent OnGameResume;
    public event GameStateEvent OnGameEnd;
    public event GameStateEvent OnScoreboardDisplay;
    public event GameStateEvent OnDoubleRoll;

    /// <summary>
    /// GameEnd and ScoreboardDisplay both set End, so code reading CurrentGameState cannot tell
    /// those two apart.
    /// </summary>
    public enum GameState
    {
        None,   // Game doesnt start until you click play
        FTUE,
        Running,
        Paused,
        End,
        ScoreboardDisplay
    }

    public enum GameType
    {
        Blitz,
        Normal
    }

    public enum GameMode
    {
        None,
        LocalSinglePlayer,
        LocalMultiPlayer,
        OnlineSpecific,
        OnlineRandom,
        OnlineRandomBot
    }

    /// <summary>
    /// Awake stores player counts as the number 2, not as these ordinals, where TwoPlayers is 0.
    /// </summary>
    public enum OnlineNumberOfPlayers
    {
        TwoPlayers,
        ThreePlayers,
        FourPlayers,
    }

    /// <summary>
    /// Empty until GameStart assigns a fresh GUID string for each game.
    /// </summary>
    string gameID = string.Empty;

    public string GameID
    {
        get { return gameID; }
        set { gameID = value; }
    }

    //! Current gsm be stored
    GameState currentGameState;

    //! Current game mode being played
    GameMode currentGameMode;

    public GameMode CurrentGameMode
    {
        get { return currentGameMode; }
        set { currentGameMode = value; }
    }

	//! Current game type being played
    GameType currentGameType;

	//! Default values for game type and online number of players, these values are also stored in the PlayerPrefs.GameType, PlayerPrefs.OnlineRandomNumberOfPlayers,PlayerPrefs.OnlineSpecificNumberOfPlayers
    OnlineNumberOfPlayers onlineRandomNumberOfPlayers;
    OnlineNumberOfPlayers onlineSpecificNumberOfPlayers;

    List<Player> players = new List<Player>();

    /// <summary>
    /// The getter hands out the live list, so callers can change the players in place. The setter
    /// replaces the list outright.
    /// </summary>
    public List<Player> Players
    {
        get { return players; }
        set { players = value; }
    }

    /// <summary>
    /// GameStart clears this flag. Nothing in this class sets it to true.
    /// </summary>
    bool isGameCompleted = false;

    public bool IsGameCompleted
    {
        get { return isGameCompleted; }
        set { isGameCompleted = value; }
    }

    /// <summary>
    /// GameEnd, ScoreboardDisplay and MainMenuDisplay clear this field, but IsRunning() answers
    /// from currentGameState instead.
    /// </summary>
    bool isRunning = false;

    bool isInFTUE;

    /// <summary>
    /// Filled through AddToRecording during a game and cleared by GameStart. GetRecording returns
    /// this same list, not a copy.
    /// </summary>
    private List<string> recording = new List<string>();

    public void AddToRecording(string flow)
    {
        recording.Add(flow);
    }

    public List<string> GetRecording()
    {
        return recording;
    }

    public bool headstart;
    /// <summary>
    /// GameStart resets this to true at the start of every game.
    /// </summary>
    public bool firstTap = true;
    public bool showReferralCreationUI;

    #region Accessors
	//! Get and set methods for the Current Game Type
    public GameType CurrentGameType
    {
        get { return currentGameType; }
        set { currentGameType = value; }
    }
	
	//! Get and set methods for the Online Random number of players
    public OnlineNumberOfPlayers OnlineRandomNumberOfPlayers
    {
        get { return onlineRandomNumberOfPlayers; }
        set { onlineRandomNumberOfPlayers = value; }
    }

	//! Get and set methods for the Online Specific number of players
    public OnlineNumberOfPlayers OnlineSpecificNumberOfPlayers
    {
        get { return onlineSpecificNumberOfPlayers; }
        set { onlineSpecificNumberOfPlayers = value; }
    }
    #endregion

    /// <summary>
    /// The state starts at None. On the first launch only, it becomes FTUE and the defaults are
    /// stored. On later launches the type and counts keep their enum defaults, Blitz and
    /// TwoPlayers, since nothing here reads them back.
    /// </summary>
    void Awake()
    {
        currentGameState = GameState.None;
        
        if (PlayerPrefs.GetInt("GameStateManager.Installed") < 1)
        {
        currentGameState = GameState.FTUE;
        currentGameType = GameType.Normal;
        OnlineRandomNumberOfPlayers = OnlineNumberOfPlayers.TwoPlayers;
        OnlineSpecificNumberOfPlayers = OnlineNumberOfPlayers.TwoPlayers;
        
        // Stored as the enum name and as the count 2, not as enum values.
        PlayerPrefs.SetString("GameType", "Normal");
        PlayerPrefs.SetInt("OnlineRandomNumberOfPlayers", 2);
        PlayerPrefs.SetInt("OnlineSpecificNumberOfPlayers", 2);

        // The marker is written after the defaults, so this block runs only while the key still
        // reads below 1.
        PlayerPrefs.SetInt("GameStateManager.Installed", 1);
        PlayerPrefs.Save();
        }
    }

    #region Game State Event Invokes
    public void FTUEStart()
    {
        FirebaseAnalytics.LogEvent("GameState_FTUEStart");
        currentGameState = GameState.FTUE;
        // Each raise is guarded against a null event, so a state change with no subscribers still
        // completes.
        if (OnFTUEStart != null)
            OnFTUEStart();
    }

    public void FTUEEnd()
    {
        FirebaseAnalytics.LogEvent("GameState_FTUEEnd");
        // Returns to None, the main-menu state. It marks the tutorial done through FTUEManager
        // before OnFTUEEnd fires, so listeners already read it as done.
        currentGameState = GameState.None;
        FTUEManager.Instance.FTUEDone();
        if (OnFTUEEnd != null)
            OnFTUEEnd();
    }

    public void GameStart()
    {
        FirebaseAnalytics.LogEvent("GameState_GameStart");

        // Per-game data is reset before the state becomes Running and OnGameStart fires. Listeners
        // therefore see a fresh ID and an empty recording.
        isGameCompleted = false;
        GameID = System.Guid.NewGuid().ToString();
        recording.Clear();
        firstTap = true;

        currentGameState = GameState.Running;
        if (OnGameStart != null)
            OnGameStart();
    }

    public void GamePause()
    {
        FirebaseAnalytics.LogEvent("GameState_GamePause");
        currentGameState = GameState.Paused;
        if (OnGamePause != null)
            OnGamePause();
    }

    public void GameResume()
    {
        FirebaseAnalytics.LogEvent("GameState_GameResume");

        // While the stored tutorial flag is not done, resuming returns to FTUE rather than
        // Running, so a paused tutorial comes back as the tutorial.
        if (!FTUEManager.Instance.IsFTUEDone)
            currentGameState = GameState.FTUE;
        else
            currentGameState = GameState.Running;

        if (OnGameResume != null)
            OnGameResume();
    }

    public void GameEnd()
    {
        FirebaseAnalytics.LogEvent("GameState_GameEnd");

        currentGameState = GameState.End;
        isRunning = false;
        if (OnGameEnd != null)
            OnGameEnd();
    }

    public void ScoreboardDisplay()
    {
        FirebaseAnalytics.LogEvent("GameState_ScoreboardDisplay");

        currentGameState = GameState.End;
        isRunning = false;
        if (OnScoreboardDisplay != null)
            OnScoreboardDisplay();
    }

    //These are not events, just handling flags for UI
    public void MainMenuDisplay()
    {
        // Sets state and flag without logging or raising any event.
        currentGameState = GameState.None;
        isRunning = false;
    }

    /// <summary>
    /// The settings and referral screens share one flag. Leaving either screen clears it, even if
    /// the other screen set it.
    /// </summary>
    public void OnSettingsScreen()
    {
        showReferralCreationUI = true;
    }

    public void OffSettingsScreen()
    {
        showReferralCreationUI = false;
    }

    public void OnReferralScreen()
    {
        showReferralCreationUI = true;
    }

    public void OffReferralScreen()
    {
        showReferralCreationUI = false;
    }

    public GameState CurrentGameState
    {
        get { return currentGameState; }
    }

    public bool IsInFTUE()
    {
            if (currentGameState == GameState.FTUE)
                return true;
            return false;
    }

    public bool IsRunning()
    {
            if (currentGameState == GameState.Running)
                return true;
            return false;
    }
    #endregion

    /// <summary>
    /// These events only forward to subscribers. They log nothing and leave the game state alone.
    /// </summary>
    public delegate void ChatEvent();
    public event ChatEvent OnEatingPawn;
    public event ChatEvent OnGettingSix;
    public event ChatEvent OnPacking;
    public event ChatEvent OnHumanChat;

    public void EatingPawn()
    {
        if (OnEatingPawn != null)
            OnEatingPawn();
    }
    public void GotSixOrOne()
    {
        if (OnGettingSix != null)
            OnGettingSix();
    }
    public void PackedAPawn()
    {
        if (OnPacking != null)
            OnPacking();
    }

    public void HumanSendChat()
    {
        if (OnHumanChat != null)
            OnHumanChat();
    }


    public void DoubleRollClicked()
    {
        if (OnDoubleRoll != null)
            OnDoubleRoll();
    }
}
