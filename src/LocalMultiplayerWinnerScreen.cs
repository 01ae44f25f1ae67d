using Core;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;

public class LocalMultiplayerWinnerScreen : MonoBehaviour {
    public Button mainMenu;
    public GameObject winnerContainer;
    public GameObject firstRunnerUpContainer;
    public GameObject secondRunnerUpContainer;
    public GameObject looserContainer;
    public GameObject shareButton;
    private bool isGameStateManagerInformed;
    public Color[] UiColors;
    public Sprite[] banner;
    public VerticalLayoutGroup verticalGroup;
    private int totalPLayers;

    // Use this for initialization
    private void Awake() {
        mainMenu.GetComponent<Button>().onClick.AddListener(OnMainMenuButtonClicked);
        shareButton.GetComponent<Button>().onClick.AddListener(OnShareButtonClicked);
    }

    private void OnEnable() {
        //Turn of the Game UiScreen
        UiManager.Instance.gamePlayScreen.SetActive(false);
        //Set GameEnd to true. This is Required because the menu buttons are dependent on Game state
        GameStateManager.Instance.GameEnd();
        //Sync Metrix with Database
        Metrics.Instance.SyncWithDatabase();

        //Turn off all containers
        winnerContainer.SetActive(false);
        firstRunnerUpContainer.SetActive(false);
        secondRunnerUpContainer.SetActive(false);
        looserContainer.SetActive(false);

        totalPLayers = 0;
        for (var i = 0; i < 4; i++) {
            if (PlayersManager.Instance.players[i].GameResult != GameResultEnum.Winner) {
                continue;
            }

            winnerContainer.SetActive(true);

            winnerContainer.transform.Find("WinnerName").GetComponent<Text>().text =
                PlayersManager.Instance.players[i].name;
            winnerContainer.transform.Find("NameBGWinner").GetComponent<Image>().color = UiColors[i];
            winnerContainer.transform.Find("RightBannerWinner").GetComponent<Image>().sprite = banner[i];
            winnerContainer.transform.Find("LeftBannerWinner").GetComponent<Image>().sprite = banner[i];

            var stat = "Winner";
            switch (i) {
                case 0:
                    stat = "Yellow Wins";
                    break;
                case 1:
                    stat = "Green Wins";
                    break;
                case 2:
                    stat = "Blue Wins";
                    break;
                case 3:
                    stat = "Red Wins";
                    break;
            }

            winnerContainer.transform.Find("WinStatBox").GetComponent<Text>().text = stat;

            if (PlayersManager.Instance.players[i].mode == PlayerMode.Computer) {
                FirebaseAnalytics.LogEvent("BotLvl" + CPU.Instance.botRank + "_Local_Win");
            }

            totalPLayers++;
        }

        for (var i = 0; i < 4; i++) {
            if (PlayersManager.Instance.players[i].GameResult != GameResultEnum.FirstRunnerUp) {
                continue;
            }

            firstRunnerUpContainer.SetActive(true);
            firstRunnerUpContainer.transform.Find("FirstRunnerUpName").GetComponent<Text>().text =
                PlayersManager.Instance.players[i].name;
            firstRunnerUpContainer.transform.Find("NameBGFirstRunnerUp").GetComponent<Image>().color = UiColors[i];

            totalPLayers++;
        }

        for (var i = 0; i < 4; i++) {
            if (PlayersManager.Instance.players[i].GameResult != GameResultEnum.SecondRunnerUp) {
                continue;
            }

            secondRunnerUpContainer.SetActive(true);
            secondRunnerUpContainer.transform.Find("SecondRunnerUpName").GetComponent<Text>().text =
                PlayersManager.Instance.players[i].name;
            secondRunnerUpContainer.transform.Find("NameBGSecondRunnerUp").GetComponent<Image>().color = UiColors[i];

            totalPLayers++;
        }

        for (var i = 0; i < 4; i++) {
            if (PlayersManager.Instance.players[i].GameResult != GameResultEnum.Loser) {
                continue;
            }

            looserContainer.SetActive(true);
            looserContainer.transform.FindChild("LoserName").GetComponent<Text>().text =
                PlayersManager.Instance.players[i].name;
            looserContainer.transform.Find("NameBGLoser").GetComponent<Image>().color = UiColors[i];

            totalPLayers++;
        }

        AudioManager.Instance.WinnerScreen();

        if (totalPLayers == 2) {
            verticalGroup.spacing = 102f;
        }
        else {
            verticalGroup.spacing = 32f;
        }
    }

    // Update is called once per frame
    private void Update() {
#if UNITY_ANDROID
        //If Back button on mobile is clicked, Quit to Main Menu
        if (Input.GetKeyDown(KeyCode.Escape)) {
            OnMainMenuButtonClicked();
        }
#endif
    }

    private void OnMainMenuButtonClicked() {
        PlayersManager.Instance.ResetPlayers();
        UiManager.Instance.mainScreen.SetActive(true);
        gameObject.SetActive(false);

        AudioManager.Instance.Click();
    }

    private void OnDisable() {
    }

    private void OnShareButtonClicked() {
        NativeShare.Instance.ShareScreenshotWithText();
        AudioManager.Instance.Click();
    }
}
