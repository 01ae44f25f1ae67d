using Core;
using UnityEngine;
using UnityEngine.UI;

public class LossResultScreen : MonoBehaviour {
    public GameObject exitButton;
    private bool isGameStateManagerInformed;

    // Use this for initialization
    private void Awake() {
        exitButton.GetComponent<Button>().onClick.AddListener(OnExitBtnClicked);
    }

    /// <summary>
    /// Runs every time the screen is shown, so each defeat ends the game state and syncs metrics
    /// once per display.
    /// </summary>
    private void OnEnable() {
        //Turn of the Game UiScreen
        UiManager.Instance.gamePlayScreen.SetActive(false);
        //Set GameEnd to true. This is Required because the menu buttons are dependent on Game state
        GameStateManager.Instance.GameEnd();
        //Sync Metrix with Database
        Metrics.Instance.SyncWithDatabase();
    }

    /// <summary>
    /// Shows the main menu and hides this screen before leaving the online match, so the menu is
    /// already up when the disconnect runs.
    /// </summary>
    private void OnExitBtnClicked() {
        UiManager.Instance.mainScreen.SetActive(true);
        gameObject.SetActive(false);
        Multiplayer.Instance.QuitGame(Multiplayer.DisconnectReasonEnum.Quit);
    }
}
