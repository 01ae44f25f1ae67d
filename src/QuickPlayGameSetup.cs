using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// The play-with-computer setup screen: the user picks a colour and plays against one computer
/// seat across the board, with the bot level and custom rules saved by the local setup screen.
/// </summary>
public class QuickPlayGameSetup : MonoBehaviour
{
    public Button yellowButton;
    public Button greenButton;
    public Button blueButton;
    public Button redButton;

    public Button playButton;
    public Button backButton;

    public List<int> customNumbersForExtraTurn = new List<int>();
    public List<int> customNumbersToExitBase = new List<int>();

    private Utility.ColorChoices selectedColor = Utility.ColorChoices.Yellow;

    void Awake()
    {
        yellowButton.onClick.AddListener(() => { OnColorClicked(Utility.ColorChoices.Yellow); });
        greenButton.onClick.AddListener(() => { OnColorClicked(Utility.ColorChoices.Green); });
        blueButton.onClick.AddListener(() => { OnColorClicked(Utility.ColorChoices.Blue); });
        redButton.onClick.AddListener(() => { OnColorClicked(Utility.ColorChoices.Red); });
        playButton.onClick.AddListener(OnPlayButtonClicked);
        backButton.onClick.AddListener(OnBackButtonClicked);
    }

    void OnEnable()
    {
        Core.Singleton<PlayersManager>.Instance.screenEnabledOnApplicationPause = this.gameObject;

        // The rules are kept under the same keys as LocalGameSetup keeps them, defaulting to 1 and 6.
        customNumbersToExitBase.Clear();
        customNumbersForExtraTurn.Clear();
        AddIfSet(customNumbersToExitBase, "StartRollOne", 1);
        AddIfSet(customNumbersToExitBase, "StartRollSix", 6);
        AddIfSet(customNumbersForExtraTurn, "ExtraRollOne", 1);
        AddIfSet(customNumbersForExtraTurn, "ExtraRollSix", 6);
    }

    void AddIfSet(List<int> numbers, string key, int number)
    {
        if (bool.Parse(PlayerPrefs.GetString(key, "true")))
        {
            numbers.Add(number);
        }
    }

    void OnColorClicked(Utility.ColorChoices colorChosen)
    {
        selectedColor = colorChosen;
        AudioManager.Instance.Click();
    }

    /// <summary>
    /// The user takes the chosen colour's seat and the first turn; the computer takes the seat
    /// across from it (GameConfig.opponentPosDict), and the other two seats are off.
    /// </summary>
    void OnPlayButtonClicked()
    {
        int userSeat = (int)selectedColor;
        int computerSeat = GameConfig.opponentPosDict[userSeat];

        Core.Singleton<PlayersManager>.Instance.ResetPlayersClass();
        Player[] players = Core.Singleton<PlayersManager>.Instance.players;
        for (int i = 0; i < 4; i++)
        {
            players[i].mode = PlayerMode.Off;
        }
        players[userSeat].mode = PlayerMode.Human;
        players[userSeat].name = Core.Singleton<PlayersManager>.Instance.UserName;
        players[userSeat].PlayerID = userSeat.ToString();
        players[computerSeat].mode = PlayerMode.Computer;
        players[computerSeat].name = "COMPUTER";
        players[computerSeat].PlayerID = computerSeat.ToString();

        Core.Singleton<GamePlayManager>.Instance.playerSelectedColor = selectedColor;
        Core.Singleton<PlayersManager>.Instance.playerTurn = (PlayersManager.Turn)userSeat;
        Core.Singleton<GameStateManager>.Instance.CurrentGameMode = GameStateManager.GameMode.LocalSinglePlayer;
        Core.Singleton<CPU>.Instance.SelectUserSelectedBot(PlayerPrefs.GetInt("BotLvl", 1));
        ApplyPawnSpeed();

        this.gameObject.SetActive(false);
        Core.Singleton<GamePlayManager>.Instance.isThisARematch = false;
        UiManager.Instance.gamePlayScreen.SetActive(true);

        AudioManager.Instance.Click();
    }

    /// <summary>
    /// The saved pawn speed slider value (0..1) mapped onto the current game type's speed range,
    /// as LocalGameSetup.SaveRulesOptions does.
    /// </summary>
    void ApplyPawnSpeed()
    {
        GamePlayManager gamePlayManager = Core.Singleton<GamePlayManager>.Instance;
        float pawnSpeed = PlayerPrefs.GetFloat("PawnSpeed", 0f);
        if (Core.Singleton<GameStateManager>.Instance.CurrentGameType == GameStateManager.GameType.Normal)
        {
            gamePlayManager.pawnMoveSpeed_Classic = pawnSpeed * (gamePlayManager.maxPawnMoveSpeed_Classic - gamePlayManager.minPawnMoveSpeed_Classic) + gamePlayManager.minPawnMoveSpeed_Classic;
        }
        else
        {
            gamePlayManager.pawnMoveSpeed_Blitz = pawnSpeed * (gamePlayManager.maxPawnMoveSpeed_Blitz - gamePlayManager.minPawnMoveSpeed_Blitz) + gamePlayManager.minPawnMoveSpeed_Blitz;
        }
    }

    void OnBackButtonClicked()
    {
        UiManager.Instance.mainScreen.SetActive(true);
        this.gameObject.SetActive(false);
        AudioManager.Instance.Click();
    }
}
