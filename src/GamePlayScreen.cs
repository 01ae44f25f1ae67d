/*
 * Runs one match of a four-colour board game for as long as this screen is active. OnEnable builds
 * the board, HUD and camera for the chosen mode and colour, subscribes to the network and
 * turn-change events, and replays any leaves already recorded in the Photon room. Update colours
 * the dice for the current turn and, in online modes, counts down the turn timer until SkipTurn
 * takes a life. The sync handler applies remote rolls, pawn moves, skips, chat and leaves. The
 * quit, disconnect and win paths all set each player's GameResult before swapping to the winner or
 * main screen, and OnDisable undoes the subscriptions and the board.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using static Utility;

public class GamePlayScreen : MonoBehaviour
{
    /// <summary>
    /// Pairs the foreground and background colours that one HUD slot takes; ChangeHUD hands a
    /// different combo to each slot depending on the local player's colour.
    /// </summary>
    [Serializable]
    public class ColorCombo
    {
        public Color fgColor;
        public Color bgColor;
    }

    /// <summary>
    /// Seconds allowed per turn. OnEnable overwrites it with the normal or blitz value, so this
    /// initializer only matters before the first enable.
    /// </summary>
    private float timePerTurn = GameConfig.turnTimerNormal;
    /// <summary>
    /// Extra seconds after timePerTurn before the turn is skipped. Between timePerTurn and
    /// timePerTurn + bufferTime input is locked but the skip has not fired yet.
    /// </summary>
    private float bufferTime = 1f;



    /// <summary>
    /// HUD slots in screen order. Slot 0 is the local player, and the other slots follow in turn
    /// order relative to it, which is what the "+ 4 - own turn" index arithmetic in this class
    /// relies on.
    /// </summary>
    public PlayerHUDController[] playerHUDs;
    public ColorCombo blueCombo;
    public ColorCombo yellowCombo;
    public ColorCombo greenCombo;
    public ColorCombo redCombo;

    /// <summary>
    /// Base dice colours per turn, applied to diceMaterial every frame in Update. Player1 uses
    /// yellow, Player2 green, Player3 blue and Player4 red.
    /// </summary>
    public Color greenColor;
    public Color redColor;
    public Color yellowColor;
    public Color blueColor;

    /// <summary>
    /// Emission colours written to the dice material's "_Emission" property alongside the matching
    /// base colour.
    /// </summary>
    public Color greenEmissionColor;
    public Color redEmissionColor;
    public Color yellowEmissionColor;
    public Color blueEmissionColor;

    public Material diceMaterial;
    public GameObject mainCamera;
    public GameObject timerParent;
    public Image timerColor;

    /// <summary>
    /// Board instance created from a Resources prefab in OnEnable and destroyed in OnDisable, so
    /// exactly one board exists per enable.
    /// </summary>
    private GameObject grid;
    public Text status;

    private GameObject highlight;
    private GameObject player1Highlight;
    private GameObject player2Highlight;
    private GameObject player3Highlight;
    private GameObject player4Highlight;

    /// <summary>
    /// These are reassigned in OnEnable by tag search, so values set in the Inspector are replaced.
    /// The index loops in OnPlayerChange and StopAllPulsate walk all four arrays with
    /// yellowBase.Length, so the four tag groups are expected to hold the same number of objects.
    /// </summary>
    public GameObject[] yellowBase;
    public GameObject[] greenBase;
    public GameObject[] redBase;
    public GameObject[] blueBase;

    private float time;

    public Button exitButton;

    /// <summary>
    /// Realtime timestamp at which the current turn's countdown began. It is reset whenever the
    /// turn changes or ResetTimerOnContinousTurn is called.
    /// </summary>
    private float timerStartTime = 0;
    /// <summary>
    /// Turns the countdown on. It is set only after the intro animation in online modes, and
    /// cleared by quit, skip-out and OnDisable.
    /// </summary>
    private bool startTimer = false;

    /// <summary>
    /// One-shot guard so SkipTurn fires once per turn. It is armed on a turn change and disarmed
    /// when the skip fires.
    /// </summary>
    private bool canSkipTurn = false;

    /// <summary>
    /// Turn the countdown was last started for. Update compares it with the live turn to detect a
    /// change, and Null forces a restart on the first timed frame.
    /// </summary>
    private PlayersManager.Turn timerTurn = PlayersManager.Turn.Null;

    public GameObject confirmationScreen;
    public Button yesButton;
    public Button noButton;

    // VS screen
    public Text playerName;
    public Text opponentName;
    public Image playerBanner;
    public Image opponentBanner;
    public Sprite[] colorBanners;

    public GameObject vsGameTextAnim;
    public GameObject startGameTextAnim;

    // Winners
    public GameObject Confetti;
    public GameObject[] completeOverlay;
    public GameObject[] winnerPos;
    public GameObject[] winnerStandings;
    /// <summary>
    /// Standing used by QuitGameAndScreen to pick the opponent's result. OnEnable resets it to 0,
    /// and any other value comes from outside this class.
    /// </summary>
    public int winnerIndex;

    public GameObject normalBoard;
    public GameObject blitzBoard;

    public Text versionText;

    /// <summary>
    /// Realtime at which the app was paused, compared against Photon's BackgroundTimeout on resume.
    /// </summary>
    private float timerForBackGround = 0;
    private bool initiateBotQuit;
    private int timeBotQuit;

    public GameObject coinCount;
    public GameObject blitzTimer;

    public Vector3[] normalBoardWinnerPositions;
    public Vector3[] blitzBoardWinnerPositions;
    public GameObject inGameNotifications;

    public GameObject killFX;

    public Dice diceObject;

    /// <summary>
    /// Handle of the connectivity-check coroutine started only in OnlineRandomBot mode.
    /// </summary>
    public Coroutine checkinternet;

    public bool CanSkipTurn
    {
        get { return canSkipTurn; }
        set { canSkipTurn = value; }
    }
    public GameObject noValidMoves;
    public GameObject doubleDiceOneInvalid, doubleDiceTwoInvalid;

    /// <summary>
    /// Button listeners are added once per instance here rather than in OnEnable, so re-enabling
    /// the screen does not stack duplicate handlers.
    /// </summary>
    void Awake()
    {
        exitButton.onClick.AddListener(OnExitButtonClicked);
        yesButton.onClick.AddListener(OnYesButtonClicked);
        noButton.onClick.AddListener(OnNoButtonClicked);
    }

    /// <summary>
    /// Escape toggles the quit confirmation: it opens it if hidden and acts as "No" if shown. It is
    /// ignored once the game has timed out.
    /// </summary>
    void Update()
    {
        // For PC: press ESC to quit game

        if (Input.GetKeyDown(KeyCode.Escape) && GamePlayManager.Instance.GameTimedOut == false)
        {
            if (!confirmationScreen.activeInHierarchy)
                OnExitButtonClicked();
            else
                OnNoButtonClicked();
        }

        // A turn change while the timer runs restarts the countdown from now, re-arms the skip and
        // unlocks input for the new turn.
        if (timerTurn != PlayersManager.Instance.playerTurn && startTimer)
        {
            timerTurn = PlayersManager.Instance.playerTurn;
            timerStartTime = Time.realtimeSinceStartup;
            canSkipTurn = true;
            GamePlayManager.Instance.disablePlayerInput = false;
        }

        // Change dice color based on player turn
        switch (PlayersManager.Instance.playerTurn)
        {
            case PlayersManager.Turn.Player1:
                diceMaterial.SetColor("_Color", yellowColor);
                diceMaterial.SetColor("_Emission", yellowEmissionColor);
                diceObject.UpdateDiceTimerColour(yellowColor);
                break;
            case PlayersManager.Turn.Player2:
                diceMaterial.SetColor("_Color", greenColor);
                diceMaterial.SetColor("_Emission", greenEmissionColor);
                diceObject.UpdateDiceTimerColour(greenColor);
                break;
            case PlayersManager.Turn.Player3:
                diceMaterial.SetColor("_Color", blueColor);
                diceMaterial.SetColor("_Emission", blueEmissionColor);
                diceObject.UpdateDiceTimerColour(blueColor);
                break;
            case PlayersManager.Turn.Player4:
                diceMaterial.SetColor("_Color", redColor);
                diceMaterial.SetColor("_Emission", redEmissionColor);
                diceObject.UpdateDiceTimerColour(redColor);
                break;
        }


        // Worked example with a 10 s turn: at 4 s elapsed the dice timer shows 1 - 4/10 = 0.6.
        // Input locks after 10 s and SkipTurn runs after 11 s. The skip check comes first, so once
        // it disarms canSkipTurn the lock line no longer reapplies in that frame. The value passed
        // to UpdateDiceTimer keeps falling below zero past the limit. realtimeSinceStartup is
        // used, so Time.timeScale does not slow the countdown.
        if (startTimer)
        {
            if (Time.realtimeSinceStartup - timerStartTime > timePerTurn + bufferTime && canSkipTurn)
            {
                print("skipTurn");
                canSkipTurn = false;
                SkipTurn();
            }

            if (Time.realtimeSinceStartup - timerStartTime > timePerTurn && canSkipTurn)
                GamePlayManager.Instance.disablePlayerInput = true;

            // Timer event
            diceObject.UpdateDiceTimer(1f - ((Time.realtimeSinceStartup - timerStartTime) / timePerTurn));
        }
    }

    void OnEnable()
    {
        // Registers this object with PlayersManager under screenEnabledOnApplicationPause; the
        // field's use lies outside this class.
        PlayersManager.Instance.screenEnabledOnApplicationPause = this.gameObject;

        // Each subscription here is removed in OnDisable. The handlers also return early when the
        // object is inactive.
        Multiplayer.Instance.OnOtherPlayerQuit += Core_Multiplayer_Instance_OnPlayerQuit;
        Multiplayer.Instance.OnSync += Core_Multiplayer_Instance_OnSync;
        Multiplayer.Instance.OnSelfDisconnect += Core_Multiplayer_Instance_OnSelfDisconnect;
        GamePlayManager.Instance.OnPlayerChange += OnPlayerChange;

        UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayPercentage = true;
        exitButton.gameObject.SetActive(true);

        // Board type decides the visible board, the turn length, the board prefab and where the
        // winner badges and overlays sit.
        bool isNormalBoard = GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Normal;
        normalBoard.SetActive(isNormalBoard);
        blitzBoard.SetActive(!isNormalBoard);
        blitzTimer.SetActive(false);
        if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Normal)
        {
            timePerTurn = GameConfig.turnTimerNormal;
        }
        else
        {
            timePerTurn = GameConfig.turnTimerBlitz;
        }
        // Border objects are found by tag before OnPlayerChange runs at the end of this method,
        // since the pulsing loops read these arrays.
        yellowBase = GameObject.FindGameObjectsWithTag("YellowBorder");
        greenBase = GameObject.FindGameObjectsWithTag("GreenBorder");
        redBase = GameObject.FindGameObjectsWithTag("RedBorder");
        blueBase = GameObject.FindGameObjectsWithTag("BlueBorder");

        if (isNormalBoard)
        {
            // The clone is renamed "Grid" below so lookups by that name find it whichever prefab
            // was loaded. winnerPos, completeOverlay and both position arrays must each have at
            // least four entries.
            grid = Instantiate(Resources.Load("Prefabs/Grid")) as GameObject;

            for (int i = 0; i < 4; i++)
            {
                winnerPos[i].GetComponent<RectTransform>().anchoredPosition = normalBoardWinnerPositions[i];
                completeOverlay[i].GetComponent<RectTransform>().anchoredPosition = normalBoardWinnerPositions[i];
            }
        }
        else
        {
            grid = Instantiate(Resources.Load("Prefabs/Grid_Blitz")) as GameObject;

            for (int i = 0; i < 4; i++)
            {
                winnerPos[i].GetComponent<RectTransform>().anchoredPosition = blitzBoardWinnerPositions[i];
                completeOverlay[i].GetComponent<RectTransform>().anchoredPosition = blitzBoardWinnerPositions[i];
            }
        }

        grid.name = "Grid";

        versionText.text = string.Empty;

        timeBotQuit = 0;
        initiateBotQuit = false;

        GamePlayManager.Instance.disablePlayerInput = false;
        UiManager.Instance.winnerScreen.SetActive(false);
        CPU.Instance.isThrow = false;

        canSkipTurn = false;
        timerTurn = PlayersManager.Turn.Null;

        // Every mode except local two-player orients camera, HUD and dice around the colour the
        // player picked, and shows the stored coin count. Local two-player always orients around
        // yellow and hides coins.
        if (GameStateManager.Instance.CurrentGameMode != GameStateManager.GameMode.LocalMultiPlayer)
        {
            exitButton.GetComponent<RectTransform>().anchoredPosition = new Vector3(95, 55, 0);
            exitButton.GetComponent<RectTransform>().sizeDelta = new Vector2(37, 37);
            ChangePosition1Color(GamePlayManager.Instance.playerSelectedColor);

            coinCount.SetActive(true);
            coinCount.transform.Find("CoinCount/Count").GetComponent<Text>().text = PlayerPrefs.GetInt("CoinCount").ToString();
        }
        else // local two player
        {
            exitButton.GetComponent<RectTransform>().anchoredPosition = new Vector3(14, 14, 0);
            exitButton.GetComponent<RectTransform>().sizeDelta = new Vector2(60, 60);
            ChangePosition1Color(Utility.ColorChoices.Yellow);

            coinCount.SetActive(false);
        }
        // StartGame is called after the camera and HUD are oriented, but before the timer UI and
        // intro animation are set up.
        GamePlayManager.Instance.StartGame();
        PulsatingColorManager.Instance.StopAllPulsatingObjects();

        // Only the online modes show the timer; the bot mode also starts polling connectivity.
        // startTimer itself stays false until DoStartGameTextAnim finishes, so the intro does not
        // count against the first turn.
        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific)
        {
            timerParent.SetActive(true);
            timerColor.fillAmount = 1f;
            if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz)
            {
                blitzTimer.SetActive(true);
            }
        }
        else if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
        {
            checkinternet = StartCoroutine(CheckInternetConnection());
            timerParent.SetActive(true);
            timerColor.fillAmount = 1f;
            if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz)
            {
                blitzTimer.SetActive(true);
            }
        }
        else
        {
            timerParent.SetActive(false);
            startTimer = false;
        }

        confirmationScreen.SetActive(false);
        UiManager.Instance.winnerScreen.SetActive(false);

        // The roll button stays disabled until the intro animation re-enables it.
        transform.Find("Dice/SingleDiceButton").gameObject.GetComponent<Button>().interactable = false;

        StartCoroutine(DoStartGameTextAnim());

        Confetti.SetActive(false);
        for (int i = 0; i < 4; i++)
            completeOverlay[i].SetActive(false);
        for (int i = 0; i < winnerStandings.Length; i++)
        {
            winnerStandings[i].SetActive(false);
        }
        winnerIndex = 0;

        AudioManager.Instance.StopMusic();

        // Publishes this player's status and room version for peers. ComparePlayerVersion and the
        // other-player-quit handler read the peer's copies of these keys.
        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom ||
            GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific)
        {
            SetRoomProgressState("InProgress");
            SetRoomProperty(3);
        }

        killFX.SetActive(false);
        // bool.Parse throws if the stored string is not "true" or "false". While the rules
        // notification is not marked done, each local game increments NoCustomRulesGames.
        bool rulesFTUENotificationCompleted = bool.Parse(PlayerPrefs.GetString("Show_RulesFTUENotification", "false"));
        int noCustomRulesGames = PlayerPrefs.GetInt("NoCustomRulesGames", 0);

        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer ||
    GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer)
        {
            if (!rulesFTUENotificationCompleted)
            {
                noCustomRulesGames++;
                PlayerPrefs.SetInt("NoCustomRulesGames", noCustomRulesGames);
            }
        }


        int noOfPlayersLeftTheGame = 0;
        // Replays leaves recorded before this screen opened, such as on re-entering a room.
        // SetPlayerOff ignores players already Off, so a later sync of the same key does nothing
        // twice. Any recorded leave also hides the revenge/rematch button.
        if (PhotonNetwork.inRoom)
        {
            if (PhotonNetwork.room.CustomProperties.ContainsKey("Player1Left"))
            {
                int playerNo = ToPlayerNo(PhotonNetwork.room.CustomProperties["Player1Left"]);
                UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayRevengeRematchButton = false;
                SetPlayerOff(playerNo);
                noOfPlayersLeftTheGame++;
            }

            if (PhotonNetwork.room.CustomProperties.ContainsKey("Player2Left"))
            {
                int playerNo = ToPlayerNo(PhotonNetwork.room.CustomProperties["Player2Left"]);
                UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayRevengeRematchButton = false;
                SetPlayerOff(playerNo);
                noOfPlayersLeftTheGame++;
            }

            if (PhotonNetwork.room.CustomProperties.ContainsKey("Player3Left"))
            {
                int playerNo = ToPlayerNo(PhotonNetwork.room.CustomProperties["Player3Left"]);
                UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayRevengeRematchButton = false;
                SetPlayerOff(playerNo);
                noOfPlayersLeftTheGame++;
            }

            if (PhotonNetwork.room.CustomProperties.ContainsKey("Player4Left"))
            {
                int playerNo = ToPlayerNo(PhotonNetwork.room.CustomProperties["Player4Left"]);
                UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayRevengeRematchButton = false;
                SetPlayerOff(playerNo);
                noOfPlayersLeftTheGame++;
            }
            Debug.Log("number of players left = " + noOfPlayersLeftTheGame);

            // When the leave count reaches the threshold derived from NoOfPlayers, the local
            // player is declared winner without percentage display, and the winner screen follows
            // after a 2 s delay.
            if (noOfPlayersLeftTheGame >= (int)Multiplayer.Instance.NoOfPlayers + 1)
            {
                PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult = GameResultEnum.Winner;
                UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayPercentage = false;

                if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom ||
                    GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
                {
                    GamePlayManager.Instance.AddAllStatsOnWinForOnlineRandom();
                }

                StartCoroutine(ShowWinnerScreen());
            }

            // Insufficient-player quitting is allowed only while no slot is a MultiplayerBot; any
            // bot keeps the match running.
            Multiplayer.Instance.canQuitDueToInsufficientPlayers = true;
            for (int i = 0; i < 4; i++)
            {
                if (PlayersManager.Instance.players[i].mode == PlayerMode.MultiplayerBot)
                {
                    Multiplayer.Instance.canQuitDueToInsufficientPlayers = false;
                }
            }
        }

        // Called directly because no player-change event has fired yet for the opening turn. It
        // positions the dice and starts the border pulse.
        OnPlayerChange();

        GameStateManager.Instance.GameStart();

        for (int i = 0; i < 4; i++)
        {
            print(PlayersManager.Instance.players[i].mode.ToString());
        }
        // If the opening turn belongs to a player already switched Off, for example a leaver
        // replayed above, the turn is passed on immediately.
        if (PlayersManager.Instance.players[(int)PlayersManager.Instance.playerTurn].mode == PlayerMode.Off)
        {
            GamePlayManager.Instance.ChangePlayer();
        }
    }



    /// <summary>
    /// Accepts only a boxed int from 0 to 3 and maps anything else to -1. For example, 5 or the
    /// string "2" both give -1, which SetPlayerOff rejects.
    /// </summary>
    private static int ToPlayerNo(object value)
    {
        return value is int && (int)value >= 0 && (int)value < 4 ? (int)value : -1;
    }

    /// <summary>
    /// Network player numbers are translated to turn slots through playerTurnDict before indexing
    /// players. A non-int or out-of-range pawn index is ignored rather than throwing.
    /// </summary>
    private static void SyncRemotePawn(int playerNo, object pawnValue)
    {
        var pawns = PlayersManager.Instance.players[(int)Multiplayer.Instance.playerTurnDict[playerNo]].pawns;
        int pawnIndex = pawnValue is int ? (int)pawnValue : -1;
        if (pawns != null && pawnIndex >= 0 && pawnIndex < ((ICollection)pawns).Count)
        {
            pawns[pawnIndex].GetComponent<Pawn>().SyncPawn();
        }
    }

    /// <summary>
    /// Marks a network player as left. It acts only once per player, because it skips players
    /// already Off, and never after the winner screen is shown. A player who already has a result
    /// keeps it; otherwise they become Quitter, lose their HUD lives and pawns, and the turn moves
    /// on if it was theirs.
    /// </summary>
    public void SetPlayerOff(int playerNo)
    {
        if (playerNo < 0 || playerNo >= 4)
            return;

        if (PlayersManager.Instance.players[(int)Multiplayer.Instance.playerTurnDict[playerNo]].mode != PlayerMode.Off && !UiManager.Instance.winnerScreen.activeInHierarchy)
        {
            PlayersManager.Instance.players[(int)Multiplayer.Instance.playerTurnDict[playerNo]].mode = PlayerMode.Off;

            if (PlayersManager.Instance.players[(int)Multiplayer.Instance.playerTurnDict[playerNo]].GameResult == GameResultEnum.Null)
            {
                PlayersManager.Instance.players[(int)Multiplayer.Instance.playerTurnDict[playerNo]].GameResult = GameResultEnum.Quitter;
                RemovePawnsPlayerLeft(Multiplayer.Instance.playerTurnDict[playerNo]);

                if (PlayersManager.Instance.playerTurn == Multiplayer.Instance.playerTurnDict[playerNo])
                    GamePlayManager.Instance.ChangePlayer();
            }

            Multiplayer.Instance.canQuitDueToInsufficientPlayers = true;
            for (int i = 0; i < 4; i++)
            {
                if (PlayersManager.Instance.players[i].mode == PlayerMode.MultiplayerBot)
                {
                    Multiplayer.Instance.canQuitDueToInsufficientPlayers = false;
                }
            }

            // With fewer than two Photon players and no bot, the match ends in the local player's
            // favour. Unlike the OnEnable path, the winner screen appears at once, with the
            // leaver's name.
            if (PhotonNetwork.playerList.Length < 2 && Multiplayer.Instance.canQuitDueToInsufficientPlayers == true)
            {
                // Also marks as Quitter any other slot sharing the leaver's PlayerID that has no
                // result yet.
                for (int i = 0; i < 4; i++)
                {
                    if (PlayersManager.Instance.players[i].PlayerID == PlayersManager.Instance.players[(int)Multiplayer.Instance.playerTurnDict[playerNo]].PlayerID)
                    {
                        if (PlayersManager.Instance.players[i].GameResult == GameResultEnum.Null)
                        {
                            print(PlayersManager.Instance.players[i].GameResult.ToString());
                            PlayersManager.Instance.players[i].GameResult = GameResultEnum.Quitter;
                        }
                    }
                }

                PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult = GameResultEnum.Winner;
                UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayPercentage = false;

                if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom ||
                    GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
                {
                    GamePlayManager.Instance.AddAllStatsOnWinForOnlineRandom();
                }

                if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific)
                {
                    if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz)
                    {
                        Metrics.Instance.BlitzOnlineFriendsGameWins = Metrics.Instance.BlitzOnlineFriendsGameWins + 1;
                    }
                }
                NativeAchievementsManager.Instance.TrackSocialite();

                UiManager.Instance.gamePlayScreen.SetActive(false);
                UiManager.Instance.winnerScreen.SetActive(true);
                UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().DisplayLeaverText(PlayersManager.Instance.players[(int)Multiplayer.Instance.playerTurnDict[playerNo]].name);
            }
        }
    }

    /// <summary>
    /// Converts the quitter's turn to a HUD slot relative to the local player. For example, with
    /// own turn 2 and quitter 0 the slot is 0 + 4 - 2 = 2. With own turn 0 and quitter 3 it is 7,
    /// wrapped to 3.
    /// </summary>
    private void RemovePawnsPlayerLeft(PlayersManager.Turn turn)
    {
        int quitterHudIndex = (int)turn + 4 - (int)Multiplayer.Instance.playerTurnDict[Multiplayer.Instance.playerNo];

        if (quitterHudIndex > 3)
        {
            quitterHudIndex -= 4;
        }

        // Removes lives until RemoveLife reports none left, so the HUD shows zero however many
        // remained.
        int livesRemaining = playerHUDs[quitterHudIndex].RemoveLife();

        while (livesRemaining > 0)
        {
            livesRemaining = playerHUDs[quitterHudIndex].RemoveLife();
        }

        // The overlay is reached through UiManager's game-play screen rather than this instance's
        // own field. It is then marked with an X.
        UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().completeOverlay[quitterHudIndex].SetActive(true);
        UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().completeOverlay[quitterHudIndex].GetComponent<Overlay>().EnableX();

        // Pawns are hidden, not destroyed, and null entries are skipped.
        foreach (GameObject pawn in PlayersManager.Instance.players[(int)turn].pawns)
        {
            if (pawn != null)
            {
                pawn.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Writes a per-player key such as "Player2Status" for playerNo 2. The other-player-quit
    /// handler treats a peer value of "Done" as a finished game.
    /// </summary>
    public void SetRoomProgressState(string gameState)
    {
        string key = "Player" + Multiplayer.Instance.playerNo + "Status";

        ExitGames.Client.Photon.Hashtable hash = new ExitGames.Client.Photon.Hashtable
        {
            { key, gameState }
        };

        PhotonNetwork.room.SetCustomProperties(hash);



    }

    /// <summary>
    /// Writes a per-player key such as "Player0RoomVersion". OnEnable always passes 3, and a peer
    /// reads it in ComparePlayerVersion.
    /// </summary>
    public void SetRoomProperty(int version)
    {
        string key = "Player" + Multiplayer.Instance.playerNo + "RoomVersion";
        ExitGames.Client.Photon.Hashtable hash = new ExitGames.Client.Photon.Hashtable
        {
            { key, version }
        };

        PhotonNetwork.room.SetCustomProperties(hash);
    }

    /// <summary>
    /// Local two-player shows the start text for 1.5 s, and other modes show the versus animation
    /// for 2.9 s. After that the roll button is enabled, both animations are hidden, and the turn
    /// timer starts in online modes.
    /// </summary>
    IEnumerator DoStartGameTextAnim()
    {
        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer)
        {
            startGameTextAnim.gameObject.SetActive(true);
            yield return new WaitForSeconds(1.5f);
        }
        else
        {
            vsGameTextAnim.gameObject.SetActive(true);
            vsGameTextAnim.GetComponent<Animator>().SetInteger("vsAnimValue", 0);
            yield return new WaitForSeconds(2.9f);
        }

        transform.Find("Dice/SingleDiceButton").gameObject.GetComponent<Button>().interactable = true;
        startGameTextAnim.gameObject.SetActive(false);
        vsGameTextAnim.gameObject.SetActive(false);

        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom ||
            GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific ||
            GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
        {
            startTimer = true;
        }
    }

    // Rotate camera based on the choice
    private void ChangePosition1Color(ColorChoices choice)
    {
        if (choice == ColorChoices.Green)
            mainCamera.transform.rotation = Quaternion.Euler(0, 0, 90);
        else if (choice == ColorChoices.Blue)
            mainCamera.transform.rotation = Quaternion.Euler(0, 0, 0);
        else if (choice == ColorChoices.Red)
            mainCamera.transform.rotation = Quaternion.Euler(0, 0, 270);
        else
            mainCamera.transform.rotation = Quaternion.Euler(0, 0, 180);

        print("choice" + choice);
        ChangeHUD(choice);
        ChangePlayerDicePositions(choice);
    }

    // Position HUD based on the choice
    private void ChangeHUD(ColorChoices choice)
    {
        if (choice == ColorChoices.Green)
        {
            playerHUDs[0].SetColor(greenCombo);
            playerHUDs[1].SetColor(blueCombo);
            playerHUDs[2].SetColor(redCombo);
            playerHUDs[3].SetColor(yellowCombo);
        }
        else if (choice == ColorChoices.Blue)
        {
            playerHUDs[0].SetColor(blueCombo);
            playerHUDs[1].SetColor(redCombo);
            playerHUDs[2].SetColor(yellowCombo);
            playerHUDs[3].SetColor(greenCombo);
        }
        else if (choice == ColorChoices.Red)
        {
            playerHUDs[0].SetColor(redCombo);
            playerHUDs[1].SetColor(yellowCombo);
            playerHUDs[2].SetColor(greenCombo);
            playerHUDs[3].SetColor(blueCombo);
        }
        else
        {
            playerHUDs[0].SetColor(yellowCombo);
            playerHUDs[1].SetColor(greenCombo);
            playerHUDs[2].SetColor(blueCombo);
            playerHUDs[3].SetColor(redCombo);
        }

        // Player numbers start at the choice's enum value and wrap after 3. For example, a value
        // of 2 labels slots 2, 3, 0, 1.
        int value = (int)choice;

        for (int i = 0; i < 4; i++)
        {
            playerHUDs[i].ChangePlayerNumber(value);
            value++;
            if (value > 3)
                value = 0;
        }
    }

    /// <summary>
    /// Gives each player slot one of two fixed dice anchors. The pattern rotates with the chosen
    /// colour, and OnPlayerChange moves the dice to the current player's anchor.
    /// </summary>
    private void ChangePlayerDicePositions(ColorChoices choice)
    {
        if (choice == ColorChoices.Green)
        {
            PlayersManager.Instance.players[0].dicePos = new Vector3(1, -461, 0);
            PlayersManager.Instance.players[1].dicePos = new Vector3(1, -461, 0);
            PlayersManager.Instance.players[2].dicePos = new Vector3(1, 502, 0);
            PlayersManager.Instance.players[3].dicePos = new Vector3(1, 502, 0);
        }
        else if (choice == ColorChoices.Blue)
        {
            PlayersManager.Instance.players[0].dicePos = new Vector3(1, 502, 0);
            PlayersManager.Instance.players[1].dicePos = new Vector3(1, -461, 0);
            PlayersManager.Instance.players[2].dicePos = new Vector3(1, -461, 0);
            PlayersManager.Instance.players[3].dicePos = new Vector3(1, 502, 0);
        }
        else if (choice == ColorChoices.Red)
        {
            PlayersManager.Instance.players[0].dicePos = new Vector3(1, 502, 0);
            PlayersManager.Instance.players[1].dicePos = new Vector3(1, 502, 0);
            PlayersManager.Instance.players[2].dicePos = new Vector3(1, -461, 0);
            PlayersManager.Instance.players[3].dicePos = new Vector3(1, -461, 0);
        }
        else
        {
            PlayersManager.Instance.players[0].dicePos = new Vector3(1, -461, 0);
            PlayersManager.Instance.players[1].dicePos = new Vector3(1, 502, 0);
            PlayersManager.Instance.players[2].dicePos = new Vector3(1, 502, 0);
            PlayersManager.Instance.players[3].dicePos = new Vector3(1, -461, 0);
        }
    }

    /// <summary>
    /// Runs at game start and on every turn change. All border pulses stop, the dice moves to the
    /// current player's anchor, and only the current player's borders pulse. A Null turn only stops
    /// the pulses.
    /// </summary>
    private void OnPlayerChange()
    {
        StopAllPulsate();

        if (PlayersManager.Instance.playerTurn != PlayersManager.Turn.Null)
        {
            transform.Find("Dice").GetComponent<RectTransform>().anchoredPosition = PlayersManager.Instance.players[(int)PlayersManager.Instance.playerTurn].dicePos;
            transform.Find("Dice").GetComponent<Dice>().UpdateDoubleRollUI();
        }

        // Pulsate
        switch (PlayersManager.Instance.playerTurn)
        {
            case PlayersManager.Turn.Player1:
                for (int i = 0; i < yellowBase.Length; i++)
                    yellowBase[i].GetComponent<GridPulsate>().ContinuousPulsate2();
                break;
            case PlayersManager.Turn.Player2:
                for (int i = 0; i < yellowBase.Length; i++)
                    greenBase[i].GetComponent<GridPulsate>().ContinuousPulsate2();
                break;
            case PlayersManager.Turn.Player3:
                for (int i = 0; i < yellowBase.Length; i++)
                    blueBase[i].GetComponent<GridPulsate>().ContinuousPulsate2();
                break;
            case PlayersManager.Turn.Player4:
                for (int i = 0; i < yellowBase.Length; i++)
                    redBase[i].GetComponent<GridPulsate>().ContinuousPulsate2();
                break;
        }
    }

    /// <summary>
    /// The four border arrays are walked with one index, so they are expected to be the same
    /// length.
    /// </summary>
    private void StopAllPulsate()
    {
        for (int i = 0; i < yellowBase.Length; i++)
        {
            yellowBase[i].GetComponent<GridPulsate>().StopContinuousPulsate();
            redBase[i].GetComponent<GridPulsate>().StopContinuousPulsate();
            greenBase[i].GetComponent<GridPulsate>().StopContinuousPulsate();
            blueBase[i].GetComponent<GridPulsate>().StopContinuousPulsate();
        }
    }

    /// <summary>
    /// Handles losing the local connection. The bot mode still shows percentages on the winner
    /// screen, and other modes do not. Quit runs the normal quit flow, Timeout does nothing here,
    /// and OutOfFocus or None return to the main screen with a message unless the winner screen is
    /// already up.
    /// </summary>
    private void Core_Multiplayer_Instance_OnSelfDisconnect(string Name)
    {
        if (!this.gameObject.activeInHierarchy)
            return;

        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
        {
            UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayPercentage = true;
        }
        else
        {
            UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayPercentage = false;
        }

        switch (Multiplayer.Instance.DisconnectReason)
        {
            case Multiplayer.DisconnectReasonEnum.Quit:
                QuitGameAndScreen();
                break;
            case Multiplayer.DisconnectReasonEnum.Timeout:
                break;
            case Multiplayer.DisconnectReasonEnum.OutOfFocus:
                if (!UiManager.Instance.winnerScreen.activeInHierarchy)
                {
                    UiManager.Instance.mainScreen.SetActive(true);
                    UiManager.Instance.gamePlayScreen.SetActive(false);
                    UiManager.Instance.alertScreen.gameObject.SetActive(true);
                    UiManager.Instance.alertScreen.DisplayMessage("Sorry! Game ended since player was away too long");
                }
                break;
            case Multiplayer.DisconnectReasonEnum.None:
                if (!UiManager.Instance.winnerScreen.activeInHierarchy)
                {
                    UiManager.Instance.mainScreen.SetActive(true);
                    UiManager.Instance.gamePlayScreen.SetActive(false);
                    UiManager.Instance.alertScreen.gameObject.SetActive(true);
                    UiManager.Instance.alertScreen.DisplayMessage("Sorry! Game ended due to network issues.");
                }
                break;
        }
    }

    /// <summary>
    /// Joins a named room; the empty first argument is passed unchanged.
    /// </summary>
    public void OnJoinClicked(string roomName)
    {
        Multiplayer.Instance.JoinGame(string.Empty, roomName);
    }

    /// <summary>
    /// Passing an empty room name as well is the random-join form used here.
    /// </summary>
    public void OnJoinRandomClicked()
    {
        Multiplayer.Instance.JoinGame(string.Empty, string.Empty);
    }

    /// <summary>
    /// Keys are taken from the changed properties, but values are read from the room's full custom
    /// properties. The leave keys go through SetPlayerOff, whose Off check makes repeated syncs
    /// harmless.
    /// </summary>
    private void Core_Multiplayer_Instance_OnSync(ExitGames.Client.Photon.Hashtable properties)
    {
        if (!this.gameObject.activeInHierarchy)
            return;

        if (properties.ContainsKey("Player1Left"))
        {
            int playerNo = ToPlayerNo(PhotonNetwork.room.CustomProperties["Player1Left"]);
            SetPlayerOff(playerNo);
        }

        if (properties.ContainsKey("Player2Left"))
        {
            int playerNo = ToPlayerNo(PhotonNetwork.room.CustomProperties["Player2Left"]);
            SetPlayerOff(playerNo);
        }

        if (properties.ContainsKey("Player3Left"))
        {
            int playerNo = ToPlayerNo(PhotonNetwork.room.CustomProperties["Player3Left"]);
            SetPlayerOff(playerNo);
        }

        if (properties.ContainsKey("Player4Left"))
        {
            int playerNo = ToPlayerNo(PhotonNetwork.room.CustomProperties["Player4Left"]);
            SetPlayerOff(playerNo);
        }

        // A left-room name other than the local player's name ends the match with the local player
        // as winner and the opposing slot from opponentPosDict as Quitter. The return skips any
        // turn data in the same update.
        if (properties.ContainsKey("PlayerLeftRoom"))
        {
            object name = null;
            bool isPlayerLeft = PhotonNetwork.room.customProperties.TryGetValue("PlayerLeftRoom", out name);
            if (isPlayerLeft && name != null)
            {
                string pName = name.ToString();
                if (pName != PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].name)
                {
                    PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult = GameResultEnum.Winner;
                    PlayersManager.Instance.players[GameConfig.opponentPosDict[(int)GamePlayManager.Instance.playerSelectedColor]].GameResult = GameResultEnum.Quitter;
                    UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayPercentage = false;

                    if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom ||
                        GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
                    {
                        GamePlayManager.Instance.AddAllStatsOnWinForOnlineRandom();
                    }

                    if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific)
                    {
                        if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz)
                        {

                            Metrics.Instance.BlitzOnlineFriendsGameWins = Metrics.Instance.BlitzOnlineFriendsGameWins + 1;

                        }
                        NativeAchievementsManager.Instance.TrackSocialite();
                    }

                    confirmationScreen.SetActive(false);
                    UiManager.Instance.winnerScreen.SetActive(true);
                    return;
                }
            }

        }

        // Turn data is applied only for a valid player number, and only when it names another
        // player, so the local player's own updates are not replayed.
        int turnPlayerNo = properties.ContainsKey("Turn") ? ToPlayerNo(properties["Turn"]) : -1;
        if (turnPlayerNo >= 0)
        {
            Multiplayer.Instance.currentTurn = turnPlayerNo;
            if (turnPlayerNo != Multiplayer.Instance.playerNo)
            {
                if (properties.ContainsKey("DiceNo"))
                {
                    object diceNo = PhotonNetwork.room.customProperties["DiceNo"];
                    if (diceNo is int)
                    {
                        diceObject.OnRemotePlayerRolledDice((int)diceNo);
                    }
                }

                // Pawn updates are keyed by network player number and applied in the order 0, 2,
                // 1, 3.
                if (properties.ContainsKey("Player0"))
                {
                    SyncRemotePawn(0, PhotonNetwork.room.customProperties["Player0"]);
                }

                if (properties.ContainsKey("Player2"))
                {
                    SyncRemotePawn(2, PhotonNetwork.room.customProperties["Player2"]);
                }

                if (properties.ContainsKey("Player1"))
                {
                    SyncRemotePawn(1, PhotonNetwork.room.customProperties["Player1"]);
                }

                if (properties.ContainsKey("Player3"))
                {
                    SyncRemotePawn(3, PhotonNetwork.room.customProperties["Player3"]);
                }

                // A remote skip costs that player one life on their relative HUD slot, resets the
                // game mode to dice, and passes the turn. If it was their last life in a
                // two-player game, the local player wins and the winner screen follows after 2 s.
                if (properties.ContainsKey("Skip"))
                {
                    Debug.Log("remote player skipped");

                    print(Multiplayer.Instance.playerTurnDict[turnPlayerNo].ToString());

                    // Same relative-slot arithmetic as RemovePawnsPlayerLeft. For example, sender
                    // turn 1 and own turn 3 give 1 + 4 - 3 = 2.
                    int skipperHudIndex = (int)Multiplayer.Instance.playerTurnDict[turnPlayerNo] + 4-
                                                     (int)Multiplayer.Instance.playerTurnDict[Multiplayer.Instance.playerNo];

                    if (skipperHudIndex > 3)
                    {
                        skipperHudIndex -= 4;
                    }

                    int livesRemaining = playerHUDs[skipperHudIndex].RemoveLife();

                    GamePlayManager.Instance.gameMode = GamePlayManager.GameMode.dice;
                    PulsatingColorManager.Instance.StopAllPulsatingObjects();
                    GamePlayManager.Instance.ChangePlayer();
                    Debug.Log("remote player livesRemaining : " + livesRemaining);
                    if (livesRemaining == 0)
                    {
                        startTimer = false;
                        confirmationScreen.SetActive(false);
                        if (Multiplayer.Instance.NoOfPlayers == Multiplayer.NoOfPlayersGame.Two)
                        {
                            PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult = GameResultEnum.Winner;
                            PlayersManager.Instance.players[GameConfig.opponentPosDict[(int)GamePlayManager.Instance.playerSelectedColor]].GameResult = GameResultEnum.Quitter;
                            UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayPercentage = false;


                            StartCoroutine(ShowWinnerScreen());
                            if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom)
                            {
                                GamePlayManager.Instance.AddAllStatsOnWinForOnlineRandom();
                            }

                            if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific)
                            {
                                if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz)
                                {

                                    Metrics.Instance.BlitzOnlineFriendsGameWins = Metrics.Instance.BlitzOnlineFriendsGameWins + 1;

                                }
                            }
                            NativeAchievementsManager.Instance.TrackSocialite();
                        }
                    }
                }

                if (properties.ContainsKey("Chat"))
                {
                    int senderHudIndex = (int)Multiplayer.Instance.playerTurnDict[turnPlayerNo] + 4-
                                              (int)Multiplayer.Instance.playerTurnDict[Multiplayer.Instance.playerNo];
                    if (senderHudIndex > 3)
                    {
                        senderHudIndex -= 4;
                    }
                    object chat = PhotonNetwork.room.customProperties["Chat"];
                    // Chat is shown only when the value is a defined emoji and the HUD slot is in
                    // range.
                    if (chat is int && Enum.IsDefined(typeof(ChatEmojiEnum), (int)chat)
                        && senderHudIndex >= 0 && senderHudIndex < playerHUDs.Length)
                    {
                        playerHUDs[senderHudIndex].ShowChat((ChatEmojiEnum)(int)chat);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reacts to another player quitting by disabling rematch. Nothing further happens if the
    /// winner screen is up. The peer status key is "Player2Status" when the local playerNo is 0 and
    /// "Player0Status" otherwise. A missing, null or empty value counts as "InProgress"; only
    /// "Done" leaves the confirmation dialog open, and any other status closes it.
    /// </summary>
    private void Core_Multiplayer_Instance_OnPlayerQuit(string playerName)
    {
        if (!this.gameObject.activeInHierarchy)
            return;
        UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayRevengeRematchButton = false;
        if (UiManager.Instance.winnerScreen.activeSelf)
            return;
        string key = "Player";

        if (Multiplayer.Instance.playerNo == 0)
        {
            key += "2";
        }
        else
            key += "0";

        key += "Status";


        object statusValue = null;
        string status = string.Empty;
        bool isValid = PhotonNetwork.room.CustomProperties.TryGetValue(key, out statusValue);
        if (isValid && statusValue != null)
        {
            status = statusValue.ToString();

            if (string.IsNullOrEmpty(status))
            {
                status = "InProgress";
            }
        }
        else
            status = "InProgress";

        if (status == "Done")
            return;

        confirmationScreen.SetActive(false);
    }

    /// <summary>
    /// The 2 s delay lets the final move play out before swapping to the winner screen.
    /// </summary>
    IEnumerator ShowWinnerScreen()
    {
        yield return new WaitForSeconds(2.0f);

        UiManager.Instance.gamePlayScreen.SetActive(false);
        UiManager.Instance.winnerScreen.SetActive(true);
    }

    /// <summary>
    /// Hiding the dice particles keeps them from showing over the confirmation dialog.
    /// </summary>
    void OnExitButtonClicked()
    {
        confirmationScreen.SetActive(true);
        AudioManager.Instance.Click();

        diceObject.diceParticles.SetActive(false);
    }

    /// <summary>
    /// Confirms leaving. The timer stops, rematch is hidden, and online random or bot games reset
    /// the current win streak for the board type. Local and bot games quit directly. Online games
    /// announce the quit to the room, then quit the screen directly only if the peer's room version
    /// passes ComparePlayerVersion; otherwise they disconnect with reason Quit.
    /// </summary>
    void OnYesButtonClicked()
    {
        startTimer = false;
        UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayRevengeRematchButton = false;
        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom ||
            GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
        {
            if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz)
            {
                Metrics.Instance.CurrentWinningStreakBlitz = 0;
            }
            else
            {
                Metrics.Instance.CurrentWinningStreakClassic = 0;
            }
        }

        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer ||
            GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer ||
            GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
        {
            QuitGameAndScreen();
        }

        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific ||
            GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom)
        {
            Multiplayer.Instance.PlayerQuitRoom(PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].name.ToString());
            if (!ComparePlayerVersion())
            {
                Multiplayer.Instance.QuitGame(Multiplayer.DisconnectReasonEnum.Quit);
            }
            else
            {
                QuitGameAndScreen();
            }
        }



        AudioManager.Instance.Click();
    }

    /// <summary>
    /// Settles results before leaving. In networked modes the local player becomes Quitter if still
    /// unset. If exactly two players remain active, the last non-local active player gets a result
    /// from winnerIndex: 0 or 1 give Winner, 2 gives FirstRunnerUp and 3 gives SecondRunnerUp.
    /// Local two-player marks every unset active player Quitter, ends the game, returns to the main
    /// screen and syncs metrics.
    /// </summary>
    private void QuitGameAndScreen()
    {
        int PlayerCount = 0;
        if (GameStateManager.Instance.CurrentGameMode != GameStateManager.GameMode.LocalMultiPlayer)
        {
            if (PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult == GameResultEnum.Null)
            {
                PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult = GameResultEnum.Quitter;
                UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayPercentage = false;
            }

            Player OpponentPlayer = null;
            for (int i = 0; i < 4; i++)
            {
                if (PlayersManager.Instance.players[i].mode != PlayerMode.Off)
                {
                    if (PlayersManager.Instance.players[i] != PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor])
                    {
                        OpponentPlayer = PlayersManager.Instance.players[i];
                    }

                    PlayerCount++;
                }
            }
            print("OpponentPlayer is " + (OpponentPlayer != null ? OpponentPlayer.mode.ToString() : "none"));
            print(PlayerCount);
            // Any other winnerIndex, or more than one opponent left, leaves the opponent's result
            // untouched.
            if (PlayerCount == 2 && OpponentPlayer != null)
            {
                switch (winnerIndex)
                {
                    case 0:
                        OpponentPlayer.GameResult = GameResultEnum.Winner;
                        break;
                    case 1:
                        OpponentPlayer.GameResult = GameResultEnum.Winner;
                        break;
                    case 2:
                        OpponentPlayer.GameResult = GameResultEnum.FirstRunnerUp;
                        break;
                    case 3:
                        OpponentPlayer.GameResult = GameResultEnum.SecondRunnerUp;
                        break;
                }
            }
            Debug.Log("Entered QuitGameAndScreen()");
            UiManager.Instance.winnerScreen.SetActive(true);
        }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                if (PlayersManager.Instance.players[i].mode != PlayerMode.Off
                    && PlayersManager.Instance.players[i].GameResult == GameResultEnum.Null)
                {


                    PlayersManager.Instance.players[i].GameResult = GameResultEnum.Quitter;
                }
            }

            GameStateManager.Instance.GameEnd();
            UiManager.Instance.mainScreen.SetActive(true);
            UiManager.Instance.gamePlayScreen.gameObject.SetActive(false);
            Metrics.Instance.SyncWithDatabase();
        }


        confirmationScreen.SetActive(false);
        diceObject.diceParticles.SetActive(false);
    }

    /// <summary>
    /// Reads the opponent's RoomVersion key, using the same peer choice as the status lookup. It
    /// returns true only for an int at or above rematchBenchmarkVersion. For example, a peer that
    /// wrote 3 passes when the benchmark is 3 or less, while a missing or non-int value fails.
    /// </summary>
    public bool ComparePlayerVersion()
    {
        string key = "Player";

        if (Multiplayer.Instance.playerNo == 0)
        {
            key += "2";
        }
        else
            key += "0";

        key += "RoomVersion";


        object version = null;
        int value = 0;
        bool isValid = PhotonNetwork.room.CustomProperties.TryGetValue(key, out version);
        if (isValid && version is int)
        {
            value = (int)version;

            if (value >= GameConfig.rematchBenchmarkVersion)
            {
                return true;
            }
            else
                return false;
        }
        return false;


    }

    void OnNoButtonClicked()
    {
        confirmationScreen.SetActive(false);
        AudioManager.Instance.Click();
    }

    /// <summary>
    /// Acts only when the expired turn is the local player's, since remote players' timeouts arrive
    /// as Skip in the sync handler. The life comes from HUD slot 0, which is always the local
    /// player.
    /// </summary>
    void SkipTurn()
    {
        if (Multiplayer.Instance.playerTurnDict[Multiplayer.Instance.playerNo] == timerTurn)
        {
            Debug.Log("Skiping my life");
            int livesRemaining = playerHUDs[0].RemoveLife();
            UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().diceObject.UpdateDoubleRollUI();

            // With lives left, the skip is sent, the game mode returns to dice and the turn
            // advances. On the receiving side, the Skip branch of the sync handler removes the
            // same life from the sender's slot.
            if (livesRemaining != 0)
            {
                Multiplayer.Instance.SkipTurn();
                GamePlayManager.Instance.gameMode = GamePlayManager.GameMode.dice;
                GamePlayManager.Instance.ChangePlayer();
                PulsatingColorManager.Instance.StopAllPulsatingObjects();
            }

            // Losing the last life resets the online win streak. In a two-player game the skip is
            // still sent, so the peer counts the final life, and the local player is marked
            // Quitter before the winner screen is shown. Larger games go through the full quit
            // flow in OnYesButtonClicked.
            if (livesRemaining == 0)
            {
                startTimer = false;
                confirmationScreen.SetActive(false);
                if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom ||
                    GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
                {
                    if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz)
                    {
                        Metrics.Instance.CurrentWinningStreakBlitz = 0;
                    }
                    else
                    {
                        Metrics.Instance.CurrentWinningStreakClassic = 0;
                    }
                }

                if (Multiplayer.Instance.NoOfPlayers == Multiplayer.NoOfPlayersGame.Two)
                {
                    Multiplayer.Instance.SkipTurn();
                    PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult = GameResultEnum.Quitter;
                    UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayPercentage = false;
                    UiManager.Instance.gamePlayScreen.SetActive(false);
                    UiManager.Instance.winnerScreen.SetActive(true);
                }
                else
                {
                    OnYesButtonClicked();
                }
            }
        }
    }

    /// <summary>
    /// Update restarts the countdown only when the turn changes, so a player who keeps the turn,
    /// for example after a bonus roll, needs this call to get a fresh timer, unlocked input and an
    /// idle dice.
    /// </summary>
    public void ResetTimerOnContinousTurn()
    {
        timerStartTime = Time.realtimeSinceStartup;
        GamePlayManager.Instance.disablePlayerInput = false;
        canSkipTurn = true;
        diceObject.ResetDiceToIdle();
    }

    /// <summary>
    /// Reverses OnEnable. The timer state is cleared, the board clone is destroyed, players are
    /// reset, and music resumes if enabled. Unsubscribing here stops network and turn events from
    /// reaching a hidden screen.
    /// </summary>
    void OnDisable()
    {

        canSkipTurn = false;
        startTimer = false;
        timerTurn = PlayersManager.Turn.Null;
        CPU.Instance.isThrow = true;

        Destroy(grid);
        PlayersManager.Instance.ResetPlayers();

        if (AudioManager.Instance.IsMusicEnabled)
        {
            AudioManager.Instance.PlayMusic();
        }

        diceObject.diceParticles.SetActive(false);
        Multiplayer.Instance.OnOtherPlayerQuit -= Core_Multiplayer_Instance_OnPlayerQuit;
        Multiplayer.Instance.OnSync -= Core_Multiplayer_Instance_OnSync;
        Multiplayer.Instance.OnSelfDisconnect -= Core_Multiplayer_Instance_OnSelfDisconnect;
        GamePlayManager.Instance.OnPlayerChange -= OnPlayerChange;
    }

    /// <summary>
    /// Measures time spent in the background. On resume past Photon's BackgroundTimeout, with no
    /// winner screen showing, the bot mode returns straight to the main screen. Other modes record
    /// OutOfFocus as the disconnect reason, which the self-disconnect handler turns into the
    /// away-too-long message.
    /// </summary>
    private void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
            timerForBackGround = Time.realtimeSinceStartup;
        }
        else
        {
            if (Time.realtimeSinceStartup - timerForBackGround > PhotonNetwork.BackgroundTimeout)
            {
                if (!UiManager.Instance.winnerScreen.activeInHierarchy)
                {
                    if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
                    {
                        Debug.Log("GamePlayScreen:OnApplicationPause:PhotonNetwork.BackgroundTimeout:" + PhotonNetwork.BackgroundTimeout);
                        UiManager.Instance.mainScreen.SetActive(true);
                        UiManager.Instance.gamePlayScreen.SetActive(false);
                        UiManager.Instance.alertScreen.gameObject.SetActive(true);
                        UiManager.Instance.alertScreen.DisplayMessage("Sorry! Game ended since player was away too long");
                    }
                    else
                    {
                        Multiplayer.Instance.DisconnectReason = Multiplayer.DisconnectReasonEnum.OutOfFocus;
                    }

                }
            }
        }
    }
    /// <summary>
    /// Polls a web request about every five seconds plus request time. Any error ends the game and
    /// returns to the main screen with an alert. Deactivating this screen that way also stops the
    /// coroutine, because Unity halts coroutines on inactive objects.
    /// </summary>
    IEnumerator CheckInternetConnection()
    {
        while (true)
        {
            WWW www = new WWW("http://google.com");

            yield return www;

            if (www.error != null) //NOT connectable
            {

                GameStateManager.Instance.GameEnd();
                UiManager.Instance.mainScreen.SetActive(true);
                UiManager.Instance.gamePlayScreen.SetActive(false);
                UiManager.Instance.alertScreen.gameObject.SetActive(true);
                UiManager.Instance.alertScreen.DisplayMessage("Please Check Internet Settings");
            }
            // Each request is disposed before the wait so one handle is not kept across
            // iterations.
            www.Dispose();

            yield return new  WaitForSeconds(5);
        }

        
    }
}
