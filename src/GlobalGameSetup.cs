/*
 * Runs the online random-match lobby: the player picks a table size and a colour, the screen joins
 * a Photon room, fills the waiting tiles as players arrive, and hands off to gameplay when the
 * networked game starts or when bots fill the empty seats. OnEnable resets shared PlayersManager,
 * GameStateManager and Multiplayer state and subscribes to their events, and OnDisable removes
 * those same handlers. Update rotates hints, enforces a 15-second timeout after a colour click,
 * and lets the master client close the room and add bots after a wait. A coroutine keeps the
 * reachability flag that gates colour clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using System.Linq;
using Firebase.Analytics;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using Core;

public class GlobalGameSetup : MonoBehaviour
{
    /// <summary>
    /// Maps a seat index to the seat across the board, two places round: 0 and 2 pair up, as do 1
    /// and 3. OnColorClicked looks up the user's seat here, so seat 1 gives opponent seat 3, and
    /// AddBotAndStart puts its local bot in that opposite seat.
    /// </summary>
    Dictionary<int, int> opponentPosDict = new Dictionary<int, int>()
    {
        { 0 ,2 },
        { 1 ,3 },
        { 2 ,0 },
        { 3 ,1 },
    };

    public Button redButton = null;                                 // red colored button.
    public Button yellowButton = null;                              // yellow colored button.
    public Button blueButton = null;                                // blue colored button.
    public Button greenButton = null;                               // green colored button.
    public GameObject redStatus = null;                             // status label of red button when locked.
    public GameObject yellowStatus = null;                          // status label of yellow button when locked.
    public GameObject blueStatus = null;                            // status label of blue button when locked.
    public GameObject greenStatus = null;                           // status label of green button when locked.
    public GameObject redOverlay = null;                            // overlay of red button.
    public GameObject yellowOverlay = null;                         // overlay of yellow button.
    public GameObject greenOverlay = null;                          // overlay of green button.
    public GameObject blueOverlay = null;                           // overlay of blue button.
    public Button backButtonChooseColorScreen = null;               // back button for choose color screen.
    public GameObject waitingScreen = null;                         // waiting screen.
    public GameObject userTile = null;                              // tile representing the user (locally).
    public GameObject opponentTile = null;                          // tile representing the opponent.
    public GameObject thirdOpponentTile = null;                     // tile representing the thirdOpponent.
    public GameObject fourthOpponentTile = null;                     // tile representing the fourthOpponent.
    public Text userTileNameText = null;                            // name of the user.
    public Button backButtonWaitingScreen = null;                   // back button for waiting screen.
    /// <summary>
    /// Set to a waiting message on enable and on back, and to a failure message when joining fails.
    /// </summary>
    public Text joiningRoomText = null;
    public Image myProfilePic = null;

    /// <summary>
    /// Cleared on every enable; when true, analytics event names built by
    /// ConstructAndUploadEventSequence gain a "ColorChosen_" segment.
    /// </summary>
    private bool isColorChosen = false;                                               // is color chosen or not
    /// <summary>
    /// Index into PlayersManager.players, taken from the chosen colour's enum value in
    /// OnColorClicked; StartGame and AddBotAndStart write the user's data into this slot, and
    /// opponentPosDict derives oppPosNum from it.
    /// </summary>
    private int userPosNum = 0;                                                       // seat of the user
    private int oppPosNum = 0;                                                        // seat of the opponent

    /// <summary>
    /// Set when this client hosts or joins a room, with timerStartTime holding
    /// Time.realtimeSinceStartup at that moment; Update compares the elapsed real time with
    /// MatchmakeWaitTimeOut before filling seats with bots. It is cleared when a game starts, when
    /// bots are added, on back, and on the connection timeout.
    /// </summary>
    private bool startTimer = false;
    private float timerStartTime = 0;
    /// <summary>
    /// Set by a colour click; Update abandons the search 15 real-time seconds later unless the
    /// screen is deactivated first, because OnDisable clears it.
    /// </summary>
    private bool startTimerForTimeOut = false;
    private float timerStartTimeForTimeOut = 0;

    private float delayGameStartTimer = 1;
    
    public GameObject blitzText;
    bool opponentFound = false;



    /// <summary>
    /// Seconds to wait after hosting or joining before bots may fill empty seats. OnEnable and the
    /// player-count buttons replace the initial 2 with GameConfig's standard timeout or its
    /// four-player timeout.
    /// </summary>
    float MatchmakeWaitTimeOut = 2f;
    float time = 0;



    public Button twoPlayer = null;
    public Button threePlayer = null;
    public Button fourPlayer = null;
    /// <summary>
    /// Waiting-screen tiles for turn slots Player1 to Player4, which correspond to players[0] to
    /// players[3]. OnColorClicked rebinds them to userTile and the three opponent tiles according
    /// to the chosen colour, and SetUpPlayer writes each arriving player into the tile for that
    /// player's turn.
    /// </summary>
    public GameObject Player1 = null;
    public GameObject Player2 = null;
    public GameObject Player3 = null;
    public GameObject Player4 = null;

    /// <summary>
    /// Master-client room-closing handshake: roomClosed keeps CloseRoom from being sent again on
    /// later frames, and gotFeedBackRoomClosed is set by OnSync once the room properties report
    /// "RoomClosed". Bots are added only after both are true. All four flags are reset in OnEnable.
    /// </summary>
    bool roomClosed;
    bool gotFeedBackRoomClosed;
    bool gameStarted;
    bool setupBots;

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    void Awake()
    {
        // Attach listener to click events of various colored buttons.
        Singleton<GamePlayManager>.Instance.winner = 0;
        // The recorded winner and the CPU counter are zeroed before any match can start from this
        // screen. Awake runs once per instance, so the button listeners below are added only once
        // and need no removal.
        Singleton<CPU>.Instance.counter = 0;
        redButton.onClick.AddListener(() =>
        {
            // when clicked, the colored button is locked and others are disabled.
            OnColorClicked(redStatus, redOverlay, Utility.ColorChoices.Red, redButton);
        });
        yellowButton.onClick.AddListener(() =>
        {
            // when clicked, the colored button is locked and others are disabled.
            OnColorClicked(yellowStatus, yellowOverlay, Utility.ColorChoices.Yellow, yellowButton);
        });
        blueButton.onClick.AddListener(() =>
        {
            // when clicked, the colored button is locked and others are disabled.
            OnColorClicked(blueStatus, blueOverlay, Utility.ColorChoices.Blue, blueButton);
        });
        greenButton.onClick.AddListener(() =>
        {
            // when clicked, the colored button is locked and others are disabled.
            OnColorClicked(greenStatus, greenOverlay, Utility.ColorChoices.Green, greenButton);
        });
        // The waiting-screen back button quits the room, while the colour-screen back button only
        // leaves the lobby.
        backButtonWaitingScreen.onClick.AddListener(OnBackButtonWaitingScreen);   // attach listener to click event of back button in waiting screen.
        backButtonChooseColorScreen.onClick.AddListener(OnBackButtonChooseColorScreen);   // attach listener to click event of back button in choose color screen.
        
        twoPlayer.onClick.AddListener(OnTwoPlayerButton);
        // The three-player button is optional in the scene, and every access to it is
        // null-checked, so a layout with only two- and four-player buttons still works.
        if(threePlayer != null) threePlayer.onClick.AddListener(OnThreePlayerButton);
        fourPlayer.onClick.AddListener(OnFourPlayerButton);
    }

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Raised when the profile-restore screen reports a cancel: the lobby closes and the main
    /// screen returns. This handler is subscribed only while this screen is enabled.
    /// </summary>
    private void UserProfileRestoreScreen_OnProcessCancelled()
    {
        UiManager.Instance.mainScreen.SetActive(true);
        this.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // if the script is enabled (activated) then attach listeners to various events.
        Singleton<PlayersManager>.Instance.screenEnabledOnApplicationPause = this.gameObject;
        // Each subscription here has a matching removal in OnDisable. Adding without removing
        // would stack duplicate handlers, because C# events keep one entry per += call, and the
        // screen is enabled repeatedly.
        Multiplayer.Instance.OnHostedAGame += Core_Multiplayer_Instance_OnHosted;
        Multiplayer.Instance.OnOtherPlayerJoined += Core_Multiplayer_Instance_OnPlayerJoined;
        Multiplayer.Instance.OnSelfRoomJoined += Core_Multiplayer_Instance_OnJoined;
        Multiplayer.Instance.OnConnectionFailed += Core_Multiplayer_Instance_OnConnectionFailed;
        Singleton<Core.FacebookManager>.Instance.OnFBProfileDataFetched += HandleOnFBProfileDataFetched;
        UserProfileRestoreScreen.OnProcessCancelled += UserProfileRestoreScreen_OnProcessCancelled;
        Core.Multiplayer.Instance.OnSelfDisconnect += Core_Multiplayer_Instance_OnSelfDisconnect;
        Core.Multiplayer.Instance.OnOtherPlayerQuit += Core_Multiplayer_Instance_OnOtherPlayerQuit;

        // Per-visit reset: the turn dictionary and the bot and room-close flags are cleared, so
        // state left by a previous search cannot carry this visit past the close-room step in
        // Update.
        gameStarted = false;
        setupBots = false;
        Multiplayer.Instance.playerTurnDict.Clear();
        startTimer = false;
        roomClosed = false;
        gotFeedBackRoomClosed = false;

        // The profile-restore screen is shown only if the profile process is not complete and is
        // still before the restored-profile stage. Later stages are left to finish on their own.
        if (!UserProfileManager.Instance.IsProcessCompleted()
            && UserProfileManager.Instance.currentState < UserProfileManager.StateEnum.RestoredProfile) 
        {
            UiManager.Instance.userProfileRestoreScreen.SetActive(true);
        }

        // Publishes the player's avatar name as the Photon custom player property "ProfilePic".
        // Photon shares custom player properties with the other players in the room.
        ExitGames.Client.Photon.Hashtable hash = new ExitGames.Client.Photon.Hashtable()
        {
            { "ProfilePic", Singleton<PlayersManager>.Instance.PicName}
        };
        PhotonNetwork.player.SetCustomProperties(hash);

        // No colour is chosen yet, so all status labels and overlays start hidden and every colour
        // button looks available.
        isColorChosen = false;
        Multiplayer.Instance.playerNo = 0;
        redStatus.gameObject.SetActive(false);
        yellowStatus.gameObject.SetActive(false);
        blueStatus.gameObject.SetActive(false);
        greenStatus.gameObject.SetActive(false);

        redOverlay.gameObject.SetActive(false);
        yellowOverlay.gameObject.SetActive(false);
        blueOverlay.gameObject.SetActive(false);
        greenOverlay.gameObject.SetActive(false);

        // The third and fourth tiles start hidden; OnColorClicked shows them for three- or
        // four-player tables.
        thirdOpponentTile.SetActive(false);
        fourthOpponentTile.SetActive(false);
        waitingScreen.SetActive(false);
        joiningRoomText.text = "Waiting for opponent to join.";
        Singleton<PlayersManager>.Instance.ResetPlayersClass();
        if (Singleton<Core.FacebookManager>.Instance.IsLoggedIn())
        {
            UiManager.Instance.GPSChooseColorScreen.GetComponent<Animator>().SetTrigger("GPSColorTrigger");
        }

        // Blitz header example: with no stored "BlitzTimer", the default 3 gives "3 " followed by
        // the localised "Minutes Game".
        if (Singleton<GameStateManager>.Instance.CurrentGameType == GameStateManager.GameType.Blitz)
        {
            blitzText.SetActive(true);
            blitzText.transform.Find("Header").GetComponent<Text>().text = PlayerPrefs.GetFloat("BlitzTimer", 3) + " " + Core.Singleton<LanguageManager>.Instance.Localise("Minutes Game");
        }
        else
        {
            blitzText.SetActive(false);
        }
        opponentFound = false;

        // Hints are re-read from PlayerPrefs on every enable, and one is shown at once.
        GetHintTextList();
        LoadHintText();

        time = 0;

        // Restores the last table size from PlayerPrefs (default 2) in the same way as the button
        // handlers, but without saving it again. The current size's button is made
        // non-interactable to mark it as selected. A stored value other than 2, 3 or 4 leaves the
        // buttons, sizes and timeout unchanged.
        switch (PlayerPrefs.GetInt("onlineRandomNumberOfPlayers", 2))
        {
            case 2:
                twoPlayer.interactable = false;
                if(threePlayer != null) threePlayer.interactable = true;
                fourPlayer.interactable = true;
                Core.Singleton<GameStateManager>.Instance.OnlineRandomNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.TwoPlayers;
                Core.Multiplayer.Instance.NoOfPlayers = Core.Multiplayer.NoOfPlayersGame.Two;
                MatchmakeWaitTimeOut = GameConfig.globalMatchmakeWaitTimeOut;
                break;
            case 3:
                twoPlayer.interactable = true;
                if(threePlayer != null) threePlayer.interactable = false;
                fourPlayer.interactable = true;
                Core.Singleton<GameStateManager>.Instance.OnlineRandomNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.ThreePlayers;
                Core.Multiplayer.Instance.NoOfPlayers = Core.Multiplayer.NoOfPlayersGame.Three;
                MatchmakeWaitTimeOut = GameConfig.globalMatchmakeWaitTimeOut;
                break;
            case 4:
                twoPlayer.interactable = true;
                if(threePlayer != null) threePlayer.interactable = true;
                fourPlayer.interactable = false;
                Core.Singleton<GameStateManager>.Instance.OnlineRandomNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.FourPlayers;
                Core.Multiplayer.Instance.NoOfPlayers = Core.Multiplayer.NoOfPlayersGame.Four;
                MatchmakeWaitTimeOut = GameConfig.globalMatchmakeWaitTimeOutFourPlayer;
                break;
        }

        // These three handlers are also removed in OnDisable.
        Multiplayer.Instance.OnGameStart += StartGame;                                  // start the game on this event.
        Core.Multiplayer.Instance.SetupPlayer += Core_Multiplayer_Instance_SetUpPlayer;
        Core.Multiplayer.Instance.OnSync += Core_Multiplayer_Instance_OnSync;
        
        Debug.Log("MatchmakeWaitTimeOut" + MatchmakeWaitTimeOut);

        // connectedToInternet starts false on every visit, so colour clicks take the
        // connection-failed path until the coroutine's first request completes without an error.
        connectedToInternet = false;
        StartCoroutine(CheckInternetConnection());
    }

    /// <summary>
    /// Countdown in scaled seconds to the next hint. Starting at 0 makes the first Update pick a
    /// hint immediately.
    /// </summary>
    float hintRefreshTime = 0f;

    public float hintRefreshWaitTime = 5f;

    // Update is called once per frame
    void Update()
    {
        // With hintRefreshWaitTime at 5, a new tip appears every 5 seconds of scaled time, because
        // Time.deltaTime follows Time.timeScale.
        if(hintRefreshTime <= 0)
        {
            LoadHintText();
            hintRefreshTime = hintRefreshWaitTime;
        }
        else
        {
            hintRefreshTime -= Time.deltaTime;
        }
        if (startTimerForTimeOut)
        {
            // Measured in real time since the colour click, so the timeout fires 15 seconds later
            // however far matchmaking has got. Clearing startTimer also stops the bot step further
            // down.
            if (Time.realtimeSinceStartup - timerStartTimeForTimeOut > 15)//for 15 seconds
            {
                startTimer = false;
                startTimerForTimeOut = false;
                this.gameObject.SetActive(false);
                UiManager.Instance.mainScreen.SetActive(true);
                UiManager.Instance.alertScreen.gameObject.SetActive(true);
                UiManager.Instance.alertScreen.DisplayMessage("Please Check Internet Settings");
                AudioManager.Instance.StopSearching();
            }
        }


        // Escape matches whichever back button is visible: on the waiting screen it quits the
        // room, and otherwise it leaves for the main screen.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (waitingScreen.activeInHierarchy)
            {
                OnBackButtonWaitingScreen();
            }
            else
            {
                OnBackButtonChooseColorScreen();
            }
        }

        // The matchmaking logic below runs only after the profile process has completed and only
        // while inside a Photon room.
        if (!UserProfileManager.Instance.IsProcessCompleted())
        {
            return;
        }

        if (!PhotonNetwork.inRoom)
        {
            return;
        }

        // Without the room property "NumberOfPlayerJoinedRoom", no bot decision is made this
        // frame.
        if (PhotonNetwork.room.CustomProperties.ContainsKey("NumberOfPlayerJoinedRoom"))        // check if count of total numebr of players is being maintained or not.
        {
            if (startTimer)
            {
                // Proceeds when Multiplayer's totalUnConfiguredUserIDs is null or is present as a
                // key in the room properties.
                if (Multiplayer.Instance.totalUnConfiguredUserIDs == null || PhotonNetwork.room.CustomProperties.ContainsKey(Multiplayer.Instance.totalUnConfiguredUserIDs))
                {
                    // Seats are filled only when three conditions hold: every joined player has
                    // been configured, more than MatchmakeWaitTimeOut real seconds have passed
                    // since hosting or joining, and the joined count is below the chosen size's
                    // enum value plus two. For example, with a 2-second timeout, a client that
                    // hosted at 10 s can fill seats once the clock passes 12 s.
                    if ((Multiplayer.Instance.totalConfiguredUserIDs.Count == (int)PhotonNetwork.room.CustomProperties["NumberOfPlayerJoinedRoom"])
                        && (Time.realtimeSinceStartup - timerStartTime > MatchmakeWaitTimeOut)
                        && (int)PhotonNetwork.room.CustomProperties["NumberOfPlayerJoinedRoom"] < (int)Singleton<GameStateManager>.Instance.OnlineRandomNumberOfPlayers + 2)
                    {
                        print("addbot");
                        // Only the master client closes the room and adds bots.
                        if (PhotonNetwork.isMasterClient)
                        {

                            // CloseRoom is sent at most once per visit. The flag stops later
                            // frames from resending it while this client waits for the
                            // "RoomClosed" property to come back through OnSync.
                            if (!roomClosed)
                            {
                                Core.Multiplayer.Instance.CloseRoom();
                                roomClosed = true;
                            }

                            if (gotFeedBackRoomClosed)
                            {

                                // For two players the client leaves Photon with the Timeout reason. That
                                // reason is handled without any change to the screen in
                                // OnSelfDisconnect, and then a local bot game starts.
                                if (Singleton<GameStateManager>.Instance.OnlineRandomNumberOfPlayers == GameStateManager.OnlineNumberOfPlayers.TwoPlayers)
                                {
                                    Core.Multiplayer.Instance.QuitGame(Core.Multiplayer.DisconnectReasonEnum.Timeout);
                                    AddBotAndStart();
                                }
                                else
                                {
                                    // In three- and four-player tables, each seat that is still
                                    // empty gets a bot through SetupMultiplayerBot, and the game
                                    // goes on over Photon rather than as a local bot game.
                                    List<int> playersToBeFilled = Core.Multiplayer.Instance.GetSequencesToBeFilled();

                                    // A fresh copy of all bot names is made, and each chosen name
                                    // is removed from it, so no name repeats within one game. For
                                    // example, two empty seats always get two different names.
                                    List<string> usedBotNames = new List<string>();
                                    for (int i = 0; i < GameConfig.botNames.Length; i++)
                                    {
                                        usedBotNames.Add(GameConfig.botNames[i]);
                                    }
                                    foreach (var playerNotJoined in playersToBeFilled)
                                    {
                                        Debug.Log("adding bot and starting");

                                        // Clearing startTimer keeps this whole block from running
                                        // again on later frames.
                                        startTimer = false;
                                        string botName = usedBotNames[UnityEngine.Random.Range(0, usedBotNames.Count)];
                                        usedBotNames.Remove(botName);
                                        // Bot names are upper-cased, the same as in
                                        // AddBotAndStart.
                                        botName = botName.ToUpper();
                                        print(usedBotNames.Count);
                                        Multiplayer.Instance.SetupMultiplayerBot(playerNotJoined, botName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Raised by Multiplayer.OnGameStart. It rewrites the user's own slot with Photon's player name
    /// and user ID and a colour string built from the seat index, then hands off to the gameplay
    /// screen. Deactivating this object runs OnDisable, which unsubscribes the handlers and clears
    /// the timeout.
    /// </summary>
    void StartGame()                                                                    // when the game start event arrives, start the game.
    {
        print("StartGame");
        startTimer = false;
        // The game has started, so the flag that records leaving before the start is cleared.
        Multiplayer.Instance.disconnectedBeforeGameStart = false;
        Singleton<PlayersManager>.Instance.players[userPosNum].name = PhotonNetwork.playerName;
        Singleton<PlayersManager>.Instance.players[userPosNum].PlayerColour = ((Utility.ColorChoices)userPosNum).ToString();
        Singleton<PlayersManager>.Instance.players[userPosNum].PlayerID = PhotonNetwork.player.UserId;

        

        time -= Time.deltaTime;

        // The gameplay screen is told this is a new match, not a rematch.
        Singleton<GamePlayManager>.Instance.isThisARematch = false;
        UiManager.Instance.gamePlayScreen.SetActive(true);

        AudioManager.Instance.StopSearching();
        this.gameObject.SetActive(false);
    }

    void OnBackButtonChooseColorScreen()                                                     // by clicking back button, go back to main screen.
    {
        // Deactivating runs OnDisable, which drops the event handlers; an analytics event ending
        // in "Back" is then logged.
        this.gameObject.SetActive(false);//goes back to previous screen i.e. main screen
        UiManager.Instance.mainScreen.SetActive(true);
        AudioManager.Instance.Click();
        ConstructAndUploadEventSequence("Back");
    }

    void OnBackButtonWaitingScreen()                                                     // by clicking back button, go back to main screen.
    {
        // disconnectedBeforeGameStart becomes true only when Multiplayer reports a game in
        // progress and the flag was false; in every other case it is cleared.
        if (Multiplayer.Instance.isPlaying && Multiplayer.Instance.disconnectedBeforeGameStart == false)
        {
            Multiplayer.Instance.disconnectedBeforeGameStart = true;
        }
        else
        {
            Multiplayer.Instance.disconnectedBeforeGameStart = false;
        }

        joiningRoomText.text = "Waiting for opponent to join.";
        // This method does not change screens itself: it quits with the Quit reason, and
        // OnSelfDisconnect maps that reason to hiding this screen and showing the main screen.
        Multiplayer.Instance.QuitGame(Multiplayer.DisconnectReasonEnum.Quit);
        this.startTimer = false;

        AudioManager.Instance.Click();

        AudioManager.Instance.StopSearching();

        ConstructAndUploadEventSequence("Back");

        opponentFound = false;
        time = 0;

    }

    private void Core_Multiplayer_Instance_OnSelfDisconnect(string Name)
    {
        // Ignored while this screen is inactive. Each disconnect reason then picks its own screen
        // change.
        if (this.gameObject.activeSelf == false)
            return;

        switch (Core.Multiplayer.Instance.DisconnectReason)
        {
            case Multiplayer.DisconnectReasonEnum.Quit:
                {
                    this.gameObject.SetActive(false);
                    UiManager.Instance.mainScreen.SetActive(true);
                    break;
                }
            case Multiplayer.DisconnectReasonEnum.OutOfFocus:
                {
                    this.gameObject.SetActive(false);
                    UiManager.Instance.mainScreen.SetActive(true);
                    UiManager.Instance.alertScreen.gameObject.SetActive(true);
                    UiManager.Instance.alertScreen.DisplayMessage("Sorry! Session ended since player was away too long.");
                    break;
                }
            // Timeout leaves the screen as it is. The two-player bot path in Update quits with
            // this reason immediately before AddBotAndStart, which does its own screen change.
            case Multiplayer.DisconnectReasonEnum.Timeout:
                {
                    break;
                }
            case Multiplayer.DisconnectReasonEnum.None:
                {
                    joiningRoomText.text = "Join Failed. Please Check Internet Settings";
                    this.gameObject.SetActive(false);
                    UiManager.Instance.mainScreen.SetActive(true);
                    UiManager.Instance.alertScreen.gameObject.SetActive(true);
                    UiManager.Instance.alertScreen.DisplayMessage("Sorry! Game ended due to network issues.");
                    break;
                }
        }

        // The search sound stops for every reason, Timeout included.
        AudioManager.Instance.StopSearching();
    }

    /// <summary>
    /// The same exit as a None disconnect but with a different alert. OnColorClicked also calls
    /// this directly when the reachability flag is false.
    /// </summary>
    private void Core_Multiplayer_Instance_OnConnectionFailed(string Name)
    {
        if (this.gameObject.activeSelf == false)
            return;

        joiningRoomText.text = "Join Failed. Please Check Internet Settings";
        this.gameObject.SetActive(false);
        UiManager.Instance.mainScreen.SetActive(true);
        UiManager.Instance.alertScreen.gameObject.SetActive(true);
        UiManager.Instance.alertScreen.DisplayMessage("Please Check Internet Settings");
        AudioManager.Instance.StopSearching();
    }

    void Core_Multiplayer_Instance_OnJoined(string Name)
    {
        // Starts the bot wait clock when joining another player's room. Both fields are set before
        // the active check, so the clock starts even while the screen is inactive.
        startTimer = true;
        timerStartTime = Time.realtimeSinceStartup;
        if (this.gameObject.activeSelf == false)
            return;
    }

    void Core_Multiplayer_Instance_OnOtherPlayerQuit(string playerName)
    {
        print("Other player quit to add bots so i quit");
        // In four-player games, another player quitting also disconnects this client. Other game
        // types ignore it here.
        if (Core.Multiplayer.Instance.NoOfPlayers == Core.Multiplayer.NoOfPlayersGame.Four)
        {
            // Leaves Photon entirely rather than waiting for bots to take the departed seat.
            PhotonNetwork.Disconnect();
            return;
        }
    }

    public void JoinRandomRoom()                                                        // join random room.
    {
        // Joins with the stored user name and an empty second argument.
        Core.Multiplayer.Instance.JoinGame(Singleton<PlayersManager>.Instance.UserName, string.Empty);                              // helper function to join room with the player name.
    }

    void Core_Multiplayer_Instance_OnPlayerJoined(string otherPlayerName)               // when a new player joined the same room then this method is called.
    {
        
        // Only logs the name; the tiles are filled by SetUpPlayer.
        if (this.gameObject.activeSelf == false)
            return;

        Debug.Log(otherPlayerName);
    }

    void Core_Multiplayer_Instance_OnHosted(string Name)                                // when a room is created this method is called.
    {
        if (this.gameObject.activeSelf == false)
            return;
        // Hosting starts the same clock as joining, so either way the bot wait counts from the
        // moment this client entered a room.
        timerStartTime = Time.realtimeSinceStartup;
        startTimer = true;
    }

    /// <summary>
    /// Two-player fallback: the seat opposite the user becomes a local computer player whose name
    /// comes from a rotation of recently used names. The game mode switches to OnlineRandomBot and
    /// the gameplay screen is shown.
    /// </summary>
    void AddBotAndStart()                                            // add bot and start the game.
    {
        Debug.Log("adding bot and starting");
        
        Singleton<PlayersManager>.Instance.players[oppPosNum].mode = PlayerMode.Computer;
        Singleton<PlayersManager>.Instance.players[oppPosNum].PlayerColour = ((Utility.ColorChoices)oppPosNum).ToString();

        // The turn dictionary is built from the user's seat as a Turn value.
        Multiplayer.Instance.PopulatePlayerDict((PlayersManager.Turn)userPosNum);
        startTimer = false;

        Core.Singleton<GameStateManager>.Instance.CurrentGameMode = GameStateManager.GameMode.OnlineRandomBot;

        List<string> remainingPlayerNames = GameConfig.botNames.ToList<string>();

        List<string> usedBotNames = new List<string>();

        // Recently used bot names are kept in PlayerPrefs keys "UsedBotName1" to "UsedBotNameN",
        // where N is BotNameMemoryLimit (default 10). Keys never written read back as empty
        // strings.
        int usedBotNameMemoryLimit = PlayerPrefs.GetInt("BotNameMemoryLimit", 10);

        int count = PlayerPrefs.GetInt("UsedBotNameListCount", 0);

        for (int i = 0; i < usedBotNameMemoryLimit; i++)
        {
            usedBotNames.Add(PlayerPrefs.GetString("UsedBotName" + (i + 1), string.Empty));
        }

        // Removes the recently used names, so the new bot's name differs from the last N names
        // used.
        for (int i = 0; i < usedBotNames.Count; i++)
        {
            remainingPlayerNames.Remove(usedBotNames[i]);
        }

        // This consistency check only logs; it does not change the choice.
        for (int i = 0; i < usedBotNames.Count; i++)
        {
            if (remainingPlayerNames.Contains(usedBotNames[i]))
            {
                Debug.LogError("ERROR: USED BOT NAME FOUND");
            }
        }

        string botNameNew = remainingPlayerNames[UnityEngine.Random.Range(0, remainingPlayerNames.Count)];

        // Ring-buffer position: with a limit of 10, a count of 10 wraps to 0 and then becomes 1,
        // so the new name overwrites "UsedBotName1". A count of 3 becomes 4 and writes
        // "UsedBotName4".
        if(count >= usedBotNameMemoryLimit)
        {
            count = 0;
        }
        count += 1;

        PlayerPrefs.SetInt("UsedBotNameListCount", count);

        PlayerPrefs.SetString("UsedBotName" + count, botNameNew);

        Singleton<PlayersManager>.Instance.players[oppPosNum].name = botNameNew.ToUpper();

        // The bot's PlayerID is its upper-cased name.
        Singleton<PlayersManager>.Instance.players[oppPosNum].PlayerID = Singleton<PlayersManager>.Instance.players[oppPosNum].name;

        this.gameObject.SetActive(false);
        Singleton<GamePlayManager>.Instance.isThisARematch = false;
        UiManager.Instance.gamePlayScreen.SetActive(true);


        AudioManager.Instance.StopSearching();

        // Logs an event such as "OnlineRandom_Guest_StartBotGame" for a guest.
        ConstructAndUploadEventSequence("StartBotGame");
    }

    void OnColorClicked(GameObject statusLabel, GameObject overlay, Utility.ColorChoices colorChosen, Button buttonPressed)    // colored button pressed.
    {
        
        // If the reachability flag is false, the click ends at the connection-failed exit.
        // Otherwise the method marks the chosen colour, shows a waiting screen sized for the
        // table, binds Player1 to Player4 to tiles, seats the user, joins a random room and starts
        // the 15-second timeout.
        if (connectedToInternet == false)
        {
            Core_Multiplayer_Instance_OnConnectionFailed(string.Empty);
            Debug.Log("Failed to connect internet");
            return;
        }
        Debug.Log("connected to internet");
        StopCoroutine(CheckInternetConnection());

        // All labels go off and all overlays go on, then the chosen colour's pair is flipped, so
        // only that button looks unlocked and shows the user's name.
        redStatus.gameObject.SetActive(false);
        yellowStatus.gameObject.SetActive(false);
        blueStatus.gameObject.SetActive(false);
        greenStatus.gameObject.SetActive(false);

        redOverlay.gameObject.SetActive(true);
        yellowOverlay.gameObject.SetActive(true);
        blueOverlay.gameObject.SetActive(true);
        greenOverlay.gameObject.SetActive(true);

        statusLabel.gameObject.SetActive(true);
        overlay.gameObject.SetActive(false);

        statusLabel.GetComponentInChildren<Text>().text = Singleton<PlayersManager>.Instance.UserName;       // assigning name of the user to the chosen color's label.
        Singleton<GamePlayManager>.Instance.playerSelectedColor = colorChosen;

        waitingScreen.SetActive(true);
        GetProfilePic();
        opponentTile.SetActive(true);
        // A two-player table shows only the opponent tile, three players add the third tile, and
        // four players show all of them.
        if (Singleton<GameStateManager>.Instance.OnlineRandomNumberOfPlayers == GameStateManager.OnlineNumberOfPlayers.ThreePlayers)
        {
            thirdOpponentTile.SetActive(true);
            waitingScreen.GetComponent<Animator>().SetTrigger("ThreeOrFourPlayer");
        }
        else if (Singleton<GameStateManager>.Instance.OnlineRandomNumberOfPlayers == GameStateManager.OnlineNumberOfPlayers.FourPlayers)
        {
            fourthOpponentTile.SetActive(true);
            thirdOpponentTile.SetActive(true);
            waitingScreen.GetComponent<Animator>().SetTrigger("ThreeOrFourPlayer");
        }
        userTileNameText.text = Singleton<PlayersManager>.Instance.UserName;                           // assigning name of the user to name label in waiting screen.
        
        userTile.GetComponent<Image>().sprite = buttonPressed.GetComponent<Image>().sprite;            // assigning colored tile based on color chosen.
        // In every branch, opponentTile is bound to the slot two places from the user's, which
        // matches opponentPosDict. Yellow puts the user in Player1 and opponentTile in Player3,
        // green uses Player2 and Player4, blue Player3 and Player1, and red Player4 and Player2.
        if (buttonPressed == yellowButton)
        {
            opponentTile.GetComponent<Image>().sprite = blueButton.GetComponent<Image>().sprite;
            thirdOpponentTile.GetComponent<Image>().sprite = greenButton.GetComponent<Image>().sprite;
            fourthOpponentTile.GetComponent<Image>().sprite = redButton.GetComponent<Image>().sprite;
            Player1 = userTile;
            Player2 = thirdOpponentTile;
            Player3 = opponentTile;
            Player4 = fourthOpponentTile;
        }
        else if (buttonPressed == greenButton)
        {
            opponentTile.GetComponent<Image>().sprite = redButton.GetComponent<Image>().sprite;
            thirdOpponentTile.GetComponent<Image>().sprite = blueButton.GetComponent<Image>().sprite;
            fourthOpponentTile.GetComponent<Image>().sprite = yellowButton.GetComponent<Image>().sprite;
            Player1 = fourthOpponentTile;
            Player2 = userTile;
            Player3 = thirdOpponentTile;
            Player4 = opponentTile;
        }
        else if (buttonPressed == blueButton)
        {
            opponentTile.GetComponent<Image>().sprite = yellowButton.GetComponent<Image>().sprite;
            thirdOpponentTile.GetComponent<Image>().sprite = redButton.GetComponent<Image>().sprite;
            fourthOpponentTile.GetComponent<Image>().sprite = greenButton.GetComponent<Image>().sprite;
            Player1 = opponentTile;
            Player2 = fourthOpponentTile;
            Player3 = userTile;
            Player4 = thirdOpponentTile;
        }
        else
        {
            opponentTile.GetComponent<Image>().sprite = greenButton.GetComponent<Image>().sprite;
            thirdOpponentTile.GetComponent<Image>().sprite = yellowButton.GetComponent<Image>().sprite;
            fourthOpponentTile.GetComponent<Image>().sprite = blueButton.GetComponent<Image>().sprite;
            Player1 = thirdOpponentTile;
            Player2 = opponentTile;
            Player3 = fourthOpponentTile;
            Player4 = userTile;
        }
        // The seat index comes from the colour's enum value. In SetUpPlayer's order, the slots are
        // yellow, green, blue and red.
        userPosNum = (int)colorChosen;                     //as of now clockwise seating for profile assigning.
        oppPosNum = opponentPosDict[userPosNum];


        // All four seats are switched off and only the user's seat is set to Human. Opponents get
        // their modes later, from SetUpPlayer or AddBotAndStart.
        Singleton<PlayersManager>.Instance.players[0].mode = PlayerMode.Off;
        Singleton<PlayersManager>.Instance.players[1].mode = PlayerMode.Off;
        Singleton<PlayersManager>.Instance.players[2].mode = PlayerMode.Off;
        Singleton<PlayersManager>.Instance.players[3].mode = PlayerMode.Off;
        Singleton<PlayersManager>.Instance.players[userPosNum].mode = PlayerMode.Human;

        
        Singleton<PlayersManager>.Instance.players[userPosNum].name = Singleton<PlayersManager>.Instance.UserName;
        Singleton<PlayersManager>.Instance.players[userPosNum].PlayerColour = colorChosen.ToString();
        Singleton<PlayersManager>.Instance.players[userPosNum].PlayerID = PhotonNetwork.player.UserId;
        Multiplayer.Instance.myTurnBasedOnColour = (PlayersManager.Turn)userPosNum;

        // The room is joined only after the local seat, colour and turn have been recorded.
        JoinRandomRoom();

        AudioManager.Instance.Click();
        AudioManager.Instance.StartSearching();

        // Starts the 15-second real-time timeout that Update checks.
        timerStartTimeForTimeOut = Time.realtimeSinceStartup;
        startTimerForTimeOut = true;
    }

    void HandleOnFBProfileDataFetched()
    {
        // Skipped while the screen is inactive. When profile data arrives, every name label is
        // refreshed; all four status labels are updated because the chosen one is not tracked
        // here.
        if (this.gameObject.activeSelf == false)                                                      // check if the screen is active or not.
            return;

        userTileNameText.text = Singleton<PlayersManager>.Instance.UserName;
        redStatus.GetComponentInChildren<Text>().text = Singleton<PlayersManager>.Instance.UserName;
        yellowStatus.GetComponentInChildren<Text>().text = Singleton<PlayersManager>.Instance.UserName;
        greenStatus.GetComponentInChildren<Text>().text = Singleton<PlayersManager>.Instance.UserName;
        blueStatus.GetComponentInChildren<Text>().text = Singleton<PlayersManager>.Instance.UserName;
    }

    private void ConstructAndUploadEventSequence(string startOrBack)
    {

        // Builds the event name from the login state, the colour flag and the suffix. For example,
        // a logged-in player pressing back with the flag clear logs "OnlineRandom_FB_Back".
        string eventName = "OnlineRandom_";

        if( Singleton<Core.FacebookManager>.Instance.IsLoggedIn() )
        {
            eventName += "FB_";
        }
        else
        {
            eventName += "Guest_";
        }

        if( isColorChosen)
        {
            eventName += "ColorChosen_";
        }

        eventName += startOrBack;

        FirebaseAnalytics.LogEvent(eventName);
    }

    void GetProfilePic()
    {
            // Uses the cached avatar if there is one; otherwise GetImage is subscribed to
            // AvatarManager's image-arrival event. Sprites whose names contain "PP_KAPU_" have the
            // frame switched off, and all other sprites have it on.
            Sprite profilePic = Singleton<AvatarManager>.Instance.GetImageFromDict(Singleton<PlayersManager>.Instance.PicName, true);

            if (profilePic == null)
            {
                Singleton<AvatarManager>.Instance.OnAcquiringAnImage += GetImage;
            }
            else
            {
                myProfilePic.GetComponent<Image>().sprite = profilePic;
                if (myProfilePic.GetComponent<Image>().sprite.name.Contains("PP_KAPU_"))
                {
                    myProfilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(false);
                }
                else
                {
                    myProfilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(true);
                }
            }
    }

    /// <summary>
    /// Retried on each image arrival until the avatar is found, then it unsubscribes itself.
    /// OnDisable also unsubscribes it in case the avatar never arrives.
    /// </summary>
    public void GetImage()
    {
        Sprite profilePic = Singleton<AvatarManager>.Instance.GetImageFromDict(Singleton<PlayersManager>.Instance.PicName, true);
        if (profilePic != null)
        {
            myProfilePic.GetComponent<Image>().sprite = profilePic;
            if (myProfilePic.GetComponent<Image>().sprite.name.Contains("PP_KAPU_"))
            {
                myProfilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(false);
            }
            else
            {
                myProfilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(true);
            }
            Singleton<AvatarManager>.Instance.OnAcquiringAnImage -= GetImage;
        }
    }

    private List<string> hintTextList = new List<string>();

    void GetHintTextList()
    {
        hintTextList.Clear();
        // Hints are stored as one '#'-separated string: "Tip A#Tip B" becomes two hints, and the
        // built-in default gives a single hint.
        string hintTextConcatString = PlayerPrefs.GetString("LoadingScreen_Hints", "Have you tried double roll yet?");
        hintTextList = hintTextConcatString.Split('#').ToList();
    }

    /// <summary>
    /// 100 stands for "no previous hint" as long as there are fewer than 101 hints.
    /// </summary>
    int lastHintIndex = 100;

    void LoadHintText()
    {
        // Avoids showing the same hint twice in a row. With only one hint, the candidate list
        // becomes empty and the method returns, leaving the current text on screen.
        int hintIndex = UnityEngine.Random.Range(0, hintTextList.Count);
        if(hintIndex == lastHintIndex)
        {
            List<int> tempHintIndexList = new List<int>();
            for (int i = 0; i < hintTextList.Count; i++)
            {
                tempHintIndexList.Add(i);
            }
            tempHintIndexList.Remove(lastHintIndex);
            if(tempHintIndexList.Count <= 0)
            {
                return;
            }
            // Integer Random.Range excludes its upper bound. With 3 hints and last index 1, the
            // candidates are {0, 2}, the range is [0, 1), and index 0 is chosen.
            int tempHintIndex = UnityEngine.Random.Range(0, tempHintIndexList.Count-1);
            hintIndex = tempHintIndexList[tempHintIndex];
        }
        
        hintToDisplay.text = "TIP: " + hintTextList[hintIndex];
        lastHintIndex = hintIndex;
    }

    public Text hintToDisplay;

    void OnDisable()
    {
        // Hides the waiting screen, stops the timeout, and removes every handler added in OnEnable
        // as well as the avatar-arrival handler, so a later enable starts clean.
        waitingScreen.SetActive(false);
        Core.Singleton<AvatarManager>.Instance.OnAcquiringAnImage -= GetImage;
        startTimerForTimeOut = false;
        Multiplayer.Instance.OnHostedAGame -= Core_Multiplayer_Instance_OnHosted;
        Multiplayer.Instance.OnOtherPlayerJoined -= Core_Multiplayer_Instance_OnPlayerJoined;
        Multiplayer.Instance.OnSelfRoomJoined -= Core_Multiplayer_Instance_OnJoined;
        Multiplayer.Instance.OnSelfDisconnect -= Core_Multiplayer_Instance_OnSelfDisconnect;
        Multiplayer.Instance.OnConnectionFailed -= Core_Multiplayer_Instance_OnConnectionFailed;
        Singleton<Core.FacebookManager>.Instance.OnFBProfileDataFetched -= HandleOnFBProfileDataFetched;
        UserProfileRestoreScreen.OnProcessCancelled -= UserProfileRestoreScreen_OnProcessCancelled;
        Core.Multiplayer.Instance.OnOtherPlayerQuit -= Core_Multiplayer_Instance_OnOtherPlayerQuit;
        Multiplayer.Instance.OnGameStart -= StartGame;
        Core.Multiplayer.Instance.SetupPlayer -= Core_Multiplayer_Instance_SetUpPlayer;
        Core.Multiplayer.Instance.OnSync -= Core_Multiplayer_Instance_OnSync;
        StopCoroutine(CheckInternetConnection());
    }

    void OnTwoPlayerButton()
    { 
        // Two-player choice: its own button is disabled to mark it as selected, 2 is saved for the
        // next OnEnable, and the standard matchmake timeout is used. The three- and four-player
        // handlers follow the same pattern.
        twoPlayer.interactable = false;
        if(threePlayer != null) threePlayer.interactable = true;
        fourPlayer.interactable = true;
        Core.Singleton<GameStateManager>.Instance.OnlineRandomNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.TwoPlayers;
        PlayerPrefs.SetInt("onlineRandomNumberOfPlayers", 2);
        Core.Multiplayer.Instance.NoOfPlayers = Core.Multiplayer.NoOfPlayersGame.Two;
        PlayerPrefs.Save();
        MatchmakeWaitTimeOut = GameConfig.globalMatchmakeWaitTimeOut;
    }
    
    void OnThreePlayerButton()
    {
        twoPlayer.interactable = true;
        if(threePlayer != null)threePlayer.interactable = false;
        fourPlayer.interactable = true;
        Core.Singleton<GameStateManager>.Instance.OnlineRandomNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.ThreePlayers;
        PlayerPrefs.SetInt("onlineRandomNumberOfPlayers", 3);
        Core.Multiplayer.Instance.NoOfPlayers = Core.Multiplayer.NoOfPlayersGame.Three;
        PlayerPrefs.Save();
        MatchmakeWaitTimeOut = GameConfig.globalMatchmakeWaitTimeOut;
    }

    void OnFourPlayerButton()
    {
        twoPlayer.interactable = true;
        if(threePlayer != null)threePlayer.interactable = true;
        fourPlayer.interactable = false;
        Core.Singleton<GameStateManager>.Instance.OnlineRandomNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.FourPlayers;
        PlayerPrefs.SetInt("onlineRandomNumberOfPlayers", 4);
        Core.Multiplayer.Instance.NoOfPlayers = Core.Multiplayer.NoOfPlayersGame.Four;
        PlayerPrefs.Save();

        // Four-player tables use GameConfig's separate four-player timeout.
        MatchmakeWaitTimeOut = GameConfig.globalMatchmakeWaitTimeOutFourPlayer;
    }
    
    void Core_Multiplayer_Instance_SetUpPlayer(string playerName, string profilePicName, string playerID, PlayersManager.Turn turn)
    {
        // Raised by Multiplayer for each player, human or bot, to be placed. A three-player table
        // uses three of the four tiles, chosen by this client's playerNo: playerNo 2 hides the
        // third-opponent tile and shows the fourth, and playerNo 1 hides opponentTile and shows
        // the other two.
        if(Singleton<GameStateManager>.Instance.OnlineRandomNumberOfPlayers == GameStateManager.OnlineNumberOfPlayers.ThreePlayers && Multiplayer.Instance.playerNo == 2)
        {
            thirdOpponentTile.SetActive(false);
            fourthOpponentTile.SetActive(true);
        }
        else if(Singleton<GameStateManager>.Instance.OnlineRandomNumberOfPlayers == GameStateManager.OnlineNumberOfPlayers.ThreePlayers && Multiplayer.Instance.playerNo == 1)
        {
            thirdOpponentTile.SetActive(true);
            fourthOpponentTile.SetActive(true);
            opponentTile.SetActive(false);
        }

        // Each Turn maps to a fixed slot and colour: Player1 to players[0] yellow, Player2 to [1]
        // green, Player3 to [2] blue and Player4 to [3] red. The user's own slot is skipped so
        // local data is not overwritten, and any other arrival switches the mode to OnlineRandom.
        switch (turn)
        {
            case PlayersManager.Turn.Player1:
                {
                    if(Player1 != userTile)
                    {
                        Core.Singleton<GameStateManager>.Instance.CurrentGameMode = GameStateManager.GameMode.OnlineRandom;
                        Player1.GetComponent<WaitingForOppProfile>().SetName(playerName);
                        Player1.GetComponent<WaitingForOppProfile>().SetPlayerID(playerID);
                        Player1.GetComponent<WaitingForOppProfile>().SetProfilePic(profilePicName);
                        Singleton<PlayersManager>.Instance.players[0].name = playerName;
                        Singleton<PlayersManager>.Instance.players[0].PlayerColour = Utility.ColorChoices.Yellow.ToString();
                        Singleton<PlayersManager>.Instance.players[0].PlayerID = playerID;
                        // A PlayerID containing "MultiplayerBot" marks a networked bot; any other
                        // ID is treated as a human.
                        if (playerID.Contains("MultiplayerBot"))
                        {
                            Singleton<PlayersManager>.Instance.players[0].mode = PlayerMode.MultiplayerBot;
                        }
                        else
                        {
                            Singleton<PlayersManager>.Instance.players[0].mode = PlayerMode.Human;
                        }
                        Singleton<PlayersManager>.Instance.players[0].profilePicName = profilePicName;
                        print("Player Yellow's Name is " + playerName);
                    }
                    break;
                }
            case PlayersManager.Turn.Player2:
                {
                    if(Player2 != userTile)
                    {
                        Core.Singleton<GameStateManager>.Instance.CurrentGameMode = GameStateManager.GameMode.OnlineRandom;
                        Player2.GetComponent<WaitingForOppProfile>().SetName(playerName);
                        Player2.GetComponent<WaitingForOppProfile>().SetPlayerID(playerID);
                        Player2.GetComponent<WaitingForOppProfile>().SetProfilePic(profilePicName);
                        Singleton<PlayersManager>.Instance.players[1].name = playerName;
                        Singleton<PlayersManager>.Instance.players[1].PlayerColour = Utility.ColorChoices.Green.ToString();
                        Singleton<PlayersManager>.Instance.players[1].PlayerID = playerID;
                        if (playerID.Contains("MultiplayerBot"))
                        {
                            Singleton<PlayersManager>.Instance.players[1].mode = PlayerMode.MultiplayerBot;
                        }
                        else
                        {
                            Singleton<PlayersManager>.Instance.players[1].mode = PlayerMode.Human;
                        }
                        Singleton<PlayersManager>.Instance.players[1].profilePicName = profilePicName;
                        print("Player Green's Name is " + playerName);
                    }
                    break;
                }
            case PlayersManager.Turn.Player3:
                {
                    if(Player3 != userTile)
                    {
                        Core.Singleton<GameStateManager>.Instance.CurrentGameMode = GameStateManager.GameMode.OnlineRandom;
                        Player3.GetComponent<WaitingForOppProfile>().SetName(playerName);
                        Player3.GetComponent<WaitingForOppProfile>().SetPlayerID(playerID);
                        Player3.GetComponent<WaitingForOppProfile>().SetProfilePic(profilePicName);
                        Singleton<PlayersManager>.Instance.players[2].name = playerName;
                        Singleton<PlayersManager>.Instance.players[2].PlayerColour = Utility.ColorChoices.Blue.ToString();
                        Singleton<PlayersManager>.Instance.players[2].PlayerID = playerID;
                        if (playerID.Contains("MultiplayerBot"))
                        {
                            Singleton<PlayersManager>.Instance.players[2].mode = PlayerMode.MultiplayerBot;
                        }
                        else
                        {
                            Singleton<PlayersManager>.Instance.players[2].mode = PlayerMode.Human;
                        }
                        Singleton<PlayersManager>.Instance.players[2].profilePicName = profilePicName;
                        print("Player Blue's Name is " + playerName);
                    }
                    break;
                }
            case PlayersManager.Turn.Player4:
                {
                    if(Player4 != userTile)
                    {
                        Core.Singleton<GameStateManager>.Instance.CurrentGameMode = GameStateManager.GameMode.OnlineRandom;
                        Player4.GetComponent<WaitingForOppProfile>().SetName(playerName);
                        Player4.GetComponent<WaitingForOppProfile>().SetPlayerID(playerID);
                        Player4.GetComponent<WaitingForOppProfile>().SetProfilePic(profilePicName);
                        Singleton<PlayersManager>.Instance.players[3].name = playerName;
                        Singleton<PlayersManager>.Instance.players[3].PlayerColour = Utility.ColorChoices.Red.ToString();
                        Singleton<PlayersManager>.Instance.players[3].PlayerID = playerID;
                        if (playerID.Contains("MultiplayerBot"))
                        {
                            Singleton<PlayersManager>.Instance.players[3].mode = PlayerMode.MultiplayerBot;
                        }
                        else
                        {
                            Singleton<PlayersManager>.Instance.players[3].mode = PlayerMode.Human;
                        }
                        Singleton<PlayersManager>.Instance.players[3].profilePicName = profilePicName;
                        print("Player Red's Name is " + playerName);
                    }
                
                    break;
                }
        }
    }

    void Core_Multiplayer_Instance_OnSync(ExitGames.Client.Photon.Hashtable properties)
    {
        // Only the "RoomClosed" key matters here; it releases the master client's bot step in
        // Update.
        if (properties.ContainsKey("RoomClosed"))
        {
            gotFeedBackRoomClosed = true;
        }
    }

    IEnumerator CheckInternetConnection()
    {
        // Loops while the coroutine runs: start a request, wait for it to finish, set the flag
        // from whether an error came back, dispose of the request, then pause one second. The flag
        // can therefore lag the real state by about a second plus the request time.
        for (; ; )
        {
            WWW www = new WWW("http://google.com");
            Debug.Log(www.error);
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                connectedToInternet = true;
            }
            else
            {
                connectedToInternet = false;
            }
            www.Dispose();
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Written only by the reachability coroutine and reset in OnEnable; OnColorClicked reads it
    /// before any matchmaking starts.
    /// </summary>
    private bool connectedToInternet;
}
