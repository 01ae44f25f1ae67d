/*
 * Runs the life cycle of one board piece. A click on a UI button, or a synced network event, turns
 * the current dice value into a path of field numbers. That path becomes world positions, which
 * Update animates hop by hop until the piece lands. Board occupancy is shared with GamePlayManager
 * through the fields array (a player index per field, -1 when empty) and through fieldDictionary
 * (the GameObjects on each field); both are updated around each move. Landing on an unsafe rival
 * makes EatPiece send the rival back along its recorded path, and ChangeMode or RollAgain then
 * passes the turn or grants another throw.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;

/// <summary>
/// The object this sits on also needs a UnityEngine.UI.Button, which Awake reads, and a
/// BoxCollider, which is disabled whenever the pawn is selected.
/// </summary>
public class Pawn : MonoBehaviour
{
    //stores array of fields which are to be skipped for any pawn
    public int[] skipFields;

    //tells the actual field of the pawn (from marker, stored in GamePlayManager)
    public int targetNumberOfMoves;

    //stores the base field
    public int baseField;

    //stores the pawn mode - pack, base or ingame. it decides the allowed actions of the pawn.
    public PlayersManager.PawnMode mode;

    //stores the starting field for any pawn
    public int startField;

    //stores the actual boardField of a pawn
    public int currentField;

    //stores the marker object reference of the pawn
    public GameObject marker;

    //stores the player object reference assigned to that particular pawn
    public Player player;

    //is true when the pawn is in motion
    public bool moving;

    //stores the pawn's list of moves - used for in game moves
    private List<Vector3> moveList;

    //stores the pawn's list of moves - used for eat animation
    public List<Vector3> eatMovelist;

    // stores the fields where the pawn has to move
    private List<int> fieldList;

    //stores the cached player to eat
    public int toEatPlayer;

    //stores the cahced field to eat
    public int toEatF;

    //stores the pawn starting position
    private Vector3 startPosition;

    //variable for setting progression of lerp
    private float timeCounter;

    //stores the graph for curve of movement in X-Z axis
    public AnimationCurve moveCurve;

    //stores the graph for curve of movement in Y axis
    public AnimationCurve moveCurveY;

    /// <summary>
    /// MovePiece uses these in place of moveCurve and moveCurveY whenever the game type is not
    /// Normal. In MovePiece the first curve of each pair drives the lerp in x and y, and the
    /// Y-named curve drives the offset along z.
    /// </summary>
    public AnimationCurve moveCurveBlitz;
    public AnimationCurve moveCurveYBlitz;

    //used for iterating over moveList
    private int numberOfSteps;

    //bool to check if a pawn does an eat action
    private bool eatenPlayer;

    //bool to check if a pawn has come packed finish
    public bool packedPlayer;

    //bool to check if a pawn is in safe field
    public bool safe;

    //stores the pawn's number (0-3)
    public int number;

    //stores the pawn's mat color
    public string color;

    //is true when a pawn performs a "comeOut from base" move
    public bool comeOut;

    //stores the field where the pawn will go
    public Vector3 comeOutTarget;

    //is true when a pawn gets eaten
    public bool gotEaten;

    //reference to the mesh object of a pawn
    public GameObject meshObject;

    //stores the dicenumber relative to a particular pawn move
    private int localDiceNo;

    /// <summary>
    /// Both arrays are filled in OnEnable from the custom rules or from GameConfig. A base pawn can
    /// leave only on a value in numbersToExitBase. A value in numbersForExtraTurn earns another
    /// throw in ChangeMode, and it also picks which branch resets the CPU flags when a roll
    /// overshoots.
    /// </summary>
    public int[] numbersForExtraTurn;
    public int[] numbersToExitBase;

    /// <summary>
    /// Working values for the current game type, copied from the normal or blitz pair in OnEnable.
    /// totalNumberOfMoves is the step count checked against targetNumberOfMoves: a roll past it is
    /// refused, and a roll that reaches it exactly packs the pawn.
    /// </summary>
    private int totalNumberOfMoves = 57;
    private int normalTotalNumberOfMoves = 57;
    private int blitzTotalNumberOfMoves = 26;

    /// <summary>
    /// Highest field number on the loop. Path building subtracts it from any larger target, so with
    /// 72, field 70 plus 4 steps gives 74 - 72 = 2.
    /// </summary>
    private int maxFieldValue = 72;
    private int normalMaxFieldValue = 72;
    private int blitzMaxFieldValue = 32;

    /// <summary>
    /// Fields added to a step when the path meets a field listed in skipFields. After the first
    /// match, every later step of the same path is shifted by this amount as well.
    /// </summary>
    private int skipValue = 5;
    private int normalSkipValue = 5;
    private int blitzSkipValue = 2;

    /// <summary>
    /// Registers the click handler once, so every click goes through the turn and input checks in
    /// OnHumanPawnClicked before a move is attempted.
    /// </summary>
    private void Awake()
    {
        gameObject.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnHumanPawnClicked);
    }

    /// <summary>
    /// Runs on each enable, so the rule arrays and board constants follow whatever GameStateManager
    /// and the setup screens hold at that moment.
    /// </summary>
    private void OnEnable()
    {
        // Custom rules apply only when the CustomRules.Enable preference parses as true and the
        // mode is one of the two local modes. bool.Parse throws if the stored string is neither
        // true nor false. Online modes always take the GameConfig values.
        if (bool.Parse(PlayerPrefs.GetString("CustomRules.Enable", "false")) && Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer)
        {
            numbersForExtraTurn = UiManager.Instance.QuickPlayScreen.GetComponent<QuickPlayGameSetup>().customNumbersForExtraTurn.ToArray();
            numbersToExitBase = UiManager.Instance.QuickPlayScreen.GetComponent<QuickPlayGameSetup>().customNumbersToExitBase.ToArray();
        }
        else if (bool.Parse(PlayerPrefs.GetString("CustomRules.Enable", "false")) && Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer)
        {
            numbersForExtraTurn = UiManager.Instance.LocalPlayScreen.GetComponent<LocalGameSetup>().customNumbersForExtraTurn.ToArray();
            numbersToExitBase = UiManager.Instance.LocalPlayScreen.GetComponent<LocalGameSetup>().customNumbersToExitBase.ToArray();
        }
        else
        {
            numbersForExtraTurn = GameConfig.numbersForExtraTurn;
            numbersToExitBase = GameConfig.numbersToExitBase;
        }

        // Every game type other than Normal gets the blitz values, so the move limit, loop size
        // and skip shift change together.
        if (Core.Singleton<GameStateManager>.Instance.CurrentGameType == GameStateManager.GameType.Normal)
        {
            totalNumberOfMoves = normalTotalNumberOfMoves;
            maxFieldValue = normalMaxFieldValue;
            skipValue = normalSkipValue;
        }
        else
        {
            totalNumberOfMoves = blitzTotalNumberOfMoves;
            maxFieldValue = blitzMaxFieldValue;
            skipValue = blitzSkipValue;
        }

        // Tilts the mesh to follow the main camera's z rotation. Local multiplayer keeps it flat.
        // Otherwise 0 or 360 gives -30 on x, 180 gives +30 on x, 90 gives -30 on y, and 270 gives
        // +30 on y. The angles are compared exactly, so any other angle leaves the mesh rotation
        // as it was.
        if (Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer)
        {
            meshObject.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        }
        else if (Camera.main.transform.localEulerAngles.z == 0 || Camera.main.transform.localEulerAngles.z == 360)
        {
            meshObject.transform.localEulerAngles = new Vector3(-30f, 0f, 0f);
        }
        else if (Camera.main.transform.localEulerAngles.z == 180 || Camera.main.transform.localEulerAngles.z == -180)
        {
            meshObject.transform.localEulerAngles = new Vector3(30f, 0f, 0f);
        }
        else if (Camera.main.transform.localEulerAngles.z == 90)
        {
            meshObject.transform.localEulerAngles = new Vector3(0f, -30f, 0f);
        }
        else if (Camera.main.transform.localEulerAngles.z == 270 || Camera.main.transform.localEulerAngles.z == -90)
        {
            meshObject.transform.localEulerAngles = new Vector3(0f, 30f, 0f);
        }
    }

    /// <summary>
    /// Checks the movement state of the pawns, per frame
    /// </summary>
    void Update()
    {
        // MakeMoveList and MakeMoveListPack clear comeOut and gotEaten before setting moving,
        // because the handlers share timeCounter and, for MovePiece and MovePieceGotEaten,
        // numberOfSteps. The cached capture target is passed every frame but is used only when the
        // last hop ends.
        if (moving)
        {
            MovePiece(toEatPlayer, toEatF);
        }

        if (comeOut)
        {
            MovePieceComeOut(startPosition, comeOutTarget);
        }

        if (gotEaten)
        {
            MovePieceGotEaten();
        }
    }

    /// <summary>
    /// Checks if the currently playing player and this pawn's stored player are same. If yes (execute normally)
    /// 
    /// Locks the another player's pawns for making any moves.
    /// </summary>
    void OnHumanPawnClicked()
    {
        // A click counts only for a pawn owned by the player whose turn it is, only when that
        // player is human, and only while GamePlayManager has not disabled input.
        if (player == Core.Singleton<PlayersManager>.Instance.players[(int)Core.Singleton<PlayersManager>.Instance.playerTurn] && Core.Singleton<PlayersManager>.Instance.players[(int)Core.Singleton<PlayersManager>.Instance.playerTurn].mode == PlayerMode.Human && !Core.Singleton<GamePlayManager>.Instance.disablePlayerInput)
        {
            // Local modes skip the network check. In every other mode, the turn that
            // playerTurnDict maps to this device's playerNo must equal the current turn, so pawns
            // of a player on another device cannot be moved from here.
            if ((Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer || Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer) || Core.Multiplayer.Instance.playerTurnDict[Core.Multiplayer.Instance.playerNo] == Core.Singleton<PlayersManager>.Instance.playerTurn)
            {
                // Passing false marks the move as user-made, which makes OnPawnClicked also report
                // it through Multiplayer.ChangePawnProperty.
                OnPawnClicked(false);
            }
        }
    }

    /// <summary>
    /// Use this for calling OnPawnClicked manually for the first pawn without emitting UI event on EventSystem.
    /// </summary>
    /// <param name="autoMove"></param>
    public void OnPawnClicked(bool autoMove)
    {
        // The roll is stored now because ChangeMode, which runs after the animation, decides on an
        // extra turn from localDiceNo rather than from GamePlayManager's diceNo.
        localDiceNo = Core.Singleton<GamePlayManager>.Instance.diceNo;
        // The collider is switched off before any rule is checked, so this also happens when the
        // move is refused below.
        gameObject.GetComponent<BoxCollider>().enabled = false;

        // Input is acted on only while GamePlayManager waits for a selection and winner is still
        // 0.
        if (Core.Singleton<GamePlayManager>.Instance.gameMode == GamePlayManager.GameMode.select && Core.Singleton<GamePlayManager>.Instance.winner == 0)
        {
            // The list covers the two local modes and the three online modes. In any other mode a
            // click only stores the roll and disables the collider.
            if (Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific || Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom || Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer || Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer || Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
            {
                UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().CanSkipTurn = false;

                // Each selection adds C and the pawn's baseField to the turn record. The record is
                // flushed later, by ChangeMode on a bonus throw or when the come-out animation
                // finishes.
                Core.Singleton<GamePlayManager>.Instance.AppendToTurnRecordString("C" + baseField);

                int target = 0;

                if (mode == PlayersManager.PawnMode.ingame)
                {
                    target = currentField + Core.Singleton<GamePlayManager>.Instance.diceNo;

                    // targetNumberOfMoves counts the steps taken since leaving the base; it is 1
                    // right after coming out. The roll is added first and undone on overshoot, so
                    // one comparison chooses between refusing, moving and packing.
                    targetNumberOfMoves = targetNumberOfMoves + Core.Singleton<GamePlayManager>.Instance.diceNo;

                    bool extra = false;

                    // With totalNumberOfMoves at 57, a pawn at 54 that rolls 4 reaches 58, so the
                    // roll is undone and the pawn stays. A roll of 3 gives exactly 57 and takes
                    // the last branch, which packs the pawn.
                    if (targetNumberOfMoves > totalNumberOfMoves)
                    {
                        targetNumberOfMoves = targetNumberOfMoves - Core.Singleton<GamePlayManager>.Instance.diceNo;

                        // If diceObject.CheckForMove returns true, the method returns with turn
                        // and mode unchanged. Otherwise the turn passes through ChangePlayer, and
                        // for an extra-turn value moving, the dice mode and the CPU flags are
                        // reset first.
                        if (numbersForExtraTurn.Contains(Core.Singleton<GamePlayManager>.Instance.diceNo))
                        {
                            extra = UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().diceObject.CheckForMove(Core.Singleton<GamePlayManager>.Instance.diceNo);

                            if (extra)
                            {
                                return;
                            }
                            else
                            {
                                moving = false;

                                Core.Singleton<GamePlayManager>.Instance.gameMode = GamePlayManager.GameMode.dice;
                                Core.Singleton<CPU>.Instance.isThrow = false;
                                Core.Singleton<CPU>.Instance.isSelect = false;
                                Core.Singleton<GamePlayManager>.Instance.ChangePlayer();
                            }
                        }

                        else
                        {
                            extra = UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().diceObject.CheckForMove(Core.Singleton<GamePlayManager>.Instance.diceNo);

                            if (extra)
                            {
                                return;
                            }
                            else
                            {
                                Core.Singleton<GamePlayManager>.Instance.ChangePlayer();
                            }
                        }
                    }

                    else if (targetNumberOfMoves < totalNumberOfMoves)
                    {
                        // A normal move. The pawn leaves its field's list in fieldDictionary and
                        // gets its mesh scale back to 1, then UpdateScaleOfPawns is called. After
                        // that the path is built and MakeMoveList starts the animation.
                        Core.Singleton<PulsatingColorManager>.Instance.StopAllPulsatingObjects();
                        Core.Singleton<GamePlayManager>.Instance.fieldDictionary[currentField].Remove(gameObject);
                        meshObject.transform.localScale = new Vector3(1f, 1f, 1f);

                        Core.Singleton<GamePlayManager>.Instance.UpdateScaleOfPawns();
                        CreateMoveList(Pack.F);
                        MakeMoveList();
                    }
                    else
                    {
                        // An exact finish. mode becomes pack before the path is built, and Pack.T
                        // makes CreateMoveList end the path on this player's pack field and set
                        // packedPlayer.
                        Core.Singleton<PulsatingColorManager>.Instance.StopAllPulsatingObjects();
                        Core.Singleton<GamePlayManager>.Instance.fieldDictionary[currentField].Remove(gameObject);
                        meshObject.transform.localScale = new Vector3(1f, 1f, 1f);

                        Core.Singleton<GamePlayManager>.Instance.UpdateScaleOfPawns();
                        mode = PlayersManager.PawnMode.pack;
                        CreateMoveList(Pack.T);
                        MakeMoveListPack();
                    }
                }

                // This is checked after the ingame branch. A pawn handled above is no longer
                // base_, so at most one of the two branches acts. A base pawn whose roll is not in
                // numbersToExitBase is left as it is, and the turn is not changed here.
                if (numbersToExitBase.Contains(Core.Singleton<GamePlayManager>.Instance.diceNo) && mode == PlayersManager.PawnMode.base_)
                {
                    Core.Singleton<PulsatingColorManager>.Instance.StopAllPulsatingObjects();

                    Vector3 entryPosition = new Vector3(0f, 0f, 0f);

                    // The landing point is the position of the object found by a tag chosen from
                    // the current turn and the game type, with one tag set for Normal and one for
                    // the other types. The logical field is startField, set below.
                    if (Core.Singleton<GameStateManager>.Instance.CurrentGameType == GameStateManager.GameType.Normal)
                    {
                        switch (Core.Singleton<PlayersManager>.Instance.playerTurn)
                        {
                            case PlayersManager.Turn.Player1:
                                entryPosition = GameObject.FindWithTag("38").transform.position;
                                break;
                            case PlayersManager.Turn.Player2:
                                entryPosition = GameObject.FindWithTag("56").transform.position;
                                break;
                            case PlayersManager.Turn.Player3:
                                entryPosition = GameObject.FindWithTag("2").transform.position;
                                break;
                            case PlayersManager.Turn.Player4:
                                entryPosition = GameObject.FindWithTag("20").transform.position;
                                break;
                        }
                    }
                    else
                    {
                        switch (Core.Singleton<PlayersManager>.Instance.playerTurn)
                        {
                            case PlayersManager.Turn.Player1:
                                entryPosition = GameObject.FindWithTag("18").transform.position;
                                break;
                            case PlayersManager.Turn.Player2:
                                entryPosition = GameObject.FindWithTag("26").transform.position;
                                break;
                            case PlayersManager.Turn.Player3:
                                entryPosition = GameObject.FindWithTag("2").transform.position;
                                break;
                            case PlayersManager.Turn.Player4:
                                entryPosition = GameObject.FindWithTag("10").transform.position;
                                break;
                        }
                    }

                    // comeOut makes Update run MovePieceComeOut. eatMovelist is restarted with the
                    // base and entry positions, and MovePiece appends each later hop, so a capture
                    // can replay the path backwards to this spot.
                    comeOut = true;
                    comeOutTarget = entryPosition;
                    startPosition = transform.position;
                    eatMovelist.Clear();
                    eatMovelist.Add(startPosition);
                    eatMovelist.Add(entryPosition);

                    // The logical state changes before the animation plays. The pawn counts as in
                    // game on startField, with one step taken, and is marked safe there.
                    mode = PlayersManager.PawnMode.ingame;
                    currentField = startField;
                    targetNumberOfMoves = 1;
                    safe = true;

                    // The grid object named o plus the field number pulses, and the shared fields
                    // array records the entry field as held by the current turn index.
                    GameObject.Find("o" + startField.ToString()).GetComponent<GridPulsate>().Pulsate();
                    Core.Singleton<GamePlayManager>.Instance.fields[startField] = (int)Core.Singleton<PlayersManager>.Instance.playerTurn;

                    // Leaving the base always grants another throw. RollAgain puts the game back
                    // into dice mode instead of calling ChangePlayer.
                    RollAgain();
                }

                // Only selections made by a user are sent out. Calls with autoMove set, and
                // SyncPawn, skip this step. The call runs in local modes too.
                if (!autoMove)
                {
                    Core.Multiplayer.Instance.ChangePawnProperty("Player" + Core.Multiplayer.Instance.playerNo.ToString(), baseField, Core.Multiplayer.Instance.playerNo);
                }
            }
        }
    }

    /// <summary>
    /// Overloded version of OnPawnClicked(). Doesn't update recent pawn property on the network.
    /// </summary>
    public void SyncPawn()
    {
        // Applies a move received for the current player. Unlike OnPawnClicked, it forces gameMode
        // to select instead of requiring it, checks that the pawn belongs to the current player
        // instead of checking the mode list, and never calls ChangePawnProperty.
        localDiceNo = Core.Singleton<GamePlayManager>.Instance.diceNo;
        gameObject.GetComponent<BoxCollider>().enabled = false;
        Debug.Log("Sync pawn called");

        // The owner check stands in for the human and input checks of OnHumanPawnClicked, so a
        // synced move is applied whatever the player's mode.
        if (Core.Singleton<GamePlayManager>.Instance.winner == 0 && player == Core.Singleton<PlayersManager>.Instance.players[(int)Core.Singleton<PlayersManager>.Instance.playerTurn])
        {
            Core.Singleton<GamePlayManager>.Instance.gameMode = GamePlayManager.GameMode.select;
            Debug.Log("updating pawn sync");

            Core.Singleton<GamePlayManager>.Instance.AppendToTurnRecordString("C" + baseField);

            int target = 0;

            if (mode == PlayersManager.PawnMode.ingame)
            {
                target = currentField + Core.Singleton<GamePlayManager>.Instance.diceNo;

                targetNumberOfMoves = targetNumberOfMoves + Core.Singleton<GamePlayManager>.Instance.diceNo;
                print(targetNumberOfMoves);
                bool extra = false;

                // The same refuse, move and pack split as in OnPawnClicked, with the same example:
                // at 57 total steps, 54 plus 4 is refused and 54 plus 3 packs. Rule changes need
                // to be made in both copies.
                if (targetNumberOfMoves > totalNumberOfMoves)
                {
                    targetNumberOfMoves = targetNumberOfMoves - Core.Singleton<GamePlayManager>.Instance.diceNo;

                    if (numbersForExtraTurn.Contains(Core.Singleton<GamePlayManager>.Instance.diceNo))
                    {
                        extra = UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().diceObject.CheckForMove(Core.Singleton<GamePlayManager>.Instance.diceNo);

                        if (extra)
                        {
                            return;
                        }
                        else
                        {
                            moving = false;

                            Core.Singleton<GamePlayManager>.Instance.gameMode = GamePlayManager.GameMode.dice;
                            Core.Singleton<CPU>.Instance.isThrow = false;
                            Core.Singleton<CPU>.Instance.isSelect = false;
                            Core.Singleton<GamePlayManager>.Instance.ChangePlayer();
                        }
                    }

                    else
                    {
                        extra = UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().diceObject.CheckForMove(Core.Singleton<GamePlayManager>.Instance.diceNo);

                        if (extra)
                        {
                            return;
                        }
                        else
                        {
                            Core.Singleton<GamePlayManager>.Instance.ChangePlayer();
                        }
                    }
                }

                else if (targetNumberOfMoves < totalNumberOfMoves)
                {
                    // Same as the normal move in OnPawnClicked: leave the field list, reset the
                    // scale, then build and start the path.
                    Core.Singleton<PulsatingColorManager>.Instance.StopAllPulsatingObjects();
                    Core.Singleton<GamePlayManager>.Instance.fieldDictionary[currentField].Remove(gameObject);
                    meshObject.transform.localScale = new Vector3(1f, 1f, 1f);

                    Core.Singleton<GamePlayManager>.Instance.UpdateScaleOfPawns();
                    CreateMoveList(Pack.F);
                    MakeMoveList();
                }
                else
                {
                    // Same exact-finish handling as OnPawnClicked: mode pack first, then Pack.T so
                    // the path ends on the pack field.
                    Core.Singleton<PulsatingColorManager>.Instance.StopAllPulsatingObjects();
                    Core.Singleton<GamePlayManager>.Instance.fieldDictionary[currentField].Remove(gameObject);
                    meshObject.transform.localScale = new Vector3(1f, 1f, 1f);

                    Core.Singleton<GamePlayManager>.Instance.UpdateScaleOfPawns();
                    mode = PlayersManager.PawnMode.pack;
                    CreateMoveList(Pack.T);
                    MakeMoveListPack();
                }
            }

            // Same base exit as in OnPawnClicked. It uses the same tag table, sets the same
            // logical state, and ends with RollAgain.
            if (numbersToExitBase.Contains(Core.Singleton<GamePlayManager>.Instance.diceNo) && mode == PlayersManager.PawnMode.base_)
            {
                Core.Singleton<PulsatingColorManager>.Instance.StopAllPulsatingObjects();

                Vector3 entryPosition = new Vector3(0f, 0f, 0f);

                if (Core.Singleton<GameStateManager>.Instance.CurrentGameType == GameStateManager.GameType.Normal)
                {
                    switch (Core.Singleton<PlayersManager>.Instance.playerTurn)
                    {
                        case PlayersManager.Turn.Player1:
                            entryPosition = GameObject.FindWithTag("38").transform.position;
                            break;
                        case PlayersManager.Turn.Player2:
                            entryPosition = GameObject.FindWithTag("56").transform.position;
                            break;
                        case PlayersManager.Turn.Player3:
                            entryPosition = GameObject.FindWithTag("2").transform.position;
                            break;
                        case PlayersManager.Turn.Player4:
                            entryPosition = GameObject.FindWithTag("20").transform.position;
                            break;
                    }
                }
                else
                {
                    switch (Core.Singleton<PlayersManager>.Instance.playerTurn)
                    {
                        case PlayersManager.Turn.Player1:
                            entryPosition = GameObject.FindWithTag("18").transform.position;
                            break;
                        case PlayersManager.Turn.Player2:
                            entryPosition = GameObject.FindWithTag("26").transform.position;
                            break;
                        case PlayersManager.Turn.Player3:
                            entryPosition = GameObject.FindWithTag("2").transform.position;
                            break;
                        case PlayersManager.Turn.Player4:
                            entryPosition = GameObject.FindWithTag("10").transform.position;
                            break;
                    }
                }

                comeOut = true;
                comeOutTarget = entryPosition;
                startPosition = transform.position;
                eatMovelist.Clear();
                eatMovelist.Add(startPosition);
                eatMovelist.Add(entryPosition);

                mode = PlayersManager.PawnMode.ingame;
                currentField = startField;
                targetNumberOfMoves = 1;
                safe = true;

                GameObject.Find("o" + startField.ToString()).GetComponent<GridPulsate>().Pulsate();
                Core.Singleton<GamePlayManager>.Instance.fields[startField] = (int)Core.Singleton<PlayersManager>.Instance.playerTurn;


                RollAgain();
            }
        }
    }

    /// <summary>
    /// Checks if a pawn can make a move
    /// </summary>
    /// <param name="diceNumber"></param>
    /// <param name="playerIndex"></param>
    /// <returns></returns>
    public bool CanMove(int diceNumber, int playerIndex)
    {
        int target = 0;

        // A base pawn needs an exit value. An ingame pawn can move as long as the roll does not
        // take it past totalNumberOfMoves, so an exact finish counts as a move. A packed pawn
        // never moves. Unlike the CPU helpers, this uses the given diceNumber, not
        // GamePlayManager's diceNo.
        if (mode == PlayersManager.PawnMode.base_)
        {
            if (numbersToExitBase.Contains(diceNumber))
            {
                return true;
            }

            return false;
        }
        else if (mode == PlayersManager.PawnMode.ingame)
        {
            target = targetNumberOfMoves + diceNumber;

            if (target > totalNumberOfMoves)
            {
                return false;
            }

            return true;
        }
        else if (mode == PlayersManager.PawnMode.pack)
        {
            return false;
        }

        return false; // Should never Hit
    }

    /// <summary>
    /// Uses local variables to figure out all the fields where the player marker should go.
    /// </summary>
    /// <param name="pack"></param>
    private void CreateMoveList(Pack pack)
    {
        // skipExpression is never changed, so the else-if below is simply the matched case.
        bool skipExpression = true;
        bool matchedSkips = false;
        int target = 0;
        bool skipPrevious = false;

        fieldList = new List<int>();

        // Creates a list of fields for a marker to move through from its current position in the board

        for (int i = 1; i <= Core.Singleton<GamePlayManager>.Instance.diceNo; i++)
        {
            // The fields are built one step at a time from currentField. With skipFields {10},
            // skipValue 5, currentField 8 and a roll of 4: step 1 gives 9; step 2 hits 10 and
            // becomes 15; steps 3 and 4 give 11+5=16 and 12+5=17. The path is 9, 15, 16, 17.
            target = currentField + i;

            matchedSkips = CheckField(target);
            if (!matchedSkips)
            {
                if (skipPrevious)
                {
                    target = target + skipValue;
                }
            }
            else if (matchedSkips == skipExpression)
            {
                // A second listed field later in the same path still adds skipValue only once,
                // since the shift is not cumulative.
                target = target + skipValue;
                skipPrevious = true;
            }

            // Wrapping happens after the skip shift. With maxFieldValue at 72, 70 + 4 = 74 becomes
            // 2, and 69 + 1 that lands on a listed field becomes 70 + 5 = 75, then 3.
            if (target > maxFieldValue)
            {
                target = target - maxFieldValue;
            }

            // fieldList always holds exactly diceNo entries, one per step of the roll.
            fieldList.Add(target);
        }

        // For a packing move only the last entry is replaced by this player's entry in
        // playerPackFields; the earlier entries stay board fields. MovePiece and ChangeMode read
        // packedPlayer later.
        if (pack == Pack.T)
        {
            fieldList[fieldList.Count - 1] = Core.Singleton<GamePlayManager>.Instance.playerPackFields[(int)Core.Singleton<PlayersManager>.Instance.playerTurn];
            packedPlayer = true;
        }
    }

    /// <summary>
    /// Makes Move List for a pawn moving on the board.
    /// </summary>
    private void MakeMoveList()
    {
        // Resetting every animation flag and the step index means the new move starts from its
        // first waypoint whatever ran before.
        moveList = new List<Vector3>();
        moving = false;
        comeOut = false;
        gotEaten = false;
        numberOfSteps = 0;

        Vector3 target = new Vector3(0f, 0f, 0f);

        // Only empty fields become waypoints, so the animation passes straight over fields that
        // hold any pawn.
        for (int i = 0; i < fieldList.Count; i++)
        {
            if (Core.Singleton<GamePlayManager>.Instance.fields[fieldList[i]] == -1)
            {
                target = GameObject.FindWithTag(fieldList[i].ToString()).transform.position;
                moveList.Add(target);
            }
        }

        int move = 0;
        // The destination is handled on its own. If it is empty it was already added in the loop;
        // if it is occupied it is added here, so the path always ends on it.
        move = fieldList[fieldList.Count - 1];

        if (Core.Singleton<GamePlayManager>.Instance.fields[move] != -1)
        {
            // Only another player's pawn is cached as a capture; landing on one of this player's
            // own pawns just shares the field. EatPiece later decides from the rival's safe flag
            // whether anything is taken.
            if (Core.Singleton<GamePlayManager>.Instance.fields[move] != (int)Core.Singleton<PlayersManager>.Instance.playerTurn)
            {
                toEatPlayer = Core.Singleton<GamePlayManager>.Instance.fields[move];
                toEatF = move;
            }

            target = GameObject.FindWithTag(move.ToString()).transform.position;
            moveList.Add(target);
        }

        startPosition = transform.position;
        // Ownership in fields moves before the animation runs: the old field goes to -1 and the
        // destination gets this turn's index. Queries made during the animation already see the
        // pawn at its destination.
        Core.Singleton<GamePlayManager>.Instance.fields[currentField] = -1;
        Core.Singleton<GamePlayManager>.Instance.fields[move] = (int)Core.Singleton<PlayersManager>.Instance.playerTurn;
        currentField = move;
        // Move mode plus moving hand control to Update, which then calls MovePiece once per frame
        // until ChangeMode clears moving.
        Core.Singleton<GamePlayManager>.Instance.gameMode = GamePlayManager.GameMode.move;
        moving = true;
    }

    /// <summary>
    /// Makes Move List for a pawn entering pack.
    /// </summary>
    private void MakeMoveListPack()
    {
        moveList = new List<Vector3>();
        numberOfSteps = 0;
        moving = false;
        comeOut = false;
        gotEaten = false;

        Vector3 target = new Vector3(0f, 0f, 0f);

        // Here every path entry becomes a waypoint, occupied or not, and the pack field is
        // appended once more after the loop. moveList therefore has one entry more than fieldList.
        for (int i = 0; i < fieldList.Count; i++)
        {
            target = GameObject.FindWithTag(fieldList[i].ToString()).transform.position;
            moveList.Add(target);
        }

        int move = 0;
        move = fieldList[fieldList.Count - 1];

        target = GameObject.FindWithTag(move.ToString()).transform.position;
        moveList.Add(target);

        startPosition = transform.position;
        // The board field is freed, but the pack field is not written into fields. When the
        // animation ends, MovePiece adds the pawn to packFieldDictionary under that field.
        Core.Singleton<GamePlayManager>.Instance.fields[currentField] = -1;
        currentField = move;
        Core.Singleton<GamePlayManager>.Instance.gameMode = GamePlayManager.GameMode.move;
        moving = true;
    }

    /// <summary>
    /// If a particular field is in the skipfield array for the pawn, this function will return true
    /// </summary>
    /// <param name="field"></param>
    /// <returns></returns>
    public bool CheckField(int field)
    {
        // A linear search over skipFields. With an empty array no field ever matches and paths are
        // never shifted.
        for (int i = 0; i < skipFields.Length; i++)
        {
            if (field == skipFields[i])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Moves the piece with LERP for animating the movement vertically and horizotally.
    /// </summary>
    /// <param name="eatPlayer"></param>
    /// <param name="eatField"></param>
    private void MovePiece(int eatPlayer, int eatField)
    {
        float u, us;

        float customNormalMoveSpeed;
        float customBlitzMoveSpeed;

        // Local games read their speeds from GamePlayManager. Other modes use fixed rates of 8 and
        // 25 per second, so one hop lasts about 1/8 s on the Normal board and 1/25 s on the other
        // board type.
        if (Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer || Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer)
        {
            customNormalMoveSpeed = Core.Singleton<GamePlayManager>.Instance.pawnMoveSpeed_Classic;
            customBlitzMoveSpeed = Core.Singleton<GamePlayManager>.Instance.pawnMoveSpeed_Blitz;
        }
        else
        {
            customNormalMoveSpeed = 8f;
            customBlitzMoveSpeed = 25f;
        }


        // Each waypoint is one hop. timeCounter runs from 0 to 1, and the curves turn it into
        // progress. x and y lerp from startPosition toward the current waypoint, while z is offset
        // by up to 3 units toward negative z according to the Y curve.
        if (timeCounter < 1f)
        {
            if (Core.Singleton<GameStateManager>.Instance.CurrentGameType == GameStateManager.GameType.Normal)
            {
                timeCounter += customNormalMoveSpeed * Time.deltaTime;
                u = moveCurveY.Evaluate(timeCounter);
                us = moveCurve.Evaluate(timeCounter);
            }
            else
            {
                timeCounter += customBlitzMoveSpeed * Time.deltaTime;
                u = moveCurveYBlitz.Evaluate(timeCounter);
                us = moveCurveBlitz.Evaluate(timeCounter);
            }

            Vector3 pawnMovement;
            pawnMovement.x = Mathf.Lerp(startPosition.x, moveList[numberOfSteps].x, us);
            pawnMovement.y = Mathf.Lerp(startPosition.y, moveList[numberOfSteps].y, us);
            pawnMovement.z = Mathf.Lerp(startPosition.z, startPosition.z - 3f, u);
            transform.position = pawnMovement;
        }
        else
        {
            // A hop has ended. While waypoints remain, the one reached is added to eatMovelist for
            // a later reverse replay, a grid field pulses, and the next hop starts from the
            // current position.
            timeCounter = 0f;
            if (numberOfSteps < moveList.Count - 1)
            {
                eatMovelist.Add(moveList[numberOfSteps]);
                GameObject.Find("o" + fieldList[numberOfSteps].ToString()).GetComponent<GridPulsate>().Pulsate();
                numberOfSteps++;
                startPosition = transform.position;
                AudioManager.Instance.PawnMove();
            }
            else
            {

                if (numberOfSteps < fieldList.Count)
                {
                    GameObject.Find("o" + fieldList[numberOfSteps].ToString()).GetComponent<GridPulsate>().Pulsate();
                }

                // The safe flag is recomputed from safeFields only when a move ends, so a pawn
                // stays safe or unsafe for as long as it stays on one field.
                if (Core.Singleton<GamePlayManager>.Instance.safeFields.Contains(currentField))
                {
                    safe = true;
                    AudioManager.Instance.Safe();
                }
                else
                {
                    safe = false;
                    AudioManager.Instance.PawnMove();
                }

                // For a packed pawn, the pack is reported to GameStateManager, the pawn is added
                // to packFieldDictionary under its pack field, and, if the game screen is active,
                // the grid pulse on that field stops and PackFX pulses on the board that matches
                // the game type.
                if (packedPlayer)
                {
                    AudioManager.Instance.Pack();

                    Core.Singleton<GameStateManager>.Instance.PackedAPawn();

                    Core.Singleton<GamePlayManager>.Instance.packFieldDictionary[currentField].Add(gameObject);
                    Core.Singleton<GamePlayManager>.Instance.UpdateScaleOfPackedPawns();

                    if (UiManager.Instance.gamePlayScreen.activeInHierarchy)
                    {
                        if (Core.Singleton<GameStateManager>.Instance.CurrentGameType == GameStateManager.GameType.Normal)
                        {
                            GameObject.Find("o" + fieldList[fieldList.Count - 1].ToString()).GetComponent<GridPulsate>().StopContinuousPulsate();
                            UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().normalBoard.GetComponent<PackFX>().StartPulsate();
                        }
                        else
                        {
                            GameObject.Find("o" + fieldList[fieldList.Count - 1].ToString()).GetComponent<GridPulsate>().StopContinuousPulsate();
                            UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().blitzBoard.GetComponent<PackFX>().StartPulsate();
                        }
                    }
                }

                // A landing field above maxFieldValue is kept out of fieldDictionary.
                if (currentField < maxFieldValue + 1)
                {
                    Core.Singleton<GamePlayManager>.Instance.fieldDictionary[currentField].Add(gameObject);
                }

                Core.Singleton<GamePlayManager>.Instance.UpdateScaleOfPawns();
                numberOfSteps = 0;

                // The capture runs only if a rival was cached. The cache is cleared afterwards, also
                // when the rival was safe and nothing was captured, so no later move reuses it.
                if (toEatPlayer > -1 && toEatF > 0)
                {
                    EatPiece(eatPlayer, eatField);
                    toEatPlayer = -1;
                    toEatF = 0;
                }

                // ChangeMode runs after the capture, so eatenPlayer is already set when it decides
                // on another throw.
                ChangeMode();
            }
        }
    }

    /// <summary>
    /// Performs the actions relating to eating a pawn.
    /// </summary>
    /// <param name="rivalIndex"></param>
    /// <param name="field"></param>
    private void EatPiece(int rivalIndex, int field)
    {
        // Every pawn of the rival is checked. Because the loop does not stop at the first match,
        // all unsafe rival pawns on the field are captured together.
        GameObject[] rivalPawns = Core.Singleton<PlayersManager>.Instance.players[rivalIndex].pawns;

        foreach (GameObject rivalPawn in rivalPawns)
        {
            int rivalField = rivalPawn.GetComponent<Pawn>().currentField;

            if (rivalField == field && !rivalPawn.GetComponent<Pawn>().safe)
            {
                print(rivalField);
                print("eating piece");
                eatenPlayer = true;
                Core.Singleton<GameStateManager>.Instance.EatingPawn();

                Core.Singleton<GamePlayManager>.Instance.fieldDictionary[field].Remove(rivalPawn);
                rivalPawn.GetComponent<Pawn>().meshObject.transform.localScale = new Vector3(1f, 1f, 1f);

                Core.Singleton<GamePlayManager>.Instance.UpdateScaleOfPawns();

                // The rival's logical state is reset at once: field 0, zero steps and base_ mode.
                // gotEaten then drives its return animation from its own Update.
                rivalPawn.GetComponent<Pawn>().currentField = 0;
                rivalPawn.GetComponent<Pawn>().targetNumberOfMoves = 0;
                rivalPawn.GetComponent<Pawn>().gotEaten = true;

                AudioManager.Instance.killSource.pitch = 1f;

                AudioManager.Instance.StartKill();

                // eatMovelist runs base, entry, then each hop, so reversing it gives a route from
                // the rival's current spot back to its base position.
                rivalPawn.GetComponent<Pawn>().eatMovelist.Reverse();
                rivalPawn.GetComponent<Pawn>().mode = PlayersManager.PawnMode.base_;

                int baseSlot = 0;
                string baseName = string.Empty;

                baseSlot = rivalPawn.GetComponent<Pawn>().baseField;

                switch (rivalIndex)
                {
                    case 0:
                        baseName = Core.Singleton<GamePlayManager>.Instance.player1Base[baseSlot];
                        break;
                    case 1:
                        baseName = Core.Singleton<GamePlayManager>.Instance.player2Base[baseSlot];
                        break;
                    case 2:
                        baseName = Core.Singleton<GamePlayManager>.Instance.player3Base[baseSlot];
                        break;
                    case 3:
                        baseName = Core.Singleton<GamePlayManager>.Instance.player4Base[baseSlot];
                        break;
                    default:
                        break;
                }

                Vector3 target = GameObject.Find(baseName).transform.position;
                // The values -1 and 0 are the ones MovePiece treats as no capture pending;
                // MovePiece clears them again after EatPiece returns.
                toEatPlayer = -1;
                toEatF = 0;

                // numberOfKills is held by GamePlayManager and shared by every pawn, so the
                // FirstBlood trigger and sound play only when that count reaches exactly 1.
                Core.Singleton<GamePlayManager>.Instance.numberOfKills++;

                if (Core.Singleton<GamePlayManager>.Instance.numberOfKills == 1)
                {
                    UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().inGameNotifications.GetComponent<Animator>().SetTrigger("FirstBlood");
                    AudioManager.Instance.PlayFirstBlood();
                }

                // killFX is moved to the capturing pawn's position and switched on.
                UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().killFX.transform.position = transform.position;
                UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().killFX.SetActive(true);
            }
        }
    }

    /// <summary>
    /// If a pawn doesn't, then control is switched for the opposite player (AI). If a pawn does perform an eating action, control is given again to the human player.
    /// </summary>
    private void ChangeMode()
    {
        moving = false;
        Core.Singleton<GamePlayManager>.Instance.UpdateProgressionPercentage();
        bool winner = false;

        // Another throw is earned by an extra-turn value of the roll stored at selection, by a
        // capture, or by a packed pawn. Anything else passes the turn straight away.
        if (numbersForExtraTurn.Contains(localDiceNo) || eatenPlayer || packedPlayer)
        {
            // The win check runs only after a pack. On a win the method returns without touching
            // the turn or gameMode.
            if (packedPlayer)
            {
                winner = Core.Singleton<GamePlayManager>.Instance.CheckForWinner();
            }

            if (winner)
            {
                return;
            }
            else
            {
                // A player whose mode is null, or whose GameResult is already set, does not keep
                // the turn even after earning a bonus.
                if ((player.mode == PlayerMode.@null) || (player.GameResult != GameResultEnum.Null))
                {
                    Core.Singleton<GamePlayManager>.Instance.gameMode = GamePlayManager.GameMode.dice;
                    Core.Singleton<GamePlayManager>.Instance.ChangePlayer();
                }
                else
                {
                    if (eatenPlayer)
                    {
                        eatenPlayer = false;
                    }

                    moving = false;

                    eatenPlayer = false;

                    // throwNo goes back to 1, the timer is reset and the CPU flags are cleared, so
                    // the same player starts a fresh throw. The turn record is flushed here, not
                    // in ChangePlayer's path.
                    Core.Singleton<GamePlayManager>.Instance.throwNo = 1;
                    Core.Singleton<GamePlayManager>.Instance.gameMode = GamePlayManager.GameMode.dice;

                    UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().ResetTimerOnContinousTurn();
                    Core.Singleton<CPU>.Instance.isThrow = false;
                    Core.Singleton<CPU>.Instance.isSelect = false;
                    Core.Singleton<GamePlayManager>.Instance.AddAndFlushRecordString();
                }
            }
        }
        else
        {
            Core.Singleton<GamePlayManager>.Instance.gameMode = GamePlayManager.GameMode.dice;
            Core.Singleton<GamePlayManager>.Instance.ChangePlayer();
        }
    }

    /// <summary>
    /// The same bonus-throw setup as in ChangeMode, but eatenPlayer is left alone and the record is
    /// not flushed. For a come-out, MovePieceComeOut flushes the record once the pawn arrives.
    /// </summary>
    private void RollAgain()
    {
        Core.Singleton<CPU>.Instance.isThrow = false;
        Core.Singleton<CPU>.Instance.isSelect = false;
        Core.Singleton<GamePlayManager>.Instance.gameMode = GamePlayManager.GameMode.dice;

        UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().ResetTimerOnContinousTurn();

        Core.Singleton<GamePlayManager>.Instance.throwNo = 1;
    }

    private int GetCPUHouseDist()
    {
        int target = 0;
        return target;
    }

    /// <summary>
    /// Asks the gameManager for a target field [by passing fromField's value (i.e, current pawn field)]. If the targetField is occupied by another player, return true.
    /// </summary>
    /// <returns></returns>
    public bool CanCPUEat()
    {
        // Only occupancy is checked: true when the field reached by the current roll holds another
        // player's index. Whether a capture really happens is decided later in EatPiece from the
        // rival's safe flag.
        int target = GetTargetField(currentField, Core.Singleton<GamePlayManager>.Instance.diceNo);

        if (Core.Singleton<GamePlayManager>.Instance.fields[target] != -1 && Core.Singleton<GamePlayManager>.Instance.fields[target] != (int)Core.Singleton<PlayersManager>.Instance.playerTurn)
        {
            return true;
        }
        else if (target > totalNumberOfMoves)
        {
            return false;
        }

        return false;
    }

    public bool CanCPUMove()
    {
        // The same move limit as CanMove applies to an ingame pawn, read with the current diceNo.
        // mode is not checked, so the answer fits only pawns already in game.
        int target = targetNumberOfMoves + Core.Singleton<GamePlayManager>.Instance.diceNo;

        if (target <= totalNumberOfMoves)
        {
            return true;
        }
        else if (target > totalNumberOfMoves)
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// checks if a pawn is targetNumberOfMoves + diceNo > totalNumberOfMoves, if yes return false, else proceed
    /// if targetfield is greater than 2 moves of the home field, return true
    /// </summary>
    /// <returns></returns>
    public bool IsCPUHouse()
    {
        // With 57 total steps and a skipValue of 5, true covers targets from 52 to 57: a target of
        // 51 gives false, 54 gives true, and 58 gives false.
        int target = targetNumberOfMoves + Core.Singleton<GamePlayManager>.Instance.diceNo;

        if (target > totalNumberOfMoves)
        {
            return false;
        }
        else if (target > (totalNumberOfMoves - (skipValue + 1)))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// if safe, return false
    /// otherwise checks if any enemy pawn can reach this pawn's current field
    /// </summary>
    /// <returns></returns>
    public bool IsCPUThreat()
    {
        // A pawn flagged safe is never reported as threatened, whatever field it is on.
        if (safe)
        {
            return false;
        }

        List<GameObject> enemy = new List<GameObject>();

        // iterate thrugh all players and add its' pawns to a new list

        for (int i = 0; i < 4; i++)
        {
            // Enemies are all pawns of the players at indices 0 to 3 whose mode is not null and
            // who are not this pawn's owner.
            if (Core.Singleton<PlayersManager>.Instance.players[i].mode != PlayerMode.@null && Core.Singleton<PlayersManager>.Instance.players[i] != player)
            {
                for (int j = 0; j < Core.Singleton<PlayersManager>.Instance.players[i].pawns.Length; j++)
                {
                    enemy.Add(Core.Singleton<PlayersManager>.Instance.players[i].pawns[j]);
                }
            }
        }

        // check for each dice value of all this pawns; if a pawn's target field is any one pawns currentfield, return true

        foreach (GameObject g in enemy)
        {
            // Each enemy is projected by every step count below CPU.threatValue with its own
            // GetTargetField, so its own skipFields and wrap rule apply. Only enemies in ingame
            // mode count. A step count of 0, or an enemy on field 0, gives a target of 0.
            for (int i = 0; i < Core.Singleton<CPU>.Instance.threatValue; i++)
            {
                int target = g.GetComponent<Pawn>().GetTargetField(g.GetComponent<Pawn>().currentField, i);

                if (target == currentField && g.GetComponent<Pawn>().mode == PlayersManager.PawnMode.ingame)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Like IsCPUThreat, but instead of currentField, compare dice field and return true
    /// </summary>
    /// <returns></returns>
    public bool WillBeThreat()
    {
        // The same scan as IsCPUThreat, but aimed at the field this pawn would reach with the
        // current roll. A target listed in safeFields is never reported as threatened.
        int target = GetTargetField(currentField, Core.Singleton<GamePlayManager>.Instance.diceNo);

        if (Core.Singleton<GamePlayManager>.Instance.safeFields.Contains(target))
        {
            return false;
        }

        List<GameObject> enemy = new List<GameObject>();

        // iterate thrugh all players and add its' pawns to a new list

        for (int i = 0; i < 4; i++)
        {
            if (Core.Singleton<PlayersManager>.Instance.players[i].mode != PlayerMode.@null && Core.Singleton<PlayersManager>.Instance.players[i] != player)
            {
                for (int j = 0; j < Core.Singleton<PlayersManager>.Instance.players[i].pawns.Length; j++)
                {
                    enemy.Add(Core.Singleton<PlayersManager>.Instance.players[i].pawns[j]);
                }
            }
        }

        // check for each dice value of all this pawns; if a pawn's target field is any one pawns currentfield, return true

        foreach (GameObject g in enemy)
        {
            for (int i = 0; i < Core.Singleton<CPU>.Instance.threatValue; i++)
            {
                int mytarget = g.GetComponent<Pawn>().GetTargetField(g.GetComponent<Pawn>().currentField, i);

                if (mytarget == target && g.GetComponent<Pawn>().mode == PlayersManager.PawnMode.ingame)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool CanAttack()
    {
        int target = GetTargetField(currentField, Core.Singleton<GamePlayManager>.Instance.diceNo);

        List<GameObject> enemy = new List<GameObject>();

        // iterate thrugh all players and add its' pawns to a new list

        for (int i = 0; i < 4; i++)
        {
            if (Core.Singleton<PlayersManager>.Instance.players[i].mode != PlayerMode.@null && Core.Singleton<PlayersManager>.Instance.players[i] != player)
            {
                for (int j = 0; j < Core.Singleton<PlayersManager>.Instance.players[i].pawns.Length; j++)
                {
                    enemy.Add(Core.Singleton<PlayersManager>.Instance.players[i].pawns[j]);
                }
            }
        }

        // check for each dice value of all this pawns; if a pawn is within target field with the help of attackDifference integer, return true

        foreach (GameObject g in enemy)
        {
            // Rivals on safe fields are skipped. An ingame rival counts if it sits at the end of
            // this pawn's path for diceNo plus 0 up to attackDifference-1 steps. With diceNo 3 and
            // attackDifference 2, rivals reached by 3 or 4 steps count.
            if (Core.Singleton<GamePlayManager>.Instance.safeFields.Contains(g.GetComponent<Pawn>().currentField))
            {
                continue;
            }

            for (int i = 0; i < Core.Singleton<CPU>.Instance.attackDifference; i++)
            {
                if (g.GetComponent<Pawn>().currentField == (GetTargetField(currentField, Core.Singleton<GamePlayManager>.Instance.diceNo + i)) && g.GetComponent<Pawn>().mode == PlayersManager.PawnMode.ingame)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Uses the same step and skip rule as CreateMoveList but returns only the final field.
    /// fromField 0 returns 0. With steps 0 the loop does not run and 0 is returned.
    /// </summary>
    public int GetTargetField(int fromField, int steps)
    {
        bool skipExpression = true;

        if (fromField != 0)
        {
            int target = 0;
            bool skipPrevious = false;
            bool matchedSkips = false;

            for (int i = 1; i <= steps; i++)
            {
                target = fromField + i;

                matchedSkips = CheckField(target);
                if (!matchedSkips)
                {
                    if (skipPrevious)
                    {
                        target = target + skipValue;
                    }
                }
                else if (matchedSkips == skipExpression)
                {
                    target = target + skipValue;
                    skipPrevious = true;
                }

                // Here the wrap is conditional. It applies only while the targetNumberOfMoves of
                // the pawn this is called on is below totalNumberOfMoves - skipValue, which is 52
                // when those are 57 and 5. From then on targets above maxFieldValue are returned
                // as they are.
                if (target > maxFieldValue)
                {
                    if (targetNumberOfMoves < totalNumberOfMoves - skipValue)
                    {
                        target = target - maxFieldValue;
                    }
                }
            }

            return target;
        }

        return 0;
    }

    /// <summary>
    /// Animates the piece's movement from base to launching point.
    /// </summary>
    /// <param name="startPosition"></param>
    /// <param name="targetPosition"></param>
    private void MovePieceComeOut(Vector3 startPosition, Vector3 targetPosition)
    {
        // Animates the pawn from base to target position curvely

        if (timeCounter <= 1f)
        {
            // A fixed rate of 5 per second, so the hop takes about 0.2 s. The parameters take the
            // values of the startPosition and comeOutTarget fields, which Update passes in.
            timeCounter += 5f * Time.deltaTime;
            float u, us;

            u = moveCurveY.Evaluate(timeCounter);
            us = moveCurve.Evaluate(timeCounter);

            Vector3 pawnMovement;
            pawnMovement.x = Mathf.Lerp(startPosition.x, targetPosition.x, us);
            pawnMovement.y = Mathf.Lerp(startPosition.y, targetPosition.y, us);
            pawnMovement.z = Mathf.Lerp(startPosition.z, startPosition.z - 3f, u);
            transform.position = pawnMovement;
        }
        else
        {
            // On arrival the pawn joins the list for its startField in fieldDictionary and the
            // turn record is flushed. RollAgain already handed back the throw when the pawn was
            // selected.
            AudioManager.Instance.PawnMove();
            comeOut = false;
            timeCounter = 0f;

            Core.Singleton<GamePlayManager>.Instance.fieldDictionary[currentField].Add(gameObject);
            Core.Singleton<GamePlayManager>.Instance.UpdateScaleOfPawns();
            Core.Singleton<GamePlayManager>.Instance.UpdateProgressionPercentage();
            Core.Singleton<GamePlayManager>.Instance.AddAndFlushRecordString();
        }
    }

    /// <summary>
    /// Animates the movement of the piece when the piece is being eaten back to its base.
    /// </summary>
    private void MovePieceGotEaten()
    {
        // Default 
        Vector3 returnPosition = new Vector3(0f, 0f, 0f);

        // Animate from pawn's move travel path
        if (timeCounter < 0.1f)
        {
            // Each backward hop ends once timeCounter reaches 0.1, which at 5 per second takes
            // about 0.02 s. Multiplying by 10 stretches that into a 0 to 1 lerp factor.
            timeCounter += 5f * Time.deltaTime;

            if (eatMovelist.Count >= numberOfSteps)
            {
                returnPosition = Vector3.Lerp(startPosition, eatMovelist[numberOfSteps], timeCounter * 10f);
            }

            transform.position = returnPosition;
        }
        // Go to respective base field
        else
        {
            timeCounter = 0f;
            // The kill sound's pitch, set to 1 in EatPiece, drops by 1/Count after each hop. With
            // 10 recorded positions it falls by 0.1 per hop.
            AudioManager.Instance.killSource.pitch -= 1f / eatMovelist.Count;

            if (numberOfSteps < eatMovelist.Count -1)
            {
                numberOfSteps++;
                startPosition = transform.position;
            }
            else
            {
                // After the last recorded position the replay stops. eatMovelist keeps its
                // reversed contents until the pawn next comes out, when it is cleared.
                numberOfSteps = 0;
                timeCounter = 0f;
                gotEaten = false;

                AudioManager.Instance.StopKill();
            }
        }
    }

    /// <summary>
    /// Used for cleaning when destroying or when disabling
    /// </summary>
    private void OnDisable()
    {
        // Takes the pawn out of the shared board tables. ContainsKey covers fields that
        // fieldDictionary has no list for, and fields is reset only for field numbers up to
        // maxFieldValue.
        if (Core.Singleton<GamePlayManager>.Instance.fieldDictionary.ContainsKey(currentField))
        {
            Core.Singleton<GamePlayManager>.Instance.fieldDictionary[currentField].Remove(gameObject);
        }

        if (currentField <= maxFieldValue)
        {
            Core.Singleton<GamePlayManager>.Instance.fields[currentField] = -1;
        }
    }

    /// <summary>
    /// Passed to CreateMoveList. Pack.T ends the path on the player's pack field and sets
    /// packedPlayer; Pack.F leaves the path as built.
    /// </summary>
    private enum Pack
    {
        T,
        F
    };
}
