/*
 * Runs the local multiplayer setup screen: four seats, each tapped through Off, Human and
 * Computer, plus a custom-rules panel and a bot level picker. Awake wires every button and toggle
 * once. OnEnable resets the shared PlayersManager seats to Human, Off, Human, Off and reloads
 * saved rules from PlayerPrefs. Update then polls each frame to show the play button, step the
 * tutorial text and uppercase the names. Seat modes live in the PlayersManager singleton rather
 * than in this component, so Update and the click handlers all read and write that shared state.
 * Play checks human names, picks who moves first, stores names and rule settings, then hands off
 * to the gameplay screen.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

public class LocalGameSetup : MonoBehaviour
{
    /// <summary>
    /// Seat widgets come in groups of four, one per seat index 0..3, and Awake binds each button to
    /// the status, input, overlay and image with the same number.
    /// </summary>
    public Button player1Button;
    public Button player2Button;
    public Button player3Button;
    public Button player4Button;

    public Text player1Status;
    public Text player2Status;
    public Text player3Status;
    public Text player4Status;

    public Image player1Image;
    public Image player2Image;
    public Image player3Image;
    public Image player4Image;

    public InputField inputPlayer1;
    public InputField inputPlayer2;
    public InputField inputPlayer3;
    public InputField inputPlayer4;

    public GameObject overlay1;
    public GameObject overlay2;
    public GameObject overlay3;
    public GameObject overlay4;

    public GameObject playButtonContainer;

    public Button playButton;
    public Button backButton;

    /// <summary>
    /// Only the sprites of these three images are used; each is copied onto a seat image to show
    /// Computer, Human or Off.
    /// </summary>
    public Image botImageReference;
    public Image humanImageReference;
    public Image offImageReference;

    public GameObject localFTUEOverlay;
    public GameObject localFTUEBG;
    public GameObject ftueText1;
    public GameObject ftueText2;
    public GameObject ftueText3;
    public Animator inputAnim1;
    public Animator inputAnim2;
    public Animator inputAnim3;
    public Animator inputAnim4;

    /// <summary>
    /// Rebuilt from zero every frame in Update as the number of seats whose mode is above Off.
    /// </summary>
    private int playerCount;
    /// <summary>
    /// Tutorial step: 0, 1 and 2 show the three tutorial texts in turn, and 3 hides the overlay and
    /// marks the tutorial done. Every seat tap adds one, and OnEnable starts it at 3 when the
    /// tutorial was already seen. Values past 3 match no branch in Update.
    /// </summary>
    private int ftueTapCount;

    public Button customizeButton;
    public Button customizeScreenBackButton;
    public GameObject customizeScreen;

    /// <summary>
    /// Dice values that grant an extra turn and values that let a pawn leave base. The toggle
    /// handlers keep each list free of duplicates, so each holds at most 1 and 6, and the customize
    /// screen will not close while either list is empty.
    /// </summary>
    public List<int> customNumbersForExtraTurn = new List<int>();
    public List<int> customNumbersToExitBase = new List<int>();
    /// <summary>
    /// Read from PlayerPrefs in OnEnable; decides whether the customize button and its notification
    /// can appear.
    /// </summary>
    private bool isCustomRulesEnabled;

    /// <summary>
    /// The level buttons map in reverse: botLvl1Button selects level 3 and botLvl4Button selects
    /// level 0, as wired in Awake and mirrored in the switch in SelectBot.
    /// </summary>
    public Button botLvl1Button;
    public Button botLvl2Button;
    public Button botLvl3Button;
    public Button botLvl4Button;

    public Text botOne;
    public Text botTwo;
    public Text botThree;
    public Text botFour;

    public Sprite selectedBotImg;
    public Sprite unselectedBotImg;

    public Color selectedColor;
    public Color unselectedColor;

    /// <summary>
    /// Last level passed to SelectBot, 0..3 from the buttons; saved as BotLvl and embedded in the
    /// bot analytics event name.
    /// </summary>
    private int selectedBotLvl;

    public Toggle startRollOne_toggle;
    public Toggle startRollSix_toggle;
    public Toggle extraRollOne_toggle;
    public Toggle extraRollSix_toggle;
    public Slider pawnSpeedSlider;

    public Text warningText;
    public GameObject warningStar_StartRoll;
    public GameObject warningStar_ExtraRoll;

    public GameObject customRulesNotification;

    void Awake()
    {
        // Each lambda passes its own seat's widgets, so one handler serves all four seats.
        player1Button.onClick.AddListener(() => {
            OnPlayerButtonClicked(0, player1Status, inputPlayer1, overlay1, player1Image);
        });

        player2Button.onClick.AddListener(() => {
            OnPlayerButtonClicked(1, player2Status, inputPlayer2, overlay2, player2Image);
        });

        player3Button.onClick.AddListener(() => {
            OnPlayerButtonClicked(2, player3Status, inputPlayer3, overlay3, player3Image);
        });

        player4Button.onClick.AddListener(() => {
            OnPlayerButtonClicked(3, player4Status, inputPlayer4, overlay4, player4Image);
        });

        playButton.GetComponent<Button>().onClick.AddListener(() => {
            OnPlayButtonClicked();
        });

        backButton.GetComponent<Button>().onClick.AddListener(() => {
            OnBackButtonClicked();
        });

        // Default names; Update uppercases every field each frame, so these are upper case from
        // the next frame on.
        inputPlayer1.text = "Player 1";
        inputPlayer2.text = "Player 2";
        inputPlayer3.text = "Player 3";
        inputPlayer4.text = "Player 4";

        customizeButton.onClick.AddListener(() =>
        {
            OnCustomizeClicked();
        });

        customizeScreenBackButton.onClick.AddListener(() =>
        {
            OnBackCustomizeClicked();
        });

        // The toggles pass their new value straight to the handlers. Setting isOn from code in
        // LoadRulesOptions fires these too whenever the value actually changes.
        startRollOne_toggle.onValueChanged.AddListener(OnStartRollSelectedOne);
        startRollSix_toggle.onValueChanged.AddListener(OnStartRollSelectedSix);
        extraRollOne_toggle.onValueChanged.AddListener(OnExtraTurnSelectedOne);
        extraRollSix_toggle.onValueChanged.AddListener(OnExtraTurnSelectedSix);

        botLvl1Button.onClick.AddListener(() => {
            SelectBot(3);
        });

        botLvl2Button.onClick.AddListener(() => {
            SelectBot(2);
        });

        botLvl3Button.onClick.AddListener(() => {
            SelectBot(1);
        });

        botLvl4Button.onClick.AddListener(() => {
            SelectBot(0);
        });
    }

    void OnEnable()
    {
        Core.Singleton<PlayersManager>.Instance.screenEnabledOnApplicationPause = this.gameObject;

        // bool.Parse ignores case, so both this lower-case default and the True or False written
        // by bool.ToString in SaveRulesOptions parse.
        isCustomRulesEnabled = bool.Parse(PlayerPrefs.GetString("CustomRules.Enable", "false"));
        if (isCustomRulesEnabled)
        {
            customizeButton.gameObject.SetActive(true);
        }
        else
        {
            customizeButton.gameObject.SetActive(false);
            customRulesNotification.SetActive(false);
        }
        
        Core.Singleton<PlayersManager>.Instance.playerTurn = PlayersManager.Turn.Player1;

        // The four mode writes below come after this reset, so seats always start as Human, Off,
        // Human, Off whatever the reset leaves behind.
        Core.Singleton<PlayersManager>.Instance.ResetPlayersClass();

        Core.Singleton<PlayersManager>.Instance.players[0].mode = PlayerMode.Human;
        inputPlayer1.gameObject.SetActive(true);
        player1Status.gameObject.SetActive(false);
        overlay1.SetActive(false);
        player1Image.sprite = humanImageReference.sprite;

        Core.Singleton<PlayersManager>.Instance.players[1].mode = PlayerMode.Off;
        inputPlayer2.gameObject.SetActive(false);
        player2Status.gameObject.SetActive(true);
        // These position and size values match the Off branch of OnPlayerButtonClicked, which
        // shows the large tap-to-add label over the seat.
        player2Status.GetComponent<RectTransform>().anchoredPosition = new Vector2(1.5f, -2.5f);
        player2Status.GetComponent<RectTransform>().sizeDelta = new Vector2(125.5f, 147.2f);
        player2Status.text = "Tap to add\nplayer";
        overlay2.SetActive(true);
        player2Image.sprite = offImageReference.sprite;

        Core.Singleton<PlayersManager>.Instance.players[2].mode = PlayerMode.Human;
        inputPlayer3.gameObject.SetActive(true);
        player3Status.gameObject.SetActive(false);
        overlay3.SetActive(false);
        player3Image.sprite = humanImageReference.sprite;

        Core.Singleton<PlayersManager>.Instance.players[3].mode = PlayerMode.Off;
        inputPlayer4.gameObject.SetActive(false);
        player4Status.gameObject.SetActive(true);
        player4Status.GetComponent<RectTransform>().anchoredPosition = new Vector2(1.5f, -2.5f);
        player4Status.GetComponent<RectTransform>().sizeDelta = new Vector2(125.5f, 147.2f);
        player4Status.text = "Tap to add\nplayer";
        overlay4.SetActive(true);
        player4Image.sprite = offImageReference.sprite;

        // LocalFTUE 0 means the tutorial was never finished; Update writes 1 once ftueTapCount
        // reaches 3.
        if (PlayerPrefs.GetInt("LocalFTUE", 0) == 0)
        {
            localFTUEOverlay.SetActive(true);
            localFTUEBG.SetActive(true);
            ftueTapCount = 0;
        }
        else
        {
            localFTUEOverlay.SetActive(false);
            localFTUEBG.SetActive(false);
            ftueTapCount = 3;
        }

        // Rules load after the seats are set; LoadRulesOptions also calls SelectBot, which reaches
        // the CPU singleton.
        LoadRulesOptions();

        customizeScreen.SetActive(false);
        warningStar_StartRoll.SetActive(false);
        warningStar_ExtraRoll.SetActive(false);

        // The notification shows only while CustomRulesShownToUser is false and custom rules are
        // enabled, and then only if the FTUE flag is set or at least 3 custom-rules games were
        // counted. For example, with rules enabled, the flag false and 2 games it stays hidden,
        // and with 3 games it shows. OnCustomizeClicked sets CustomRulesShownToUser, which keeps
        // it hidden from then on.
        bool showFTUENotification = bool.Parse(PlayerPrefs.GetString("Show_RulesFTUENotification", "false"));
        bool customRulesShownToUser = bool.Parse(PlayerPrefs.GetString("CustomRulesShownToUser", "false"));
        int noOfCustomRulesGames = PlayerPrefs.GetInt("NoCustomRulesGames", 0);
        if (!customRulesShownToUser)
        {
            if (showFTUENotification && isCustomRulesEnabled)
            {
                customRulesNotification.SetActive(true);
            }
            else if (noOfCustomRulesGames >= 3 && isCustomRulesEnabled)
            {
                customRulesNotification.SetActive(true);
            }
            else
            {
                customRulesNotification.SetActive(false);
            }
        }
        else
        {
            customRulesNotification.SetActive(false);
        }
    }

    void Update()
    {
        // Escape on the customize screen goes through the same check as that screen's back button,
        // so an empty rule list keeps the screen open.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (customizeScreen.activeInHierarchy)
            {
                OnBackCustomizeClicked();
            }
            else
            {
                OnBackButtonClicked();
            }
        }

        // Counts seats that are Human or Computer, and play needs at least two. For example,
        // Human, Off, Computer, Off gives 2 and shows the button.
        playerCount = 0;
        for(int i=0; i<4; i++)
        {
            if (Core.Singleton<PlayersManager>.Instance.players[i].mode > PlayerMode.Off)
            {
                playerCount += 1;
            }
        }

        if(playerCount > 1)
        {
            playButtonContainer.SetActive(true);
            playButton.gameObject.SetActive(true);
        }
        else
        {
            playButtonContainer.SetActive(false);
            playButton.gameObject.SetActive(false);
        }

        // While the count stays at 3, the last branch rewrites the LocalFTUE pref every frame
        // until another tap moves the count past 3.
        if(ftueTapCount == 0)
        {
            ftueText1.SetActive(true);
            ftueText2.SetActive(false);
            ftueText3.SetActive(false);
        }
        else if (ftueTapCount == 1)
        {
            ftueText1.SetActive(false);
            ftueText2.SetActive(true);
            ftueText3.SetActive(false);
        }
        else if (ftueTapCount == 2)
        {
            ftueText1.SetActive(false);
            ftueText2.SetActive(false);
            ftueText3.SetActive(true);
        }

        else if (ftueTapCount == 3)
        {
            localFTUEOverlay.SetActive(false);
            localFTUEBG.SetActive(false);
            PlayerPrefs.SetInt("LocalFTUE", 1);
        }

        // Because of this per-frame uppercasing, typed names and the Awake defaults are already
        // upper case when Play copies them into the players.
        inputPlayer1.text = inputPlayer1.text.ToUpper();
        inputPlayer2.text = inputPlayer2.text.ToUpper();
        inputPlayer3.text = inputPlayer3.text.ToUpper();
        inputPlayer4.text = inputPlayer4.text.ToUpper();
    }

    /// <summary>
    /// seatIndex is the seat (0..3). The other arguments are that seat's own widgets. Each tap
    /// moves the seat one step on the Off, Human, Computer cycle and also moves the tutorial along.
    /// </summary>
    private void OnPlayerButtonClicked(int seatIndex, Text playerStatus, InputField playerInput, 
        GameObject offOverlay, Image imagetoChange)
    {
        // Counts every seat tap, even after the tutorial, so the count keeps growing past 3.
        ftueTapCount += 1;

        // The current mode is cast to its int code so SelectPlayer can step it; for example, Human
        // (1) becomes Computer (2).
        int mode = (int)Core.Singleton<PlayersManager>.Instance.players[seatIndex].mode;

        Core.Singleton<PlayersManager>.Instance.players[seatIndex].mode =
            SelectPlayer(mode, 1);

        // For Human this text is hidden, and the Computer and Off branches overwrite it with
        // localised text.
        playerStatus.text = Core.Singleton<PlayersManager>.Instance.players[seatIndex].mode.ToString();

        if (Core.Singleton<PlayersManager>.Instance.players[seatIndex].mode == PlayerMode.Human)
        {
            playerInput.gameObject.SetActive(true);
            playerStatus.gameObject.SetActive(false);
            offOverlay.gameObject.SetActive(false);
            imagetoChange.sprite = humanImageReference.sprite;
        }
        else if (Core.Singleton<PlayersManager>.Instance.players[seatIndex].mode == PlayerMode.Computer)
        {
            playerInput.gameObject.SetActive(false);
            playerStatus.gameObject.SetActive(true);
            // Computer uses a small label strip low on the seat; Off puts back the large centred
            // label that OnEnable sets.
            playerStatus.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -52f);
            playerStatus.GetComponent<RectTransform>().sizeDelta = new Vector2(166.8f, 29.6f);
            playerStatus.text = Core.Singleton<LanguageManager>.Instance.Localise("COMPUTER");
            offOverlay.gameObject.SetActive(false);
            imagetoChange.sprite = botImageReference.sprite;
        }
        else if (Core.Singleton<PlayersManager>.Instance.players[seatIndex].mode == PlayerMode.Off)
        {
            playerInput.gameObject.SetActive(false);
            playerStatus.gameObject.SetActive(true);
            playerStatus.GetComponent<RectTransform>().anchoredPosition = new Vector2(1.5f, -2.5f);
            playerStatus.GetComponent<RectTransform>().sizeDelta = new Vector2(125.5f, 147.2f);
            playerStatus.text = Core.Singleton<LanguageManager>.Instance.Localise("Tap to add\nplayer ");
            offOverlay.gameObject.SetActive(true);
            imagetoChange.sprite = offImageReference.sprite;
        }

        AudioManager.Instance.Click();
    }

    private void OnPlayButtonClicked()
    {
        // Every empty human name is flagged before the return, so all such fields play their
        // EmptyField animation on the same press.
        bool isAnyHumanInputLeftOpen = false;

        if (Core.Singleton<PlayersManager>.Instance.players[0].mode == PlayerMode.Human && inputPlayer1.text == string.Empty)
        {
            inputAnim1.SetTrigger("EmptyField");
            isAnyHumanInputLeftOpen = true;
        }
        if (Core.Singleton<PlayersManager>.Instance.players[1].mode == PlayerMode.Human && inputPlayer2.text == string.Empty)
        {
            inputAnim2.SetTrigger("EmptyField");
            isAnyHumanInputLeftOpen = true;
        }
        if (Core.Singleton<PlayersManager>.Instance.players[2].mode == PlayerMode.Human && inputPlayer3.text == string.Empty)
        {
            inputAnim3.SetTrigger("EmptyField");
            isAnyHumanInputLeftOpen = true;
        }
        if (Core.Singleton<PlayersManager>.Instance.players[3].mode == PlayerMode.Human && inputPlayer4.text == string.Empty)
        {
            inputAnim4.SetTrigger("EmptyField");
            isAnyHumanInputLeftOpen = true;
        }


        if(isAnyHumanInputLeftOpen)
        {
            return;
        }

        // The first seat in index order that is not Off moves first; for example, with seat 0 Off
        // and seat 1 Computer the turn is Player2.
        if (Core.Singleton<PlayersManager>.Instance.players[0].mode > PlayerMode.Off)
        {
            Core.Singleton<PlayersManager>.Instance.playerTurn = PlayersManager.Turn.Player1;
        }
        else if (Core.Singleton<PlayersManager>.Instance.players[1].mode > PlayerMode.Off)
        {
            Core.Singleton<PlayersManager>.Instance.playerTurn = PlayersManager.Turn.Player2;
        }
        else if (Core.Singleton<PlayersManager>.Instance.players[2].mode > PlayerMode.Off)
        {
            Core.Singleton<PlayersManager>.Instance.playerTurn = PlayersManager.Turn.Player3;
        }
        else if (Core.Singleton<PlayersManager>.Instance.players[3].mode > PlayerMode.Off)
        {
            Core.Singleton<PlayersManager>.Instance.playerTurn = PlayersManager.Turn.Player4;
        }

        // Called for all four seats once the first turn is chosen.
        AssignNameToPlayerClass(0, inputPlayer1);
        AssignNameToPlayerClass(1, inputPlayer2);
        AssignNameToPlayerClass(2, inputPlayer3);
        AssignNameToPlayerClass(3, inputPlayer4);


        Core.Singleton<GameStateManager>.Instance.CurrentGameMode = GameStateManager.GameMode.LocalMultiPlayer;

        // Saved before the gameplay screen is turned on, so the pawn speed on GamePlayManager is
        // already set when that screen starts.
        SaveRulesOptions();

        // Bot-level analytics fire only when some seat is a computer. The event name embeds
        // selectedBotLvl, for example BotLvl1_Local_Start.
        if (Core.Singleton<PlayersManager>.Instance.players[0].mode == PlayerMode.Computer ||
            Core.Singleton<PlayersManager>.Instance.players[1].mode == PlayerMode.Computer ||
            Core.Singleton<PlayersManager>.Instance.players[2].mode == PlayerMode.Computer ||
            Core.Singleton<PlayersManager>.Instance.players[3].mode == PlayerMode.Computer)
        {
            //Analytics
            Firebase.Analytics.FirebaseAnalytics.LogEvent("BotLvl" + selectedBotLvl.ToString() + "_Local_Start");
        }

        // This screen is switched off before the gameplay screen is switched on.
        this.gameObject.SetActive(false);
        Core.Singleton<GamePlayManager>.Instance.isThisARematch = false;
        UiManager.Instance.gamePlayScreen.SetActive(true);

        AudioManager.Instance.Click();

        //Analytics
        string eventString = "LocalMultiplayer_";
        // index follows each player's seat number and is cast to Utility.ColorChoices to name that
        // seat. With seats 0 and 2 active, the event is LocalMultiplayer_, then the names of
        // ColorChoices 0 and 2 each followed by Chosen_, then Play.
        int index = 0;
        foreach (Player player in Core.Singleton<PlayersManager>.Instance.players)
        {
            if (player.mode != PlayerMode.Off)
            {
                eventString += (Utility.ColorChoices)index + "Chosen_";
            }
            index += 1;
        }
        eventString += "Play";

        //Analytics
        Firebase.Analytics.FirebaseAnalytics.LogEvent(eventString);
    }

    /// <summary>
    /// Steps modeCode by step and wraps it into 0..2: Off, then Human, then Computer, then back to
    /// Off. With modeCode = 2 and step = 1, it becomes 3 and wraps to 0, which is Off. The int codes must
    /// match the PlayerMode values, since the caller passes in the cast of the current mode.
    /// </summary>
    private PlayerMode SelectPlayer(int modeCode, int step)
    {
        // Wrapping jumps to the far end instead of taking a remainder: 0 with step -1 gives -1 and
        // becomes 2 (Computer), and 2 with step 2 gives 4 and becomes 0, not 1.
        modeCode += step;

        if (modeCode > 2) modeCode = 0;
        if (modeCode < 0) modeCode = 2;

        // Off is also the fallback, although after wrapping the code is always 0, 1 or 2, so one
        // case always matches.
        PlayerMode playerModeEnum = PlayerMode.Off;

        switch (modeCode)
        {
            case 0:
                playerModeEnum = PlayerMode.Off;
                break;

            case 1:
                playerModeEnum = PlayerMode.Human;
                break;

            case 2:
                playerModeEnum = PlayerMode.Computer;
                break;
        }

        return playerModeEnum;
    }

    private void OnBackButtonClicked()
    {
        // Goes back to the main screen without saving rule options or touching seat data.
        UiManager.Instance.mainScreen.SetActive(true);

        this.gameObject.SetActive(false);
        AudioManager.Instance.Click();

        //Analytics
        string eventString = "LocalMultiplayer_";

        eventString += "Back";

        //Analytics
        Firebase.Analytics.FirebaseAnalytics.LogEvent(eventString);
    }

    /// <summary>
    /// Only Human seats take the typed name. Computer seats get the fixed name COMPUTER, Off seats
    /// keep their earlier name, and every seat gets its index as PlayerID.
    /// </summary>
    private void AssignNameToPlayerClass(int pos, InputField nameInput)
    {
        if (Core.Singleton<PlayersManager>.Instance.players[pos].mode == PlayerMode.Human)
        {
            Core.Singleton<PlayersManager>.Instance.players[pos].name = nameInput.text;
        }
        else if (Core.Singleton<PlayersManager>.Instance.players[pos].mode == PlayerMode.Computer)
        {
            Core.Singleton<PlayersManager>.Instance.players[pos].name = "COMPUTER";
        }

        Core.Singleton<PlayersManager>.Instance.players[pos].PlayerID = pos.ToString();
    }

    /// <summary>
    /// Each toggle handler adds or removes one dice value and checks Contains first, so repeated
    /// calls with the same value leave the list unchanged. LoadRulesOptions relies on this, since
    /// it calls the handlers and then sets isOn, which can call them again.
    /// </summary>
    void OnStartRollSelectedOne(bool isOn)
    {
        if (isOn)
        {
            if (!customNumbersToExitBase.Contains(1))
            {
                customNumbersToExitBase.Add(1);
            }
        }
        else
        {
            if (customNumbersToExitBase.Contains(1))
            {
                customNumbersToExitBase.Remove(1);
            }
        }
    }

    /// <summary>
    /// Same rule for the value 6 in the exit-base list.
    /// </summary>
    void OnStartRollSelectedSix(bool isOn)
    {
        if (isOn)
        {
            if (!customNumbersToExitBase.Contains(6))
            {
                customNumbersToExitBase.Add(6);
            }
        }
        else
        {
            if (customNumbersToExitBase.Contains(6))
            {
                customNumbersToExitBase.Remove(6);
            }
        }
    }

    /// <summary>
    /// Same rule for the value 1 in the extra-turn list.
    /// </summary>
    void OnExtraTurnSelectedOne(bool isOn)
    {
        if (isOn)
        {
            if (!customNumbersForExtraTurn.Contains(1))
            {
                customNumbersForExtraTurn.Add(1);
            }
        }
        else
        {
            if (customNumbersForExtraTurn.Contains(1))
            {
                customNumbersForExtraTurn.Remove(1);
            }
        }
    }

    /// <summary>
    /// Same rule for the value 6 in the extra-turn list.
    /// </summary>
    void OnExtraTurnSelectedSix(bool isOn)
    {
        if (isOn)
        {
            if (!customNumbersForExtraTurn.Contains(6))
            {
                customNumbersForExtraTurn.Add(6);
            }
        }
        else
        {
            if (customNumbersForExtraTurn.Contains(6))
            {
                customNumbersForExtraTurn.Remove(6);
            }
        }
    }

    public void SelectBot(int botLvl)
    {
        // Passes the level to the CPU singleton first, then records it and highlights the matching
        // button and label.
        Core.Singleton<CPU>.Instance.SelectUserSelectedBot(botLvl);

        selectedBotLvl = botLvl;

        // Level 0 highlights botLvl4Button and level 3 highlights botLvl1Button, the reverse of
        // the button number. A level outside 0..3 changes no visuals but is still stored and
        // passed on.
        switch (botLvl)
        {
            case 0:
                botLvl1Button.image.sprite = unselectedBotImg;
                botLvl2Button.image.sprite = unselectedBotImg;
                botLvl3Button.image.sprite = unselectedBotImg;
                botLvl4Button.image.sprite = selectedBotImg;

                botOne.color = unselectedColor;
                botTwo.color = unselectedColor;
                botThree.color = unselectedColor;
                botFour.color = selectedColor;
                break;
            case 1:
                botLvl1Button.image.sprite = unselectedBotImg;
                botLvl2Button.image.sprite = unselectedBotImg;
                botLvl3Button.image.sprite = selectedBotImg;
                botLvl4Button.image.sprite = unselectedBotImg;

                botOne.color = unselectedColor;
                botTwo.color = unselectedColor;
                botThree.color = selectedColor;
                botFour.color = unselectedColor;
                break;
            case 2:
                botLvl1Button.image.sprite = unselectedBotImg;
                botLvl2Button.image.sprite = selectedBotImg;
                botLvl3Button.image.sprite = unselectedBotImg;
                botLvl4Button.image.sprite = unselectedBotImg;

                botOne.color = unselectedColor;
                botTwo.color = selectedColor;
                botThree.color = unselectedColor;
                botFour.color = unselectedColor;
                break;
            case 3:
                botLvl1Button.image.sprite = selectedBotImg;
                botLvl2Button.image.sprite = unselectedBotImg;
                botLvl3Button.image.sprite = unselectedBotImg;
                botLvl4Button.image.sprite = unselectedBotImg;

                botOne.color = selectedColor;
                botTwo.color = unselectedColor;
                botThree.color = unselectedColor;
                botFour.color = unselectedColor;
                break;
        }
    }

    public void LoadRulesOptions()
    {
        // Defaults when nothing is saved: pawn speed 0, all four dice options on, and bot level 1,
        // which highlights botLvl3Button.
        float getPawnSpeed = PlayerPrefs.GetFloat("PawnSpeed", 0f);
        bool getStartRollOne = bool.Parse(PlayerPrefs.GetString("StartRollOne", "true"));
        bool getStartRollSix = bool.Parse(PlayerPrefs.GetString("StartRollSix", "true"));
        bool getExtraRollOne = bool.Parse(PlayerPrefs.GetString("ExtraRollOne", "true"));
        bool getExtraRollSix = bool.Parse(PlayerPrefs.GetString("ExtraRollSix", "true"));
        int getBotLvl = 1;
        getBotLvl = PlayerPrefs.GetInt("BotLvl", 1);

        SelectBot(getBotLvl);

        pawnSpeedSlider.value = getPawnSpeed;
        OnStartRollSelectedOne(getStartRollOne);
        OnStartRollSelectedSix(getStartRollSix);
        OnExtraTurnSelectedOne(getExtraRollOne);
        OnExtraTurnSelectedSix(getExtraRollSix);

        // isOn is set after the direct handler calls, so the lists come out right even when a
        // toggle already held that value and fires no change event.
        startRollOne_toggle.isOn = getStartRollOne;
        startRollSix_toggle.isOn = getStartRollSix;
        extraRollOne_toggle.isOn = getExtraRollOne;
        extraRollSix_toggle.isOn = getExtraRollSix;
    }

    public void SaveRulesOptions()
    {
        // Booleans are saved as True or False by bool.ToString, which bool.Parse in
        // LoadRulesOptions reads back.
        PlayerPrefs.SetFloat("PawnSpeed", pawnSpeedSlider.value);
        PlayerPrefs.SetString("StartRollOne", startRollOne_toggle.isOn.ToString());
        PlayerPrefs.SetString("StartRollSix", startRollSix_toggle.isOn.ToString());
        PlayerPrefs.SetString("ExtraRollOne", extraRollOne_toggle.isOn.ToString());
        PlayerPrefs.SetString("ExtraRollSix", extraRollSix_toggle.isOn.ToString());
        PlayerPrefs.SetInt("BotLvl", selectedBotLvl);
        // Pawn speed maps the slider value linearly from the min speed to the max speed of the
        // current game type. With value 0.5, min 2 and max 6 it gives 0.5 * 4 + 2 = 4, and value 0
        // gives the min. Any game type other than Normal sets the Blitz speed.
        if (Core.Singleton<GameStateManager>.Instance.CurrentGameType == GameStateManager.GameType.Normal)
        {
            Core.Singleton<GamePlayManager>.Instance.pawnMoveSpeed_Classic = (pawnSpeedSlider.value * (Core.Singleton<GamePlayManager>.Instance.maxPawnMoveSpeed_Classic - Core.Singleton<GamePlayManager>.Instance.minPawnMoveSpeed_Classic)) + Core.Singleton<GamePlayManager>.Instance.minPawnMoveSpeed_Classic;
        }

        else
        {
            Core.Singleton<GamePlayManager>.Instance.pawnMoveSpeed_Blitz = (pawnSpeedSlider.value * (Core.Singleton<GamePlayManager>.Instance.maxPawnMoveSpeed_Blitz - Core.Singleton<GamePlayManager>.Instance.minPawnMoveSpeed_Blitz)) + Core.Singleton<GamePlayManager>.Instance.minPawnMoveSpeed_Blitz;
        }
    }

    void OnCustomizeClicked()
    {
        //Analytics
        Firebase.Analytics.FirebaseAnalytics.LogEvent("Rules_Opened");

        // Marking the rules as seen here stops OnEnable from showing the notification again.
        PlayerPrefs.SetString("CustomRulesShownToUser", "true");
        customRulesNotification.SetActive(false);
        customizeScreen.SetActive(true);
    }

    void OnBackCustomizeClicked()
    {
        // Exit-base numbers are checked first, so with both lists empty only that warning and its
        // star show. Rules are saved and the screen closes only when both lists hold at least one
        // number.
        if(customNumbersToExitBase.Count <= 0)
        {
            warningText.text = "Please select numbers to exit base";
            warningStar_StartRoll.SetActive(true);
            warningStar_ExtraRoll.SetActive(false);
        }
        else if(customNumbersForExtraTurn.Count <= 0)
        {
            warningText.text = "Please select numbers for extra turn";
            warningStar_StartRoll.SetActive(false);
            warningStar_ExtraRoll.SetActive(true);
        }
        else
        {
            warningText.text = string.Empty;
            warningStar_StartRoll.SetActive(false);
            warningStar_ExtraRoll.SetActive(false);

            SaveRulesOptions();
            customizeScreen.SetActive(false);
        }
    }
}
