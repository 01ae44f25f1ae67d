/*
 * Shows the end-of-game results screen, builds one banner per player in rank order, runs the
 * rematch and revenge exchange, and awards trophies. OnEnable reads each player's GameResult from
 * PlayersManager and clones winnerBanner for every seat, grouped by rank. It chooses which trophy,
 * draw and rematch controls appear, and in random online modes it scores the local player's
 * result. Multiplayer sync events, button handlers, Update and bot coroutines then move the
 * rematch panels between invite, waiting and info states. They share the timer, the accept counter
 * and the accepted-player list, and all of these are reset in OnEnable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using Facebook.Unity;

/// <summary>
/// Unity component for the results screen. Awake subscribes it to Multiplayer events once, and
/// every later OnEnable rebuilds the banners and resets the rematch state.
/// </summary>
public class WinnerScreen : MonoBehaviour
{
    public GameObject title;
    public GameObject rematchButton;
    public GameObject revengeButton;
    public GameObject rematchText;
    public GameObject revengeText;
    public GameObject rematchInvitePanel;
    public GameObject rematchWaitingPanel;
    public GameObject rematchInfoPanel;
    public GameObject rematchAcceptButton;
    public GameObject rematchDeclineButton;
    public GameObject rematchPanelOKButton;
    public Text challengerName;
    public Text challengeeName;
    /// <summary>
    /// Set while the rematch countdown runs; Update drains timer only while this is true.
    /// </summary>
    public bool startTimer;
    /// <summary>
    /// Length of the rematch countdown in seconds. Update takes 1/rematchCountdown of the fill away
    /// per second, so 10 makes the bar empty after about ten seconds.
    /// </summary>
    public float rematchCountdown;
    /// <summary>
    /// Countdown fill fraction, from 1 down toward 0, copied into both countdown images. It is
    /// reset to 1 whenever a countdown ends or is cancelled.
    /// </summary>
    public float timer;
    public Image challengerCountdownFill;
    public Image challengeeCountdownFill;
    public GameObject playerLeftInfo;
    public Button mainMenu;
    public GameObject shareButton;
    /// <summary>
    /// Banner sprites indexed by colour position 0 to 3, in the same order as UiColors and
    /// playerChat.
    /// </summary>
    public Sprite[] banner;
    public Color[] UiColors;
    public GameObject meChatButton;
    /// <summary>
    /// Name of the last winner or tied player found while the banners are built; "COMPUTER" when a
    /// tied seat has no name.
    /// </summary>
    string winner;
    string loser;
    public GameObject trophy;
    public GameObject draw;
    bool drawFirstPlayerfilled;
    public GameObject trophyShine;
    public GameObject winnerText;
    /// <summary>
    /// Set whenever rematch must no longer be offered: non-online modes, a leaver, a sent, accepted
    /// or declined request, or the bot timeout.
    /// </summary>
    public bool disableRematchButton;
    string opponentName = string.Empty;
    public GameObject trophyAlternative;
    public GameObject leavesL;
    public GameObject leavesR;
    public GameObject winnerBanner;
    public GameObject looserBanner;
    public GameObject firstRunnerUp;
    public GameObject secondRunnerUp;
    /// <summary>
    /// Seconds a bot opponent waits before it is treated as gone; OnEnable sets it to 10 and copies
    /// it into time.
    /// </summary>
    public float disconnectTimer;
    /// <summary>
    /// Counts down from disconnectTimer in Update for two-player bot games.
    /// </summary>
    public float time;
    /// <summary>
    /// Stops Update from simulating the bot leaving more than once per showing.
    /// </summary>
    bool isBotDisconnected;
    /// <summary>
    /// Once the local player asks for a rematch, the bot leave countdown in Update stops.
    /// </summary>
    bool rematchRequestSent;
    public bool canDisplayRevengeRematchButton, canDisplayPercentage;
    int numberOfBanners;
    /// <summary>
    /// Rematch acceptances counted so far. A restart happens when it equals the integer value of
    /// Multiplayer.NoOfPlayers plus one.
    /// </summary>
    int numberOfPlayersAcceptedRematch;
    /// <summary>
    /// Real time at which the app was paused, compared on resume in OnApplicationPause.
    /// </summary>
    float timerForBackGround;
    /// <summary>
    /// Per-rank counts filled while banners are built. numberOfWinners also counts draws and
    /// two-player unresolved seats, and it selects the Blitz score split.
    /// </summary>
    int numberOfWinners, numberOfFirstrunnerups, numberOfSecondrunnerups, numberOfLoosers;
    /// <summary>
    /// Banners cloned in OnEnable, in display order; DisplayScores reads it and OnDisable destroys
    /// its entries.
    /// </summary>
    List<GameObject> resultBanners = new List<GameObject>();
    /// <summary>
    /// Players who have asked for or accepted a rematch. When the countdown ends, Update uses it to
    /// find someone who did not answer.
    /// </summary>
    List<Player> playersAcceptedRematch = new List<Player>();

    /// <summary>
    /// Trophy amounts per rank, set by ScoreIncrementor and shown by DisplayScores. They stay 0
    /// when no rule applies.
    /// </summary>
    int winnerScore, firstRunnerupScore, secondRunnerupScore, drawScore;

    public Button infoButton;
    public Button closeInfoPopUpButton;

    public GameObject infoPopUp;

    public VerticalLayoutGroup verticalLayout;
    public float friendsModeSpacing;
    public float globalModeDrawSpacing;
    public float globalModeSpacing;

    public int trophyPresentTopPad;

    public int trophyAbsentTopPad;

    /// <summary>
    /// Player count of the last random online game, read from PlayerPrefs (default 2). It only
    /// gates the bot leave countdown.
    /// </summary>
    int noOfPlayers;

    public WinChatController winChat;

    /// <summary>
    /// Each seat's chat emoji display, indexed by colour position and filled as each banner is
    /// created.
    /// </summary>
    public GameObject[] playerChat = new GameObject[4];

    public GameObject rays;
    // Use this for initialization
    void Awake()
    {
        // Listeners are added in Awake, which runs once, so enabling the screen again does not add
        // them twice. Rematch and revenge both go to the same request handler.
        mainMenu.GetComponent<Button>().onClick.AddListener(OnMainMenuButtonClicked);
        shareButton.GetComponent<Button>().onClick.AddListener(OnShareButtonClicked);
        rematchButton.GetComponent<Button>().onClick.AddListener(OnRematchRequestSendClicked);
        revengeButton.GetComponent<Button>().onClick.AddListener(OnRematchRequestSendClicked);
        rematchAcceptButton.GetComponent<Button>().onClick.AddListener(OnRematchAccept);
        rematchDeclineButton.GetComponent<Button>().onClick.AddListener(OnRematchDecline);
        rematchPanelOKButton.GetComponent<Button>().onClick.AddListener(OnOKButtonClicked);

        // These subscriptions stay in place while the screen is hidden, so each handler first
        // returns when the object is inactive.
        Multiplayer.Instance.OnSync += Core_Multiplayer_Instance_OnSync;
        Multiplayer.Instance.OnOtherPlayerQuit += Core_Multiplayer_Instance_OnPlayerQuit;
        Multiplayer.Instance.OnSelfDisconnect += Core_Multiplayer_Instance_OnSelfDisconnect;

        infoButton.onClick.AddListener(OnInfoClicked);
        closeInfoPopUpButton.onClick.AddListener(OnInfoCloseClicked);
    }

    void OnEnable()
    {
        // Registers this screen with PlayersManager as the one shown at application pause.
        PlayersManager.Instance.screenEnabledOnApplicationPause = this.gameObject;
        winnerScore = 0;
        firstRunnerupScore = 0;
        secondRunnerupScore = 0;
        drawScore = 0;
        // Only the list is cleared here; OnDisable already destroyed the previous banners.
        resultBanners.Clear();
        // Hides the gameplay screen's confirmation dialog so it does not stay open behind the
        // results.
        UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().confirmationScreen.SetActive(false);
        isBotDisconnected = false;
        rematchRequestSent = false;
        // The bot leave countdown starts at 10 seconds each time the screen opens.
        disconnectTimer = 10f;
        time = disconnectTimer;
        drawFirstPlayerfilled = false;
        timer = 1f;
        meChatButton.SetActive(true);
        rematchInvitePanel.SetActive(false);
        rematchWaitingPanel.SetActive(false);
        rematchInfoPanel.SetActive(false);
        playerLeftInfo.SetActive(false);
        playerLeftInfo.GetComponent<Text>().text = string.Empty;
        rematchButton.SetActive(false);
        revengeButton.SetActive(false);
        rematchText.SetActive(false);
        revengeText.SetActive(false);
        startTimer = false;
        disableRematchButton = false;
        draw.SetActive(false);
        // Default visuals assume no winner. The winner and draw loops below switch to the trophy
        // or the draw art when such seats exist.
        trophyAlternative.SetActive(true);
        trophy.SetActive(false);
        trophyShine.SetActive(false);
        title.SetActive(false);
        leavesL.SetActive(false);
        leavesR.SetActive(false);
        numberOfPlayersAcceptedRematch = 0;
        playersAcceptedRematch.Clear();
        numberOfWinners = 0;
        numberOfFirstrunnerups = 0;
        numberOfSecondrunnerups = 0;
        numberOfLoosers = 0;

        infoPopUp.SetActive(false);

        // At most one bot coroutine starts, even when several seats are bots; it handles every bot
        // seat itself.
        for (int i = 0; i < 4; i++)
        {
            if (PlayersManager.Instance.players[i].mode == PlayerMode.MultiplayerBot)
            {
                StartCoroutine(MultiplayerBotAcceptMatch());
                break;
            }
        }
        print("canDisplayRevengeRematchButton " + canDisplayRevengeRematchButton);
        // Read from PlayerPrefs, not from Multiplayer.NoOfPlayers, so it holds the count saved for
        // random online games.
        noOfPlayers = PlayerPrefs.GetInt("onlineRandomNumberOfPlayers", 2);

        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific)
        {
            verticalLayout.spacing = friendsModeSpacing;
        }
        else
        {
            verticalLayout.spacing = globalModeSpacing;
        }

        // Rematch and revenge controls exist only in online modes, and only when
        // canDisplayRevengeRematchButton is set or the game is a two-player one. Otherwise
        // disableRematchButton is set.
        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
        {
            infoButton.gameObject.SetActive(true);

            // A local Winner or Draw is offered "rematch" with revengeText; a loss is offered
            // "revenge" with rematchText. Only the rematch case puts winChat into rematch mode.
            if (PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult == GameResultEnum.Winner || PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult == GameResultEnum.Draw)
            {
                if (canDisplayRevengeRematchButton || Multiplayer.Instance.NoOfPlayers == Multiplayer.NoOfPlayersGame.Two)
                {
                    rematchButton.SetActive(true);
                    winChat.isRematchMode = true;
                    revengeText.SetActive(true);
                }
                else
                {
                    disableRematchButton = true;
                }
            }
            else
            {
                if (canDisplayRevengeRematchButton || Multiplayer.Instance.NoOfPlayers == Multiplayer.NoOfPlayersGame.Two)
                {
                    revengeButton.SetActive(true);
                    rematchText.SetActive(true);
                }
                else
                {
                    disableRematchButton = true;
                }
            }
        }
        else
        {
            infoButton.gameObject.SetActive(false);
            rematchButton.SetActive(false);
            revengeButton.SetActive(false);
            disableRematchButton = true;
        }

        // Draws do not count here; only first, second and third places add to
        // TotalWinsWithoutRating.
        if (PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult == GameResultEnum.Winner || PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult == GameResultEnum.FirstRunnerUp || PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult == GameResultEnum.SecondRunnerUp)
        {
            Core.Singleton<Metrics>.Instance.TotalWinsWithoutRating++;
        }

        // The game is marked ended before banners and scores are worked out.
        GameStateManager.Instance.GameEnd();
        AudioManager.Instance.WinnerScreen();

        // Builds a seat order that starts at the local player's colour and wraps at 4. Example:
        // selected colour 2 gives arrayOfPos = [2, 3, 0, 1], so within each rank the local
        // player's banner comes first.
        int j = (int)GamePlayManager.Instance.playerSelectedColor;
        int[] arrayOfPos = new int[4];
        for (int i = 0; i < 4; i++)
        {
            arrayOfPos[i] = j;
            j++;
            if (j == 4) { j = 0; }
        }

        // Banners are built in fixed rank order: winners, first runners-up, second runners-up,
        // draws, undetermined, then losers and quitters. Their place in resultBanners follows this order,
        // and DisplayScores walks resultBanners in the same order.
        for (int i = 0; i < 4; i++)
        {
            if (PlayersManager.Instance.players[arrayOfPos[i]].GameResult == GameResultEnum.Winner)
            {
                numberOfWinners++;
                // Every banner, whatever its rank, is cloned from winnerBanner under the same
                // parent. Only the rotation is copied from the rank's template object.
                GameObject resultBanner = Instantiate(winnerBanner, winnerBanner.transform.parent, false);
                resultBanner.transform.localRotation = winnerBanner.transform.localRotation;
                resultBanner.SetActive(true);
                string progression = string.Empty;
                // Progression text is shown only in Blitz games when canDisplayPercentage is set;
                // otherwise it stays empty.
                if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz && canDisplayPercentage)
                {
                    progression = PlayersManager.Instance.players[arrayOfPos[i]].playerProgression.ToString();
                }
                else
                {
                    progression = string.Empty;
                }
                print("winner loop");
                int colorPos = 0;
                string sentence = "Winner";


                colorPos = arrayOfPos[i];

                // Only the first winner gets a colour sentence from its seat: 0 Yellow, 1 Green, 2
                // Blue, 3 Red. Any further winner keeps "Winner".
                if (numberOfWinners <= 1)
                {
                    switch (colorPos)
                    {
                        case 0:
                            sentence = "Yellow Wins";
                            break;
                        case 1:
                            sentence = "Green Wins";
                            break;
                        case 2:
                            sentence = "Blue Wins";
                            break;
                        case 3:
                            sentence = "Red Wins";
                            break;
                    }
                }

                string position = string.Empty;

                // Rank numbers such as " 1. " come before the name only in games with more than
                // two players.
                if (Multiplayer.Instance.NoOfPlayers != Multiplayer.NoOfPlayersGame.Two)
                {
                    position = " 1. ";
                }
                resultBanner.GetComponent<BannerContainer>().SetName(position + PlayersManager.Instance.players[arrayOfPos[i]].name, progression, sentence);
                // gameResult 1 tells DisplayScores to show winnerScore on this banner.
                resultBanner.GetComponent<BannerContainer>().gameResult = 1;
                resultBanner.transform.Find("NameBG").GetComponent<Image>().color = UiColors[arrayOfPos[i]];
                resultBanner.transform.Find("ScoreContainer").GetComponent<Image>().color = UiColors[arrayOfPos[i]];
                resultBanner.transform.Find("RightBanner").GetComponent<Image>().sprite = banner[arrayOfPos[i]];
                resultBanner.transform.Find("LeftBanner").GetComponent<Image>().sprite = banner[arrayOfPos[i]];
                resultBanners.Add(resultBanner);
                // A winner with an empty name leaves the winner field as it was.
                if (PlayersManager.Instance.players[arrayOfPos[i]].name != string.Empty)
                {
                    winner = PlayersManager.Instance.players[arrayOfPos[i]].name;
                }

                playerChat[arrayOfPos[i]] = resultBanner.GetComponent<BannerContainer>().chatDisplay.gameObject;

                trophy.SetActive(true);
                trophyShine.SetActive(true);
                trophyAlternative.SetActive(false);
                title.SetActive(true);
                leavesL.SetActive(true);
                leavesR.SetActive(true);
                // Friends and local single-player games show the alternative trophy without title
                // or leaves; other modes show the full trophy, shine, title and leaves.
                if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer)
                {
                    trophyAlternative.SetActive(true);
                    trophy.SetActive(false);
                    trophyShine.SetActive(false);
                    title.SetActive(false);
                    leavesL.SetActive(false);
                    leavesR.SetActive(false);
                }
                else
                {
                    trophy.SetActive(true);
                    trophyShine.SetActive(true);
                    trophyAlternative.SetActive(false);
                    title.SetActive(true);
                    leavesL.SetActive(true);
                    leavesR.SetActive(true);
                }
                draw.SetActive(false);
            }
        }

        for (int i = 0; i < 4; i++)
        {
            if (PlayersManager.Instance.players[arrayOfPos[i]].GameResult == GameResultEnum.FirstRunnerUp)
            {
                numberOfFirstrunnerups++;
                GameObject resultBanner = Instantiate(winnerBanner, winnerBanner.transform.parent, false);
                // The clone gets firstRunnerUp's rotation, and gameResult 2 later shows
                // firstRunnerupScore.
                resultBanner.transform.localRotation = firstRunnerUp.transform.localRotation;
                resultBanner.SetActive(true);
                string progression = string.Empty;
                if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz && canDisplayPercentage)
                {
                    progression = PlayersManager.Instance.players[arrayOfPos[i]].playerProgression.ToString();
                }
                else
                {
                    progression = string.Empty;
                }
                print("FirstRunnerUpLoop");
                string position = string.Empty;
                if (Multiplayer.Instance.NoOfPlayers != Multiplayer.NoOfPlayersGame.Two)
                {
                    position = " 2. ";
                }

                resultBanner.GetComponent<BannerContainer>().SetName(position + PlayersManager.Instance.players[arrayOfPos[i]].name, progression, "SECOND");
                resultBanner.GetComponent<BannerContainer>().gameResult = 2;
                resultBanner.transform.Find("NameBG").GetComponent<Image>().color = UiColors[arrayOfPos[i]];
                resultBanner.transform.Find("ScoreContainer").GetComponent<Image>().color = UiColors[arrayOfPos[i]];
                resultBanner.transform.Find("RightBanner").GetComponent<Image>().sprite = banner[arrayOfPos[i]];
                resultBanner.transform.Find("LeftBanner").GetComponent<Image>().sprite = banner[arrayOfPos[i]];
                resultBanners.Add(resultBanner);
                draw.SetActive(false);

                playerChat[arrayOfPos[i]] = resultBanner.GetComponent<BannerContainer>().chatDisplay.gameObject;
            }
        }

        for (int i = 0; i < 4; i++)
        {
            if (PlayersManager.Instance.players[arrayOfPos[i]].GameResult == GameResultEnum.SecondRunnerUp)
            {
                numberOfSecondrunnerups++;
                GameObject resultBanner = Instantiate(winnerBanner, winnerBanner.transform.parent, false);
                // Third place uses secondRunnerUp's rotation; gameResult 3 later shows
                // secondRunnerupScore.
                resultBanner.transform.localRotation = secondRunnerUp.transform.localRotation;
                resultBanner.SetActive(true);
                string progression = string.Empty;
                if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz && canDisplayPercentage)
                {
                    progression = PlayersManager.Instance.players[arrayOfPos[i]].playerProgression.ToString();
                }
                else
                {
                    progression = string.Empty;
                }
                print("secondRunnerUpLoop");
                string position = string.Empty;
                if (Multiplayer.Instance.NoOfPlayers != Multiplayer.NoOfPlayersGame.Two)
                {
                    position = " 3. ";
                }
                resultBanner.GetComponent<BannerContainer>().SetName(position + PlayersManager.Instance.players[arrayOfPos[i]].name, progression, "THIRD");
                resultBanner.GetComponent<BannerContainer>().gameResult = 3;
                resultBanner.transform.Find("NameBG").GetComponent<Image>().color = UiColors[arrayOfPos[i]];
                resultBanner.transform.Find("ScoreContainer").GetComponent<Image>().color = UiColors[arrayOfPos[i]];
                resultBanner.transform.Find("RightBanner").GetComponent<Image>().sprite = banner[arrayOfPos[i]];
                resultBanner.transform.Find("LeftBanner").GetComponent<Image>().sprite = banner[arrayOfPos[i]];
                resultBanners.Add(resultBanner);
                draw.SetActive(false);

                playerChat[arrayOfPos[i]] = resultBanner.GetComponent<BannerContainer>().chatDisplay.gameObject;
            }
        }

        for (int i = 0; i < 4; i++)
        {
            if (PlayersManager.Instance.players[arrayOfPos[i]].GameResult == GameResultEnum.Draw)
            {
                // A draw adds to numberOfWinners. This count picks the Blitz score split, so
                // a two-way draw scores like two winners.
                numberOfWinners++;
                GameObject resultBanner = Instantiate(winnerBanner, winnerBanner.transform.parent, false);
                resultBanner.transform.localRotation = winnerBanner.transform.localRotation;
                resultBanner.SetActive(true);
                string progression = string.Empty;
                if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz && canDisplayPercentage)
                {
                    progression = PlayersManager.Instance.players[arrayOfPos[i]].playerProgression.ToString();
                }
                else
                {
                    progression = string.Empty;
                }
                print("tie loop");
                resultBanner.GetComponent<BannerContainer>().SetName(PlayersManager.Instance.players[arrayOfPos[i]].name, progression, "TIE");
                // A tied seat shares winnerScore through gameResult 1, like a winner.
                resultBanner.GetComponent<BannerContainer>().gameResult = 1;
                resultBanner.transform.Find("NameBG").GetComponent<Image>().color = UiColors[arrayOfPos[i]];
                resultBanner.transform.Find("ScoreContainer").GetComponent<Image>().color = UiColors[arrayOfPos[i]];
                resultBanner.transform.Find("RightBanner").GetComponent<Image>().sprite = banner[arrayOfPos[i]];
                resultBanner.transform.Find("LeftBanner").GetComponent<Image>().sprite = banner[arrayOfPos[i]];
                resultBanners.Add(resultBanner);
                if (PlayersManager.Instance.players[arrayOfPos[i]].name != string.Empty)
                {
                    winner = PlayersManager.Instance.players[arrayOfPos[i]].name;
                }
                else
                {
                    winner = "COMPUTER";
                }

                playerChat[arrayOfPos[i]] = resultBanner.GetComponent<BannerContainer>().chatDisplay.gameObject;

                // The draw loop runs after the winner loop, so when draws exist the draw art
                // replaces any trophy set earlier.
                trophy.SetActive(false);
                draw.SetActive(true);
                trophyShine.SetActive(false);
                title.SetActive(true);
                leavesL.SetActive(false);
                leavesR.SetActive(false);
                trophyAlternative.SetActive(false);
            }
        }

        for (int i = 0; i < 4; i++)
        {
            // An unresolved seat gets a banner only when it has a PlayerID and the game is not
            // local multiplayer, which leaves out unused seats.
            if (PlayersManager.Instance.players[arrayOfPos[i]].GameResult == GameResultEnum.Null &&
               PlayersManager.Instance.players[arrayOfPos[i]].PlayerID != null && GameStateManager.Instance.CurrentGameMode != GameStateManager.GameMode.LocalMultiPlayer)
            {
                GameObject resultBanner = Instantiate(winnerBanner, winnerBanner.transform.parent, false);
                resultBanner.transform.localRotation = looserBanner.transform.localRotation;
                resultBanner.SetActive(true);
                string progression = string.Empty;
                if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz && canDisplayPercentage)
                {
                    progression = PlayersManager.Instance.players[arrayOfPos[i]].playerProgression.ToString();
                }
                else
                {
                    progression = string.Empty;
                }
                print("null loop");

                int colorPos = 0;
                string sentence = "Winner";
                colorPos = arrayOfPos[i];

                switch (colorPos)
                {
                    case 0:
                        sentence = "Yellow Wins";
                        break;
                    case 1:
                        sentence = "Green Wins";
                        break;
                    case 2:
                        sentence = "Blue Wins";
                        break;
                    case 3:
                        sentence = "Red Wins";
                        break;
                }

                // In a two-player game an unresolved seat is shown as a colour winner and
                // counted in numberOfWinners. Otherwise it shows "UNDETERMINED" and its score is
                // "-".
                if (Multiplayer.Instance.NoOfPlayers == Multiplayer.NoOfPlayersGame.Two)
                {
                    resultBanner.GetComponent<BannerContainer>().SetName(PlayersManager.Instance.players[arrayOfPos[i]].name, progression, sentence);
                    numberOfWinners++;
                    resultBanner.GetComponent<BannerContainer>().gameResult = 1;
                }
                else
                {
                    resultBanner.GetComponent<BannerContainer>().SetName(PlayersManager.Instance.players[arrayOfPos[i]].name, progression, "UNDETERMINED");
                    // gameResult 5 makes DisplayScores show "-".
                    resultBanner.GetComponent<BannerContainer>().gameResult = 5;
                }

                resultBanner.transform.Find("NameBG").GetComponent<Image>().color = UiColors[arrayOfPos[i]];
                resultBanner.transform.Find("ScoreContainer").GetComponent<Image>().color = UiColors[arrayOfPos[i]];
                resultBanner.transform.Find("RightBanner").GetComponent<Image>().sprite = banner[arrayOfPos[i]];
                resultBanner.transform.Find("LeftBanner").GetComponent<Image>().sprite = banner[arrayOfPos[i]];
                resultBanners.Add(resultBanner);
                draw.SetActive(false);

                playerChat[arrayOfPos[i]] = resultBanner.GetComponent<BannerContainer>().chatDisplay.gameObject;
            }
        }

        for (int i = 0; i < 4; i++)
        {
            // Losers and quitters share one loop, so both appear last.
            if (PlayersManager.Instance.players[arrayOfPos[i]].GameResult == GameResultEnum.Loser ||
                PlayersManager.Instance.players[arrayOfPos[i]].GameResult == GameResultEnum.Quitter)
            {
                numberOfLoosers++;
                print("looser loop");
                GameObject resultBanner = Instantiate(winnerBanner, winnerBanner.transform.parent, false);
                resultBanner.transform.localRotation = looserBanner.transform.localRotation;
                resultBanner.SetActive(true);
                string progression = string.Empty;
                if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz && canDisplayPercentage)
                {
                    progression = PlayersManager.Instance.players[arrayOfPos[i]].playerProgression.ToString();
                }
                else
                {
                    progression = string.Empty;
                }

                if (PlayersManager.Instance.players[arrayOfPos[i]].name != string.Empty)
                {
                    string position = string.Empty;
                    // A quitter gets no rank number, and two-player games get none either. A named
                    // loser is " 4. " in four-player games and " 3. " in three-player games.
                    if (Multiplayer.Instance.NoOfPlayers == Multiplayer.NoOfPlayersGame.Four && PlayersManager.Instance.players[arrayOfPos[i]].GameResult != GameResultEnum.Quitter)
                    {
                        position = " 4. ";
                    }
                    if (Multiplayer.Instance.NoOfPlayers == Multiplayer.NoOfPlayersGame.Three && PlayersManager.Instance.players[arrayOfPos[i]].GameResult != GameResultEnum.Quitter)
                    {
                        position = " 3. ";
                    }

                    resultBanner.GetComponent<BannerContainer>().SetName(position + PlayersManager.Instance.players[arrayOfPos[i]].name, progression, "NICE TRY !");
                    // gameResult 4 shows a score of "0".
                    resultBanner.GetComponent<BannerContainer>().gameResult = 4;
                }
                else
                {
                    // A seat with no name is shown as the computer, and this branch does not set
                    // gameResult.
                    resultBanner.GetComponent<BannerContainer>().SetName("COMPUTER", progression, "LOSER");
                }
                resultBanner.transform.Find("NameBG").GetComponent<Image>().color = UiColors[arrayOfPos[i]];
                resultBanner.transform.Find("ScoreContainer").GetComponent<Image>().color = UiColors[arrayOfPos[i]];
                resultBanner.transform.Find("RightBanner").GetComponent<Image>().sprite = banner[arrayOfPos[i]];
                resultBanner.transform.Find("LeftBanner").GetComponent<Image>().sprite = banner[arrayOfPos[i]];
                resultBanners.Add(resultBanner);
                draw.SetActive(false);

                playerChat[arrayOfPos[i]] = resultBanner.GetComponent<BannerContainer>().chatDisplay.gameObject;
            }
        }

        // Online modes only: playerTurnDict maps the local network player number to a colour
        // position, and that seat's chat Animator becomes the target of the local chat button.
        if (GameStateManager.Instance.CurrentGameMode != GameStateManager.GameMode.LocalMultiPlayer && GameStateManager.Instance.CurrentGameMode != GameStateManager.GameMode.LocalSinglePlayer)
        {
            print("PlayerNo" + Core.Multiplayer.Instance.playerNo);
            print(Multiplayer.Instance.playerTurnDict[Multiplayer.Instance.playerNo]);
            meChatButton.GetComponent<WinChatController>().chatEmojiDisplayArea = playerChat[(int)Multiplayer.Instance.playerTurnDict[Multiplayer.Instance.playerNo]].GetComponent<Animator>();
        }

        // Stops the gameplay screen's internet-check coroutine, if one is running, now that the
        // game is over.
        if (UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().checkinternet != null)
        {
            StopCoroutine(UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().checkinternet);
        }

        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
        {
            // This must run after all banner loops, because the Blitz split depends on
            // numberOfWinners counted there. Only random online games award trophies.
            ScoreIncrementor(PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult);
        }

        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
        {
            // Stored as a string and read with bool.Parse; the default "false" makes the info
            // popup open on the first random online result, and then the flag is saved as "true".
            bool firstOnlineGame = bool.Parse(PlayerPrefs.GetString("FirstOnlineGame", "false"));
            if (!firstOnlineGame)
            {
                OnInfoClicked();
                PlayerPrefs.SetString("FirstOnlineGame", "true");
            }
        }

        // Runs after ScoreIncrementor so that the trophy totals changed there are part of this
        // sync.
        Core.Singleton<Metrics>.Instance.SyncWithDatabase();

        // trophy is active only when a winner banner was built in a mode other than friends or
        // local single-player, and no draw turned it off. Rays and top padding follow it.
        if (trophy.activeInHierarchy)
        {
            rays.SetActive(true);
            verticalLayout.padding.top = trophyPresentTopPad;
        }
        else
        {
            rays.SetActive(false);
            verticalLayout.padding.top = trophyAbsentTopPad;
        }
    }

    /// <summary>
    /// Handles the back key, the rematch countdown and the bot leave countdown each frame.
    /// </summary>
    void Update()
    {
        // Escape closes the topmost dialog first: invite (counted as a decline), then info, then
        // help. It goes to the main menu only when no rematch wait or countdown is running.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (rematchInvitePanel.activeSelf)
            {
                OnRematchDecline();
            }
            else if (rematchInfoPanel.activeSelf)
            {
                OnOKButtonClicked();
            }
            else if (infoPopUp.activeSelf)
            {
                OnInfoCloseClicked();
            }
            else if (!rematchWaitingPanel.activeSelf && !startTimer)
            {
                OnMainMenuButtonClicked();
            }
        }

        if (startTimer)
        {
            // Fill falls by Time.deltaTime / rematchCountdown each frame. Example:
            // rematchCountdown 5 at 60 fps takes about 0.0033 per frame and goes below zero after
            // about five seconds.
            timer = timer - (1.0f / (rematchCountdown)) * Time.deltaTime;
            challengerCountdownFill.fillAmount = timer;
            challengeeCountdownFill.fillAmount = timer;
            if (timer < 0f)
            {
                // When an invite times out it is dropped and the rematch buttons are hidden, with
                // nothing sent to the network.
                if (rematchInvitePanel.activeSelf)
                {
                    rematchInvitePanel.SetActive(false);
                    timer = 1;
                    challengerCountdownFill.fillAmount = 1f;
                    challengeeCountdownFill.fillAmount = 1f;
                    rematchButton.SetActive(false);
                    revengeButton.SetActive(false);
                    startTimer = false;
                }
                else if (rematchWaitingPanel.activeSelf)
                {
                    foreach (var player in playersAcceptedRematch)
                    {
                        print(player.name);
                    }
                    // When waiting runs out, anyone in playersPlaying missing from
                    // playersAcceptedRematch has not answered, and the first such player is named
                    // on the info panel.
                    var playersNotAccepted = GamePlayManager.Instance.playersPlaying.Except(playersAcceptedRematch).ToList();
                    if (playersNotAccepted.Count > 0)
                    {
                        var challengeePlayerName = playersNotAccepted[0].name.ToString();
                        challengeeName.text = challengeePlayerName;
                    }
                    rematchWaitingPanel.SetActive(false);
                    rematchInfoPanel.SetActive(true);
                    rematchButton.SetActive(false);
                    revengeButton.SetActive(false);
                    timer = 1;
                    challengerCountdownFill.fillAmount = 1f;
                    challengeeCountdownFill.fillAmount = 1f;
                    startTimer = false;
                }
            }
        }

        // In two-player bot games, if the local player sends no rematch request within
        // disconnectTimer seconds, the bot is treated as having left and the quit handler runs
        // once.
        if (noOfPlayers <= 2 && GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot && !isBotDisconnected && !rematchRequestSent)
        {
            time -= Time.deltaTime;
            if (time < 0)
            {
                Debug.Log("Disbale Rematch");
                disableRematchButton = true;
                isBotDisconnected = true; //bot disconnected so dont call this function again.
                Core_Multiplayer_Instance_OnPlayerQuit(opponentName);
            }
        }
    }

    /// <summary>
    /// Reacts to room property updates. "Turn" names the sending player, and the other keys say
    /// what that player did.
    /// </summary>
    void Core_Multiplayer_Instance_OnSync(ExitGames.Client.Photon.Hashtable properties)
    {
        if (!this.gameObject.activeInHierarchy) { return; }
        if (properties.ContainsKey("Turn"))
        {
            // The sender's network turn number becomes a colour position through playerTurnDict,
            // and that is stored as currentTurn for the lookups below.
            Multiplayer.Instance.currentTurn = (int)Multiplayer.Instance.playerTurnDict[(int)properties["Turn"]];

            // Acceptances are counted before the sender check, so the local player's own accept is
            // counted as well. The restart fires only on the update that brings the count to the
            // target.
            if (properties.ContainsKey("RematchAccept"))
            {
                numberOfPlayersAcceptedRematch++;
                playersAcceptedRematch.Add(PlayersManager.Instance.players[Multiplayer.Instance.currentTurn]);
                if (numberOfPlayersAcceptedRematch == (int)Multiplayer.Instance.NoOfPlayers + 1)
                {
                    startTimer = false;
                    RestartGame();
                }
            }

            // Chat, requests and declines are handled only when they come from another player.
            if ((int)properties["Turn"] != Multiplayer.Instance.playerNo)
            {
                if (properties.ContainsKey("Chat"))
                {
                    int chatTurn = (int)Multiplayer.Instance.playerTurnDict[(int)properties["Turn"]];
                    playerChat[chatTurn].SetActive(true);
                    // The emoji value is read from the room's custom properties, cast to
                    // ChatEmojiEnum, and its name is used as the Animator trigger.
                    playerChat[chatTurn].GetComponent<Animator>().SetTrigger(((ChatEmojiEnum)(int)PhotonNetwork.room.customProperties["Chat"]).ToString());

                }
                if (properties.ContainsKey("RematchRequest"))
                {
                    var challengerName = PlayersManager.Instance.players[Multiplayer.Instance.currentTurn].name.ToString();
                    // The challenger counts as already accepted, so it is not named as a
                    // non-responder when the countdown ends.
                    playersAcceptedRematch.Add(PlayersManager.Instance.players[Multiplayer.Instance.currentTurn]);
                    // Names are cut to 8 characters to fit the invite text.
                    this.challengerName.text = shorten(challengerName, 8) + " wants a";
                    rematchInvitePanel.SetActive(true);
                    rematchWaitingPanel.SetActive(false);
                    rematchInfoPanel.SetActive(false);
                    UiManager.Instance.gamePlayScreen.SetActive(false);
                    startTimer = true;
                }
                else if (properties.ContainsKey("RematchDecline"))
                {
                    timer = 1;
                    startTimer = false;
                    var challengeeName = PlayersManager.Instance.players[Multiplayer.Instance.currentTurn].name.ToString();
                    this.challengeeName.text = shorten(challengeeName, 8);
                    rematchInvitePanel.SetActive(false);
                    rematchWaitingPanel.SetActive(false);
                    rematchInfoPanel.SetActive(true);
                    rematchButton.SetActive(false);
                    revengeButton.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Runs when another player leaves, and also from Update for a simulated bot leave. It closes
    /// every rematch panel, stops the countdown, hides chat and blocks rematch.
    /// </summary>
    void Core_Multiplayer_Instance_OnPlayerQuit(string playerName)
    {
        if (!this.gameObject.activeInHierarchy) { return; }
        rematchButton.SetActive(false);
        revengeButton.SetActive(false);
        rematchInvitePanel.SetActive(false);
        rematchWaitingPanel.SetActive(false);
        rematchInfoPanel.SetActive(false);
        timer = 1;
        startTimer = false;
        // With an empty name the existing leaver text is kept, and the label is still shown.
        if (playerName != string.Empty)
        {
            playerLeftInfo.GetComponent<Text>().text = playerName.ToUpper() + " has disconnected";
        }
        playerLeftInfo.SetActive(true);
        meChatButton.SetActive(false);
        disableRematchButton = true;
        foreach (var resultBanner in resultBanners)
        {
            resultBanner.GetComponent<BannerContainer>().SetChatDisplay(false);
        }
    }

    /// <summary>
    /// Handles the local player losing connection. Only the listed reasons change the screen; for
    /// any other reason the screen is left alone.
    /// </summary>
    void Core_Multiplayer_Instance_OnSelfDisconnect(string Name)
    {
        print("disconnecting");
        if (!this.gameObject.activeInHierarchy) { return; }
        switch (Multiplayer.Instance.DisconnectReason)
        {
            case Multiplayer.DisconnectReasonEnum.None:
            case Multiplayer.DisconnectReasonEnum.Quit:
            case Multiplayer.DisconnectReasonEnum.OutOfFocus:
            case Multiplayer.DisconnectReasonEnum.Timeout:
                rematchButton.SetActive(false);
                revengeButton.SetActive(false);
                // The internet message is written only when no leaver text is set, so a leaver's
                // name stays shown.
                if (playerLeftInfo.GetComponent<Text>().text == string.Empty)
                {
                    playerLeftInfo.GetComponent<Text>().text = "Disconnected! Please check internet settings.";
                }
                playerLeftInfo.SetActive(true);
                meChatButton.SetActive(false);
                foreach (var resultBanner in resultBanners)
                {
                    resultBanner.GetComponent<BannerContainer>().SetChatDisplay(false);
                }
                break;
        }
    }

    /// <summary>
    /// Shared by the rematch and revenge buttons; both start the waiting panel and countdown.
    /// </summary>
    void OnRematchRequestSendClicked()
    {
        UiManager.Instance.gamePlayScreen.SetActive(false);
        rematchRequestSent = true;

        // Against a random bot nothing is sent over the network; BotAcceptMatch decides the answer
        // locally.
        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
        {
            startTimer = true;
            rematchWaitingPanel.SetActive(true);
            rematchInfoPanel.SetActive(false);
            StartCoroutine(BotAcceptMatch());
        }
        else
        {
            // The local player counts as accepted before the request goes out, so the
            // end-of-countdown check does not list them.
            playersAcceptedRematch.Add(PlayersManager.Instance.players[(int)GamePlayManager.Instance.playerSelectedColor]);
            Multiplayer.Instance.SendRematchRequest();
            startTimer = true;
            rematchWaitingPanel.SetActive(true);
            rematchInfoPanel.SetActive(false);
        }
        disableRematchButton = true;
        Core.Singleton<Metrics>.Instance.TotalRematchRequestsSent++;
    }

    /// <summary>
    /// Simulates a bot's answer after 2 to 7 seconds: an even chance to restart at once, otherwise
    /// the info panel names the opponent from GameConfig.opponentPosDict as having declined.
    /// </summary>
    IEnumerator BotAcceptMatch()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 7f));
        startTimer = false;
        timer = 1;
        float rand = UnityEngine.Random.Range(0f, 1f);
        if (rand >= 0.5f)
        {
            RestartGame();
        }
        else
        {
            var challengeeName = PlayersManager.Instance.players[GameConfig.opponentPosDict[(int)GamePlayManager.Instance.playerSelectedColor]].name.ToString();
            this.challengeeName.text = challengeeName;
            rematchInvitePanel.SetActive(false);
            rematchWaitingPanel.SetActive(false);
            rematchInfoPanel.SetActive(true);
            rematchButton.SetActive(false);
            revengeButton.SetActive(false);
        }
    }

    /// <summary>
    /// Started from OnEnable when any seat is a multiplayer bot, so bot seats count toward the
    /// rematch acceptances.
    /// </summary>
    IEnumerator MultiplayerBotAcceptMatch()
    {
        int numberOfHumanPlayers = 0;
        for (int i = 0; i < 4; i++)
        {
            if (PlayersManager.Instance.players[i].mode == PlayerMode.Human)
            {
                numberOfHumanPlayers++;
            }
        }

        // With a single human, the bots accept together after 2 to 7 seconds with an even chance.
        // Each bot raises the counter, and the restart check runs before that bot is added to the
        // list.
        if (numberOfHumanPlayers == 1)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 7f));
            float rand = UnityEngine.Random.Range(0f, 1f);
            if (rand >= 0.5f)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (PlayersManager.Instance.players[i].mode == PlayerMode.MultiplayerBot)
                    {
                        numberOfPlayersAcceptedRematch++;
                        if (numberOfPlayersAcceptedRematch == (int)Multiplayer.Instance.NoOfPlayers + 1)
                        {
                            startTimer = false;
                            RestartGame();
                        }
                        playersAcceptedRematch.Add(PlayersManager.Instance.players[i]);
                    }
                }
            }
        }
        else
        {
            // With more than one human the bots accept at once, and the restart is left to OnSync
            // when the humans' accepts bring the count to the target.
            for (int i = 0; i < 4; i++)
            {
                if (PlayersManager.Instance.players[i].mode == PlayerMode.MultiplayerBot)
                {
                    numberOfPlayersAcceptedRematch++;
                    playersAcceptedRematch.Add(PlayersManager.Instance.players[i]);
                }
            }
        }
    }

    /// <summary>
    /// Sends the accept and shows the waiting panel; the restart itself happens in OnSync once
    /// every accept has been counted.
    /// </summary>
    void OnRematchAccept()
    {
        Multiplayer.Instance.AcceptRematch();
        rematchInvitePanel.SetActive(false);
        Core.Singleton<Metrics>.Instance.TotalRematchRequestsAccepted++;
        disableRematchButton = true;
        rematchWaitingPanel.SetActive(true);
    }

    /// <summary>
    /// Tells the others of the decline, closes the invite, and hides both rematch buttons for the
    /// rest of this showing.
    /// </summary>
    void OnRematchDecline()
    {
        Multiplayer.Instance.DeclineRematch();
        rematchInvitePanel.SetActive(false);
        rematchButton.SetActive(false);
        revengeButton.SetActive(false);
        timer = 1;
        disableRematchButton = true;
        startTimer = false;
    }

    void OnOKButtonClicked()
    {
        rematchInfoPanel.SetActive(false);
    }

    /// <summary>
    /// Public so other code can leave the results screen. The screens are switched before QuitGame
    /// is called with the Quit reason.
    /// </summary>
    public void OnMainMenuButtonClicked()
    {
        Debug.Log("Entered MainMenu button in Winner screen");
        UiManager.Instance.mainScreen.SetActive(true);
        UiManager.Instance.gamePlayScreen.SetActive(false);
        rematchInfoPanel.SetActive(false);
        rematchInvitePanel.SetActive(false);
        UiManager.Instance.winnerScreen.SetActive(false);
        Multiplayer.Instance.QuitGame(Multiplayer.DisconnectReasonEnum.Quit);
        AudioManager.Instance.Click();

    }

    /// <summary>
    /// Public entry for other code to report a leaver by name. It hides the rematch buttons and the
    /// chat, but it does not close panels or stop the countdown.
    /// </summary>
    public void DisplayLeaverText(string leaverName)
    {
        var name = leaverName.ToUpper();
        playerLeftInfo.GetComponent<Text>().text = name + " has disconnected";
        playerLeftInfo.SetActive(true);
        rematchButton.SetActive(false);
        revengeButton.SetActive(false);
        playerLeftInfo.SetActive(true);
        meChatButton.SetActive(false);
        foreach (var resultBanner in resultBanners)
        {
            resultBanner.GetComponent<BannerContainer>().SetChatDisplay(false);
        }
    }

    /// <summary>
    /// Banners are cloned again on every OnEnable, so they are destroyed here to stop them piling
    /// up. The resultBanners list itself is cleared in OnEnable.
    /// </summary>
    void OnDisable()
    {
        if (resultBanners != null)
        {
            foreach (var resultBanner in resultBanners)
            {
                Destroy(resultBanner);
            }
        }
    }

    /// <summary>
    /// Shares a screenshot through the NativeShare component, then plays the click sound.
    /// </summary>
    void OnShareButtonClicked()
    {
        NativeShare.Instance.ShareScreenshotWithText();
        AudioManager.Instance.Click();
    }

    /// <summary>
    /// Resets the players for a rematch, gives the first turn to the seat mapped from turn 0, and
    /// reopens the gameplay screen. The results screen is not deactivated here.
    /// </summary>
    void RestartGame()
    {
        PlayersManager.Instance.ResetPlayersOnRematch();
        PlayersManager.Instance.playerTurn = Multiplayer.Instance.playerTurnDict[0];
        GamePlayManager.Instance.isThisARematch = true;
        UiManager.Instance.gamePlayScreen.SetActive(true);
    }

    /// <summary>
    /// Cuts a string to at most maxLength characters. Example: "ABCDEFGHIJ" with 8 gives
    /// "ABCDEFGH", and a 5-character string comes back unchanged.
    /// </summary>
    private string shorten(string inputStr, int maxLength)
    {
        string shortenedStr;
        if (inputStr.Length > maxLength) { shortenedStr = inputStr.Substring(0, maxLength); }
        else { shortenedStr = inputStr; }
        return shortenedStr;
    }

    /// <summary>
    /// Bot games only: if the app stayed in the background longer than
    /// PhotonNetwork.BackgroundTimeout seconds, rematch is hidden and a disconnect alert is shown.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
        {
            if (isPaused)
            {
                timerForBackGround = Time.realtimeSinceStartup;
            }
            else
            {
                if (Time.realtimeSinceStartup - timerForBackGround > PhotonNetwork.BackgroundTimeout)
                {
                    revengeButton.SetActive(false);
                    rematchButton.SetActive(false);
                    UiManager.Instance.alertScreen.gameObject.SetActive(true);
                    UiManager.Instance.alertScreen.DisplayMessage("You are disconnected from game");
                }
            }
        }
    }

    /// <summary>
    /// Sets per-rank trophy amounts for the mode and player count, awards the local player's share,
    /// and updates the trophy metrics before starting DisplayScores.
    /// </summary>
    void ScoreIncrementor(GameResultEnum mygameResult)
    {
        // Normal games give 2 to a two-player winner, or 6/4/2 in four-player games. A
        // three-player Normal game sets nothing, so every amount stays 0.
        if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Normal)
        {
            if (Multiplayer.Instance.NoOfPlayers == Multiplayer.NoOfPlayersGame.Two)
            {
                winnerScore = 2;
            }
            else if (Multiplayer.Instance.NoOfPlayers == Multiplayer.NoOfPlayersGame.Four)
            {
                winnerScore = 6;
                firstRunnerupScore = 4;
                secondRunnerupScore = 2;
            }

        }
        else if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz)
        {
            // Two-player Blitz gives 1 for a win; drawScore is set too, but a draw is scored
            // through winnerScore below.
            if (Multiplayer.Instance.NoOfPlayers == Multiplayer.NoOfPlayersGame.Two)
            {
                winnerScore = 1;
                drawScore = 1;
            }
            else
            {
                // The Blitz split shrinks as the number of winners grows. Example: one
                // winner gives 3/2/1, two give 2/1, three or four give 2 each.
                switch (numberOfWinners)
                {
                    case 1:
                        winnerScore = 3;
                        firstRunnerupScore = 2;
                        secondRunnerupScore = 1;
                        break;
                    case 2:
                        winnerScore = 2;
                        firstRunnerupScore = 1;
                        break;
                    case 3:
                    case 4:
                        winnerScore = 2;
                        break;
                }
            }
        }

        int score = 0;
        switch (mygameResult)
        {
            case (GameResultEnum.Winner):
            // Draw earns the same as Winner; losers and quitters keep 0.
            case (GameResultEnum.Draw):
                score = winnerScore;
                break;
            case (GameResultEnum.FirstRunnerUp):
                score = firstRunnerupScore;
                break;
            case (GameResultEnum.SecondRunnerUp):
                score = secondRunnerupScore;
                break;
            case (GameResultEnum.Loser):
            case (GameResultEnum.Quitter):
                break;
        }

        // Only a positive score reaches the weekly leaderboard and the trophy counters. It goes to
        // Trophies when signed in to Facebook and to OfflineTrophies otherwise, and
        // TotalTrophiesFirebase is rebuilt as their sum.
        if (score > 0)
        {
            Core.DatabaseWeeklyLeaderboard.Instance.UpdateWinsForTheCurrentLeaderboardWeek(score);
            if (Core.FacebookManager.Instance.IsLoggedIn())
            {
                Core.Singleton<Metrics>.Instance.Trophies += score;
            }
            else
            {
                Core.Singleton<Metrics>.Instance.OfflineTrophies += score;
            }
            Core.Singleton<Metrics>.Instance.WeeklyHighScore += score;

            Core.Singleton<Metrics>.Instance.TotalTrophiesFirebase = Core.Singleton<Metrics>.Instance.Trophies + Core.Singleton<Metrics>.Instance.OfflineTrophies;
        }

        // Per-type and per-count totals are added even when score is 0; three-player games add to
        // neither player-count total.
        if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz)
        {
            Core.Singleton<Metrics>.Instance.TotalTrophyBlitz += score;
        }

        if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Normal)
        {
            Core.Singleton<Metrics>.Instance.TotalTrophyClassic += score;
        }

        if (Multiplayer.Instance.NoOfPlayers == Multiplayer.NoOfPlayersGame.Two)
        {
            Core.Singleton<Metrics>.Instance.TotalTrophy2P += score;
        }

        if (Multiplayer.Instance.NoOfPlayers == Multiplayer.NoOfPlayersGame.Four)
        {
            Core.Singleton<Metrics>.Instance.TotalTrophy4P += score;
        }

        StartCoroutine(DisplayScores());
    }

    /// <summary>
    /// Only ScoreIncrementor starts this, so banners show scores only in random online modes.
    /// </summary>
    IEnumerator DisplayScores()
    {
        // Scores appear one second after the screen opens, then one banner every 0.1 s in resultBanners
        // order. The null check covers banners destroyed in OnDisable during the wait.
        yield return new WaitForSeconds(1);
        for (int i = 0; i < resultBanners.Count; i++)
        {
            yield return new WaitForSeconds(0.1f);
            if (resultBanners[i] != null)
            {
                // The banner's gameResult code chooses the text: 1 to 3 show the matching rank
                // amount with "+", 4 shows "0", 5 shows "-", and any other value leaves the score
                // unset.
                switch (resultBanners[i].GetComponent<BannerContainer>().gameResult)
                {
                    case (1):
                        resultBanners[i].GetComponent<BannerContainer>().SetScore("+" + winnerScore.ToString());
                        break;
                    case (2):
                        resultBanners[i].GetComponent<BannerContainer>().SetScore("+" + firstRunnerupScore.ToString());
                        break;
                    case (3):
                        resultBanners[i].GetComponent<BannerContainer>().SetScore("+" + secondRunnerupScore.ToString());
                        break;
                    case (4):
                        resultBanners[i].GetComponent<BannerContainer>().SetScore("0");
                        break;
                    case (5):
                        resultBanners[i].GetComponent<BannerContainer>().SetScore("-");
                        break;
                }

            }
        }
    }

    /// <summary>
    /// Opened from the info button and, on the first random online game, by OnEnable itself.
    /// </summary>
    void OnInfoClicked()
    {
        infoPopUp.SetActive(true);
    }

    void OnInfoCloseClicked()
    {
        infoPopUp.SetActive(false);
    }
}
