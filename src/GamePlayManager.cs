/*
 * Runs one match of a four-seat board race. Awake builds the board tables and StartGame resets a
 * match. SetUpPlayers spawns four pawns for each active seat at named base objects. The two layout
 * methods rescale and spread pawns that share a track field or a finish area, reading
 * fieldDictionary and packFieldDictionary; this class creates and clears their lists but never
 * fills them. ChangePlayer rotates PlayersManager.playerTurn, and CheckForWinner ranks a seat once
 * all four of its pawns are packed, then ends the match according to the current mode. The Normal
 * or Blitz game type, read from GameStateManager, selects the board size, safe fields, pawn
 * prefabs and spacing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Core;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Reached through the Instance property of its Singleton base, which CheckForWinner also uses to
/// refer to itself.
/// </summary>
public class GamePlayManager : Singleton<GamePlayManager> {
    /// <summary>
    /// Maps a track field number to the pawns standing on it. StartGame creates keys 0–73 for
    /// Normal or 0–33 for Blitz, and UpdateScaleOfPawns looks up keys 0 to Count-1, so the keys
    /// must stay contiguous from zero.
    /// </summary>
    public Dictionary<int, List<GameObject>> fieldDictionary = new Dictionary<int, List<GameObject>>();
    /// <summary>
    /// Finish-area pawn lists keyed 101–104. These are the same numbers as playerPackFields and as
    /// the tags of the finish-area objects that UpdateScaleOfPackedPawns looks up.
    /// </summary>
    public Dictionary<int, List<GameObject>> packFieldDictionary = new Dictionary<int, List<GameObject>>();
    /// <summary>
    /// Names of each seat's four base-slot objects, such as y1 to y4 for player1Base. SetUpPlayers
    /// finds each object by exactly this name to place a new pawn.
    /// </summary>
    public string[] player1Base;
    public string[] player2Base;
    public string[] player3Base;
    public string[] player4Base;

    public enum GameMode {
        start,
        setup,
        move,
        select,
        dice,
        win,
        none
    };

    /// <summary>
    /// 1-based seat number of the seat that has just finished (turn value + 1). CheckForWinner
    /// resets it to 0 when that finish does not end the match, and StartGame also clears it.
    /// </summary>
    public int winner;
    /// <summary>
    /// OnPlayerChange is raised by ChangePlayer after playerTurn has already moved to the next
    /// seat.
    /// </summary>
    public delegate void PlayerChange();
    public event PlayerChange OnPlayerChange;

    public delegate void GeneralEvent();
    public event GeneralEvent OnProgressionPercentage;

    /// <summary>
    /// Set back to 1 at game start and each time ChangePlayer hands over the turn.
    /// </summary>
    public int throwNo;
    public int diceNo;
    /// <summary>
    /// Finish-area key for each seat index: seat 0 → 103, 1 → 104, 2 → 101, 3 → 102.
    /// </summary>
    public int[] playerPackFields;
    /// <summary>
    /// Points at normalFields or blitzFields rather than copying them, so every write through
    /// fields changes the chosen array. Awake and OnGameTypeButtonClicked decide which array it
    /// points at.
    /// </summary>
    public int[] fields;

    /// <summary>
    /// Like fields, this refers to normalSafeFields or blitzSafeFields itself rather than to a
    /// copy.
    /// </summary>
    public List<int> safeFields = new List<int>();
    public bool timer;
    /// <summary>
    /// Holds the moves of the current turn. It starts with a P seat tag set by
    /// AddAndFlushRecordString and grows through AppendToTurnRecordString.
    /// </summary>
    public string turnRecordString = string.Empty;

    /// <summary>
    /// Seats taking part in the match. SetUpPlayers appends them in seat order 2, 3, 0, 1, and
    /// StartGame clears the list first.
    /// </summary>
    public List<Player> playersPlaying = new List<Player>();

    /// <summary>
    /// Scratch references reused by the layout methods. Between calls they still hold the last list
    /// that was arranged.
    /// </summary>
    private List<GameObject> fieldGameObjects;
    private List<GameObject> packedFieldGameObjects;

    /// <summary>
    /// Number of active seats counted by SetUpPlayers. The local multiplayer ranking in
    /// CheckForWinner compares it with the number of unfinished seats.
    /// </summary>
    private int totalNumberOfPlayers = 0;
    public GameMode gameMode;

    public bool disablePlayerInput = false;

    /// <summary>
    /// Unit offsets for two to six pawns sharing one field, scaled by positionScaleValue. Entry i
    /// is the slot for the i-th pawn in that field's list.
    /// </summary>
    private Vector2[] twoPawnPos;
    private Vector2[] threePawnPos;
    private Vector2[] fourPawnPos;
    private Vector2[] fivePawnPos;
    private Vector2[] sixPawnPos;

    /// <summary>
    /// Mesh scale for two to four pawns on one field. fivePawnScale applies to five or more pawns
    /// on a field, and also to every finish area.
    /// </summary>
    private float twoPawnScale = 0.6f;
    private float fivePawnScale = 0.4f;
    /// <summary>
    /// Spacing multiplier for stacked pawns: 1 on the Normal board and 1.5 on Blitz, set by
    /// StartGame.
    /// </summary>
    private float positionScaleValue = 1f;

    public bool isThisARematch;
    /// <summary>
    /// Cast to a seat index by CheckForWinner in single-player and bot games to find the human's
    /// result slot and, through GameConfig.opponentPosDict, the opponent's.
    /// </summary>
    public Utility.ColorChoices playerSelectedColor;

    /// <summary>
    /// Normal board tables: 74 field slots and the Normal safe-field list. blitzFields and
    /// blitzSafeFields hold the 34-field Blitz equivalents.
    /// </summary>
    public int[] normalFields;
    public List<int> normalSafeFields;

    public int[] blitzFields;
    public List<int> blitzSafeFields;

    // Metric parameters.
    public bool GameTimedOut;

    public int numberOfKills;


    //Pawn movement speed
    public float pawnMoveSpeed_Classic;
    public float maxPawnMoveSpeed_Classic = 50f;
    public float minPawnMoveSpeed_Classic = 5f;

    public float pawnMoveSpeed_Blitz;
    public float maxPawnMoveSpeed_Blitz = 50f;
    public float minPawnMoveSpeed_Blitz = 5f;

    // for setting colors on the fly
    public enum ColorMode {
        bloom,
        somber
    }

    public ColorMode colorMode;


    /// <summary>
    /// Delegate that carries an alert string. BlitzTimerAlert passes the string unchanged to Alert
    /// subscribers.
    /// </summary>
    public delegate void BlitzTimerEvent(string alert);

    public event BlitzTimerEvent Alert;

    /// <summary>
    /// Resets and starts a match. The PlayersManager seat modes must already be set, because both
    /// SetUpPlayers and the human count read them. turnRecordString is emptied before
    /// AddAndFlushRecordString, so nothing from an earlier game is recorded, and that call then
    /// starts a fresh tag for the current turn.
    /// </summary>
    public void StartGame() {
        playersPlaying.Clear();
        turnRecordString = string.Empty;
        AddAndFlushRecordString();
        winner = 0;
        totalNumberOfPlayers = 0;

        // playersPlaying and totalNumberOfPlayers were cleared above, so calling StartGame again
        // does not add seats twice.
        SetUpPlayers();

        gameMode = GameMode.dice;
        throwNo = 1;
        int numberOfHumans = 0;
        // Only seats 0–3 are examined, and Computer or bot seats do not count as humans.
        for (int i = 0; i < 4; i++) {
            if (PlayersManager.Instance.players[i].mode == PlayerMode.Human)
                numberOfHumans++;
        }

        // The turn timer is on only when two or more humans share the game.
        timer = numberOfHumans > 1;

        PulsatingColorManager.Instance.Init();

        // Clear current fields and pack values
        fieldDictionary.Clear();
        // Board size follows the current game type: 74 fields at spacing 1 for Normal, or 34
        // fields at spacing 1.5 for Blitz. Each field gets an empty pawn list, and its fields
        // entry is reset to -1. fields is indexed up to 73 or 33 here, so it must point at an
        // array of the matching size.
        if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Normal) {
            // Instantiate fields and pack values
            for (int i = 0; i < 74; i++) {
                fieldDictionary.Add(i, new List<GameObject>());
                fields[i] = -1;
            }

            positionScaleValue = 1f;
        }
        else {
            for (int i = 0; i < 34; i++) {
                fieldDictionary.Add(i, new List<GameObject>());
                fields[i] = -1;
            }

            positionScaleValue = 1.5f;
        }

        // The four finish-area lists are rebuilt whichever seats are playing.
        packFieldDictionary.Clear();
        for (int i = 101; i < 105; i++) {
            packFieldDictionary.Add(i, new List<GameObject>());
        }

        // Reset the vars required for metrics.
        GameTimedOut = false;
        numberOfKills = 0;
    }

    /// <summary>
    /// Builds the tables that StartGame, SetUpPlayers and the layout methods index into. It also
    /// subscribes to the main screen's game-type click so that fields and safeFields follow later
    /// changes of game type.
    /// </summary>
    void Awake() {
        UiManager.Instance.mainScreen.GetComponent<MainScreenController>().OnGameTypeButtonClicked +=
            OnGameTypeButtonClicked;

        // have to initialize these here, otherwise they become null.
        normalFields = new int[74];
        for (int i = 0; i < 74; i++) {
            normalFields[i] = -1;
        }

        blitzFields = new int[34];
        for (int i = 0; i < 34; i++) {
            blitzFields[i] = -1;
        }

        safeFields = new List<int>();
        // Field numbers of the Normal board's safe fields; safeFields points at this list or at
        // the Blitz one.
        normalSafeFields = new List<int>() {
            2,
            10,
            20,
            28,
            38,
            46,
            56,
            64,
            68,
            69,
            70,
            71,
            72,
            14,
            15,
            16,
            17,
            18,
            32,
            33,
            34,
            35,
            36,
            50,
            51,
            52,
            53,
            54
        };
        blitzSafeFields = new List<int>() {
            2,
            7,
            8,
            10,
            15,
            16,
            18,
            23,
            24,
            26,
            31,
            32
        };

        // The first choice uses the game type current when the object loads.
        // OnGameTypeButtonClicked repeats the same choice after each click.
        if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Normal) {
            fields = normalFields;
            safeFields = normalSafeFields;
        }
        else {
            fields = blitzFields;
            safeFields = blitzSafeFields;
        }

        playerPackFields = new int[4] {
            103,
            104,
            101,
            102
        };

        player1Base = new string[4];
        player2Base = new string[4];
        player3Base = new string[4];
        player4Base = new string[4];

        // Produces y1..y4 for seat 0, g for seat 1, b for seat 2 and r for seat 3. These letters
        // match the pawn colour that SetUpPlayers gives each seat.
        for (int i = 0; i < 4; i++) {
            player1Base[i] = "y" + (i + 1).ToString();
            player2Base[i] = "g" + (i + 1).ToString();
            player3Base[i] = "b" + (i + 1).ToString();
            player4Base[i] = "r" + (i + 1).ToString();
        }

        // Keeps the device screen from dimming or sleeping while the app runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Offsets are in units before positionScaleValue is applied. Three pawns form a triangle,
        // four sit at the corners of a square, five add a centre pawn to those corners, and six
        // form two columns of three spaced 1.3 apart.
        twoPawnPos = new Vector2[2] {
            new Vector2(-1, 0),
            new Vector2(1, 0)
        };

        threePawnPos = new Vector2[3] {
            new Vector2(-1, 0.86f),
            new Vector2(1, 0.86f),
            new Vector2(0, -0.86f)
        };

        fourPawnPos = new Vector2[4] {
            new Vector2(-1, 1),
            new Vector2(1, 1),
            new Vector2(-1, -1),
            new Vector2(1, -1)
        };

        fivePawnPos = new Vector2[5] {
            new Vector2(0, 0),
            new Vector2(-1, 1),
            new Vector2(1, 1),
            new Vector2(-1, -1),
            new Vector2(1, -1)
        };

        sixPawnPos = new Vector2[6] {
            new Vector2(-1, 0),
            new Vector2(1, 0),
            new Vector2(-1, 1.3f),
            new Vector2(1, 1.3f),
            new Vector2(-1, -1.3f),
            new Vector2(1, -1.3f)
        };
    }

    /// <summary>
    /// Re-lays out every track field from its current pawn list, so call it after any change to
    /// fieldDictionary. A field's centre is the position of the scene object tagged with the field
    /// number, for example tag "12". Fields with no pawns are left untouched.
    /// </summary>
    public void UpdateScaleOfPawns() {
        for (int j = 0; j < fieldDictionary.Count; j++) {
            fieldGameObjects = fieldDictionary[j];
            // Two to four pawns shrink to 0.6 and move to the matching entry of the offset table.
            if (fieldGameObjects.Count == 2 || fieldGameObjects.Count == 3 || fieldGameObjects.Count == 4) {
                Vector3 pos = GameObject.FindWithTag(j.ToString()).transform.position;
                for (int i = 0; i < fieldGameObjects.Count; i++) {
                    fieldGameObjects[i].GetComponent<Pawn>().meshObject.transform.localScale =
                        new Vector3(twoPawnScale, twoPawnScale, twoPawnScale);
                    // With the camera rolled exactly 0° or 180° the offsets apply as stored; any
                    // other roll swaps x and y so the pattern turns with the board. Example: two
                    // pawns on Blitz at 0° go to centre x−1.5 and x+1.5; at 90° they go to centre
                    // y−1.5 and y+1.5.
                    if (Camera.main.transform.localEulerAngles.z == 0 || Camera.main.transform.localEulerAngles.z == 180) {
                        if (fieldGameObjects.Count == 2) {
                            fieldGameObjects[i].transform.localPosition = new Vector3(pos.x + twoPawnPos[i].x * positionScaleValue,
                                pos.y, pos.z);
                        }
                        else if (fieldGameObjects.Count == 3) {
                            fieldGameObjects[i].transform.localPosition = new Vector3(
                                pos.x + threePawnPos[i].x * positionScaleValue,
                                pos.y + threePawnPos[i].y * positionScaleValue, pos.z);
                        }
                        else if (fieldGameObjects.Count == 4) {
                            fieldGameObjects[i].transform.localPosition = new Vector3(pos.x + fourPawnPos[i].x * positionScaleValue,
                                pos.y + fourPawnPos[i].y * positionScaleValue, pos.z);
                        }
                    }
                    else {
                        if (fieldGameObjects.Count == 2) {
                            fieldGameObjects[i].transform.localPosition = new Vector3(pos.x,
                                pos.y + twoPawnPos[i].x * positionScaleValue, pos.z);
                        }
                        else if (fieldGameObjects.Count == 3) {
                            fieldGameObjects[i].transform.localPosition = new Vector3(
                                pos.x + threePawnPos[i].y * positionScaleValue,
                                pos.y + threePawnPos[i].x * positionScaleValue, pos.z);
                        }
                        else if (fieldGameObjects.Count == 4) {
                            fieldGameObjects[i].transform.localPosition = new Vector3(pos.x + fourPawnPos[i].y * positionScaleValue,
                                pos.y + fourPawnPos[i].x * positionScaleValue, pos.z);
                        }
                    }
                }
            }

            // Five or six pawns use the smaller 0.4 scale and the five- or six-pawn tables.
            if (fieldGameObjects.Count == 5 || fieldGameObjects.Count == 6) {
                Vector3 pos = GameObject.FindWithTag(j.ToString()).transform.position;
                for (int i = 0; i < fieldGameObjects.Count; i++) {
                    fieldGameObjects[i].GetComponent<Pawn>().meshObject.transform.localScale =
                        new Vector3(fivePawnScale, fivePawnScale, fivePawnScale);
                    if (Camera.main.transform.localEulerAngles.z == 0 || Camera.main.transform.localEulerAngles.z == 180) {
                        if (fieldGameObjects.Count == 5) {
                            fieldGameObjects[i].transform.localPosition = new Vector3(pos.x + fivePawnPos[i].x * positionScaleValue,
                                pos.y + fivePawnPos[i].y * positionScaleValue, pos.z);
                        }

                        if (fieldGameObjects.Count == 6) {
                            fieldGameObjects[i].transform.localPosition = new Vector3(pos.x + sixPawnPos[i].x * positionScaleValue,
                                pos.y + sixPawnPos[i].y * positionScaleValue, pos.z);
                        }
                    }
                    else {
                        if (fieldGameObjects.Count == 5) {
                            fieldGameObjects[i].transform.localPosition = new Vector3(pos.x + fivePawnPos[i].y * positionScaleValue,
                                pos.y + fivePawnPos[i].x * positionScaleValue, pos.z);
                        }
                        else {
                            fieldGameObjects[i].transform.localPosition = new Vector3(pos.x + sixPawnPos[i].y * positionScaleValue,
                                pos.y + sixPawnPos[i].x * positionScaleValue, pos.z);
                        }
                    }
                }
            }

            // More than six pawns form two columns, without positionScaleValue. x alternates −1
            // and +1 by the parity of i, and y starts at −Count/3 and rises by one every two pawns
            // through the integer division (i+2)/2. With 7 pawns, i=0 and 1 sit at about −1.33,
            // i=2 and 3 at −0.33, i=4 and 5 at 0.67, and i=6 at 1.67.
            if (fieldGameObjects.Count > 6) {
                Vector3 pos = GameObject.FindWithTag(j.ToString()).transform.position;
                for (int i = 0; i < fieldGameObjects.Count; i++) {
                    fieldGameObjects[i].GetComponent<Pawn>().meshObject.transform.localScale =
                        new Vector3(fivePawnScale, fivePawnScale, fivePawnScale);
                    if (Camera.main.transform.localEulerAngles.z == 0 || Camera.main.transform.localEulerAngles.z == 180) {
                        fieldGameObjects[i].transform.localPosition = new Vector3(pos.x + (2 * ((i + 2) % 2) - 1),
                            pos.y - ((float) fieldGameObjects.Count / 3) + ((i + 2) / 2), pos.z);
                    }
                    else {
                        // With a rotated camera the rows run along x, with a step of 1.3 per pair.
                        // The integer (i+2)/2 is taken before it is multiplied by 1.3f, so with 7
                        // pawns, i=2 gets x offset −2.33 + 2.6 ≈ 0.27.
                        fieldGameObjects[i].transform.localPosition = new Vector3(pos.x - ((float) fieldGameObjects.Count / 3) + ((i + 2) / 2 * 1.3f),
                            pos.y + (2 * ((i + 2) % 2) - 1), pos.z);
                    }
                }
            }

            // A lone pawn returns to full size on the field centre, which also restores a pawn
            // that was shrunk while sharing the field.
            if (fieldGameObjects.Count == 1) {
                Vector3 pos = GameObject.FindWithTag(j.ToString()).transform.position;
                fieldGameObjects[0].GetComponent<Pawn>().meshObject.transform.localScale = new Vector3(1f, 1f, 1f);
                fieldGameObjects[0].transform.localPosition = pos;
            }
        }
    }

    /// <summary>
    /// Lays out the four finish areas. With n&gt;1 pawns, each shrinks to 1.3/n and spreads along a
    /// strip 4·s wide centred on the tagged area object, where s is positionScaleValue. Pawn i sits
    /// at offset −4s(n−1)/(2n) + i·4s/n; with s=1 that gives −1 and +1 for n=2, and −1.5, −0.5,
    /// 0.5, 1.5 for n=4.
    /// </summary>
    public void UpdateScaleOfPackedPawns() {
        for (int j = 101; j < 105; j++) {
            packedFieldGameObjects = packFieldDictionary[j];
            if (packedFieldGameObjects.Count > 1) {
                Vector3 pos = GameObject.FindWithTag(j.ToString()).transform.position;
                for (int i = 0; i < packedFieldGameObjects.Count; i++) {
                    packedFieldGameObjects[i].GetComponent<Pawn>().meshObject.transform.localScale = new Vector3(1.3f / packedFieldGameObjects.Count, 1.3f / packedFieldGameObjects.Count, 1.3f / packedFieldGameObjects.Count);
                    
                    // for local multiplayer
                    if (GameStateManager.Instance.CurrentGameMode != GameStateManager.GameMode.LocalMultiPlayer) {
                        // In every mode other than local multiplayer, the strip direction follows
                        // the camera roll: horizontal at exactly 0° or 180°, vertical otherwise.
                        if (Camera.main.transform.localEulerAngles.z == 0 || Camera.main.transform.localEulerAngles.z == 180) {
                            packedFieldGameObjects[i].transform.localPosition = new Vector3((-4 * positionScaleValue * (packedFieldGameObjects.Count - 1) / (packedFieldGameObjects.Count * 2)) +
                                                                                            pos.x + i * (4 * positionScaleValue / packedFieldGameObjects.Count), pos.y, pos.z);
                        }
                        else {
                            packedFieldGameObjects[i].transform.localPosition = new Vector3(pos.x, (-4 * positionScaleValue * (packedFieldGameObjects.Count - 1) / (packedFieldGameObjects.Count * 2)) +
                                                                                               pos.y + i * (4 * positionScaleValue / packedFieldGameObjects.Count), pos.z);
                        }
                    }
                    else {
                        // In local multiplayer the direction comes from the pawn object's name
                        // instead, whatever the camera roll. Names containing yellow or blue give
                        // a horizontal strip, and any other name gives a vertical one.
                        if (packedFieldGameObjects[i].name.Contains("yellow") || packedFieldGameObjects[i].name.Contains("blue")) {
                            packedFieldGameObjects[i].transform.localPosition = new Vector3((-4 * positionScaleValue * (packedFieldGameObjects.Count - 1) / (packedFieldGameObjects.Count * 2)) +
                                                                                            pos.x + i * (4 * positionScaleValue / packedFieldGameObjects.Count), pos.y, pos.z);
                        }
                        else {
                            packedFieldGameObjects[i].transform.localPosition = new Vector3(pos.x, (-4 * positionScaleValue * (packedFieldGameObjects.Count - 1) / (packedFieldGameObjects.Count * 2)) +
                                                                                               pos.y + i * (4 * positionScaleValue / packedFieldGameObjects.Count), pos.z);
                        }
                    }

                    
                }
            }

            // A single pawn goes back to scale 1 on the area centre, and an empty area is skipped.
            if (packedFieldGameObjects.Count == 1) {
                Vector3 pos = GameObject.FindWithTag(j.ToString()).transform.position;
                packedFieldGameObjects[0].GetComponent<Pawn>().meshObject.transform.localScale = new Vector3(1f, 1f, 1f);
                packedFieldGameObjects[0].transform.localPosition = pos;
            }
        }
    }

    /// <summary>
    /// Gives pawns only to seats in Human, Computer or MultiplayerBot mode, processed in the order
    /// 2, 3, 0, 1, which is the order playersPlaying receives them. Each such seat gets four pawns
    /// of its colour, using the _Blitz prefab variant on Blitz, placed at its base objects. Each
    /// pawn is stored in the player's pawns array and given its base slot, base mode, owner and
    /// colour letter.
    /// </summary>
    public void SetUpPlayers() {
        if (GameStateManager.Instance.CurrentGameMode != GameStateManager.GameMode.LocalSinglePlayer &&
            GameStateManager.Instance.CurrentGameMode != GameStateManager.GameMode.LocalMultiPlayer) {
            // Bot selection runs before any seat is set up, in every mode except local
            // single-player and local multiplayer.
            CPU.Instance.SelectRandomBot();
        }

        if (PlayersManager.Instance.players[2].mode == PlayerMode.Human ||
            PlayersManager.Instance.players[2].mode == PlayerMode.Computer ||
            PlayersManager.Instance.players[2].mode == PlayerMode.MultiplayerBot) {
            playersPlaying.Add(PlayersManager.Instance.players[2]);

            Vector3 pos;
            GameObject newPawn = null;
            for (int i = 0; i < 4; i++) {
                pos = GameObject.Find(player3Base[i]).transform.position;
                if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Normal) {
                    newPawn = Instantiate(Resources.Load("Prefabs/pawn_blue", typeof(GameObject)), pos,
                        Quaternion.identity) as GameObject;
                }
                else {
                    newPawn = Instantiate(Resources.Load("Prefabs/pawn_blue_Blitz", typeof(GameObject)), pos,
                        Quaternion.identity) as GameObject;
                }

                PlayersManager.Instance.players[2].pawns[i] = newPawn;
                // baseField records which base slot (0–3) the pawn was spawned on, matching the
                // index into the base-name array.
                newPawn.GetComponent<Pawn>().baseField = i;
                newPawn.GetComponent<Pawn>().mode = PlayersManager.PawnMode.base_;
                newPawn.GetComponent<Pawn>().player = PlayersManager.Instance.players[2];
                newPawn.GetComponent<Pawn>().color = "b";
            }

            // Counted once per active seat, not once per pawn.
            totalNumberOfPlayers++;
        }

        if (PlayersManager.Instance.players[3].mode == PlayerMode.Human ||
            PlayersManager.Instance.players[3].mode == PlayerMode.Computer ||
            PlayersManager.Instance.players[3].mode == PlayerMode.MultiplayerBot) {
            playersPlaying.Add(PlayersManager.Instance.players[3]);

            Vector3 pos;
            GameObject newPawn = null;
            for (int i = 0; i < 4; i++) {
                pos = GameObject.Find(player4Base[i]).transform.position;
                if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Normal) {
                    newPawn = Instantiate(Resources.Load("Prefabs/pawn_red", typeof(GameObject)), pos, Quaternion.identity) as GameObject;
                }
                else {
                    newPawn = Instantiate(Resources.Load("Prefabs/pawn_red_Blitz", typeof(GameObject)), pos,
                        Quaternion.identity) as GameObject;
                }

                PlayersManager.Instance.players[3].pawns[i] = newPawn;
                newPawn.GetComponent<Pawn>().baseField = i;
                newPawn.GetComponent<Pawn>().mode = PlayersManager.PawnMode.base_;
                newPawn.GetComponent<Pawn>().player = PlayersManager.Instance.players[3];
                newPawn.GetComponent<Pawn>().color = "r";
            }

            totalNumberOfPlayers++;
        }

        if (PlayersManager.Instance.players[0].mode == PlayerMode.Human ||
            PlayersManager.Instance.players[0].mode == PlayerMode.Computer ||
            PlayersManager.Instance.players[0].mode == PlayerMode.MultiplayerBot) {
            playersPlaying.Add(PlayersManager.Instance.players[0]);

            Vector3 pos;
            GameObject newPawn = null;
            for (int i = 0; i < 4; i++) {
                pos = GameObject.Find(player1Base[i]).transform.position;
                if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Normal) {
                    newPawn = Instantiate(Resources.Load("Prefabs/pawn_yellow", typeof(GameObject)), pos,
                        Quaternion.identity) as GameObject;
                }
                else {
                    newPawn = Instantiate(Resources.Load("Prefabs/pawn_yellow_Blitz", typeof(GameObject)), pos,
                        Quaternion.identity) as GameObject;
                }

                PlayersManager.Instance.players[0].pawns[i] = newPawn;
                newPawn.GetComponent<Pawn>().baseField = i;
                newPawn.GetComponent<Pawn>().mode = PlayersManager.PawnMode.base_;
                newPawn.GetComponent<Pawn>().player = PlayersManager.Instance.players[0];
                newPawn.GetComponent<Pawn>().color = "y";
            }

            totalNumberOfPlayers++;
        }

        if (PlayersManager.Instance.players[1].mode == PlayerMode.Human ||
            PlayersManager.Instance.players[1].mode == PlayerMode.Computer ||
            PlayersManager.Instance.players[1].mode == PlayerMode.MultiplayerBot) {
            playersPlaying.Add(PlayersManager.Instance.players[1]);

            Vector3 pos;
            GameObject newPawn = null;
            for (int i = 0; i < 4; i++) {
                pos = GameObject.Find(player2Base[i]).transform.position;
                if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Normal) {
                    newPawn = Instantiate(Resources.Load("Prefabs/pawn_green", typeof(GameObject)), pos,
                        Quaternion.identity) as GameObject;
                }
                else {
                    newPawn = Instantiate(Resources.Load("Prefabs/pawn_green_Blitz", typeof(GameObject)), pos,
                        Quaternion.identity) as GameObject;
                }

                PlayersManager.Instance.players[1].pawns[i] = newPawn;
                newPawn.GetComponent<Pawn>().baseField = i;
                newPawn.GetComponent<Pawn>().mode = PlayersManager.PawnMode.base_;
                newPawn.GetComponent<Pawn>().player = PlayersManager.Instance.players[1];
                newPawn.GetComponent<Pawn>().color = "g";
            }

            totalNumberOfPlayers++;
        }
    }

    /// <summary>
    /// Ends the current turn. It resets throwNo and disables the BoxCollider on each of the current
    /// seat's pawns so they no longer take pointer hits. It then advances playerTurn one step
    /// around Player1→2→3→4→1 and notifies subscribers.
    /// </summary>
    public void ChangePlayer() {
        throwNo = 1;

        // The pawns[0] check skips a seat whose pawns were never spawned.
        if (PlayersManager.Instance.players[(int) PlayersManager.Instance.playerTurn].pawns[0] != null) {
            foreach (GameObject pawn in PlayersManager.Instance.players[(int) PlayersManager.Instance.playerTurn].pawns) {
                if (pawn != null) {
                    pawn.GetComponent<BoxCollider>().enabled = false;
                }
            }
        }

        if (PlayersManager.Instance.playerTurn == PlayersManager.Turn.Player1)
            PlayersManager.Instance.playerTurn = PlayersManager.Turn.Player2;
        else if (PlayersManager.Instance.playerTurn == PlayersManager.Turn.Player2)
            PlayersManager.Instance.playerTurn = PlayersManager.Turn.Player3;
        else if (PlayersManager.Instance.playerTurn == PlayersManager.Turn.Player3)
            PlayersManager.Instance.playerTurn = PlayersManager.Turn.Player4;
        else if (PlayersManager.Instance.playerTurn == PlayersManager.Turn.Player4)
            PlayersManager.Instance.playerTurn = PlayersManager.Turn.Player1;

        if (OnPlayerChange != null) OnPlayerChange();
    }

    /// <summary>
    /// Checks the seat whose turn it is and returns true only when the match is over and a winner
    /// screen has been scheduled. A seat finishes when all four of its pawns report packedPlayer.
    /// The handling that follows splits three ways: online random or specific games, single-player
    /// or online-bot games, and every other mode through the local multiplayer ranking.
    /// </summary>
    public bool CheckForWinner() {
        // check for winner
        int packedPawnCount = 0;
        for (int i = 0; i < 4; i++) {
            // All four pawns of the current seat must exist, because each one's Pawn component is
            // read.
            if (PlayersManager.Instance.players[(int) PlayersManager.Instance.playerTurn].pawns[i].GetComponent<Pawn>().packedPlayer)
                packedPawnCount++;
        }

        // The turn record is flushed so that the finishing move is recorded. winner becomes the
        // 1-based seat, so turn value 2 gives winner 3.
        if (packedPawnCount == 4) {
            Core.Singleton<Metrics>.Instance.OneGameCompletedThisSession = true;
            GamePlayManager.Instance.AddAndFlushRecordString();
            winner = (int) PlayersManager.Instance.playerTurn + 1;

            // updating online games user stats, adjusted for 4 players
            if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom ||
                GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific) {
                // Position of the finishing seat relative to the local player, wrapped into 0–3 as
                // turn + 4 − local turn, minus 4 if above 3. Finishing turn 1 seen from local turn
                // 3 gives 2; turn 3 seen from local turn 1 gives 6, which wraps to 2.
                int WinningPosition = ((int) PlayersManager.Instance.playerTurn + 4) -
                                      (int) Core.Multiplayer.Instance.playerTurnDict[Core.Multiplayer.Instance.playerNo];
                if (WinningPosition > 3) {
                    WinningPosition -= 4;
                }

                // winnerIndex counts the finishers shown so far. Each of the first three gets a
                // standings badge at its relative position and a complete overlay, and the index
                // is then incremented, so after this block it equals the 1-based finishing place.
                int winnerIndex = UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerIndex;
                if (winnerIndex < 3) {
                    UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerStandings[winnerIndex].transform.position =
                        UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerPos[WinningPosition].transform.position;
                    UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerStandings[winnerIndex].SetActive(true);
                    UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerIndex++;

                    UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().completeOverlay[WinningPosition].SetActive(true);
                }

                //Check if 2 players have completed, assigning results based on the chart
                //if ptp incomplete - 2p - loss, 4p - 2nd rank, 3p - 2nd rank
                int noOfPlayersRemaining = 0;
                // Counted before this finisher's GameResult changes, so the total is the finisher
                // plus every unranked seat. Seats in None mode are never counted.
                for (int i = 0; i < 4; i++) {
                    if (PlayersManager.Instance.players[i].mode != PlayerMode.None &&
                        PlayersManager.Instance.players[i].GameResult == GameResultEnum.Incomplete) {
                        noOfPlayersRemaining++;
                    }
                }

                //# of players in current game is 4 (winner, first rank, 2nd rank, loss)
                if (UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerIndex == 1) {
                    // Only the first finisher is ranked Winner here.
                    PlayersManager.Instance.players[winner - 1].GameResult = GameResultEnum.Winner;

                    // Win stats and achievements run only where the local playerNo equals
                    // currentTurn. Elsewhere, an online random game instead resets the local
                    // winning streak for the current game type.
                    if (Core.Multiplayer.Instance.playerNo == Core.Multiplayer.Instance.currentTurn) {
                        // sending online random game win statistics
                        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom) {
                            AddAllStatsOnWinForOnlineRandom();
                        }
                        else if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific) {
                            Debug.LogError("Entered OnlineSpecific");

                            if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz) {
                                Core.Singleton<Metrics>.Instance.BlitzOnlineFriendsGameWins++;
                            }

                            Core.Singleton<NativeAchievementsManager>.Instance.TrackSocialite();
                        }
                    }
                    else {
                        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom) {
                            if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz) {
                                Core.Singleton<Metrics>.Instance.CurrentWinningStreakBlitz = 0;
                            }
                            else {
                                Core.Singleton<Metrics>.Instance.CurrentWinningStreakClassic = 0;
                            }
                        }
                    }
                }
                else {
                    // The second and third finishers become FirstRunnerUp and SecondRunnerUp.
                    if (UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerIndex == 2) {
                        PlayersManager.Instance.players[winner - 1].GameResult = GameResultEnum.FirstRunnerUp;
                    }

                    if (UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerIndex == 3) {
                        PlayersManager.Instance.players[winner - 1].GameResult = GameResultEnum.SecondRunnerUp;
                    }
                }

                //# of players remaining is 2 then, both human players have completed
                if (noOfPlayersRemaining == 2) {
                    // The match ends when only one unranked seat remains besides this finisher.
                    // That seat's result depends on table size and finishers so far: with two
                    // seats, Loser; with three, FirstRunnerUp after one finisher or Loser after
                    // two; with four, FirstRunnerUp, SecondRunnerUp or Loser after one, two or
                    // three finishers. For example, the third finisher at four seats becomes
                    // SecondRunnerUp and the last seat Loser.
                    GameStateManager.Instance.IsGameCompleted = true;
                    for (int i = 0; i < 4; i++) {
                        //Set loss for player remaining
                        if (PlayersManager.Instance.players[i].mode != PlayerMode.None &&
                            PlayersManager.Instance.players[i].GameResult == GameResultEnum.Incomplete) {
                            if (Core.Multiplayer.Instance.NoOfPlayers == Core.Multiplayer.NoOfPlayersGame.Two) {
                                PlayersManager.Instance.players[i].GameResult = GameResultEnum.Loser;
                            }
                            else if (Core.Multiplayer.Instance.NoOfPlayers == Core.Multiplayer.NoOfPlayersGame.Three) {
                                if (UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerIndex == 1) {
                                    PlayersManager.Instance.players[i].GameResult = GameResultEnum.FirstRunnerUp;
                                }
                                else if (UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerIndex == 2) {
                                    PlayersManager.Instance.players[i].GameResult = GameResultEnum.Loser;
                                }
                            }
                            else if (Core.Multiplayer.Instance.NoOfPlayers == Core.Multiplayer.NoOfPlayersGame.Four) {
                                if (UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerIndex == 1) {
                                    PlayersManager.Instance.players[i].GameResult = GameResultEnum.FirstRunnerUp;
                                }
                                else if (UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerIndex == 2) {
                                    PlayersManager.Instance.players[i].GameResult = GameResultEnum.SecondRunnerUp;
                                }
                                else if (UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerIndex == 3) {
                                    PlayersManager.Instance.players[i].GameResult = GameResultEnum.Loser;
                                }
                            }
                        }
                    }

                    StartCoroutine(ShowWinnerScreen());

                    return true;
                }

                // The match continues: winner is cleared so callers see 0, and the next finisher
                // is ranked in a later call.
                winner = 0;
                return false;
            }


            // solo CPU offline gameplay
            if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer ||
                GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot) {
                // If offline, CPU is one player only
                GameStateManager.Instance.IsGameCompleted = true;

                // Single-player and online-bot games end at the first finisher. Results go to the
                // seat at playerSelectedColor and to its opponent from GameConfig.opponentPosDict,
                // not to the winner seat directly. The winner seat only decides which of those two
                // becomes Winner.
                if (PlayersManager.Instance.players[winner - 1].mode == PlayerMode.Human) {
                    // if human wins a random match with a bot
                    if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot) {
                        AddAllStatsOnWinForOnlineRandom();
                    }

                    if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer) {
                        Core.Singleton<Metrics>.Instance.TotalOfflineVSComputerGameWins++;
                        // Blitz vs CPU - increment stat for wins
                        if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz) {
                            Core.Singleton<Metrics>.Instance.BlitzOfflineVSComputerGameWins++;
                        }
                    }


                    PlayersManager.Instance.players[(int) GamePlayManager.Instance.playerSelectedColor].GameResult = GameResultEnum.Winner;
                    PlayersManager.Instance.players[GameConfig.opponentPosDict[
                        (int) GamePlayManager.Instance.playerSelectedColor]].GameResult = GameResultEnum.Loser;

                    StartCoroutine(ShowWinnerScreen());

                    if ((GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer)) {
                        Core.Singleton<NativeAchievementsManager>.Instance.BeatBotPlayers();
                    }
                }
                else {
                    // if human loses a random match with a bot
                    if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot) {
                        // Losing an online bot game resets the winning streak for the current game
                        // type.
                        if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz) {
                            Core.Singleton<Metrics>.Instance.CurrentWinningStreakBlitz = 0;
                        }
                        else {
                            Core.Singleton<Metrics>.Instance.CurrentWinningStreakClassic = 0;
                        }
                    }

                    PlayersManager.Instance.players[(int) GamePlayManager.Instance.playerSelectedColor].GameResult = GameResultEnum.Loser;
                    PlayersManager.Instance.players[GameConfig.opponentPosDict[
                        (int) GamePlayManager.Instance.playerSelectedColor]].GameResult = GameResultEnum.Winner;

                    StartCoroutine(ShowWinnerScreen());
                }

                return true;
            }


            // local multiplayer handling
            UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().completeOverlay[winner - 1].SetActive(true);
            // Local multiplayer handling, reached by every mode not handled above. The overlay and
            // standings badge use the absolute seat winner − 1 rather than a relative position,
            // and as in online play at most three badges are placed.
            int winnerIndex2 = UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerIndex;
            if (winnerIndex2 < 3) {
                UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerStandings[winnerIndex2].transform.position =
                    UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerPos[winner - 1].transform.position;
                UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerStandings[winnerIndex2].SetActive(true);
                UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().winnerIndex++;
            }

            //Check number of winners, set results for remaining, use standard chart

            // for individual result screens
            int noOfResultsSoFar = 0;
            // noOfResultsSoFar counts the seats still Incomplete, this finisher included.
            for (int i = 0; i < 4; i++) {
                if (PlayersManager.Instance.players[i].mode != PlayerMode.None &&
                    PlayersManager.Instance.players[i].GameResult == GameResultEnum.Incomplete) {
                    noOfResultsSoFar++;
                }
            }

            // The rank is the number of seats already ranked: total minus unranked. With four
            // seats this gives 4−4=0 for the first finisher (Winner), 4−3=1 for the second
            // (FirstRunnerUp) and 4−2=2 for the third (SecondRunnerUp).
            if (totalNumberOfPlayers - noOfResultsSoFar == 0) {
                PlayersManager.Instance.players[winner - 1].GameResult = GameResultEnum.Winner;
            }
            else if (totalNumberOfPlayers - noOfResultsSoFar == 1) {
                PlayersManager.Instance.players[winner - 1].GameResult = GameResultEnum.FirstRunnerUp;
            }
            else if (totalNumberOfPlayers - noOfResultsSoFar == 2) {
                PlayersManager.Instance.players[winner - 1].GameResult = GameResultEnum.SecondRunnerUp;
            }

            // With only this finisher and one other seat unranked, the match ends and every
            // remaining Incomplete seat becomes Loser. In a two-seat game this happens on the
            // first finish.
            if (noOfResultsSoFar == 2) {
                GameStateManager.Instance.IsGameCompleted = true;
                for (int i = 0; i < 4; i++) {
                    // Set loss for all remaining
                    if (PlayersManager.Instance.players[i].mode != PlayerMode.None &&
                        PlayersManager.Instance.players[i].GameResult == GameResultEnum.Incomplete) {
                        PlayersManager.Instance.players[i].GameResult = GameResultEnum.Loser;
                    }
                }

                StartCoroutine(ShowLocalWinnnerScreen());
                return true;
            }

            winner = 0;
            return false;
        }

        // Fewer than four packed pawns: nothing changes and winner is left as it was.
        return false;
    }

    /// <summary>
    /// Waits two seconds before showing the local multiplayer results. It runs as a coroutine on
    /// this object, so it stops if the GameObject is deactivated or destroyed first.
    /// </summary>
    IEnumerator ShowLocalWinnnerScreen() {
        yield return new WaitForSeconds(2f);
        UiManager.Instance.localMultiPlayerWinnerScreen.SetActive(true);
    }

    /// <summary>
    /// Raises OnProgressionPercentage with no payload, and does nothing when there are no
    /// subscribers.
    /// </summary>
    public void UpdateProgressionPercentage() {
        if (OnProgressionPercentage != null) OnProgressionPercentage();
    }

    /// <summary>
    /// Closes one turn's record and opens the next. A non-empty turnRecordString is handed to
    /// GameStateManager.AddToRecording, then replaced by a seat tag for the turn now current, so
    /// playerTurn must already hold the seat whose moves follow.
    /// </summary>
    public void AddAndFlushRecordString() {
        // safety check - only add if actual move
        if (!string.IsNullOrEmpty(turnRecordString)) {
            Core.Singleton<GameStateManager>.Instance.AddToRecording(turnRecordString);
        }

        string newString = string.Empty;

        // Online tag: when the current turn's PlayerID equals ChoosePlayerID, the tag is P plus
        // the local playerNo. Otherwise it is P2 if the local playerNo is 0, else P0.
        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom ||
            GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific) {
            if (PlayersManager.Instance.players[(int) PlayersManager.Instance.playerTurn].PlayerID ==
                PlayersManager.Instance.ChoosePlayerID()) {
                newString = "P" + Core.Multiplayer.Instance.playerNo;
            }
            else if (Core.Multiplayer.Instance.playerNo == 0) {
                newString = "P2";
            }
            else {
                newString = "P0";
            }
        }
        else {
            // Offline, the tag is P followed by the turn's integer value, so turn value 3 gives
            // P3.
            newString = "P" + ((int) PlayersManager.Instance.playerTurn);
        }

        turnRecordString = newString; //pick up from new turn
    }

    /// <summary>
    /// Appends raw text with no separator, so callers must supply their own formatting.
    /// </summary>
    public void AppendToTurnRecordString(string seq) {
        turnRecordString += seq;
    }


    /// <summary>
    /// Re-points fields and safeFields and stores the game type in PlayerPrefs under GameType as
    /// Normal or Blitz. The choice comes from GameStateManager.CurrentGameType rather than from the
    /// GameType argument, so that value must already be updated when the event fires.
    /// </summary>
    public void OnGameTypeButtonClicked(GameStateManager.GameType GameType) {
        if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Normal) {
            fields = normalFields;
            safeFields = normalSafeFields;
            PlayerPrefs.SetString("GameType", "Normal");
        }
        else {
            fields = blitzFields;
            safeFields = blitzSafeFields;
            PlayerPrefs.SetString("GameType", "Blitz");
        }
    }


    /// <summary>
    /// Win bookkeeping for online random and online-bot wins. It increments total wins, tracks the
    /// achievement, and raises the streak for the current game type, plus Blitz random wins on
    /// Blitz. It also copies total online random wins into TotalScore and counts two- or
    /// four-player wins; a three-player game adds to neither count.
    /// </summary>
    public void AddAllStatsOnWinForOnlineRandom() {
        Core.Singleton<Metrics>.Instance.TotalOnlineRandomGameWins++;

        // sending achievements
        Core.Singleton<NativeAchievementsManager>.Instance.TrackMultiMaster();


        // Blitz specific stats
        if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz) {
            Core.Singleton<Metrics>.Instance.BlitzOnlineRandomGameWins++;
            Core.Singleton<Metrics>.Instance.CurrentWinningStreakBlitz += 1;
        }
        else {
            Core.Singleton<Metrics>.Instance.CurrentWinningStreakClassic += 1;
        }

        // This runs after the increment above, so TotalScore already includes this win.
        Core.Singleton<Metrics>.Instance.TotalScore = Core.Singleton<Metrics>.Instance
            .TotalOnlineRandomGameWins;

        if (Core.Multiplayer.Instance.NoOfPlayers == Core.Multiplayer.NoOfPlayersGame.Two) {
            Core.Singleton<Metrics>.Instance.Total2PgamesWins++;
        }
        else if (Core.Multiplayer.Instance.NoOfPlayers == Core.Multiplayer.NoOfPlayersGame.Four) {
            Core.Singleton<Metrics>.Instance.Total4PgamesWins++;
        }
    }

    /// <summary>
    /// Picks a bot quit time in seconds from a PlayerPrefs string of key,percent pairs separated by
    /// ';', falling back to GameConfig's default. Double quotes become spaces and the ends are
    /// trimmed. Convert.ToInt32 accepts any leading or trailing spaces left inside a pair.
    /// </summary>
    public int CheckBotTimeOutChances() {
        int botProbablity = 0;
        int timechance;

        string fetchedProbablityString = PlayerPrefs.GetString("BotQuitProbability", GameConfig.defaultBotQuitProbabilityString);
        fetchedProbablityString = fetchedProbablityString.Replace('"', ' ').Trim();

        Dictionary<int, int> probabilities = ConvertStringToDictionary(fetchedProbablityString);

        // Each pair gets its own roll of 1–100, taken in dictionary enumeration order, and the
        // first pair whose value is at least its roll wins. Range(1, 60) on ints gives 1–59
        // seconds, so pair 3,40 gives a 40% chance of 181–239. If no roll succeeds, the result is
        // 0.
        foreach (KeyValuePair<int, int> chance in probabilities) {
            timechance = UnityEngine.Random.Range(1, 101);
            if (timechance <= chance.Value) {
                int seconds = UnityEngine.Random.Range(1, 60);
                botProbablity = chance.Key * 60 + seconds;
                Debug.Log("bot to exit at : " + botProbablity);
                return botProbablity;
            }
        }

        return botProbablity;
    }

    /// <summary>
    /// Parses "a,b;c,d" into a→b and c→d. A repeated key makes Dictionary.Add throw. An empty
    /// chunk, such as one left by a trailing ';', or a chunk without a comma makes Convert or the
    /// index throw. Nothing is caught here, so the exception propagates out of
    /// CheckBotTimeOutChances.
    /// </summary>
    Dictionary<int, int> ConvertStringToDictionary(string fetchedString) {
        Dictionary<int, int> values = new Dictionary<int, int>();
        string[] dataChunk = fetchedString.Split(';');
        foreach (string ele in dataChunk) {
            string[] splitString = ele.Split(',');
            values.Add(Convert.ToInt32(splitString[0]), Convert.ToInt32(splitString[1]));
        }

        return values;
    }

    /// <summary>
    /// Two-second delay before the shared winner screen, which the online and single-player or bot
    /// endings use.
    /// </summary>
    IEnumerator ShowWinnerScreen() {
        yield return new WaitForSeconds(2f);
        UiManager.Instance.winnerScreen.SetActive(true);
    }

    /// <summary>
    /// Passes a Blitz timer message to Alert subscribers, and does nothing when there are none.
    /// </summary>
    public void BlitzTimerAlert(string alert) {
        if (Alert != null) Alert(alert);
    }
}
