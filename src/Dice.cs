/*
 * Runs the die for each turn of a board game: human taps, CPU and multiplayer-bot rolls, rolls
 * mirrored from a remote player, and a gem-priced double roll that shows two dice for the human to
 * pick from. Most rolled values come from RollANumber, which drops faces that would land one of
 * the current player's pawns on a non-safe field that player already holds. It also drops 1 and 6
 * once the streak counter passes one. A roll stores rolledNumber and GamePlayManager.diceNo,
 * records "D" plus the value, plays the face animation and schedules ChangeMode, which asks
 * CheckForMove for movable pawns and then either enters select mode or passes the turn. OnEnable
 * resets the per-game double-roll state, and the GamePlayManager.OnPlayerChange event, subscribed
 * in Start, readies the die for each new turn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;


public class Dice : MonoBehaviour
{
    /// <summary>
    /// Faces that add to rolledSixOrOneInARow and, in ChangeMode, give another throw when some pawn
    /// is in game. OnEnable fills it from the custom rules of a setup screen or from GameConfig.
    /// </summary>
    int[] numbersToExitBase;

    /// <summary>
    /// Faces that add to rolledSixOrOneInARow and, in ChangeMode, give another throw (throwNo = 1)
    /// whenever a move exists. OnEnable fills it the same way as numbersToExitBase.
    /// </summary>
    int[] numbersForExtraTurn;

    /// <summary>
    /// Animator trigger names. Index n - 1 plays the roll to face n, and index 6 + n - 1 is that
    /// face's idle pose, used when a picked double die is shown on the single die. Both require n
    /// to be in 1 to 6.
    /// </summary>
    string[] diceFaceTriggers;

    /// <summary>
    /// The value that ChangeMode and CheckForMove act on. It is set by each local roll, by a remote
    /// roll, by a picked double die or by the three-second fallback pick.
    /// </summary>
    public int rolledNumber;
    /// <summary>
    /// True from the moment a roll is taken until ChangeMode runs. While it is true, taps on the
    /// die, on the double-roll button and on either choice die do nothing. DoubleRollDiceValueCheck
    /// also sets it before passing the turn.
    /// </summary>
    private bool diceClicked = false;

    /// <summary>
    /// When its enableCheatDice flag is on and GetDiceEntry returns anything but -1, that value
    /// replaces a human roll in OnDiceClicked.
    /// </summary>
    public CheatDice cheatDice;


    /// <summary>
    /// Counts rolls in the current turn whose value is in numbersForExtraTurn or numbersToExitBase.
    /// OnPlayerChange, a roll with no move and the fallback pick reset it. Above 1 it makes
    /// GetNumbersToRemove drop 1 and 6, and at exactly 2 with an exit value ChangeMode shows the
    /// GodLike notice.
    /// </summary>
    [HideInInspector]
    public int rolledSixOrOneInARow;


    /// <summary>
    /// OnEnable replaces this with the PlayerPrefs value, which is 0 when the key is missing. A
    /// value of 0 stops UpdateDoubleRollUI from showing any double-roll controls.
    /// </summary>
    private int maxDoubleRollCountPerGame = 5;
    /// <summary>
    /// Price step: each double roll raises doubleRollCoinValue by this much, so with 2 the double
    /// rolls of one game cost 0, 2, 4 and 6 gems in turn.
    /// </summary>
    private int doubleRollMultiplierValue = 2;
    /// <summary>
    /// Number of human dice taps in one game before FTUE_DoubleRoll moves from 0 to 1 and the
    /// double-roll tutorial can appear.
    /// </summary>
    private int DoubleRollDelayTurn = 2;

    /// <summary>
    /// CheckForMove fills this with the current player's pawns that can move. ChangeMode reads it
    /// and takes its first entry as the pawn to move automatically.
    /// </summary>
    List<GameObject> moveablePawns = new List<GameObject>();

    /// <summary>
    /// To Remove all the fields after these value while rolling a dice  
    /// </summary>
    private int maxFieldValue = 74;
    /// <summary>
    /// OnEnable copies one of these into maxFieldValue: the first for GameType.Normal and the
    /// second for any other game type.
    /// </summary>
    private int normalMaxFieldValue = 74;
    private int blitzMaxFieldValue = 34;

    /// <summary>
    /// Restarted in ChangeMode when a roll earns another throw, and hidden on enable and on each
    /// player change.
    /// </summary>
    [SerializeField]
    public GameObject diceParticles;

    [Header("DoubleRoll")]
    [SerializeField]
    public Button doubleRollButton;
    [SerializeField]
    public GameObject singleDice, doubleDice1, doubleDice2;
    [SerializeField]
    public Image singleDiceTimer, doubleDiceTimer1, doubleDiceTimer2;

    /// <summary>
    /// Faces shown on the two choice dice. The picked one becomes rolledNumber, and the fallback
    /// pick takes the first.
    /// </summary>
    int doubleDice1Value, doubleDice2Value;
    public GameObject BottomPlayerUI;

    /// <summary>
    /// Gem price of the next double roll. OnEnable sets it to 0, so the first double roll of a game
    /// is free, and each double roll adds doubleRollMultiplierValue. The button animator's
    /// 3-versus-0 status and the free-roll branches of UpdateDoubleRollUI depend on whether it is
    /// 0.
    /// </summary>
    private int doubleRollCoinValue;

    [SerializeField]
    public Text coinRequired;
    [SerializeField]
    public Text coinCount;

    /// <summary>
    /// Double rolls used this game. It is compared with the maximum to decide affordability and
    /// subtracted from it for the remaining-count display.
    /// </summary>
    private int currentDoubleRollCount;
    /// <summary>
    /// The smaller of the number of double rolls the wallet covers and the per-game limit. It is
    /// fixed in OnEnable, and gems gained or spent later do not recompute it.
    /// </summary>
    private int maximumDoubleRollCountForCurrentGame;
    public int GetMaximumDoubleRollCountForCurrentGame()
    {
        return maximumDoubleRollCountForCurrentGame;
    }

    /// <summary>
    /// Turned on when a double roll starts, and off when a die is picked or on enable.
    /// </summary>
    [SerializeField]
    public GameObject doubleRollFX;

    /// <summary>
    /// While pulsate is true, Update scales the two choice dice, with time running from 0 to 1 and
    /// wrapping back to 0.
    /// </summary>
    bool pulsate;
    float time;

    //Any value Zero - First time FTUE, 1- FTUE Choose one dice, 2 - FTUE Choose One dice , Update the PlayerPrefs "FTUE_DoubleRoll"
    public int FTUEDoubleRollDone;
    /// <summary>
    /// Children named Parent under each choice die, cached in Awake. Update scales these, so each
    /// choice die needs such a child.
    /// </summary>
    Transform doubleDice1Parent;
    Transform doubleDice2Parent;

    /// <summary>
    /// Scale curve that Update samples over 0 to 1 for the choice dice.
    /// </summary>
    public AnimationCurve dicePulsate;
    public Text doublRollCount;

    /// <summary>
    /// Human dice taps this game, reset in OnEnable. It drives the DoubleRollDelayTurn check.
    /// </summary>
    int numberOfTimesDiceClicked;
    public GameObject FTUEDoubleRoll;
    public GameObject FTUEChooseOneDice;

    /// <summary>
    /// Wires the single die, both choice dice and the double-roll button to their handlers, and
    /// sets up the trigger names and cached transforms before any roll can happen.
    /// </summary>
    private void Awake()
    {
        singleDice.GetComponent<Button>().onClick.AddListener(OnDiceClicked);
        doubleDice1.GetComponent<Button>().onClick.AddListener(OnDoubleDice1Clicked);
        doubleDice2.GetComponent<Button>().onClick.AddListener(OnDoubleDice2Clicked);

        diceFaceTriggers = new string[] { "one", "two", "three", "four", "five", "six", "oneIdle", "twoIdle", "threeIdle", "fourIdle", "fiveIdle", "sixIdle" };
        CPU.Instance.Init();
        doubleRollButton.GetComponent<Button>().onClick.AddListener(OnDoubleRollButtonClicked);

        doubleDice1Parent = doubleDice1.transform.Find("Parent");
        doubleDice2Parent = doubleDice2.transform.Find("Parent");

        isDiceInteractable = false;
        isDicePressed = false;
    }

    // Use this for initialization
    void Start()
    {
        // Start runs once per instance, so this handler is added once even though OnEnable runs on
        // every enable.
        GamePlayManager.Instance.OnPlayerChange += OnPlayerChange;
    }

    /// <summary>
    /// Runs on each enable and prepares a fresh game. It picks the extra-turn and exit lists,
    /// resets double-roll counters, prices and tutorial overlays, and works out how many double
    /// rolls the wallet can pay for.
    /// </summary>
    void OnEnable()
    {
        // Custom rules apply only to LocalSinglePlayer and LocalMultiPlayer, each read from its
        // own setup screen. bool.Parse accepts only true or false (in any case), so any other
        // stored string throws here.
        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer && bool.Parse(PlayerPrefs.GetString("CustomRules.Enable", "false")))
        {
            numbersForExtraTurn = UiManager.Instance.QuickPlayScreen.GetComponent<QuickPlayGameSetup>().customNumbersForExtraTurn.ToArray();
            numbersToExitBase = UiManager.Instance.QuickPlayScreen.GetComponent<QuickPlayGameSetup>().customNumbersToExitBase.ToArray();
        }
        else if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer && bool.Parse(PlayerPrefs.GetString("CustomRules.Enable", "false")))
        {
            numbersForExtraTurn = UiManager.Instance.LocalPlayScreen.GetComponent<LocalGameSetup>().customNumbersForExtraTurn.ToArray();
            numbersToExitBase = UiManager.Instance.LocalPlayScreen.GetComponent<LocalGameSetup>().customNumbersToExitBase.ToArray();
        }
        else
        {
            numbersForExtraTurn = GameConfig.numbersForExtraTurn;
            numbersToExitBase = GameConfig.numbersToExitBase;
        }

        //Reset all Values

        doubleDiceCounterController.gameObject.SetActive(false);
        diceClicked = false;
        diceParticles.SetActive(false);
        // GetInt returns 0 when the key was never saved, which turns the double roll off for the
        // game.
        maxDoubleRollCountPerGame = PlayerPrefs.GetInt("MaximumDoubleRollCount.PerGame");

        if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Normal)
        {
            maxFieldValue = normalMaxFieldValue;
        }
        else
        {
            maxFieldValue = blitzMaxFieldValue;
        }

        // Tutorial state as stepped by the code: 0 to 1 after DoubleRollDelayTurn taps, 1 to 2 on
        // a double roll, and 2 to 3 when a choice die is picked.
        FTUEDoubleRollDone = PlayerPrefs.GetInt("FTUE_DoubleRoll", 0);

        EnableDoubleDice(false);

        doubleRollCoinValue = 0;
        currentDoubleRollCount = 0;
        doubleRollFX.SetActive(false);
        doubleRollButton.gameObject.SetActive(false);
        FTUEDoubleRoll.SetActive(false);
        FTUEChooseOneDice.SetActive(false);

        pulsate = false;

        //Calculating how many time a user can get get the double rolls
        int totalCost = 0;
        int affordableRollCount = 0;
        // Counts affordable double rolls by adding 2i, the price of roll i + 1, while the running
        // total stays within GemCount. Example with 5 gems: at i = 1 the total 0 fits and becomes
        // 2; at i = 2 the total 2 fits and becomes 6; at i = 3 the total 6 exceeds 5, giving 2
        // rolls (costing 0 and 2). With 0 gems the result is 1, the free roll.
        for (int i = 1; i < 10000; i++)
        {
            if (totalCost <= Wallet.Instance.GemCount)
            {
                totalCost += (i * doubleRollMultiplierValue);
            }
            else
            {
                affordableRollCount = i - 1;
                break;
            }
        }

        // Caps the count at the per-game limit. The text and maximumDoubleRollCountForCurrentGame
        // get the same number.
        if (affordableRollCount < maxDoubleRollCountPerGame)
        {
            doublRollCount.text = affordableRollCount.ToString();
            maximumDoubleRollCountForCurrentGame = affordableRollCount;
        }
        else
        {
            doublRollCount.text = maxDoubleRollCountPerGame.ToString();
            maximumDoubleRollCountForCurrentGame = maxDoubleRollCountPerGame;
        }


        numberOfTimesDiceClicked = 0;
        rolledSixOrOneInARow = 0;

        // FTUE stays 0 until the first die tap. Until then the die plays its FTUE animation,
        // except online when the turn belongs to another player. UpdateDoubleRollUI runs only in
        // the non-tutorial branch.
        if (PlayerPrefs.GetInt("FTUE") == 0)
        {
            if ((GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom) && Multiplayer.Instance.playerTurnDict[Multiplayer.Instance.playerNo] != PlayersManager.Instance.playerTurn)
                singleDice.transform.Find("Dice").gameObject.GetComponent<Animator>().SetTrigger("Idle");
            else
                singleDice.transform.Find("Dice").gameObject.GetComponent<Animator>().SetTrigger("FTUE");
        }
        else
        {
            singleDice.transform.Find("Dice").gameObject.GetComponent<Animator>().SetTrigger("Idle");
            UpdateDoubleRollUI();
        }
    }

    /// <summary>
    /// time grows by 2 per second, so one pulse lasts half a second. The first die follows the
    /// curve at time and the second at 1 - time, so they swell in opposite phase. With pulsate off,
    /// both Parent transforms are held at scale 1 every frame.
    /// </summary>
    void Update()
    {
        if (pulsate)
        {
            if (time < 1.0f)
            {
                time += 2.0f * Time.deltaTime;
                doubleDice1Parent.localScale = new Vector3(dicePulsate.Evaluate(time), dicePulsate.Evaluate(time), dicePulsate.Evaluate(time));
                doubleDice2Parent.localScale = new Vector3(dicePulsate.Evaluate(1.0f - time), dicePulsate.Evaluate(1.0f - time), dicePulsate.Evaluate(1.0f - time));
            }
            else
            {
                time = 0.0f;
            }
        }
        else
        {
            doubleDice1Parent.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            doubleDice2Parent.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
    }

    /// <summary>
    /// Handles a human tap on the single die. The first tap of an instance stores FTUE = 1, whether
    /// or not the roll goes ahead.
    /// </summary>
    public void OnDiceClicked()
    {
        if (!ftueDone)
        {
            ftueDone = true;
            PlayerPrefs.SetInt("FTUE", 1);
            PlayerPrefs.Save();
        }


        // A roll needs dice mode, no winner, no roll already taken and a Human current player.
        if (GamePlayManager.Instance.gameMode == GamePlayManager.GameMode.dice && GamePlayManager.Instance.winner == 0 && !diceClicked &&
            PlayersManager.Instance.players[(int)PlayersManager.Instance.playerTurn].mode == PlayerMode.Human)
        {
            // Because && binds tighter than ||, the online modes need the local player's turn and
            // input enabled, OnlineRandomBot needs only input enabled, and both local modes pass
            // with no further check.
            if (((GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific
                || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom)
                && Multiplayer.Instance.playerTurnDict[Multiplayer.Instance.playerNo] == PlayersManager.Instance.playerTurn
                && !GamePlayManager.Instance.disablePlayerInput)

                || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer
                || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer

                || GameStateManager.Instance.CurrentGameMode ==
                GameStateManager.GameMode.OnlineRandomBot && !GamePlayManager.Instance.disablePlayerInput)
            {
                UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().CanSkipTurn = false;

                AudioManager.Instance.DiceRoll();

                moveablePawns.Clear();
                // RollANumber already reports exit values to GameStateManager, while the streak is
                // counted here.
                rolledNumber = RollANumber();

                if (numbersForExtraTurn.Contains(rolledNumber) || numbersToExitBase.Contains(rolledNumber))
                {
                    rolledSixOrOneInARow++;
                }

                // A cheat value replaces the random one and is counted against the streak as well.
                if (cheatDice.enableCheatDice)
                {
                    int cheatValue = cheatDice.GetDiceEntry();

                    if (cheatValue != -1)
                    {
                        rolledNumber = cheatValue;

                        if (numbersForExtraTurn.Contains(rolledNumber) || numbersToExitBase.Contains(rolledNumber))
                        {
                            rolledSixOrOneInARow++;
                        }
                    }
                }

                GamePlayManager.Instance.AppendToTurnRecordString("D" + rolledNumber);
                singleDice.transform.Find("Dice").gameObject.GetComponent<Animator>().SetTrigger(diceFaceTriggers[rolledNumber - 1]);

                GamePlayManager.Instance.throwNo = 0;
                GamePlayManager.Instance.diceNo = rolledNumber;
                // Publishes the value under the DiceNo key with this client's player number.
                Multiplayer.Instance.ChangeDiceProperties("DiceNo", rolledNumber, Multiplayer.Instance.playerNo);

                // Photon holds incoming messages undispatched until ChangeMode turns the queue
                // back on one second later, so network events wait while the roll resolves.
                PhotonNetwork.isMessageQueueRunning = false;

                diceClicked = true;
                numberOfTimesDiceClicked++;

                // After DoubleRollDelayTurn taps, the double-roll tutorial is armed and saved.
                if (numberOfTimesDiceClicked >= DoubleRollDelayTurn && FTUEDoubleRollDone == 0)
                {
                    PlayerPrefs.SetInt("FTUE_DoubleRoll", 1);
                    PlayerPrefs.Save();
                    FTUEDoubleRollDone = 1;
                }

                // After a roll, the button animator goes to 3 while the next double roll is free
                // and to 0 otherwise, with the counter highlight off.
                if (doubleRollCoinValue == 0)
                {
                    doubleRollButton.GetComponent<Animator>().SetInteger("DoubleRollButtonStatus", 3);
                    doubleDiceCounterController.ImageHighlight(false);
                }
                else
                {
                    doubleRollButton.GetComponent<Animator>().SetInteger("DoubleRollButtonStatus", 0);
                    doubleDiceCounterController.ImageHighlight(false);
                }

                if (rolledNumber == 6)
                {
                    NativeAchievementsManager.Instance.TrackRollSixes();
                }

                // ChangeMode runs one second later, and until then diceClicked blocks further
                // taps.
                Invoke("ChangeMode", 1.0f);
            }
            
        }
    }

    /// <summary>
    /// Generates a number for dice
    /// </summary>
    private int RollANumber()
    {
        // Candidate faces. Faces from GetNumbersToRemove are struck out unless that list has
        // exactly six entries. The list can name one face several times, once per blocked pawn;
        // List.Remove drops only the first match and ignores values already gone.
        List<int> NumberList = new List<int>() { 1, 2, 3, 4, 5, 6 };

        List<int> RemoveNumberList = GetNumbersToRemove();

        if (RemoveNumberList != null)
        {
            if (RemoveNumberList.Count != NumberList.Count)
            {
                for (int j = 0; j < RemoveNumberList.Count; j++)
                {
                    if (RemoveNumberList.Count > j)
                    {
                        NumberList.Remove(RemoveNumberList[j]);
                    }
                }
            }
        }

        // Random.Range with ints excludes the maximum, so this picks an index from 0 to Count - 1.
        // If every face was struck out, Count is 0, Range(0, 0) returns 0, and the else branch
        // rolls 1 to 6 with no restriction.
        int rndNum = UnityEngine.Random.Range(0, NumberList.Count);
        int rolledNumber;

        if (NumberList.Count > rndNum)
        {
            rolledNumber = NumberList[rndNum];
        }
        else
        {
            rolledNumber = UnityEngine.Random.Range(1, 7);
        }

        // Every generated exit value is reported, including each face of a double roll and CPU or
        // bot rolls. In OnDiceClicked this happens before any cheat value replaces it.
        if (numbersToExitBase.Contains(rolledNumber))
        {
            GameStateManager.Instance.GotSixOrOne();
        }

        return rolledNumber;
    }

    /// <summary>
    /// Works like RollANumber() but also strikes out toRemove. It keeps the two choice dice
    /// different, or keeps the tutorial's exit value off the other die.
    /// </summary>
    private int RollANumber(int toRemove)
    {
        List<int> NumberList = new List<int>() { 1, 2, 3, 4, 5, 6 };

        List<int> RemoveNumberList = GetNumbersToRemove();
        RemoveNumberList.Add(toRemove);

        if (RemoveNumberList != null)
        {
            if (RemoveNumberList.Count != NumberList.Count)
            {
                for (int j = 0; j < RemoveNumberList.Count; j++)
                {
                    if (RemoveNumberList.Count > j)
                    {
                        NumberList.Remove(RemoveNumberList[j]);
                    }
                }
            }
        }

        int rndNum = UnityEngine.Random.Range(0, NumberList.Count);
        int rolledNumber;

        if (NumberList.Count > rndNum)
        {
            rolledNumber = NumberList[rndNum];
        }
        else
        {
            rolledNumber = UnityEngine.Random.Range(1, 7);
        }

        if (numbersToExitBase.Contains(rolledNumber))
        {
            GameStateManager.Instance.GotSixOrOne();
        }

        return rolledNumber;
    }

    /// <summary>
    /// Checks each face from 1 to 6 against each of the current player's first four pawns, asking
    /// the pawn's GetTargetField where that face leads from its current field. The face is listed
    /// when the target is not a safe field, lies below maxFieldValue, and its fields entry equals
    /// the current player's index. A face is listed once per such pawn.
    /// </summary>
    private List<int> GetNumbersToRemove()
    {
        List<int> toRemoveList = new List<int>();

        for (int i = 1; i < 7; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                int targetField = PlayersManager.Instance.players[(int)PlayersManager.Instance.playerTurn].pawns[j].GetComponent<Pawn>().GetTargetField(PlayersManager.Instance.players[(int)PlayersManager.Instance.playerTurn].pawns[j].GetComponent<Pawn>().currentField, i);
                if (!GamePlayManager.Instance.safeFields.Contains(targetField) && targetField < maxFieldValue && GamePlayManager.Instance.fields[targetField] == (int)PlayersManager.Instance.playerTurn)
                    toRemoveList.Add(i);
            }
        }

        // Once the streak exceeds 1, faces 6 and 1 are listed by value, whatever the configured
        // lists hold.
        if (rolledSixOrOneInARow > 1)
        {
            toRemoveList.Add(6);
            toRemoveList.Add(1);
            return toRemoveList;
        }
        return toRemoveList;
    }

    /// <summary>
    /// Mirrors a roll made on another client, with the same bookkeeping and ChangeMode as a local
    /// roll. The value is taken as given, so this method does no face removal, cheat or GotSixOrOne
    /// report, and does not re-publish the value. The streak is counted after the animation trigger
    /// and before ChangeMode runs.
    /// </summary>
    public void OnRemotePlayerRolledDice(int rolledNo)
    {
        Debug.Log("Dice rolled from remote acoomplished");
        moveablePawns.Clear();
        rolledNumber = rolledNo;
        GamePlayManager.Instance.AppendToTurnRecordString("D" + rolledNumber);
        singleDice.transform.Find("Dice").gameObject.GetComponent<Animator>().SetTrigger(diceFaceTriggers[rolledNumber - 1]);
        GamePlayManager.Instance.throwNo = 0;
        GamePlayManager.Instance.diceNo = rolledNumber;

        PhotonNetwork.isMessageQueueRunning = false;
        print("message que running false");

        AudioManager.Instance.DiceRoll();

        if (numbersForExtraTurn.Contains(rolledNumber) || numbersToExitBase.Contains(rolledNumber))
        {
            rolledSixOrOneInARow++;
        }

        Invoke("ChangeMode", 1.0f);
    }

    /// <summary>
    /// Acts only while the game is running, with no winner and the winner screen hidden. It returns
    /// the die to dice mode and idle, clears the streak, then routes by the new player.
    /// </summary>
    void OnPlayerChange()
    {
        if (GameStateManager.Instance.CurrentGameState == GameStateManager.GameState.Running && !UiManager.Instance.winnerScreen.activeSelf &&
            GamePlayManager.Instance.winner == 0)
        {
            GamePlayManager.Instance.gameMode = GamePlayManager.GameMode.dice;

            singleDice.transform.Find("Dice").gameObject.GetComponent<Animator>().SetTrigger("Idle");
            diceParticles.SetActive(false);

            rolledSixOrOneInARow = 0;

            // A player who already has a game result is skipped by asking for the next player
            // straight away.
            if (PlayersManager.Instance.players[(int)PlayersManager.Instance.playerTurn].GameResult != GameResultEnum.Null)
            {
                GamePlayManager.Instance.ChangePlayer();
                return;
            }

            // Computer and multiplayer-bot turns clear CPU.isThrow and flush the record, None
            // seats are skipped, and humans only flush the record string.
            if (PlayersManager.Instance.players[(int)PlayersManager.Instance.playerTurn].mode == PlayerMode.Computer ||
                PlayersManager.Instance.players[(int)PlayersManager.Instance.playerTurn].mode == PlayerMode.MultiplayerBot)
            {
                CPU.Instance.isThrow = false;
                GamePlayManager.Instance.AddAndFlushRecordString();
            }
            else if (PlayersManager.Instance.players[(int)PlayersManager.Instance.playerTurn].mode == PlayerMode.None)
            {
                GamePlayManager.Instance.ChangePlayer();
            }

            else
            {
                GamePlayManager.Instance.AddAndFlushRecordString();
            }
        }

    }

    /// <summary>
    /// Rolls for a computer turn like a human roll, but without the input checks, cheat, network
    /// publish or queue pause.
    /// </summary>
    public void CPUDice()
    {
        moveablePawns.Clear();
        rolledNumber = RollANumber();

        if (numbersToExitBase.Contains(rolledNumber) || numbersForExtraTurn.Contains(rolledNumber))
        {
            rolledSixOrOneInARow++;
        }

        GamePlayManager.Instance.AppendToTurnRecordString("D" + rolledNumber);
        singleDice.transform.Find("Dice").gameObject.GetComponent<Animator>().SetTrigger(diceFaceTriggers[rolledNumber - 1]);
        GamePlayManager.Instance.throwNo = 0;
        GamePlayManager.Instance.diceNo = rolledNumber;

        AudioManager.Instance.DiceRoll();

        Invoke("ChangeMode", 1.0f);
    }

    /// <summary>
    /// Rolls for the bot seat playno and only publishes the value, with no animation, record or
    /// ChangeMode here. Face removal still uses the pawns of PlayersManager.playerTurn, not of
    /// playno.
    /// </summary>
    public void MultiplayerBotDice(int playno)
    {
        rolledNumber = RollANumber();
        Multiplayer.Instance.ChangeDiceProperties("DiceNo", rolledNumber, playno);
        print(playno);
    }

    /// <summary>
    /// Resolves a roll after its delay by clearing diceClicked first. With a move it enters select
    /// mode, moves automatically when the choice is forced, and may grant another throw. With no
    /// move it clears the streak and passes the turn. Both paths resume the Photon queue.
    /// </summary>
    void ChangeMode()
    {
        bool anyMoveable = CheckForMove(rolledNumber);
        bool onlyHomePawn = false;
        int field = -1;

        diceClicked = false;

        if (anyMoveable)
        {
            // The GodLike notice needs the second counted roll of the turn to be an exit value, a
            // mode other than LocalMultiPlayer, and the turn to belong to the player's selected
            // colour.
            if (rolledSixOrOneInARow == 2 && numbersToExitBase.Contains(rolledNumber) && GameStateManager.Instance.CurrentGameMode != GameStateManager.GameMode.LocalMultiPlayer && (int)PlayersManager.Instance.playerTurn == (int)GamePlayManager.Instance.playerSelectedColor)
            {
                UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().inGameNotifications.GetComponent<Animator>().SetTrigger("GodLike");
                AudioManager.Instance.PlayGodLike();
            }

            GamePlayManager.Instance.gameMode = GamePlayManager.GameMode.select;
            CPU.Instance.isSelect = false;

            // moveablePawns is not empty here, because anyMoveable is true only when CheckForMove
            // added a pawn.
            field = moveablePawns[0].GetComponent<Pawn>().currentField;

            // A pawn is moved automatically when only one pawn can move, wherever it stands, or
            // when all movable pawns share one field other than 0. Example: fields {12, 12} move
            // the first pawn automatically, while {0, 0} or {12, 20} let the player choose and
            // allow skipping.
            foreach (var moveable in moveablePawns)
            {
                if (field == moveable.GetComponent<Pawn>().currentField && field != 0)
                {
                    onlyHomePawn = true;
                }
                else
                {
                    onlyHomePawn = false;
                    break;
                }
            }

            if (moveablePawns.Count == 1 && field == 0)
            {
                onlyHomePawn = true;
            }

            if (onlyHomePawn)
            {
                moveablePawns[0].GetComponent<Pawn>().OnPawnClicked(true);
            }
            else
            {
                UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().CanSkipTurn = true;
            }

            // canMove is true when any of the player's pawns is in ingame mode. pawns[0] must be
            // non-null for the loop to run.
            bool canMove = false;
            if (PlayersManager.Instance.players[(int)PlayersManager.Instance.playerTurn].pawns[0] != null)
            {
            foreach (var pawn in PlayersManager.Instance.players[(int)PlayersManager.Instance.playerTurn].pawns)
            {
                if (pawn != null && pawn.GetComponent<Pawn>().mode == PlayersManager.PawnMode.ingame)
                {
                    canMove = true;
                }
            }
             }

            // Because && binds first, another throw comes from an exit value with a pawn in game
            // or from any extra-turn value. Turning the particles off and then on restarts them.
            if (numbersToExitBase.Contains(rolledNumber) && canMove || numbersForExtraTurn.Contains(rolledNumber))
            {
                GamePlayManager.Instance.throwNo = 1;
                AudioManager.Instance.Pack();
                diceParticles.SetActive(false);
                diceParticles.SetActive(true);
            }

            PhotonNetwork.isMessageQueueRunning = true;
            print("message que running true");
        }
        else
        {
            rolledSixOrOneInARow = 0;
            GamePlayManager.Instance.ChangePlayer();

            PhotonNetwork.isMessageQueueRunning = true;
            print("message que running true");
        }
    }

    /// <summary>
    /// Fills moveablePawns with the current player's pawns that can move by diceNumber, turns on their
    /// colliders and starts their pulsing. Returns false while this object is inactive.
    /// </summary>
    public bool CheckForMove(int diceNumber)
    {
        if (gameObject.activeInHierarchy)
        {
            moveablePawns.Clear();
            int count = 0;

            GameObject[] allPawns = null;
            allPawns = PlayersManager.Instance.players[(int)PlayersManager.Instance.playerTurn].pawns;

            bool anyPawnMoveable = false;

            bool canMove = false;
            // A null pawns array reports no move. Every entry must be non-null, since each one is
            // dereferenced.
            if (allPawns != null)
            {
            foreach (var pawn in allPawns)
            {
                canMove = pawn.GetComponent<Pawn>().CanMove(diceNumber, (int)PlayersManager.Instance.playerTurn);

                if (canMove)
                {
                    pawn.GetComponent<Pawn>().meshObject.GetComponent<GridPulsate>().ContinuousPulsate();

                    PulsatingColorManager.Instance.pulsatingObjects.Add(pawn.GetComponent<Pawn>().meshObject);

                    if (pawn.GetComponent<Pawn>().currentField == 0) 
                    {
                          string pawnName = "o" + pawn.GetComponent<Pawn>().color + (pawn.GetComponent<Pawn>().baseField + 1).ToString();
                          GameObject pawnG = GameObject.Find(pawnName);

                          if (!pawnG.tag.Contains("Border"))
                            {
                            } 
               
                    }
                    else
                    {
                                string pawnName = "o" + pawn.GetComponent<Pawn>().currentField.ToString();
                    }

                    pawn.GetComponent<BoxCollider>().enabled = true;
                    anyPawnMoveable = true;

                    moveablePawns.Add(pawn);
                }
            }
            return anyPawnMoveable;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Sets the die to idle and refreshes the double-roll controls for the current turn.
    /// </summary>
    public void ResetDiceToIdle()
    {
        singleDice.transform.Find("Dice").gameObject.GetComponent<Animator>().SetTrigger("Idle");
        UpdateDoubleRollUI();
    }

    /// <summary>
    /// The choice dice are shown only once the turn checks below pass, so a click after the roll
    /// or on another player's turn shows no dice to pick.
    /// </summary>
    void OnDoubleRollButtonClicked()
    {
        // In UpdateDoubleRollUI's unaffordable state the tap rolls nothing and takes nothing.
        if (FTUEDoubleRollDone != 1 && !(Wallet.Instance.GemCount >= doubleRollCoinValue && currentDoubleRollCount < maximumDoubleRollCountForCurrentGame))
            return;

        // Uses the same gate as OnDiceClicked: dice mode, no winner, no roll taken and a Human
        // player, then the per-mode turn and input checks.
        if (GamePlayManager.Instance.gameMode == GamePlayManager.GameMode.dice && GamePlayManager.Instance.winner == 0 && !diceClicked &&
           PlayersManager.Instance.players[(int)PlayersManager.Instance.playerTurn].mode == PlayerMode.Human)
        {
            if (((GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific
                || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom)
                && Multiplayer.Instance.playerTurnDict[Multiplayer.Instance.playerNo] == PlayersManager.Instance.playerTurn 
                && !GamePlayManager.Instance.disablePlayerInput)

                || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer
                || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer

                || GameStateManager.Instance.CurrentGameMode ==
                GameStateManager.GameMode.OnlineRandomBot && !GamePlayManager.Instance.disablePlayerInput)
            {
                // Swaps to the pair of choice dice and starts their pulse in Update.
                EnableDoubleDice(true);
                pulsate = true;

                GameStateManager.Instance.DoubleRollClicked();
                AudioManager.Instance.DiceRoll();

                // throwNo restarts at 0, and ChangeMode raises it if the picked value earns
                // another throw.
                GamePlayManager.Instance.throwNo = 0;
                doubleRollButton.GetComponent<Animator>().SetInteger("DoubleRollButtonStatus", 0);
                doubleDiceCounterController.ImageHighlight(false);
                AudioManager.Instance.PlayDoubleRollFX();
                doubleRollFX.SetActive(true);

                // The first click ever is logged once, guarded by a PlayerPrefs flag, and every
                // click is also counted.
                if (PlayerPrefs.GetInt("FirstTimeDoubleRollButtonClicked", 0) == 0)
                {
                    Firebase.Analytics.FirebaseAnalytics.LogEvent("DoubleRollButtonClicked_FirstTime");
                    PlayerPrefs.SetInt("FirstTimeDoubleRollButtonClicked", 1);
                }

                Firebase.Analytics.FirebaseAnalytics.LogEvent("DoubleRollButtonClicked_Total");

                // Tutorial path (state 1 or 2). It charges like a normal double roll and moves the
                // state to 2, then sets up the pair so that one die shows an exit value.
                if (FTUEDoubleRollDone == 1 || FTUEDoubleRollDone == 2)
                {
                    print(FTUEDoubleRollDone);
                    currentDoubleRollCount++;
                    Wallet.Instance.GemCount -= doubleRollCoinValue;
                    doubleRollCoinValue = doubleRollCoinValue + doubleRollMultiplierValue;
                    coinRequired.text = doubleRollCoinValue.ToString();
                    coinCount.text = Wallet.Instance.GemCount.ToString();

                    doublRollCount.text = (maximumDoubleRollCountForCurrentGame - currentDoubleRollCount).ToString();
                    doubleDiceCounterController.DoubleRollCountDisplay(maximumDoubleRollCountForCurrentGame - currentDoubleRollCount);

                    FTUEDoubleRoll.SetActive(false);
                    FTUEChooseOneDice.SetActive(true);

                    //Setting this so that during the FTUE second Time only this will not execute and  FTUEChooseOneDice will never happen.
                    FTUEDoubleRollDone = 2;
                    PlayerPrefs.SetInt("FTUE_DoubleRoll", 2);
                    PlayerPrefs.Save();

                    // randomValue is 1 or 2 and decides which die gets onZero, a random entry of
                    // numbersToExitBase. When the streak already exceeds 1, that die is rolled
                    // normally instead.
                    int randomValue = UnityEngine.Random.Range(1, 3);
                    int onZero = numbersToExitBase[UnityEngine.Random.Range(0, numbersToExitBase.Length)];

                    moveablePawns.Clear();

                    // Example with onZero = 6 and a streak of at most 1: randomValue 1 gives die
                    // one a 6 and die two a roll with 6 struck out, while randomValue 2 gives die
                    // one a roll without 6 and die two a 6.
                    if (randomValue == 1)
                    {
                        if (rolledSixOrOneInARow > 1)
                            rolledNumber = RollANumber();
                        else
                            rolledNumber = onZero;
                    }
                    else
                    {
                        rolledNumber = RollANumber(onZero);
                    }


                    doubleDice1Value = rolledNumber;
                    doubleDice1.transform.Find("Parent/Dice").gameObject.GetComponent<Animator>().SetTrigger(diceFaceTriggers[rolledNumber - 1]);


                    moveablePawns.Clear();

                    if (randomValue == 2)
                    {


                        // With a streak above 1, the second die is rolled excluding the first
                        // die's face.
                        if (rolledSixOrOneInARow > 1)
                        {
                            rolledNumber = RollANumber(rolledNumber);
                        }
                        else
                            rolledNumber = onZero;
                    }
                    else
                    {
                        rolledNumber = RollANumber(onZero);
                    }

                    doubleDice2Value = rolledNumber;
                    doubleDice2.transform.Find("Parent/Dice").gameObject.GetComponent<Animator>().SetTrigger(diceFaceTriggers[rolledNumber - 1]);
                }
                else
                {
                    // Regular path (state 0 or 3). It shows the choose-one-die overlay and rolls
                    // the second die with the first die's face struck out, so the faces differ
                    // unless the fallback roll fires. The price is charged after both dice are
                    // set.
                    FTUEChooseOneDice.SetActive(true);
                    currentDoubleRollCount++;

                    moveablePawns.Clear();
                    rolledNumber = RollANumber();
                    doubleDice1Value = rolledNumber;
                    doubleDice1.transform.Find("Parent/Dice").gameObject.GetComponent<Animator>().SetTrigger(diceFaceTriggers[rolledNumber - 1]);

                    moveablePawns.Clear();
                    rolledNumber = RollANumber(rolledNumber);
                    doubleDice2Value = rolledNumber;
                    doubleDice2.transform.Find("Parent/Dice").gameObject.GetComponent<Animator>().SetTrigger(diceFaceTriggers[rolledNumber - 1]);

                    Wallet.Instance.GemCount -= doubleRollCoinValue;
                    doubleRollCoinValue = doubleRollCoinValue + doubleRollMultiplierValue;
                    coinRequired.text = doubleRollCoinValue.ToString();
                    coinCount.text = Wallet.Instance.GemCount.ToString();

                    doublRollCount.text = (maximumDoubleRollCountForCurrentGame - currentDoubleRollCount).ToString();
                    doubleDiceCounterController.DoubleRollCountDisplay(maximumDoubleRollCountForCurrentGame - currentDoubleRollCount);
                }

                // When neither face has a move and nothing has been picked, the no-valid-moves
                // overlays appear. Three seconds later DoubleRollDiceValueCheck passes the turn,
                // unless picking a die cancels it first.
                if (!CheckForMoveDoubleDiceRoll(doubleDice1Value) && !CheckForMoveDoubleDiceRoll(doubleDice2Value) && !diceClicked)
                {
                    UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().noValidMoves.SetActive(true);
                    UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().doubleDiceOneInvalid.SetActive(true);
                    UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().doubleDiceTwoInvalid.SetActive(true);
                    Debug.LogError("No valid moves");
                }

                Invoke("DoubleRollDiceValueCheck", 3.0f);
            }
        }
    }

    /// <summary>
    /// Fallback after the three-second wait. Only if neither face can move and no die was picked,
    /// it clears the overlays, records die one as the roll, publishes it, resets the CPU flags and
    /// the streak, passes the turn and hides the pair. Otherwise it does nothing and the player
    /// must pick.
    /// </summary>
    void DoubleRollDiceValueCheck()
    {
        if (!CheckForMoveDoubleDiceRoll(doubleDice1Value) && !CheckForMoveDoubleDiceRoll(doubleDice2Value) && !diceClicked)
        {
            UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().noValidMoves.SetActive(false);
            UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().doubleDiceOneInvalid.SetActive(false);
            UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().doubleDiceTwoInvalid.SetActive(false);
            rolledNumber = doubleDice1Value;
            GamePlayManager.Instance.diceNo = doubleDice1Value;
            Multiplayer.Instance.ChangeDiceProperties("DiceNo", rolledNumber, Multiplayer.Instance.playerNo);
            diceClicked = true;
            CPU.Instance.isThrow = false;
            CPU.Instance.isSelect = false;
            rolledSixOrOneInARow = 0;
            GamePlayManager.Instance.ChangePlayer();
            EnableDoubleDice(false);
            pulsate = false;
        }
    }

    /// <summary>
    /// Sets the double-roll button, counter and tutorial overlays for the current turn. They are
    /// offered only in dice mode, with no winner, a non-zero per-game limit, and an online or
    /// LocalSinglePlayer mode; other modes hide all of them.
    /// </summary>
    public void UpdateDoubleRollUI()
    {
        EnableDoubleDice(false);

        if (GamePlayManager.Instance.gameMode == GamePlayManager.GameMode.dice && GamePlayManager.Instance.winner == 0 && maxDoubleRollCountPerGame != 0)
        {
            if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific
                || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
            {
                // At tutorial state 0, nothing here is shown or changed except the coin texts
                // below.
                if (FTUEDoubleRollDone > 0)
                {
                    // The button and counter are turned on only on the selected colour's turn, and
                    // on other turns they keep whatever state they had.
                    if ((int)PlayersManager.Instance.playerTurn == (int)GamePlayManager.Instance.playerSelectedColor)
                    {
                        doubleRollButton.gameObject.SetActive(true);
                        doubleDiceCounterController.gameObject.SetActive(true);
                    }

                    doublRollCount.text = (maximumDoubleRollCountForCurrentGame - currentDoubleRollCount).ToString();
                    doubleDiceCounterController.DoubleRollCountDisplay(maximumDoubleRollCountForCurrentGame - currentDoubleRollCount);

                    // Traced button status: tutorial state 1 gives 2 on the player's own turn and
                    // 3 otherwise. Otherwise, if affordable and under the cap, the own turn gives
                    // 2 when the next roll is free and 1 when it is priced, and other turns give 3
                    // or 0 respectively. If not affordable, it is 3 when free and 0 when priced.
                    // The counter is highlighted only with 2 or 1.
                    if (FTUEDoubleRollDone == 1)
                    {
                        FTUEDoubleRoll.SetActive(true);

                        if ((int)PlayersManager.Instance.playerTurn == (int)GamePlayManager.Instance.playerSelectedColor)
                        {
                            doubleRollButton.GetComponent<Animator>().SetInteger("DoubleRollButtonStatus", 2);
                            doubleDiceCounterController.ImageHighlight(true);
                        }
                        else
                        {
                            doubleRollButton.GetComponent<Animator>().SetInteger("DoubleRollButtonStatus", 3);
                            doubleDiceCounterController.ImageHighlight(false);
                        }
                    }
                    else if ((Wallet.Instance.GemCount >= doubleRollCoinValue && currentDoubleRollCount < maximumDoubleRollCountForCurrentGame))
                    {
                        if (doubleRollCoinValue == 0)
                        {
                            if ((int)PlayersManager.Instance.playerTurn == (int)GamePlayManager.Instance.playerSelectedColor)
                            {
                                doubleRollButton.GetComponent<Animator>().SetInteger("DoubleRollButtonStatus", 2);
                                doubleDiceCounterController.ImageHighlight(true);
                            }
                            else
                            {
                                doubleRollButton.GetComponent<Animator>().SetInteger("DoubleRollButtonStatus", 3);
                                doubleDiceCounterController.ImageHighlight(false);
                                EnableDoubleDice(false);
                            }

                        }
                        else
                        {
                            if ((int)PlayersManager.Instance.playerTurn == (int)GamePlayManager.Instance.playerSelectedColor)
                            {
                                doubleRollButton.GetComponent<Animator>().SetInteger("DoubleRollButtonStatus", 1);
                                doubleDiceCounterController.ImageHighlight(true);
                            }
                            else
                            {
                                doubleRollButton.GetComponent<Animator>().SetInteger("DoubleRollButtonStatus", 0);
                                doubleDiceCounterController.ImageHighlight(false);
                                EnableDoubleDice(false);
                            }

                        }
                    }
                    else
                    {
                        if (doubleRollCoinValue == 0)
                        {
                            doubleRollButton.GetComponent<Animator>().SetInteger("DoubleRollButtonStatus", 3);
                        }
                        else
                            doubleRollButton.GetComponent<Animator>().SetInteger("DoubleRollButtonStatus", 0);
                        doubleDiceCounterController.ImageHighlight(false);
                    }
                }
                coinRequired.text = doubleRollCoinValue.ToString();
                coinCount.text = Wallet.Instance.GemCount.ToString();
            }
            else
            {
                doubleDiceCounterController.gameObject.SetActive(false);
                doubleRollButton.gameObject.SetActive(false);
                EnableDoubleDice(false);
                FTUEDoubleRoll.SetActive(false);
                FTUEChooseOneDice.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Recolours the TimerFG child of each active dice timer, and the first double-die timer's
    /// active state decides for both.
    /// </summary>
    public void UpdateDiceTimerColour(Color color)
    {
        if (singleDiceTimer.gameObject.activeInHierarchy)
        {
            singleDiceTimer.transform.Find("TimerFG").GetComponent<Image>().color = color;
        }

        if (doubleDiceTimer1.gameObject.activeInHierarchy)
        {
            doubleDiceTimer1.transform.Find("TimerFG").GetComponent<Image>().color = color;
            doubleDiceTimer2.transform.Find("TimerFG").GetComponent<Image>().color = color;
        }
    }

    /// <summary>
    /// Applies the same active-timer rule to the fill amount. value goes straight into
    /// Image.fillAmount, which Unity clamps to the range 0 to 1.
    /// </summary>
    public void UpdateDiceTimer(float value)
    {
        if (singleDiceTimer.gameObject.activeInHierarchy)
        {
            singleDiceTimer.transform.Find("TimerFG").GetComponent<Image>().fillAmount = value;
        }

        if (doubleDiceTimer1.gameObject.activeInHierarchy)
        {
            doubleDiceTimer1.transform.Find("TimerFG").GetComponent<Image>().fillAmount = value;
            doubleDiceTimer2.transform.Find("TimerFG").GetComponent<Image>().fillAmount = value;
        }
    }

    public bool isDiceInteractable;
    private bool isDicePressed;
    private float diceTimer;

    /// <summary>
    /// true shows the two choice dice and hides the single die, and false does the reverse. In the
    /// online modes the timers follow the dice shown, while elsewhere the single timer is set to
    /// value and the pair's timers to its opposite. It also drives the bottom UI's DoubleRoll flag
    /// and resets the button status to 3 or 0 by price, so callers wanting another status set it
    /// afterwards.
    /// </summary>
    public void EnableDoubleDice(bool value)
    {
        singleDice.SetActive(!value);
        doubleDice1.SetActive(value);
        doubleDice2.SetActive(value);

        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific ||
            GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot ||
            GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom)
        {
            singleDiceTimer.gameObject.SetActive(!value);
            doubleDiceTimer1.gameObject.SetActive(value);
            doubleDiceTimer2.gameObject.SetActive(value);
        }
        else
        {
            singleDiceTimer.gameObject.SetActive(value);
            doubleDiceTimer1.gameObject.SetActive(!value);
            doubleDiceTimer2.gameObject.SetActive(!value);
        }

        if (value)
        {
            BottomPlayerUI.GetComponent<Animator>().SetBool("DoubleRoll", true);
        }
        else
        {
            BottomPlayerUI.GetComponent<Animator>().SetBool("DoubleRoll", false);
        }

        if (doubleRollCoinValue == 0)
        {
            doubleRollButton.GetComponent<Animator>().SetInteger("DoubleRollButtonStatus", 3);
        }
        else
            doubleRollButton.GetComponent<Animator>().SetInteger("DoubleRollButtonStatus", 0);
        doubleDiceCounterController.ImageHighlight(false);
    }

    /// <summary>
    /// Picks the first choice die, once per roll. It clears the no-move overlays, cancels the
    /// pending fallback, counts the value toward the streak, records and publishes it, then goes
    /// back to the single die showing that face. ChangeMode follows after 0.1 s.
    /// </summary>
    void OnDoubleDice1Clicked()
    {
        if (!diceClicked)
        {
            UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().noValidMoves.SetActive(false);
            UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().doubleDiceOneInvalid.SetActive(false);
            UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().doubleDiceTwoInvalid.SetActive(false);
            CancelInvoke("DoubleRollDiceValueCheck");

            if (doubleDice1Value == 6)
            {
                NativeAchievementsManager.Instance.TrackRollSixes();
            }

            rolledNumber = doubleDice1Value;
            if (numbersToExitBase.Contains(rolledNumber) || numbersForExtraTurn.Contains(rolledNumber))
            {
                rolledSixOrOneInARow++;
            }

            GamePlayManager.Instance.AppendToTurnRecordString("D" + rolledNumber);
            GamePlayManager.Instance.diceNo = doubleDice1Value;
            diceClicked = true;
            EnableDoubleDice(false);
            // 6 + value - 1 selects the idle-pose trigger for the face, so value 4 uses index 9.
            singleDice.transform.Find("Dice").gameObject.GetComponent<Animator>().SetTrigger(diceFaceTriggers[6 + doubleDice1Value - 1]);
            doubleRollFX.SetActive(false);
            pulsate = false;
            Multiplayer.Instance.ChangeDiceProperties("DiceNo", rolledNumber, Multiplayer.Instance.playerNo);

            // Picking a die ends the choose-one-die tutorial, moving state 2 to 3 and saving it.
            if (FTUEDoubleRollDone == 2)
            {
                FTUEDoubleRollDone = 3;
                PlayerPrefs.SetInt("FTUE_DoubleRoll", 3);
                PlayerPrefs.Save();
                FTUEChooseOneDice.SetActive(false);
            }

            Invoke("ChangeMode", 0.1f);
        }
    }

    /// <summary>
    /// Mirror of OnDoubleDice1Clicked for the second die.
    /// </summary>
    void OnDoubleDice2Clicked()
    {
        if (!diceClicked)
        {
            UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().noValidMoves.SetActive(false);
            UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().doubleDiceOneInvalid.SetActive(false);
            UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().doubleDiceTwoInvalid.SetActive(false);
            CancelInvoke("DoubleRollDiceValueCheck");
            if (doubleDice2Value == 6)
            {
                NativeAchievementsManager.Instance.TrackRollSixes();
            }
            rolledNumber = doubleDice2Value;
            if (numbersToExitBase.Contains(rolledNumber) || numbersForExtraTurn.Contains(rolledNumber))
            {
                rolledSixOrOneInARow++;
            }

            GamePlayManager.Instance.AppendToTurnRecordString("D" + rolledNumber);
            GamePlayManager.Instance.diceNo = doubleDice2Value;
            diceClicked = true;
            EnableDoubleDice(false);
            singleDice.transform.Find("Dice").gameObject.GetComponent<Animator>().SetTrigger(diceFaceTriggers[6 + doubleDice2Value - 1]);
            doubleRollFX.SetActive(false);
            pulsate = false;
            Multiplayer.Instance.ChangeDiceProperties("DiceNo", rolledNumber, Multiplayer.Instance.playerNo);
            if (FTUEDoubleRollDone == 2)
            {
                FTUEDoubleRollDone = 3;
                PlayerPrefs.SetInt("FTUE_DoubleRoll", 3);
                PlayerPrefs.Save();
                FTUEChooseOneDice.SetActive(false);
            }

            Invoke("ChangeMode", 0.1f);
        }
    }

    /// <summary>
    /// Reports whether any of the current player's pawns can move by diceNumber. It does not fill
    /// moveablePawns, enable colliders or start pulses itself, so both choice dice can be tested
    /// before one is picked. It returns false while the object is inactive or the pawns array is
    /// null.
    /// </summary>
    public bool CheckForMoveDoubleDiceRoll(int diceNumber)
    {
        if (gameObject.activeInHierarchy)
        {
            GameObject[] allPawns = null;
            allPawns = PlayersManager.Instance.players[(int)PlayersManager.Instance.playerTurn].pawns;

            bool anyPawnMoveable = false;


            bool canMove = false;
            if (allPawns != null)
            {
                foreach (var pawn in allPawns)
                {
                    canMove = pawn.GetComponent<Pawn>().CanMove(diceNumber, (int)PlayersManager.Instance.playerTurn);

                    if (canMove)
                    {
                        anyPawnMoveable = true;
                    }
                }
                return anyPawnMoveable;
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Counter widget next to the button. It is hidden in OnEnable and shown by UpdateDoubleRollUI
    /// on the selected colour's turn, which also passes it the remaining count and whether to
    /// highlight.
    /// </summary>
    public DoubleDiceCounterController doubleDiceCounterController;
    /// <summary>
    /// Per-instance guard, so FTUE = 1 is written to PlayerPrefs on the first tap only.
    /// </summary>
    private bool ftueDone = false;

}
