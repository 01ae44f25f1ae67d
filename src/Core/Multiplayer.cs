/*
 * Wraps Photon PUN so the game can host a private room, join a named room, or join a random room
 * and fall back to creating one. It also gives each client a seat, then carries gameplay actions
 * between clients as room custom properties. HostGame and JoinGame reset per-game state and
 * connect with a version string built from game type and player count. OnConnectedToMaster then
 * creates or joins a room, and OnJoinedRoom announces this client's ID with a globally cached
 * event. OnEvent counts those announcements to give each client a join position and seat, and
 * writes that seat's PlayerN properties. OnPhotonCustomRoomPropertiesChanged runs a counter
 * handshake, raises SetupPlayer per slot, starts the game and forwards every change to OnSync
 * subscribers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Core
{
    /* Multiplayer class which helps in creating/joining rooms*/
    public class Multiplayer : Photon.PunBehaviour
    {

        /// <summary>
        /// Chosen by JoinGame from whether a room name was given; HostGame uses Specific.
        /// CreateAndJoinRoom reads it to decide whether the new room is listed for random
        /// matchmaking.
        /// </summary>
        public enum JoinTypeEnum
        {
            None,
            Random,
            Specific
        }

        /// <summary>
        /// Only OnceJoined is assigned inside this class; other values arrive through QuitGame or
        /// the public setter, and subscribers read the value after OnSelfDisconnect.
        /// </summary>
        public enum DisconnectReasonEnum
        {
            None,
            Quit,
            OutOfFocus,
            RoomNotFound,
            Timeout,
            OnceJoined,
            NewReferral
        }

        /// <summary>
        /// Values are the player count minus two, so (int)NoOfPlayers + 2 gives the room capacity,
        /// e.g. Four is 2, giving 4. The member name also ends up in the connect version string.
        /// </summary>
        public enum NoOfPlayersGame
        {
            Two = 0,
            Three = 1,
            Four = 2
        }

        /// <summary>
        /// Seat number 0 to 3, derived in OnEvent as GetPlayerNo(mySequenceNo - 1). It is the key
        /// into playerTurnDict and the "Turn" value this client sends.
        /// </summary>
        public int playerNo;
        /// <summary>
        /// Running count of event-1 announcements received in OnEvent, so it ends up as the number
        /// of clients that have announced.
        /// </summary>
        public int sequenceNo;
        /// <summary>
        /// This client's 1-based position among the announcements, taken when its own ID came back
        /// through OnEvent.
        /// </summary>
        public int mySequenceNo;
        public int currentTurn;
        int currentNumberOfPlayersInRoom;
        /// <summary>
        /// Base Turn that PopulatePlayerDict rotates to derive the other seats' turns.
        /// </summary>
        public PlayersManager.Turn myTurnBasedOnColour;

        /// <summary>
        /// Seat number to Turn, rebuilt by PopulatePlayerDict with four distinct keys 0 to 3. The
        /// send methods index it directly, so they need it populated first.
        /// </summary>
        public Dictionary<int, PlayersManager.Turn> playerTurnDict = new Dictionary<int, PlayersManager.Turn>();
        string playerID = string.Empty;
        public bool disconnectOnAppBackground = true;
        enum PlayerTypeEnum
        {
            None,
            Host,
            Guest
        }

        public delegate void PlayerEvent(string Name);
        public delegate void RoomEvent(string Name);
        public delegate void GenericEvent();
        public delegate void ErrorEvent(string error);
        public delegate void SyncEvent(Hashtable properties);
        public delegate void SetupPlayerEvent(string name, string profilePicName, string playerID, PlayersManager.Turn turn);

        /* Events for users to subscribe*/
        public event PlayerEvent OnOtherPlayerJoined;
        public event PlayerEvent OnOtherPlayerQuit;
        public event GenericEvent OnHostingAGameBegin;
        public event GenericEvent OnJoiningARandomGameBegin;
        public event GenericEvent OnJoiningAFriendsGameBegin;
        public event RoomEvent OnHostedAGame;
        public event RoomEvent OnSelfRoomJoined;
        public event RoomEvent OnSelfDisconnect;
        public event GenericEvent OnGameStart;
        public event GenericEvent OnGameEnd;
        public event ErrorEvent OnConnectionFailed;
        public event ErrorEvent OnSelfReJoining;
        public event ErrorEvent OnSelfJoinRoomFailed;
        public event SyncEvent OnSync;
        public event SetupPlayerEvent SetupPlayer;

        JoinTypeEnum joinType = JoinTypeEnum.None;
        DisconnectReasonEnum disconnectReason = DisconnectReasonEnum.None;
        PlayerTypeEnum playerType = PlayerTypeEnum.None;
        NoOfPlayersGame noOfPlayers = NoOfPlayersGame.Two;
        string gameID = string.Empty;
        /// <summary>
        /// Players who connected after this client, appended in OnPhotonPlayerConnected and cleared
        /// when hosting or joining.
        /// </summary>
        List<PhotonPlayer> photonPlayers = new List<PhotonPlayer>();
        public bool isPlaying = false;
        bool isHost = false;

        public bool configured = false;
        public bool canQuitDueToInsufficientPlayers = true;

        /// <summary>
        /// Overwritten on each connection, so it holds only the most recent joiner's UserId, and
        /// only while canQuitDueToInsufficientPlayers is true.
        /// </summary>
        public string totalUnConfiguredUserIDs;
        /// <summary>
        /// IDs announced through event 1 while the count was still within room capacity.
        /// </summary>
        public HashSet<string> totalConfiguredUserIDs = new HashSet<string>();

        /// <summary>
        /// When true, a guest with no room name creates its own room on reaching the master server
        /// instead of joining a random one.
        /// </summary>
        public bool disconnectedBeforeGameStart = false;

        public JoinTypeEnum JoinType { get { return joinType; } }
        public DisconnectReasonEnum DisconnectReason { get { return disconnectReason; } set { disconnectReason = value; } }
        public bool IsHost { get { return isHost; } }
        public string GameID { get { return gameID; } }
        public List<PhotonPlayer> PhotonPlayers { get { return photonPlayers; } }

        /// <summary>
        /// Kept in PlayerPrefs, so it survives an app restart; the setter saves to disk on every
        /// write, including the clearing write in ResetValues.
        /// </summary>
        public string RoomNameToJoin
        {
            get
            {
                return PlayerPrefs.GetString("Multiplayer:RoomNameToJoin", string.Empty);
            }
            set
            {
                PlayerPrefs.SetString("Multiplayer:RoomNameToJoin", value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Stays false until OnEvent has assigned this client's seat; the property handler skips
        /// all seat logic until then.
        /// </summary>
        bool isplayerNoSet = false;

        /// <summary>
        /// One flag per slot, so SetupPlayer fires once per slot, unless a change carries the
        /// "MultiplayerBot" key.
        /// </summary>
        bool player1SetupDone = false;
        bool player2SetupDone = false;
        bool player3SetupDone = false;
        bool player4SetupDone = false;

        /// <summary>
        /// Stops the property handler from calling StartGame again when later property changes
        /// still contain "StartGame".
        /// </summary>
        bool startGameCalled = false;
        /// <summary>
        /// Set by OnLeftRoom. Makes OnConnectedToMaster request a disconnect when the client lands
        /// back on the master server after leaving a room.
        /// </summary>
        bool leftRoom = false;

        public PhotonPlayer[] Players
        {
            get
            {
                return PhotonNetwork.playerList;
            }
        }

        /// <summary>
        /// Ensures the master client writes the "StartGame" property at most once per game.
        /// </summary>
        bool startGameEventSent = false;

        public NoOfPlayersGame NoOfPlayers
        {
            get
            {
                return noOfPlayers;
            }

            set
            {
                noOfPlayers = value;
            }
        }

        /// <summary>
        /// Seconds between the master's "TimeOfStart" stamp and the moment this client processed
        /// it.
        /// </summary>
        public double blitzGameStartTimeDifference = 0;

        public void Init()
        {

        }

        /// <summary>
        /// Returns instance of Multiplayer class
        /// </summary>

        static Multiplayer instance;
        /// <summary>
        /// On first access, looks for a GameObject named "Core" and creates a persistent one if
        /// none exists, then attaches a new Multiplayer component and caches it. A found "Core" is
        /// not marked DontDestroyOnLoad here.
        /// </summary>
        public static Multiplayer Instance
        {
            get
            {
                if (null == instance)
                {
                    GameObject gameObject = GameObject.Find("Core");
                    if (null == gameObject)
                    {
                        gameObject = new GameObject();
                        gameObject.name = "Core";
                        GameObject.DontDestroyOnLoad(gameObject);
                    }
                    instance = gameObject.AddComponent<Multiplayer>();
                }
                return instance;
            }
        }

        /* Unity functions*/
        void Update()
        {
        }

        /// <summary>
        /// Subscribes OnEvent to Photon's event callback; without this, seat assignment in OnEvent
        /// never runs.
        /// </summary>
        void Start()
        {
            PhotonNetwork.automaticallySyncScene = true;
            // Sets the device-based user ID before any connection is made.
            PhotonNetwork.player.UserId = ChoosePlayerID();
            playersLeft.Clear();
            PhotonNetwork.OnEventCall += this.OnEvent;
            disconnectedBeforeGameStart = false;
        }

        /// <summary>
        /// Prepares this client as host and starts connecting; the room itself is created later in
        /// OnConnectedToMaster, once playerType is Host. The client may stay in the background for
        /// 60 seconds before Photon drops it.
        /// </summary>
        public void HostGame(string playerName)
        {

            ResetValues();
            if (OnHostingAGameBegin != null)
            {
                OnHostingAGameBegin();
            }

            Firebase.Analytics.FirebaseAnalytics.LogEvent("TurnBasedMultiplayer_HostGame");

            disconnectReason = DisconnectReasonEnum.None;
            gameID = string.Empty;
            photonPlayers.Clear();
            playerType = PlayerTypeEnum.Host;
            joinType = JoinTypeEnum.Specific;
            // An empty or null name falls back to the profile name, or "Anonymous".
            if (string.IsNullOrEmpty(playerName))
            {
                PhotonNetwork.playerName = GetPlayerName();
            }
            else
            {
                PhotonNetwork.playerName = playerName;
            }
            playerID = ChoosePlayerID();
            // The same ID goes into the local player and AuthValues, so the server-side UserId
            // matches playerID. Room properties keyed by playerID depend on that match, in
            // OnJoinedRoom and OnPhotonPlayerDisconnected.
            PhotonNetwork.player.UserId = playerID;
            if (PhotonNetwork.AuthValues == null)
                PhotonNetwork.AuthValues = new AuthenticationValues();
            PhotonNetwork.BackgroundTimeout = 60;
            PhotonNetwork.AuthValues.UserId = playerID;
            if (Singleton<GameStateManager>.Instance.CurrentGameType == GameStateManager.GameType.Normal)
            {
                // The enum name is appended, e.g. a Normal four-player game uses "V3.0Four"; a
                // Blitz game also adds the BlitzTimer value, e.g. 30 and Two give
                // "V3.0Blitz30Two".
                PhotonNetwork.ConnectUsingSettings("V3.0" + NoOfPlayers);
            }
            else
            {
                PhotonNetwork.ConnectUsingSettings("V3.0Blitz" + PlayerPrefs.GetFloat("BlitzTimer") + NoOfPlayers);
            }
            PhotonNetwork.MaxResendsBeforeDisconnect = 10;
        }

        /// <summary>
        /// An empty roomName means random matchmaking, with a 10-second background timeout; a named
        /// room gets 60 seconds. OnConnectedToMaster then reads RoomNameToJoin to decide which join
        /// to attempt.
        /// </summary>
        public void JoinGame(string playerName, string roomName)
        {
            ResetValues();
            if (string.IsNullOrEmpty(roomName))
            {
                Firebase.Analytics.FirebaseAnalytics.LogEvent("TurnBasedMultiplayer_JoinRandomGame");
                PhotonNetwork.BackgroundTimeout = 10;
                joinType = JoinTypeEnum.Random;
                if (OnJoiningARandomGameBegin != null)
                {
                    OnJoiningARandomGameBegin();
                }
            }
            else
            {
                Firebase.Analytics.FirebaseAnalytics.LogEvent("TurnBasedMultiplayer_JoinSpecificGame");
                PhotonNetwork.BackgroundTimeout = 60;
                joinType = JoinTypeEnum.Specific;
                if (OnJoiningAFriendsGameBegin != null)
                {
                    OnJoiningAFriendsGameBegin();
                }
            }
            disconnectReason = DisconnectReasonEnum.None;
            gameID = string.Empty;
            photonPlayers.Clear();
            playerType = PlayerTypeEnum.Guest;
            // Must come after ResetValues, which clears the stored room name.
            RoomNameToJoin = roomName;
            if (string.IsNullOrEmpty(playerName))
            {
                PhotonNetwork.playerName = GetPlayerName();
            }
            else
            {
                PhotonNetwork.playerName = playerName;
            }
            playerID = ChoosePlayerID();
            PhotonNetwork.player.UserId = playerID;
            if (PhotonNetwork.AuthValues == null)
                PhotonNetwork.AuthValues = new AuthenticationValues();
            PhotonNetwork.AuthValues.UserId = playerID;
            if (Singleton<GameStateManager>.Instance.CurrentGameType == GameStateManager.GameType.Normal)
            {
                PhotonNetwork.ConnectUsingSettings("V3.0" + NoOfPlayers);
            }
            else
            {
                PhotonNetwork.ConnectUsingSettings("V3.0Blitz" + PlayerPrefs.GetFloat("BlitzTimer") + NoOfPlayers);
            }
            PhotonNetwork.MaxResendsBeforeDisconnect = 10;
        }

        /* Call this to start the game when sufficient players have joined*/
        public void StartGame()
        {
            startGameCalled = true;
            if (OnGameStart != null)
            {
                OnGameStart();
            }

            PhotonNetwork.room.IsVisible = false;
            PhotonNetwork.room.IsOpen = false;
            if (PhotonNetwork.isMasterClient)
            {
                Hashtable table = new Hashtable();
                table.Add("TimeOfStart", PhotonNetwork.time);
                PhotonNetwork.room.SetCustomProperties(table);
            }

        }

        /* Call this to update any variable accross the game*/
        public void Sync(Hashtable properties)
        {
            PhotonNetwork.room.SetCustomProperties(properties);
        }

        /// <summary>
        /// Clears per-game state before hosting or joining, and after a failed connection or join.
        /// playerTurnDict and disconnectedBeforeGameStart are left as they were.
        /// </summary>
        void ResetValues()
        {
            startGameCalled = false;

            isplayerNoSet = false;
            player1SetupDone = false;
            player2SetupDone = false;
            player3SetupDone = false;
            player4SetupDone = false;

            startGameEventSent = false;
            isHost = false;
            isPlaying = false;
            playerType = PlayerTypeEnum.None;
            joinType = JoinTypeEnum.None;
            RoomNameToJoin = string.Empty;

            playerNo = 0;
            sequenceNo = 0;
            mySequenceNo = 0;
            configured = false;

            canQuitDueToInsufficientPlayers = true;
            totalUnConfiguredUserIDs = null;
            totalConfiguredUserIDs.Clear();
            // UiManager lives only in the Game scene; the TestCases scene hosts and joins without it.
            if (UiManager.Instance != null)
                UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayRevengeRematchButton = true;
            leftRoom = false;
            blitzGameStartTimeDifference = 0;
        }
        /// <summary>
        /// The reason is stored before disconnecting, so OnSelfDisconnect subscribers can read it
        /// through DisconnectReason.
        /// </summary>
        public void QuitGame(DisconnectReasonEnum reason)
        {
            disconnectReason = reason;
            PhotonNetwork.Disconnect();
        }

        /// <summary>
        /// Builds room options from Config and sets capacity from NoOfPlayers. A random game's room
        /// is listed; a specific game's room is hidden, so it can be entered only by name.
        /// PublishUserId lets other clients read each player's UserId.
        /// </summary>
        void CreateAndJoinRoom()
        {
            disconnectedBeforeGameStart = false;
            string name = string.Empty;
            RoomOptions options = Config.Multiplayer.GetRoomOptions();
            options.PublishUserId = true;
            options.IsOpen = true;
            options.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable();
            // Two, Three and Four map to 2, 3 and 4 players.
            switch (NoOfPlayers)
            {
                case NoOfPlayersGame.Two:
                    options.MaxPlayers = 2;
                    break;
                case NoOfPlayersGame.Three:
                    options.MaxPlayers = 3;
                    break;
                case NoOfPlayersGame.Four:
                    options.MaxPlayers = 4;
                    break;
            }
            if (joinType == JoinTypeEnum.Random)
            {
                options.IsVisible = true;
                options.IsOpen = true;
            }
            else if (joinType == JoinTypeEnum.Specific)
            {
                options.IsVisible = false;
            }

            // Keeps generating names until CreateRoom accepts the request, while the client is
            // connected and ready. This only covers a failure to send; a name clash on the server
            // is reported through a callback instead.
            do
            {
                name = Config.Multiplayer.GetGeneratedRoomNumber();
            } while (!PhotonNetwork.CreateRoom(name, options, null) && PhotonNetwork.connectedAndReady);

        }

        /// <summary>
        /// The device ID means a device keeps the same ID across sessions, which lets OnJoinedRoom
        /// recognise a device that already holds a seat in the room.
        /// </summary>
        string ChoosePlayerID()
        {
            string playerID;
            playerID = Singleton<UserProfileManager>.Instance.GetDeviceID();
            return playerID;
        }

        string GetPlayerName()
        {
            string name = string.Empty;
            name = Singleton<PlayersManager>.Instance.UserName;
            if (string.IsNullOrEmpty(name))
            {
                name = "Anonymous";
            }
            return name;
        }

        /// <summary>
        /// Leaves the room before disconnecting, so other clients see the departure.
        /// </summary>
        void OnApplicationQuit()
        {
            PhotonNetwork.LeaveRoom();
            PhotonNetwork.Disconnect();
        }

        /// <summary>
        /// Routes by playerType. A host creates a room; a guest with a stored name joins that room;
        /// a guest without one joins randomly, or creates a room if disconnectedBeforeGameStart is
        /// set. With playerType None, nothing is requested.
        /// </summary>
        public override void OnConnectedToMaster()
        {
            Debug.Log("Multiplayer:OnConnectedToMaster");
            if(leftRoom)
                PhotonNetwork.Disconnect();
            switch (playerType)
            {
                case PlayerTypeEnum.Host:
                    {
                        CreateAndJoinRoom();
                    }
                    break;
                case PlayerTypeEnum.Guest:
                    {
                        if (string.IsNullOrEmpty(RoomNameToJoin))
                        {
                            if (!disconnectedBeforeGameStart)
                            {
                                PhotonNetwork.JoinRandomRoom();
                            }
                            else
                            {
                                CreateAndJoinRoom();
                            }
                        }
                        else
                        {
                            PhotonNetwork.JoinRoom(RoomNameToJoin);
                        }
                    }
                    break;
            }

        }

        public override void OnConnectedToPhoton()
        {
            Debug.Log("Multiplayer:OnConnectedToPhoton");
        }

        /// <summary>
        /// Resets state and passes the cause name to OnConnectionFailed subscribers.
        /// </summary>
        public override void OnFailedToConnectToPhoton(DisconnectCause cause)
        {
            Debug.Log("Multiplayer:OnFailedToConnectToPhoton");
            ResetValues();
            if (OnConnectionFailed != null)
            {
                OnConnectionFailed(cause.ToString());
            }
        }

        /// <summary>
        /// Runs only on the client that created the room. It makes a fresh GUID game ID and
        /// publishes it as "GameID", so joiners copy it in the property handler, then zeroes the
        /// seat counters before any announcement arrives.
        /// </summary>
        public override void OnCreatedRoom()
        {
            isHost = true;
            gameID = Guid.NewGuid().ToString();
            Singleton<GameStateManager>.Instance.GameID = gameID;
            Hashtable table = new Hashtable();
            table.Add("GameID", gameID);
            Sync(table);
            playerNo = 0;
            sequenceNo = 0;
            mySequenceNo = 0;
            configured = false;
            Debug.Log("Multiplayer:OnCreatedRoom");
        }

        /// <summary>
        /// Disconnects with OnceJoined if the room already holds a key equal to playerID; OnEvent
        /// writes that key when it seats a device. Otherwise the client announces its ID as event
        /// 1, cached globally and sent to all clients including itself. A later joiner thus replays
        /// earlier announcements first and counts the same order as everyone else.
        /// </summary>
        public override void OnJoinedRoom()
        {
            if (PhotonNetwork.room.CustomProperties.ContainsKey(playerID))
            {
                disconnectReason = DisconnectReasonEnum.OnceJoined;
                PhotonNetwork.Disconnect();
                return;
            }
            Debug.Log("Multiplayer:OnJoinedRoom");
            isPlaying = true;

            playersLeft.Clear();

            // Stores the actual room name, which after a random join is not known in advance.
            RoomNameToJoin = PhotonNetwork.room.Name;

            Hashtable props = new Hashtable() { { "ProfilePic", Singleton<PlayersManager>.Instance.PicName } };
            PhotonNetwork.player.SetCustomProperties(props);

            byte evCode = 1; // Event code announcing this player's ID to the room
            string content = playerID; // This is what data to send
            bool reliable = true; // Specify if this event is reliable, Photon guarantee delivery with it at the cost of speed

            RaiseEventOptions options = RaiseEventOptions.Default;
            // Specify some more properties to the event
            options.CachingOption = EventCaching.AddToRoomCacheGlobal; // Global cache so that new players can receive this event which all other prior player get.
            options.Receivers = ReceiverGroup.All; // Group of receivers, which group of player receive this event

            // Now send this event
            PhotonNetwork.RaiseEvent(evCode, content, reliable, options);


            // The master client, the creator of the room after a random-join fallback included,
            // raises OnHostedAGame; others raise OnSelfRoomJoined.
            if (PhotonNetwork.isMasterClient)
            {
                if (OnHostedAGame != null)
                {
                    OnHostedAGame(PhotonNetwork.room.Name);
                }
            }
            else
            {
                if (OnSelfRoomJoined != null)
                {
                    OnSelfRoomJoined(PhotonNetwork.room.Name);
                }
            }


        }

        /// <summary>
        /// Resets state, then joins every item of codeAndMsg with no separator, e.g. items 1 and
        /// "msg" give "1msg".
        /// </summary>
        public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
            Debug.Log("Multiplayer:OnPhotonJoinRoomFailed");
            ResetValues();
            if (OnSelfJoinRoomFailed != null)
            {
                string log = string.Empty;
                foreach (var item in codeAndMsg)
                {
                    log += item.ToString();
                }
                OnSelfJoinRoomFailed(log);
            }

        }

        /// <summary>
        /// No random room was available, so this client creates one; joinType is Random, so the new
        /// room is listed.
        /// </summary>
        public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
        {
            Debug.Log("Multiplayer:OnPhotonRandomJoinFailed");
            CreateAndJoinRoom();
        }

        /// <summary>
        /// While canQuitDueToInsufficientPlayers is true, the newcomer's UserId is recorded. Once
        /// it is false, the master client closes the newcomer's connection. Subscribers are told of
        /// the join in both cases.
        /// </summary>
        public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
        {
            Debug.Log("Multiplayer:OnPhotonPlayerConnected");
            photonPlayers.Add(newPlayer);

            if (canQuitDueToInsufficientPlayers)
            {
                totalUnConfiguredUserIDs = newPlayer.UserId;
            }
            else if (PhotonNetwork.isMasterClient)
            {
                print("remove the player who joined after bots were added");
                PhotonNetwork.CloseConnection(newPlayer);
            }

            if (OnOtherPlayerJoined != null)
            {
                OnOtherPlayerJoined(newPlayer.NickName);
            }
        }

        List<Player> playersLeft = new List<Player>();


        /// <summary>
        /// Acts only if the leaver's UserId is a room key, which OnEvent writes with the seat
        /// index. It then hides the rematch button, raises OnOtherPlayerQuit and publishes
        /// "PlayerNLeft" with the leaver's seat. E.g. index 1 gives "Player2Left" with value
        /// GetPlayerNo(1) = 2.
        /// </summary>
        public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            Debug.Log("Multiplayer:OnPhotonPlayerDisconnected");
            print(otherPlayer.name);
            if(PhotonNetwork.room.CustomProperties.ContainsKey(otherPlayer.UserId.ToString()))
            {
                UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().canDisplayRevengeRematchButton = false;
                if (OnOtherPlayerQuit != null)
                {
                    OnOtherPlayerQuit(otherPlayer.NickName);
                }
                int leftPlayerSeqNo = (int)PhotonNetwork.room.CustomProperties[otherPlayer.UserId.ToString()];
                Hashtable props = new Hashtable() { { "Player" + (leftPlayerSeqNo + 1).ToString() + "Left", GetPlayerNo(leftPlayerSeqNo) } };
                PhotonNetwork.room.SetCustomProperties(props);
            }
        }

        /// <summary>
        /// Runs for every room property change. It copies GameID, forwards the changed keys to
        /// OnSync and computes the Blitz start offset. Once this client has a seat, it also
        /// advances the join counter, raises SetupPlayer for filled slots, and starts the game.
        /// </summary>
        public override void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
        {

            foreach (System.Collections.DictionaryEntry prop in propertiesThatChanged)
            {
                Debug.Log("OnPropertyChanged:" + prop.Key + ":" + prop.Value);
            }

            if (propertiesThatChanged.ContainsKey("GameID"))
            {
                gameID = (string)propertiesThatChanged["GameID"];
                Singleton<GameStateManager>.Instance.GameID = gameID;
            }

            if (OnSync != null)
            {
                OnSync(propertiesThatChanged);
            }

            if (propertiesThatChanged.ContainsKey("TimeOfStart"))
            {
                // PhotonNetwork.time wraps after 4294967295 milliseconds, so a negative difference
                // is shifted by that span in seconds. E.g. a stamp of 4294966.0 read at 1.0 gives
                // -4294965.0 + 4294967.295 = 2.295.
                double timeDifference = PhotonNetwork.time-(double)propertiesThatChanged["TimeOfStart"];
                print(timeDifference);
                if (timeDifference < 0)
                {
                    timeDifference = 4294967.295 + timeDifference;
                }
                blitzGameStartTimeDifference = timeDifference;
                print("timeDifference for blitz game.........................."+timeDifference);
            }
            // Stays 0 once the game is Running or before the counter key exists.
            int numberOfPlayersInRoom = 0;
            if (Singleton<GameStateManager>.Instance.CurrentGameState != GameStateManager.GameState.Running &&
                PhotonNetwork.room.CustomProperties.ContainsKey("NumberOfPlayerJoinedRoom"))
            {
                numberOfPlayersInRoom = (int)PhotonNetwork.room.CustomProperties["NumberOfPlayerJoinedRoom"];
                print("numberOfPlayersInRoom " + numberOfPlayersInRoom);
            }

            if (isplayerNoSet)
            {
                // The counter rises one seat at a time. A client at position k claims it only when
                // it reads k - 1. E.g. the first client sees 0 and writes 1, and the second then
                // sees 1 and writes 2. configured limits each client to a single claim.
                if (numberOfPlayersInRoom == mySequenceNo - 1 && !configured)
                {
                    configured = true;
                    Hashtable props = new Hashtable() { { "NumberOfPlayerJoinedRoom", mySequenceNo } };
                    PhotonNetwork.room.SetCustomProperties(props);
                }
                // Each slot is reported once; a change that carries "MultiplayerBot" re-reports
                // every present slot, so a bot added by SetupMultiplayerBot reaches subscribers.
                if (PhotonNetwork.room.CustomProperties.ContainsKey("Player1Name"))
                {
                        if (!player1SetupDone || propertiesThatChanged.ContainsKey("MultiplayerBot"))
                        {
                            print(PhotonNetwork.room.CustomProperties["Player1Name"]);
                            SetupPlayer_((string)PhotonNetwork.room.CustomProperties["Player1Name"], (string)PhotonNetwork.room.CustomProperties["Player1ProfilePic"],
                                (string)PhotonNetwork.room.CustomProperties["Player1ID"], 0);
                            player1SetupDone = true;
                        }
                }
                if (PhotonNetwork.room.CustomProperties.ContainsKey("Player2Name"))
                {
                        if (!player2SetupDone || propertiesThatChanged.ContainsKey("MultiplayerBot"))
                        {
                            print(PhotonNetwork.room.CustomProperties["Player2Name"]);
                            SetupPlayer_((string)PhotonNetwork.room.CustomProperties["Player2Name"], (string)PhotonNetwork.room.CustomProperties["Player2ProfilePic"],
                                (string)PhotonNetwork.room.CustomProperties["Player2ID"], 1);
                            player2SetupDone = true;
                        }
                }
                if (PhotonNetwork.room.CustomProperties.ContainsKey("Player3Name"))
                {
                        if (!player3SetupDone || propertiesThatChanged.ContainsKey("MultiplayerBot"))
                        {
                            print(PhotonNetwork.room.CustomProperties["Player3Name"]);
                            SetupPlayer_((string)PhotonNetwork.room.CustomProperties["Player3Name"], (string)PhotonNetwork.room.CustomProperties["Player3ProfilePic"],
                                (string)PhotonNetwork.room.CustomProperties["Player3ID"], 2);
                            player3SetupDone = true;
                        }
                }
                if (PhotonNetwork.room.CustomProperties.ContainsKey("Player4Name"))
                {
                        if(!player4SetupDone|| propertiesThatChanged.ContainsKey("MultiplayerBot"))
                        {
                            print(PhotonNetwork.room.CustomProperties["Player4Name"]);
                            SetupPlayer_((string)PhotonNetwork.room.CustomProperties["Player4Name"], (string)PhotonNetwork.room.CustomProperties["Player4ProfilePic"],
                                (string)PhotonNetwork.room.CustomProperties["Player4ID"], 3);
                            player4SetupDone = true;
                        }
                        
                }
                // Waits for configured, so a client whose seat has not yet been counted does not
                // start.
                if (PhotonNetwork.room.CustomProperties.ContainsKey("StartGame") && !startGameCalled && configured)
                {
                    StartGame();
                }

                // The master writes "StartGame" once the counter reaches capacity, e.g. Three is
                // 1, so 3 players; the line above then starts each configured client.
                if (!startGameEventSent && numberOfPlayersInRoom == (int)NoOfPlayers + 2 && !startGameCalled && PhotonNetwork.isMasterClient)
                {
                    Hashtable startGame = new Hashtable();
                    startGame.Add("StartGame", "true");
                    PhotonNetwork.room.SetCustomProperties(startGame);
                    startGameEventSent = true;
                }
            }
        }

        public override void OnLeftRoom()
        {
            Debug.Log("Multiplayer:OnLeftRoom");
            leftRoom = true;
        }

        /// <summary>
        /// Passes an empty string; subscribers read DisconnectReason to learn why.
        /// </summary>
        public override void OnDisconnectedFromPhoton()
        {
            Debug.Log("Entered Multiplayer:OnDisconnectedFromPhoton");
            if (OnSelfDisconnect != null)
            {
                UnityEngine.Debug.Log("Entered Multiplayer" + Instance.DisconnectReason.ToString());
                OnSelfDisconnect("");
            }
        }
        /// <summary>
        /// Method that is triggered when sending dice value
        /// </summary>
        public void ChangeDiceProperties(string key, int value, int plNumber)
        {
            if (PhotonNetwork.inRoom)
            {
                if (playerTurnDict[plNumber] == Singleton<PlayersManager>.Instance.playerTurn)
                {
                    Debug.Log("Sending dice value of : " + value);
                    Hashtable props = new Hashtable
                {
                    { "DiceNo", value },
                    { "Turn", plNumber },

                };

                    PhotonNetwork.room.SetCustomProperties(props);
                }
            }
        }

        /// <summary>
        /// Same turn check as ChangeDiceProperties, but writes the caller's key and value.
        /// </summary>
        public void ChangePawnProperty(string key, int value, int plNumber)
        {
            if (PhotonNetwork.inRoom)
            {
                if (playerTurnDict[plNumber] == Singleton<PlayersManager>.Instance.playerTurn)
                {
                    Hashtable props = new Hashtable
                {
                    { key, value },
                    { "Turn", plNumber },
                };

                    PhotonNetwork.room.SetCustomProperties(props);
                }
            }
        }

        /// <summary>
        /// Checks and reports this client's own seat instead of a passed player number.
        /// </summary>
        public void SkipTurn()
        {
            if (PhotonNetwork.inRoom)
            {
                if (playerTurnDict[playerNo] == Singleton<PlayersManager>.Instance.playerTurn)
                {
                    print("SkipTurn");
                    Hashtable props = new Hashtable
                {
                    { "Skip", 0 },
                    {"Turn",playerNo },
                };

                    PhotonNetwork.room.SetCustomProperties(props);
                }
            }
        }

        //Send chat value
        public void SendChat(int value)
        {
            if (PhotonNetwork.inRoom)
            {
                Hashtable props = new Hashtable()
                {
                    {"Chat",value },
                    {"Turn",playerNo },
                };
                PhotonNetwork.room.SetCustomProperties(props);
            }
        }

        //Send quit event
        public void PlayerQuitRoom(string value)
        {
            if (PhotonNetwork.inRoom && NoOfPlayers == NoOfPlayersGame.Two)
            {
                Hashtable props = new Hashtable() { { "PlayerLeftRoom", value } };
                PhotonNetwork.room.SetCustomProperties(props);
            }
            else
            {
                print("quitting");
                PhotonNetwork.Disconnect();
            }
        }

        //rematch request
        public void SendRematchRequest()
        {
            if (PhotonNetwork.inRoom)
            {
                Hashtable props = new Hashtable()
                {
                    {"RematchRequest",1},
                    {"Turn",playerNo }
                };
                PhotonNetwork.room.SetCustomProperties(props);
            }
        }

        public void AcceptRematch()
        {
            if (PhotonNetwork.inRoom)
            {
                Hashtable props = new Hashtable()
                {
                    {"RematchAccept",1},
                    {"Turn",playerNo }
                };
                PhotonNetwork.room.SetCustomProperties(props);
            }
        }

        public void DeclineRematch()
        {
            if (PhotonNetwork.inRoom)
            {
                Hashtable props = new Hashtable()
                {
                    {"RematchDecline",1},
                    {"Turn",playerNo }
                };
                PhotonNetwork.room.SetCustomProperties(props);
            }
        }

        /// <summary>
        /// Assigns this seat the given Turn and rotates both seat and Turn by the same offsets for
        /// the other three. E.g. playerNo 2 with myTurnBasedOnColour 1 gives 0 to Turn 3, 3 to Turn
        /// 2 and 1 to Turn 0. Callers pass myTurnBasedOnColour.
        /// </summary>
        public void PopulatePlayerDict(PlayersManager.Turn userPlayer)
        {
            print("populating player turn ductionary " + playerNo);
            playerTurnDict.Clear();
            playerTurnDict.Add(playerNo, userPlayer);
            playerTurnDict.Add(GetOppositeNumber(playerNo), (PlayersManager.Turn)GetOppositeNumber((int)myTurnBasedOnColour));
            playerTurnDict.Add(GetLeftNumber(playerNo), (PlayersManager.Turn)GetLeftNumber((int)myTurnBasedOnColour));
            playerTurnDict.Add(GetRightNumber(playerNo), (PlayersManager.Turn)GetRightNumber((int)myTurnBasedOnColour));


            // Key 0 is present because the four keys cover seats 0 to 3.
            Singleton<PlayersManager>.Instance.playerTurn = playerTurnDict[0];
            print(playerTurnDict[0].ToString());
        }

        public bool InRoom()
        {
            return PhotonNetwork.inRoom;
        }

        //Send blitz timeout event
        public void BlitzTimeOut()
        {

            if (PhotonNetwork.inRoom)
            {
                Hashtable props = new Hashtable()
                {
                    {"BlitzTimeOut",1},
                    {"Turn",playerNo }
                };
                PhotonNetwork.room.SetCustomProperties(props);
            }
        }


        /// <summary>
        /// Maps a 0-based arrival index to a seat: 0 to 0, 1 to 2, 2 to 1, 3 to 3. Any other index
        /// gives 0. The second arrival sits opposite the first, by GetOppositeNumber(0) = 2.
        /// </summary>
        public int GetPlayerNo(int sequenceNumber)
        {
            int genericNo = 0;

            switch (sequenceNumber)
            {
                case 0:
                    genericNo = 0;
                    break;
                case 1:
                    genericNo = 2;
                    break;
                case 2:
                    genericNo = 1;
                    break;
                case 3:
                    genericNo = 3;
                    break;
            }

            return genericNo;
        }

        /// <summary>
        /// Adds 2 modulo 4 for inputs 0 to 3, e.g. 3 gives 1.
        /// </summary>
        int GetOppositeNumber(int turn)
        {
            int returnnumber = turn;
            if (returnnumber + 2 > 3)
            {
                returnnumber = returnnumber + 2 - 4;
            }
            else
            {
                returnnumber = returnnumber + 2;
            }
            return returnnumber;

        }
        /// <summary>
        /// Adds 1 modulo 4 for inputs 0 to 3, e.g. 3 gives 0.
        /// </summary>
        int GetLeftNumber(int turn)
        {
            int returnnumber = turn;
            if (returnnumber + 1 > 3)
            {
                returnnumber = returnnumber + 1 - 4;
            }
            else
            {
                returnnumber = returnnumber + 1;
            }
            return returnnumber;

        }
        /// <summary>
        /// Subtracts 1 for any input above 0 and turns 0 into 3, i.e. adds 3 modulo 4.
        /// </summary>
        int GetRightNumber(int turn)
        {
            int returnnumber = turn;
            if (returnnumber + 3 > 3)
            {
                returnnumber = returnnumber + 3 - 4;
            }
            else
            {
                returnnumber = returnnumber + 3;
            }
            return returnnumber;

        }
        /// <summary>
        /// Converts a 0-based slot to a seat with GetPlayerNo, then to a Turn through
        /// playerTurnDict, before raising SetupPlayer.
        /// </summary>
        void SetupPlayer_(string name, string profilePicName, string playerID, int sqNo)
        {
            print("hello");
            if (SetupPlayer != null)
            {
                print("settingup Player" + name);
                SetupPlayer(name, profilePicName, playerID, playerTurnDict[GetPlayerNo(sqNo)]);
            }
        }

        /// <summary>
        /// Lists the unfilled 0-based slots, from the join counter up to capacity minus one, e.g.
        /// Four with a counter of 2 gives 2 and 3. The counter key must already exist, since its
        /// value is cast straight to int.
        /// </summary>
        public List<int> GetSequencesToBeFilled()
        {
            int numberOfPlayersInRoom = (int)PhotonNetwork.room.CustomProperties["NumberOfPlayerJoinedRoom"];
            List<int> sequenceList = new List<int>();
            for (int i = numberOfPlayersInRoom; i < ((int)noOfPlayers + 2); i++)
            {
                sequenceList.Add(i);
            }
            return sequenceList;
        }

        /// <summary>
        /// Fills slot sNo as if a player had joined: slot properties under "Player{sNo+1}" and the
        /// counter moved to sNo + 1. The "MultiplayerBot" key triggers a fresh SetupPlayer pass on
        /// every client. E.g. sNo 2 writes "Player3Name" and counter 3.
        /// </summary>
        public void SetupMultiplayerBot(int sNo, string botName)
        {
            Hashtable table = new Hashtable();
            int playerNumber = GetPlayerNo(sNo);
            table.Add("NumberOfPlayerJoinedRoom", sNo + 1);
            table.Add("Player" + (sNo + 1) + "Name", botName);
            table.Add("Player" + (sNo + 1) + "ProfilePic", "BP_KAPU_" + botName);
            table.Add("Player" + (sNo + 1) + "ID", "MultiplayerBot" + sNo);
            table.Add("MultiplayerBot", sNo);
            PhotonNetwork.room.SetCustomProperties(table);

            print("set number of players and populate dictionary");
        }

        /// <summary>
        /// Reverse lookup in playerTurnDict; returns 5, outside the 0 to 3 seat range, when no seat
        /// has that Turn.
        /// </summary>
        public int GetPlayerNoFromTurn(PlayersManager.Turn turn)
        {
            foreach (KeyValuePair<int, PlayersManager.Turn> kvp in playerTurnDict)
            {
                if (playerTurnDict[kvp.Key] == turn)
                {
                    return kvp.Key;
                }
            }
            return 5;
        }

        /// <summary>
        /// Besides hiding and closing the room, sets "RoomClosed", which OnEvent checks to send
        /// late arrivals away.
        /// </summary>
        public void CloseRoom()
        {
            PhotonNetwork.room.IsVisible = false;
            PhotonNetwork.room.IsOpen = false;
            Hashtable props = new Hashtable()
            {
                {"RoomClosed",true },
            };
            PhotonNetwork.room.SetCustomProperties(props);
        }

        /// <summary>
        /// Handles only event code 1. Every client counts each announcement, and within capacity
        /// records the announced ID. When the announcement carries this client's own ID, the count
        /// is its join position. If that position exceeds capacity or the room is closed, the
        /// client disconnects; otherwise it takes its seat and publishes its slot.
        /// </summary>
        void OnEvent(byte eventcode, object content, int senderid)
        {
            if (eventcode == 1)
            {
                sequenceNo++;
                print("event called sequence no is" + sequenceNo);
                string data = content as string;
                if (sequenceNo <= ((int)NoOfPlayers + 2))
                {
                    totalConfiguredUserIDs.Add(data);
                }

                    if (data == playerID)
                    {
                    if (sequenceNo > ((int)NoOfPlayers + 2) || PhotonNetwork.room.CustomProperties.ContainsKey("RoomClosed")|| !PhotonNetwork.room.IsOpen)
                    {
                        print("disconnecting");
                        PhotonNetwork.Disconnect();
                        return;
                    }

                    print("My Sequence no is");
                    print(sequenceNo);
                    mySequenceNo = sequenceNo;
                    Hashtable props = new Hashtable();

                    playerNo = GetPlayerNo(sequenceNo - 1);
                    isplayerNoSet = true;
                    PopulatePlayerDict(myTurnBasedOnColour);

                    props.Add("Player" + (sequenceNo) + "Name", GetPlayerName());
                    props.Add("Player" + (sequenceNo) + "ProfilePic", Singleton<PlayersManager>.Instance.PicName);
                    props.Add("Player" + (sequenceNo) + "ID", playerID);
                    // Maps playerID to its 0-based seat index; OnJoinedRoom uses the key to refuse
                    // a returning device, and OnPhotonPlayerDisconnected uses it to find the
                    // leaver.
                    props.Add(playerID.ToString(), sequenceNo - 1);
                    PhotonNetwork.room.SetCustomProperties(props);
                    // The client that fills the last seat closes the room, e.g. the second arrival
                    // in a Two game.
                    if (sequenceNo == ((int)NoOfPlayers + 2))
                        CloseRoom();
                    

                }
            }
        }
    }
}
