/*
 * Runs the "play with friends" screen: the player picks a colour, then hosts a room or joins one
 * by a typed code or a code stored from a deep link, and waits until the multiplayer layer starts
 * the game. OnEnable subscribes to Multiplayer, FacebookManager and restore-screen events and
 * resets the panels, and OnDisable removes the same handlers. The colour click has to come before
 * hosting or joining. It resets PlayersManager, makes the chosen seat Human and points
 * Player1–Player4 at the tiles that SetUpPlayer later fills as opponents arrive. StartGame then
 * writes the local seat, hands over to the gameplay screen and deactivates this object. Analytics
 * event names are built from the isHost, isColorChosen and isShareButtonClicked flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using System.Text;
using System.Linq;
using UnityEngine.Advertisements;

/// <summary>
/// Every handler subscribed in OnEnable is removed in OnDisable, so the screen reacts to network
/// events only while it is enabled.
/// </summary>
public class FriendsGameSetup : MonoBehaviour {

	public Button host;
	public Button join;
	public InputField enteredRoomNo;
	public Text status;
	public Text playerNameText;
	public Button redButton, yellowButton, blueButton, greenButton;

	public GameObject redStatus, yellowStatus, blueStatus, greenStatus;
	public GameObject redUserIcon, yellowUserIcon, greenuserIcon, blueUserIcon;
	public Button backButtonChooseColorScreen;

	public GameObject JoinCreateScreen;
	public Button backButtonJoinCreateScreen;
	public GameObject joiningRoomTextContainer;
	public Text joiningRoomText;

	public GameObject waitingScreen;
	public GameObject userTile, opponentTile, thirdOpponentTile, fourthOpponentTile;

	public Text userTileNameText;

	public Text roomName;
	/// <summary>
	/// Set from the name reported by the hosting event; the share button still sends
	/// generatedRoomNumber, not this value.
	/// </summary>
	string roomNumber;
	public GameObject shareButton;
	public Button backButtonWaitingScreen;
    public Image myProfilePic;
	/// <summary>
	/// A new value is generated on each enable and on each player-count change; the host screen
	/// shows it as the room name.
	/// </summary>
	private string generatedRoomNumber;
	/// <summary>
	/// These three flags are reset in OnEnable and only feed ConstructAndUploadEventSequence, so
	/// each visit to the screen starts a fresh analytics name.
	/// </summary>
	private bool isColorChosen;
	private bool isHost;
	private bool isShareButtonClicked;
    public GameObject blitzText;

    /// <summary>
    /// Index of the local player's seat in PlayersManager.players, equal to (int) of the chosen
    /// colour; StartGame writes this seat again with Photon data.
    /// </summary>
    private int userPosNum;
    /// <summary>
    /// Seat across the board from the local player, looked up in opponentPosDict when a colour is
    /// chosen.
    /// </summary>
    private int oppPosNum;
    /// <summary>
    /// Pairs each seat with the seat two places on, e.g. 1 maps to 3 and 3 back to 1. Only keys 0–3
    /// exist, so any other seat index throws KeyNotFoundException.
    /// </summary>
    Dictionary<int, int> opponentPosDict = new Dictionary<int, int>()
    {
        {0 ,2 },
        {1 ,3 },
        {2 ,0 },
        {3 ,1 }
    };

    /// <summary>
    /// Filled by splitting a '#'-separated PlayerPrefs string; LoadHintText picks from it at
    /// random.
    /// </summary>
    List<string> hintTextList = new List<string>();
    public Text hintToDisplay;
    /// <summary>
    /// Seconds left until the next hint. It starts at 0, so the first Update with hints on shows a
    /// hint at once.
    /// </summary>
    float hintRefreshTime;
    /// <summary>
    /// Starts at 100, outside the index range of any list shorter than 101 hints, so the first draw
    /// is never treated as a repeat.
    /// </summary>
    int lastHintIndex = 100;

    public Button twoPlayer;
    public Button threePlayer;
    public Button fourPlayer;

    /// <summary>
    /// Seconds each hint stays up; with 5, a new tip is drawn about every five seconds.
    /// </summary>
    public float hintRefreshWaitTime = 5f;

    /// <summary>
    /// Player1–Player4 map turn slots to the waiting-screen tiles. OnColorClicked reassigns them so
    /// that one of them is userTile and each other tile shows the colour SetUpPlayer records for
    /// that slot.
    /// </summary>
    public GameObject Player1;
    public GameObject Player2;
    public GameObject Player3;
    public GameObject Player4;

    /// <summary>
    /// Only the two-player mode sets this; Update rotates hints only while it is true.
    /// </summary>
    bool shouldShowHint;

    /// <summary>
    /// Listeners are added here rather than in OnEnable, so each one is registered once however
    /// often the screen is shown. Each colour lambda captures its own status label, icon overlay,
    /// colour and button.
    /// </summary>
    private void Awake()
    {
        // Clears the previous game's winner and the CPU counter before any new setup starts.
        Singleton<GamePlayManager>.Instance.winner = 0;
        Singleton<CPU>.Instance.counter = 0f;

        host.GetComponent<Button>().onClick.AddListener(OnHostButtonClicked);
        join.GetComponent<Button>().onClick.AddListener(OnJoinButtonClicked);
        roomName.text = string.Empty;

        redButton.onClick.AddListener(() => OnColorClicked(redStatus, redUserIcon, Utility.ColorChoices.Red, redButton));
        yellowButton.onClick.AddListener(() => OnColorClicked(yellowStatus, yellowUserIcon, Utility.ColorChoices.Yellow, yellowButton));
        blueButton.onClick.AddListener(() => OnColorClicked(blueStatus, blueUserIcon, Utility.ColorChoices.Blue, blueButton));
        greenButton.onClick.AddListener(() => OnColorClicked(greenStatus, greenuserIcon, Utility.ColorChoices.Green, greenButton));

        backButtonWaitingScreen.onClick.AddListener(OnBackButtonWaitingScreen);
        backButtonJoinCreateScreen.onClick.AddListener(OnBackButtonJoinCreateScreen);
        backButtonChooseColorScreen.onClick.AddListener(OnBackButtonChooseColorScreen);

        shareButton.GetComponent<Button>().onClick.AddListener(OnShareRoomBtnPressed);

        twoPlayer.onClick.AddListener(OnTwoPlayerButton);
        threePlayer.onClick.AddListener(OnThreePlayerButton);
        fourPlayer.onClick.AddListener(OnFourPlayerButton);
    }

    void Start()
    {

    }

    /// <summary>
    /// Cancelling the profile restore abandons this screen and returns to the main screen.
    /// </summary>
    void UserProfileRestoreScreen_OnProcessCancelled()
    {
        UiManager.Instance.mainScreen.SetActive(true);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Unity calls this on every activation, so everything the previous visit changed is reset
    /// here: flags, labels, status badges, icons and the extra opponent tiles.
    /// </summary>
    void OnEnable()
    {
        // Each subscription is undone in OnDisable. Without that pairing, handlers would stack up
        // and fire several times per event after repeated visits.
        Multiplayer.Instance.OnHostedAGame += Core_Multiplayer_Instance_OnHosted;
        Multiplayer.Instance.OnOtherPlayerJoined += Core_Multiplayer_Instance_OnPlayerJoined;
        Multiplayer.Instance.OnSelfRoomJoined += Core_Multiplayer_Instance_OnJoined;
        Multiplayer.Instance.OnConnectionFailed += Core_Multiplayer_Instance_OnConnectionFailed;
        Multiplayer.Instance.OnSelfJoinRoomFailed += Core_Multiplayer_Instance_OnSelfJoinRoomFailed;
        Multiplayer.Instance.OnSelfDisconnect += Core_Multiplayer_Instance_OnSelfDisconnect;
        FacebookManager.Instance.OnFBProfileDataFetched += HandleOnFBProfileDataFetched;

        // Static event, so it is unsubscribed in OnDisable like the instance events.
        UserProfileRestoreScreen.OnProcessCancelled += UserProfileRestoreScreen_OnProcessCancelled;

        // The profile restore screen opens only when restoring is unfinished and still before the
        // restored-profile step.
        if (!Singleton<UserProfileManager>.Instance.IsProcessCompleted() &&
            Singleton<UserProfileManager>.Instance.currentState < UserProfileManager.StateEnum.RestoredProfile)
        {
            UiManager.Instance.userProfileRestoreScreen.SetActive(true);
        }

        // Publishes the local avatar name as the Photon custom property "ProfilePic" so that other
        // clients in the room can read it.
        ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable() { {"ProfilePic", Core.Singleton<PlayersManager>.Instance.PicName } };
        PhotonNetwork.player.SetCustomProperties(prop);
        
        isColorChosen = false;
        isHost = false;
        isShareButtonClicked = false;
        // playerNo starts at 0 for each visit. SetUpPlayer checks it for values 1 and 2 in
        // three-player rooms.
        Multiplayer.Instance.playerNo = 0;

        JoinCreateScreen.SetActive(false);
        waitingScreen.SetActive(false);
        redStatus.gameObject.SetActive(false);
        yellowStatus.gameObject.SetActive(false);
        blueStatus.gameObject.SetActive(false);
        greenStatus.gameObject.SetActive(false);

        redUserIcon.gameObject.SetActive(false);
        yellowUserIcon.gameObject.SetActive(false);
        blueUserIcon.gameObject.SetActive(false);
        greenuserIcon.gameObject.SetActive(false);

        thirdOpponentTile.SetActive(false);
        fourthOpponentTile.SetActive(false);

        roomName.text = string.Empty;
        enteredRoomNo.GetComponent<InputField>().text = string.Empty;
        status.text = string.Empty;
        playerNameText.text = Singleton<PlayersManager>.Instance.UserName;

        userTileNameText.text = Singleton<PlayersManager>.Instance.UserName;

        joiningRoomTextContainer.SetActive(false);

        // Clears player data before a colour is chosen; OnColorClicked clears it again and then
        // fills the seats.
        Singleton<PlayersManager>.Instance.ResetPlayersClass();

        // The Blitz header shows the stored minutes, default 3, followed by the localised suffix,
        // e.g. "3 Minutes Game".
        if (Singleton<GameStateManager>.Instance.CurrentGameType == GameStateManager.GameType.Blitz)
        {
            blitzText.SetActive(true);
            // GetFloat returns the stored float, which is concatenated as text, so a stored 5
            // reads "5 Minutes Game".
            blitzText.transform.Find("Header").GetComponent<Text>().text = PlayerPrefs.GetFloat("BlitzTimer",3f)+" "+ Singleton<LanguageManager>.Instance.Localise("Minutes Game");
        }
        else
        {
            blitzText.SetActive(false);
        }

        // Restores the last chosen player count, default 2. The button for the current count is
        // made non-interactable so it reads as selected. Only the two-player mode shows rotating
        // hints. Any other stored value leaves buttons and counts unchanged.
        switch (PlayerPrefs.GetInt("onlineSpecificNumberOfPlayers", 2))
        {
            case 2:
                twoPlayer.interactable = false;
                threePlayer.interactable = true;
                fourPlayer.interactable = true;
                Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.TwoPlayers;
                Multiplayer.Instance.NoOfPlayers = Multiplayer.NoOfPlayersGame.Two;
                hintToDisplay.gameObject.SetActive(true);
                shouldShowHint = true;
                GetHintTextList();
                LoadHintText();
                break;
            case 3:
                twoPlayer.interactable = true;
                threePlayer.interactable = false;
                fourPlayer.interactable = true;
                Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.ThreePlayers;
                Multiplayer.Instance.NoOfPlayers = Multiplayer.NoOfPlayersGame.Three;
                hintToDisplay.gameObject.SetActive(false);
                shouldShowHint = false;
                break;
            case 4:
                twoPlayer.interactable = true;
                threePlayer.interactable = true;
                fourPlayer.interactable = false;
                Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.FourPlayers;
                Multiplayer.Instance.NoOfPlayers = Multiplayer.NoOfPlayersGame.Four;
                hintToDisplay.gameObject.SetActive(false);
                shouldShowHint = false;
                break;
            default:
                
                break;
        }

        // A new room name is generated on every enable and shown at once, even before the player
        // hosts.
        generatedRoomNumber = Core.Config.Multiplayer.GenerateRoomName();
        roomName.text = generatedRoomNumber;
        // These two are subscribed after the reset above and removed at the end of OnDisable.
        Multiplayer.Instance.OnGameStart += StartGame;
        Multiplayer.Instance.SetupPlayer += Core_Multiplayer_Instance_SetUpPlayer;

        // Clears turn data left over from the previous room.
        Multiplayer.Instance.playerTurnDict.Clear();

        join.gameObject.SetActive(true);
        host.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hint timer example: with hintRefreshWaitTime 5, a load resets the counter to 5, each frame
    /// subtracts deltaTime, and the next hint loads once the counter reaches 0 or below.
    /// </summary>
    void Update()
    {
        if (shouldShowHint)
        {
            if (hintRefreshTime <= 0)
            {
                LoadHintText();
                hintRefreshTime = hintRefreshWaitTime;
            }
            else
            {
                hintRefreshTime -= Time.deltaTime;
            }
        }

        // Upper-cases the entered code every frame, so the 'B', 'T' and 'F' checks in
        // OnJoinButtonClicked match whatever case was typed.
        enteredRoomNo.GetComponent<InputField>().text = enteredRoomNo.GetComponent<InputField>().text.ToUpper();

        // Escape goes to the back handler of the panel that is currently visible, checked in
        // order: join/create panel, waiting screen, then colour selection as the fallback.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (JoinCreateScreen.activeInHierarchy)
            {
                OnBackButtonJoinCreateScreen();
            }
            else if (waitingScreen.activeInHierarchy)
            {
                OnBackButtonWaitingScreen();
            }
            else
            {
                OnBackButtonChooseColorScreen();
            }
        }

        if (!Singleton<UserProfileManager>.Instance.IsProcessCompleted())
        {
            return;
        }

        if (!PhotonNetwork.inRoom)
        {
            return;
        }
    }

    /// <summary>
    /// Runs when Multiplayer raises OnGameStart. It overwrites the local seat with the Photon name,
    /// user id and a colour string cast from userPosNum. It logs analytics while the flags still
    /// hold, then shows the gameplay screen and deactivates this object, which triggers the
    /// OnDisable unsubscriptions.
    /// </summary>
    private void StartGame()
    {
        print("StartGame");
        foreach (var x in Core.Singleton<PlayersManager>.Instance.players)
        {
            print("Playercolor" + x.PlayerColour + " Name" + x.name);
        }
        Singleton<PlayersManager>.Instance.players[userPosNum].name = PhotonNetwork.playerName;
        // Because userPosNum was set as (int)colorChosen, this cast gives the same colour name
        // OnColorClicked stored.
        Singleton<PlayersManager>.Instance.players[userPosNum].PlayerColour = ((Utility.ColorChoices)userPosNum).ToString();
        Singleton<PlayersManager>.Instance.players[userPosNum].PlayerID = PhotonNetwork.player.UserId;
        Core.Singleton<GamePlayManager>.Instance.isThisARematch = false;
        UiManager.Instance.gamePlayScreen.SetActive(true);
        AudioManager.Instance.StopSearching();
        ConstructAndUploadEventSequence("Start");
        foreach (var x in Core.Singleton<PlayersManager>.Instance.players)
        {
            print(x.mode);
            print("Playercolor" + x.PlayerColour + " Name" + x.name);
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Clears the stored deep-link room and the directJoin flag. Without this, a later colour
    /// choice on this screen would go straight into OnDirectJoin instead of the join/create panel.
    /// </summary>
    private void OnBackButtonChooseColorScreen()
	{
		if (UiManager.Instance.mainScreen.GetComponent<MainScreenController>().directJoin)
		{
			PlayerPrefs.SetString("RoomNumberFromDeepLink", string.Empty);
			UiManager.Instance.mainScreen.GetComponent<MainScreenController>().directJoin = false;
		}


		gameObject.SetActive(false);
		UiManager.Instance.mainScreen.SetActive(true);
		AudioManager.Instance.Click();
		ConstructAndUploadEventSequence("Back");
	}

	/// <summary>
	/// Hides only the join/create panel, returning to colour selection on the same screen. It
	/// leaves the Photon room if one is already joined.
	/// </summary>
	private void OnBackButtonJoinCreateScreen()
	{
		JoinCreateScreen.SetActive(false);
		AudioManager.Instance.Click();
		ConstructAndUploadEventSequence("Back");
		if(PhotonNetwork.inRoom)
			Multiplayer.Instance.QuitGame(Multiplayer.DisconnectReasonEnum.Quit);
	}

	/// <summary>
	/// Quits the room with reason Quit and stops the searching audio before returning to the main
	/// screen. The deep-link state is cleared as in the colour-screen back handler.
	/// </summary>
	private void OnBackButtonWaitingScreen()
	{
		if (UiManager.Instance.mainScreen.GetComponent<MainScreenController>().directJoin)
		{
			PlayerPrefs.SetString("RoomNumberFromDeepLink", string.Empty);
			UiManager.Instance.mainScreen.GetComponent<MainScreenController>().directJoin = false;
		}

		Multiplayer.Instance.QuitGame(Multiplayer.DisconnectReasonEnum.Quit);
		AudioManager.Instance.Click();
		AudioManager.Instance.StopSearching();
		ConstructAndUploadEventSequence("Back");
		UiManager.Instance.mainScreen.SetActive(true);
		UiManager.Instance.FriendsPlayScreen.SetActive(false);

	}

	/// <summary>
	/// Hosts with the name shown in playerNameText and switches to the waiting screen. It shows one
	/// opponent tile for two players, and the third tile, or the third and fourth, plus the
	/// "ThreeOrFourPlayer" animator trigger for larger games. isHost makes the analytics name read
	/// CreateRoom.
	/// </summary>
	private void OnHostButtonClicked()
	{
        Singleton<GameStateManager>.Instance.CurrentGameMode = GameStateManager.GameMode.OnlineSpecific;
		// Shows the generated name at once; the hosting event later overwrites the label with the
		// name the multiplayer layer reports.
		roomName.text = generatedRoomNumber;
		shareButton.SetActive(true);
        Multiplayer.Instance.HostGame(playerNameText.text);
		JoinCreateScreen.SetActive(false);
		waitingScreen.SetActive(true);
		GetProfilePic();

		userTileNameText.text = playerNameText.text;
		AudioManager.Instance.Click();
		isHost = true;

        opponentTile.SetActive(true);
        if (Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers == GameStateManager.OnlineNumberOfPlayers.ThreePlayers)
        {
            thirdOpponentTile.SetActive(true);
            waitingScreen.GetComponent<Animator>().SetTrigger("ThreeOrFourPlayer");
        }
        else if(Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers == GameStateManager.OnlineNumberOfPlayers.FourPlayers)
        {
            fourthOpponentTile.SetActive(true);
            thirdOpponentTile.SetActive(true);
            waitingScreen.GetComponent<Animator>().SetTrigger("ThreeOrFourPlayer");
        }
    }

	/// <summary>
	/// With an empty code, this does nothing beyond the click sound and clearing isHost. Otherwise
	/// it reads the game settings from the code itself before joining. A first letter 'B' selects
	/// Blitz, anything else Normal. A last letter 'T' means three players, 'F' four, and anything
	/// else two, so a code like "B…T" joins a three-player Blitz room.
	/// </summary>
	private void OnJoinButtonClicked()
	{
        Singleton<GameStateManager>.Instance.CurrentGameMode = GameStateManager.GameMode.OnlineSpecific;
        if (enteredRoomNo.text.Length > 0)
		{
			joiningRoomTextContainer.SetActive(true);
			joiningRoomText.text = "Joining Room...";
            // Both branches also pass the chosen type to GamePlayManager so that gameplay setup
            // matches the room.
            if (enteredRoomNo.GetComponent<InputField>().text.ToString()[0] == 'B')
            {
                Singleton<GameStateManager>.Instance.CurrentGameType = GameStateManager.GameType.Blitz;
                Singleton<GamePlayManager>.Instance.OnGameTypeButtonClicked(Singleton<GameStateManager>.Instance.CurrentGameType);
            }
            else
            {
                Singleton<GameStateManager>.Instance.CurrentGameType = GameStateManager.GameType.Normal;
                Singleton<GamePlayManager>.Instance.OnGameTypeButtonClicked(Singleton<GameStateManager>.Instance.CurrentGameType);
            }

            // Safe to subtract 1 here because the enclosing check guarantees at least one
            // character.
            int index = enteredRoomNo.GetComponent<InputField>().text.Length;

            if (enteredRoomNo.GetComponent<InputField>().text.ToString()[index-1] == 'T')
            {
                Multiplayer.Instance.NoOfPlayers = Multiplayer.NoOfPlayersGame.Three;
                Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.ThreePlayers;
                hintToDisplay.gameObject.SetActive(false);
            }
            else if (enteredRoomNo.GetComponent<InputField>().text.ToString()[index - 1] == 'F')
            {
                
                Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.FourPlayers;
                Multiplayer.Instance.NoOfPlayers = Multiplayer.NoOfPlayersGame.Four;
                hintToDisplay.gameObject.SetActive(false);
            }
            else
            {
                Multiplayer.Instance.NoOfPlayers = Multiplayer.NoOfPlayersGame.Two;
                Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.TwoPlayers;
                hintToDisplay.gameObject.SetActive(true);
            }
            // Joins with the current display name and the typed code, then shows the waiting
            // screen without the share button, since only the host shares a code.
            Multiplayer.Instance.JoinGame(playerNameText.text, enteredRoomNo.GetComponent<InputField>().text);
            waitingScreen.SetActive(true);
            roomName.text = enteredRoomNo.GetComponent<InputField>().text;
            shareButton.SetActive(false);
			JoinCreateScreen.SetActive(false);
			GetProfilePic();

            opponentTile.SetActive(true);
            if (Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers == GameStateManager.OnlineNumberOfPlayers.ThreePlayers)
            {
                opponentTile.SetActive(true);
                thirdOpponentTile.SetActive(true);
                waitingScreen.GetComponent<Animator>().SetTrigger("ThreeOrFourPlayer");
            }
            else if(Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers == GameStateManager.OnlineNumberOfPlayers.FourPlayers)
            {
                opponentTile.SetActive(true);
                fourthOpponentTile.SetActive(true);
                thirdOpponentTile.SetActive(true);
                waitingScreen.GetComponent<Animator>().SetTrigger("ThreeOrFourPlayer");
                userTileNameText.text = playerNameText.text;
            }
        }
        AudioManager.Instance.Click();
		isHost = false;
	}

    /// <summary>
    /// Deep-link counterpart of the join button, called from OnColorClicked when the main screen
    /// flagged a direct join. It reads the first and last characters of the stored code, so it
    /// expects a non-empty code. Both the code and the directJoin flag are cleared at the end, so
    /// each link is used for only one join.
    /// </summary>
    private void OnDirectJoin()
    {
        Singleton<GameStateManager>.Instance.CurrentGameMode = GameStateManager.GameMode.OnlineSpecific;
        if (PlayerPrefs.GetString("RoomNumberFromDeepLink")[0] == 'B')
        {
            Singleton<GameStateManager>.Instance.CurrentGameType = GameStateManager.GameType.Blitz;
            Singleton<GamePlayManager>.Instance.OnGameTypeButtonClicked(Singleton<GameStateManager>.Instance.CurrentGameType);
        }
        else
        {
            Singleton<GameStateManager>.Instance.CurrentGameType = GameStateManager.GameType.Normal;
            Singleton<GamePlayManager>.Instance.OnGameTypeButtonClicked(Singleton<GameStateManager>.Instance.CurrentGameType);
        }

        int index = PlayerPrefs.GetString("RoomNumberFromDeepLink").Length;

        if (PlayerPrefs.GetString("RoomNumberFromDeepLink").ToString()[index - 1] == 'T')
        {
            Multiplayer.Instance.NoOfPlayers = Multiplayer.NoOfPlayersGame.Three;
            Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.ThreePlayers;
        }
        else if (PlayerPrefs.GetString("RoomNumberFromDeepLink").ToString()[index - 1] == 'F')
        {
            Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.FourPlayers;
            Multiplayer.Instance.NoOfPlayers = Multiplayer.NoOfPlayersGame.Four;

        }
        else
        {
            Multiplayer.Instance.NoOfPlayers = Multiplayer.NoOfPlayersGame.Two;
            Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.TwoPlayers;
        }

        Multiplayer.Instance.JoinGame(playerNameText.text, PlayerPrefs.GetString("RoomNumberFromDeepLink"));
        waitingScreen.SetActive(true);
        shareButton.SetActive(false);
        roomName.text = PlayerPrefs.GetString("RoomNumberFromDeepLink");
        GetProfilePic();
        opponentTile.SetActive(true);
        if (Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers == GameStateManager.OnlineNumberOfPlayers.ThreePlayers)
        {
            opponentTile.SetActive(true);
            thirdOpponentTile.SetActive(true);
            waitingScreen.GetComponent<Animator>().SetTrigger("ThreeOrFourPlayer");
        }
        else if (Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers == GameStateManager.OnlineNumberOfPlayers.FourPlayers)
        {
            opponentTile.SetActive(true);
            fourthOpponentTile.SetActive(true);
            thirdOpponentTile.SetActive(true);
            waitingScreen.GetComponent<Animator>().SetTrigger("ThreeOrFourPlayer");
            userTileNameText.text = playerNameText.text;
        }

        UiManager.Instance.mainScreen.GetComponent<MainScreenController>().directJoin = false;
        PlayerPrefs.SetString("RoomNumberFromDeepLink", string.Empty);
        AudioManager.Instance.Click();
        isHost = false;
    }

    /// <summary>
    /// Returns early unless this object itself is active. Each reason except NewReferral and
    /// unlisted ones sends the player back to the main screen, most of them with an alert. The
    /// searching audio is stopped in every case that gets past the guard.
    /// </summary>
    private void Core_Multiplayer_Instance_OnSelfDisconnect(string Name)
    {
        if (!base.gameObject.activeSelf)
        {
            return;
        }

        Debug.Log("Entered Friends game");
        Debug.Log(Multiplayer.Instance.DisconnectReason.ToString());

        switch (Multiplayer.Instance.DisconnectReason)
        {
            case Multiplayer.DisconnectReasonEnum.Quit:
                UiManager.Instance.FriendsPlayScreen.SetActive(false);
                UiManager.Instance.mainScreen.SetActive(true);
                break;

            case Multiplayer.DisconnectReasonEnum.RoomNotFound:

                UiManager.Instance.mainScreen.SetActive(true);
                UiManager.Instance.FriendsPlayScreen.SetActive(false);
                UiManager.Instance.alertScreen.gameObject.SetActive(true);
                UiManager.Instance.alertScreen.DisplayMessage("Join Failed. Please Check Room Number");
                break;

            case Multiplayer.DisconnectReasonEnum.OutOfFocus:
                UiManager.Instance.mainScreen.SetActive(true);
                UiManager.Instance.FriendsPlayScreen.SetActive(false);
                UiManager.Instance.alertScreen.gameObject.SetActive(true);
                UiManager.Instance.alertScreen.DisplayMessage("Sorry! Session ended since player was away too long.");
                break;

            case Multiplayer.DisconnectReasonEnum.None:
                UiManager.Instance.mainScreen.SetActive(true);
                UiManager.Instance.FriendsPlayScreen.SetActive(false);
                UiManager.Instance.alertScreen.gameObject.SetActive(true);
                UiManager.Instance.alertScreen.DisplayMessage("Sorry! Session ended due to poor internet connection.");
                break;

            case Multiplayer.DisconnectReasonEnum.OnceJoined:

                UiManager.Instance.mainScreen.SetActive(true);
                UiManager.Instance.FriendsPlayScreen.SetActive(false);
                UiManager.Instance.alertScreen.gameObject.SetActive(true);
                UiManager.Instance.alertScreen.DisplayMessage("Sorry! You have already disconnected from this room.");
                break;

            case Multiplayer.DisconnectReasonEnum.NewReferral:
                Debug.Log("Enter new referral disconnect");
                break;

            default:
                break;
        }

        AudioManager.Instance.StopSearching();
    }

    /// <summary>
    /// Deactivating this object first runs OnDisable, which removes the network handlers; the alert
    /// is then shown over the main screen.
    /// </summary>
    private void Core_Multiplayer_Instance_OnConnectionFailed(string Name)
    {
        if (!base.gameObject.activeSelf)
        {
            return;
        }

        joiningRoomTextContainer.SetActive(true);
        joiningRoomText.text = "Please Check Internet Settings";

        base.gameObject.SetActive(false);
        UiManager.Instance.mainScreen.SetActive(true);
        UiManager.Instance.alertScreen.gameObject.SetActive(true);
        UiManager.Instance.alertScreen.DisplayMessage("Please Check Internet Settings");
        AudioManager.Instance.StopSearching();
    }

    /// <summary>
    /// After showing the failure alert, it drops any Photon connection in progress or established,
    /// so the next attempt starts from a disconnected state.
    /// </summary>
    private void Core_Multiplayer_Instance_OnSelfJoinRoomFailed(string Name)
    {
        if (!base.gameObject.activeSelf)
        {
            return;
        }

        joiningRoomTextContainer.SetActive(true);
        joiningRoomText.text = "Join Failed. Please Check Room Number";

        base.gameObject.SetActive(false);
        UiManager.Instance.mainScreen.SetActive(true);
        UiManager.Instance.alertScreen.gameObject.SetActive(true);
        UiManager.Instance.alertScreen.DisplayMessage("Join Failed. Please Check Room Number");
        if (PhotonNetwork.connected || PhotonNetwork.connecting || PhotonNetwork.connectedAndReady)
        {
            PhotonNetwork.Disconnect();
        }
    }

    /// <summary>
    /// Appends to the status log, so successive joins accumulate one line each.
    /// </summary>
    private void Core_Multiplayer_Instance_OnJoined(string roomName)
    {
        if (!base.gameObject.activeSelf)
        {
            return;
        }

        status.text += "Joined Room: " + roomName + "\n";
    }

    /// <summary>
    /// Joins the given room with an empty player name and skips the colour, count and UI setup that
    /// the other join paths do.
    /// </summary>
    public void OnJoinClicked(string roomName)
    {
        Multiplayer.Instance.JoinGame(string.Empty, roomName);
    }

    private void Core_Multiplayer_Instance_OnPlayerJoined(string otherPlayername)
    {
        if (!base.gameObject.activeSelf)
        {
            return;
        }
    }

    /// <summary>
    /// Shows and stores the room name the multiplayer layer reports for the hosted game.
    /// </summary>
    private void Core_Multiplayer_Instance_OnHosted(string Name)
    {
        if (!base.gameObject.activeSelf)
        {
            return;
        }

        roomName.text = Name;
        shareButton.SetActive(true);
        roomNumber = Name;
    }

    /// <summary>
    /// The colour click is the step the rest of the flow depends on. It resets the seats, shows
    /// only the chosen colour's badge and icon, and colours the waiting-screen tiles. It maps
    /// Player1–Player4 to tiles and makes the chosen seat the only Human one. It then continues to
    /// the join/create panel, or straight into OnDirectJoin for a deep link.
    /// </summary>
    private void OnColorClicked(GameObject statusLabel,GameObject overlay, Utility.ColorChoices colorChosen, Button buttonPressed)
    {
        Singleton<PlayersManager>.Instance.ResetPlayersClass();
        // Clears any typed code, so a code from an earlier attempt is not reused after picking a
        // colour again.
        enteredRoomNo.text = string.Empty;
        playerNameText.text = Singleton<PlayersManager>.Instance.UserName;
        redStatus.gameObject.SetActive(false);
        yellowStatus.gameObject.SetActive(false);
        blueStatus.gameObject.SetActive(false);
        greenStatus.gameObject.SetActive(false);

        redUserIcon.gameObject.SetActive(false);
        yellowUserIcon.gameObject.SetActive(false);
        blueUserIcon.gameObject.SetActive(false);
        greenuserIcon.gameObject.SetActive(false);

        statusLabel.gameObject.SetActive(true);
        overlay.gameObject.SetActive(true);
        statusLabel.GetComponentInChildren<Text>().text = Singleton<PlayersManager>.Instance.UserName;

        Singleton<GamePlayManager>.Instance.playerSelectedColor = colorChosen;

        // The tiles follow the board order around the user, e.g. picking yellow gives blue to
        // opponentTile, green to the third tile and red to the fourth. Each PlayerN tile gets the
        // sprite of the colour SetUpPlayer records for that slot: 1 Yellow, 2 Green, 3 Blue, 4
        // Red. In the yellow case Player1 is userTile, so SetUpPlayer never overwrites the user's
        // own tile.
        userTile.GetComponent<Image>().sprite = buttonPressed.GetComponent<Image>().sprite;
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

        // The colour's integer value is used directly as the seat index and as the Turn value.
        // SetUpPlayer writes seat 0 as Yellow, 1 Green, 2 Blue and 3 Red, so these casts depend on
        // ColorChoices and Turn following that same order.
        userPosNum = (int)colorChosen;
        oppPosNum = opponentPosDict[userPosNum];

        // All four seats start Off; opponents become Human only when SetUpPlayer reports them, so
        // unused seats in two- or three-player games stay Off.
        Singleton<PlayersManager>.Instance.players[0].mode = PlayerMode.Off;
        Singleton<PlayersManager>.Instance.players[1].mode = PlayerMode.Off;
        Singleton<PlayersManager>.Instance.players[2].mode = PlayerMode.Off;
        Singleton<PlayersManager>.Instance.players[3].mode = PlayerMode.Off;
        
        Singleton<PlayersManager>.Instance.players[userPosNum].mode = PlayerMode.Human;
        Singleton<PlayersManager>.Instance.players[userPosNum].name = Singleton<PlayersManager>.Instance.UserName;
        Singleton<PlayersManager>.Instance.players[userPosNum].PlayerColour = colorChosen.ToString();
        Singleton<PlayersManager>.Instance.players[userPosNum].PlayerID = PhotonNetwork.player.UserId;

        // Both the multiplayer layer and PlayersManager get the local turn from the same seat
        // index.
        Multiplayer.Instance.myTurnBasedOnColour = (PlayersManager.Turn)userPosNum;
        Singleton<PlayersManager>.Instance.playerTurn = (PlayersManager.Turn)userPosNum;

        AudioManager.Instance.Click();
        isColorChosen = true;

        // A pending deep link skips the join/create panel and joins the stored room at once.
        if (UiManager.Instance.mainScreen.GetComponent<MainScreenController>().directJoin)
		{
            Debug.Log("Entered colorchosen on direct join");
            JoinCreateScreen.SetActive(false);
            OnDirectJoin();
		}
		else
		{
            Debug.Log("Entered Else prt of join");
            JoinCreateScreen.SetActive(true);
		}

		joiningRoomTextContainer.SetActive(false);
	}

    /// <summary>
    /// Called by Multiplayer for each player announcement. The turn selects the seat and the mapped
    /// tile, and announcements for the user's own slot are skipped by the userTile comparison. In
    /// three-player rooms, playerNo 2 swaps the third tile for the fourth, and playerNo 1 shows the
    /// third and fourth tiles and hides opponentTile.
    /// </summary>
    void Core_Multiplayer_Instance_SetUpPlayer(string playerName, string profilePicName, string playerID, PlayersManager.Turn turn)
    {

        if (Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers == GameStateManager.OnlineNumberOfPlayers.ThreePlayers
            && Multiplayer.Instance.playerNo == 2)
        {
            thirdOpponentTile.SetActive(false);

            fourthOpponentTile.SetActive(true);
        }
        else if (Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers == GameStateManager.OnlineNumberOfPlayers.ThreePlayers
            && Multiplayer.Instance.playerNo == 1)
        {
            thirdOpponentTile.SetActive(true);
            fourthOpponentTile.SetActive(true);
            opponentTile.SetActive(false);
        }


        switch (turn)
        {
            case PlayersManager.Turn.Player1:
                if (Player1 != userTile)
                {
                    Player1.GetComponent<WaitingForOppProfile>().SetName(playerName);
                    Player1.GetComponent<WaitingForOppProfile>().SetPlayerID(playerID);
                    Player1.GetComponent<WaitingForOppProfile>().SetProfilePic(profilePicName);

                    // Each branch writes the remote player's name, fixed colour, id, Human mode
                    // and picture into the matching seat, so StartGame finds the opponents already
                    // filled in.
                    Singleton<PlayersManager>.Instance.players[0].name = playerName;
                    Singleton<PlayersManager>.Instance.players[0].PlayerColour = Utility.ColorChoices.Yellow.ToString();
                    Singleton<PlayersManager>.Instance.players[0].PlayerID = playerID;
                    Singleton<PlayersManager>.Instance.players[0].mode = PlayerMode.Human;
                    Singleton<PlayersManager>.Instance.players[0].profilePicName = profilePicName;

                    print("Player Yellow's Name is " + playerName);
                }

                break;
            case PlayersManager.Turn.Player2:

                if (Player2 != userTile)
                {
                    Player2.GetComponent<WaitingForOppProfile>().SetName(playerName);
                    Player2.GetComponent<WaitingForOppProfile>().SetPlayerID(playerID);
                    Player2.GetComponent<WaitingForOppProfile>().SetProfilePic(profilePicName);

                    Singleton<PlayersManager>.Instance.players[1].name = playerName;
                    Singleton<PlayersManager>.Instance.players[1].PlayerColour = Utility.ColorChoices.Green.ToString();
                    Singleton<PlayersManager>.Instance.players[1].PlayerID = playerID;
                    Singleton<PlayersManager>.Instance.players[1].mode = PlayerMode.Human;
                    Singleton<PlayersManager>.Instance.players[1].profilePicName = profilePicName;

                    print("Player Green's Name is " + playerName);
                }

                break;
            case PlayersManager.Turn.Player3:

                if (Player3 != userTile)
                {
                    Player3.GetComponent<WaitingForOppProfile>().SetName(playerName);
                    Player3.GetComponent<WaitingForOppProfile>().SetPlayerID(playerID);
                    Player3.GetComponent<WaitingForOppProfile>().SetProfilePic(profilePicName);

                    Singleton<PlayersManager>.Instance.players[2].name = playerName;
                    Singleton<PlayersManager>.Instance.players[2].PlayerColour = Utility.ColorChoices.Blue.ToString();
                    Singleton<PlayersManager>.Instance.players[2].PlayerID = playerID;
                    Singleton<PlayersManager>.Instance.players[2].mode = PlayerMode.Human;
                    Singleton<PlayersManager>.Instance.players[2].profilePicName = profilePicName;
                    print("Player Blue's Name is " + playerName);
                }

                break;
            case PlayersManager.Turn.Player4:

                if (Player4 != userTile)
                {
                    Player4.GetComponent<WaitingForOppProfile>().SetName(playerName);
                    Player4.GetComponent<WaitingForOppProfile>().SetPlayerID(playerID);
                    Player4.GetComponent<WaitingForOppProfile>().SetProfilePic(profilePicName);

                    Singleton<PlayersManager>.Instance.players[3].name = playerName;
                    Singleton<PlayersManager>.Instance.players[3].PlayerColour = Utility.ColorChoices.Red.ToString();
                    Singleton<PlayersManager>.Instance.players[3].PlayerID = playerID;
                    Singleton<PlayersManager>.Instance.players[3].mode = PlayerMode.Human;
                    Singleton<PlayersManager>.Instance.players[3].profilePicName = profilePicName;
                    print("Player Red's Name is " + playerName);
                }

                break;
        }
    }


    /// <summary>
    /// Once profile data arrives, this refreshes the name label and all four colour badges, so
    /// whichever badge is shown carries the fetched user name.
    /// </summary>
    private void HandleOnFBProfileDataFetched()
    {
        if (!base.gameObject.activeSelf)
        {
            return;
        }

        playerNameText.text = Singleton<PlayersManager>.Instance.UserName;
        redStatus.GetComponentInChildren<Text>().text = Singleton<PlayersManager>.Instance.UserName;
        yellowStatus.GetComponentInChildren<Text>().text = Singleton<PlayersManager>.Instance.UserName;
        greenStatus.GetComponentInChildren<Text>().text = Singleton<PlayersManager>.Instance.UserName;
        blueStatus.GetComponentInChildren<Text>().text = Singleton<PlayersManager>.Instance.UserName;
    }

    /// <summary>
    /// Clears the Multiplayer flag disconnectOnAppBackground before opening the native share sheet;
    /// nothing on this screen sets it back. The shared text is generatedRoomNumber, and the share
    /// is recorded for the analytics name.
    /// </summary>
    private void OnShareRoomBtnPressed()
    {
        Multiplayer.Instance.disconnectOnAppBackground = false;
        NativeShare.Instance.ShareRoomCodeText(generatedRoomNumber.ToString());
        AudioManager.Instance.Click();
        isShareButtonClicked = true;
    }

    /// <summary>
    /// Builds the event name from login state, host or join role, the optional chosen colour, share
    /// state and the given suffix. For example, a logged-in host who chose Red and shared gets
    /// "OnlineSpecific_FB_CreateRoom_Red_Share_Start". A guest joiner going back before choosing a
    /// colour gets "OnlineSpecific_Guest_JoinRoom_NoShare_Back".
    /// </summary>
    private void ConstructAndUploadEventSequence(string startOrBack)
    {
        string name = "OnlineSpecific_";
        if (Singleton<FacebookManager>.Instance.IsLoggedIn())
        {
            name += "FB_";
        }
        else
        {
            name += "Guest_";
        }

        if (isHost)
        {
            name += "CreateRoom_";
        }
        else
        {
            name += "JoinRoom_";
        }

        if (isColorChosen)
        {
            name = name + Singleton<GamePlayManager>.Instance.playerSelectedColor.ToString() + "_";
        }

        if (isShareButtonClicked)
        {
            name += "Share_";
        }
        else
        {
            name += "NoShare_";
        }

        name += startOrBack;
        // The name is also written to the Unity log at error level, so it appears in the console.
        Debug.LogError(name);
        Firebase.Analytics.FirebaseAnalytics.LogEvent(name);
    }

	/// <summary>
	/// If the avatar sprite is already available, it is shown at once; otherwise GetImage is
	/// subscribed to wait for it. Sprites whose names contain "PP_KAPU_" are shown with the frame
	/// switched off, and all others with it on.
	/// </summary>
	void GetProfilePic()
	{
        print("getting profile pic");
        print(Singleton<PlayersManager>.Instance.PicName);
        Sprite sprite = Singleton<AvatarManager>.Instance.GetImageFromDict(Singleton<PlayersManager>.Instance.PicName, true);

        if(sprite == null)
        {
            AvatarManager.Instance.OnAcquiringAnImage += GetImage;
        }
        else
        {
            myProfilePic.GetComponent<Image>().sprite = sprite;
            if(myProfilePic.GetComponent<Image>().sprite.name.Contains("PP_KAPU_"))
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
    /// Runs on each image AvatarManager acquires, which may not be the wanted one, so it stays
    /// subscribed until the user's picture is found. OnDisable also removes it, in case the screen
    /// closes first.
    /// </summary>
    public void GetImage()
    {
        Sprite sprite = Singleton<AvatarManager>.Instance.GetImageFromDict(Singleton<PlayersManager>.Instance.PicName, true);

        if (sprite != null)
        {
            myProfilePic.GetComponent<Image>().sprite = sprite;

            if(myProfilePic.GetComponent<Image>().sprite.name.Contains("PP_KAPU_"))
            {
                myProfilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(false);
            }
            else
            {
                myProfilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(true);
            }

            
            AvatarManager.Instance.OnAcquiringAnImage -= GetImage;
        }
    }


    /// <summary>
    /// Splits the stored hint string on '#', e.g. "A#B#C" gives three hints. Split always returns
    /// at least one element, so the list is never empty after this call, and a string without '#'
    /// becomes a single hint.
    /// </summary>
    void GetHintTextList()
    {
        hintTextList.Clear();
        string hintString = "Have you tried double roll yet?";

        hintString = PlayerPrefs.GetString("LoadingScreen_Hints", hintString);

        char[] delimiterChars = new char[] { '#' };
        string[] hintTextListArr = hintString.Split(delimiterChars);

        hintTextList = hintTextListArr.ToList();

    }

    /// <summary>
    /// Draws a random index with an exclusive upper bound. If it matches the previous hint, it
    /// redraws from all other indices. Example: with 3 hints and the last index 1, a draw of 1
    /// becomes a pick from {0, 2}. With a single hint, only the first call shows it; later calls
    /// find nothing else and leave the text unchanged.
    /// </summary>
    void LoadHintText()
    {
        int index = UnityEngine.Random.Range(0, hintTextList.Count);

        if (index == lastHintIndex)
        {

            List<int> newIndexList = new List<int>();
            for (int i = 0; i < hintTextList.Count; i++)
            {
                newIndexList.Add(i);
            }
            newIndexList.Remove(lastHintIndex);

            if (newIndexList.Count <= 0)
            {
                return;
            }

            int newIndex = newIndexList[UnityEngine.Random.Range(0, newIndexList.Count)];
            index = newIndex;

            
        }
        hintToDisplay.text = "TIP: " + hintTextList[index];

        lastHintIndex = index;
    }

    /// <summary>
    /// Mirrors OnEnable: every event handler it added is removed, and both sub-panels are hidden so
    /// that the next activation starts on colour selection.
    /// </summary>
    private void OnDisable()
    {
        Multiplayer.Instance.OnHostedAGame -= Core_Multiplayer_Instance_OnHosted;
        Multiplayer.Instance.OnOtherPlayerJoined -= Core_Multiplayer_Instance_OnPlayerJoined;
        Multiplayer.Instance.OnSelfRoomJoined -= Core_Multiplayer_Instance_OnJoined;
        Multiplayer.Instance.OnConnectionFailed -= Core_Multiplayer_Instance_OnConnectionFailed;
        Multiplayer.Instance.OnSelfJoinRoomFailed -= Core_Multiplayer_Instance_OnSelfJoinRoomFailed;
        Multiplayer.Instance.OnSelfDisconnect -= Core_Multiplayer_Instance_OnSelfDisconnect;
        FacebookManager.Instance.OnFBProfileDataFetched -= HandleOnFBProfileDataFetched;

        UserProfileRestoreScreen.OnProcessCancelled -= UserProfileRestoreScreen_OnProcessCancelled;

        waitingScreen.SetActive(false);
        JoinCreateScreen.SetActive(false);

        AvatarManager.Instance.OnAcquiringAnImage -= GetImage;
        Multiplayer.Instance.OnGameStart -= StartGame;
        Multiplayer.Instance.SetupPlayer -= Core_Multiplayer_Instance_SetUpPlayer;
    }

	/// <summary>
	/// The three count buttons disable their own button, store the count in PlayerPrefs for the
	/// next OnEnable, set the count on both managers and generate a new room name. The new name is
	/// only shown once the player hosts. Only the two-player button turns hints on and reloads the
	/// hint list.
	/// </summary>
	private void OnTwoPlayerButton()
	{
        twoPlayer.interactable = false;
        threePlayer.interactable = true;
        fourPlayer.interactable = true;
        hintToDisplay.gameObject.SetActive(true);

        GetHintTextList();
        shouldShowHint = true;

        Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.TwoPlayers;
        PlayerPrefs.SetInt("onlineSpecificNumberOfPlayers",2);
        Multiplayer.Instance.NoOfPlayers = Multiplayer.NoOfPlayersGame.Two;
        generatedRoomNumber = Core.Config.Multiplayer.GenerateRoomName();
        PlayerPrefs.Save();
	}
	private void OnThreePlayerButton()
	{
        twoPlayer.interactable = true;
        threePlayer.interactable = false;
        fourPlayer.interactable = true;
        hintToDisplay.gameObject.SetActive(false);
        shouldShowHint = false;
        Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.ThreePlayers;
        PlayerPrefs.SetInt("onlineSpecificNumberOfPlayers", 3);
        Multiplayer.Instance.NoOfPlayers = Multiplayer.NoOfPlayersGame.Three;
        generatedRoomNumber = Core.Config.Multiplayer.GenerateRoomName();
        PlayerPrefs.Save();
    }
	private void OnFourPlayerButton()
	{
        twoPlayer.interactable = true;
        threePlayer.interactable = true;
        fourPlayer.interactable = false;
        hintToDisplay.gameObject.SetActive(false);
        shouldShowHint = false;
        Singleton<GameStateManager>.Instance.OnlineSpecificNumberOfPlayers = GameStateManager.OnlineNumberOfPlayers.FourPlayers;
        PlayerPrefs.SetInt("onlineSpecificNumberOfPlayers", 4);
        Multiplayer.Instance.NoOfPlayers = Multiplayer.NoOfPlayersGame.Four;
        generatedRoomNumber = Core.Config.Multiplayer.GenerateRoomName();
        PlayerPrefs.Save();
    }
}
