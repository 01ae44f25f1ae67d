/*
 * Drives one seat's in-game HUD: name, picture, progress percentage, life icons and colours.
 * ChangePlayerNumber binds it to a seat in PlayersManager and fills it from that seat's data.
 * OnEnable resets the lives and subscribes to GamePlayManager's progress and alert events, and
 * OnDisable removes both subscriptions. Each progress event recomputes the percentage from the
 * seat's pawns, shows it and writes it back to playerProgression. The rotated texts are optional
 * and mirror the plain ones in local multiplayer.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerHUDController : MonoBehaviour {

	public Image life1fg, life2fg, life3fg;
	public Image life1bg, life2bg, life3bg;
	public GameObject lifeContainer;

	public Font slimFont, boldFont;

	public Text percentDoneText, rotatedPercentDoneText;
	public Text playerName, rotatedPlayerName;
	public Image nameBar, arc;
	public int playerNumber;

	public GameObject highlight;

	public ChatController chatController;

	public InGamePicController InGamePic;

	/// <summary>
	/// Counts down from 3 in RemoveLife; each OnEnable restores it and all three foreground icons.
	/// </summary>
	int remainingLives = 3;

    private void OnEnable()
    {
        remainingLives = 3;
        life1fg.gameObject.SetActive(true);
        life2fg.gameObject.SetActive(true);
        life3fg.gameObject.SetActive(true);


        Core.Singleton<GamePlayManager>.Instance.OnProgressionPercentage += GamePlayManager_Instance_OnProgressionPercentage;
        Core.Singleton<GamePlayManager>.Instance.Alert += BlitzTimer_Instance_Alert;
        // Normal games use the bold font at size 55; every other game type uses the slim font at
        // size 32, on both the plain and the rotated percentage text.
        if (Core.Singleton<GameStateManager>.Instance.CurrentGameType == GameStateManager.GameType.Normal)
        {
            percentDoneText.font = boldFont;
            percentDoneText.fontSize = 55;
            if (rotatedPercentDoneText != null)
            {
                rotatedPercentDoneText.font = boldFont;
                rotatedPercentDoneText.fontSize = 55;
            }
        }
        else
        {
            percentDoneText.font = slimFont;
            percentDoneText.fontSize = 32;
            if (rotatedPercentDoneText != null)
            {
                rotatedPercentDoneText.font = slimFont;
                rotatedPercentDoneText.fontSize = 32;
            }
        }

    }

    private void BlitzTimer_Instance_Alert(string alert)
    {
        // A seat whose player is Off is empty, so it drops this handler instead of
        // animating.
        if (Core.Singleton<PlayersManager>.Instance.players[playerNumber].mode != PlayerMode.Off)
        {
            // The alert string is used directly as the Animator trigger name, so it must match a
            // trigger on the percentage text's controller.
            percentDoneText.GetComponent<Animator>().SetTrigger(alert);
            if (rotatedPercentDoneText != null)
            {
                rotatedPercentDoneText.GetComponent<Animator>().SetTrigger(alert);
            }
        }
        else
        {
            Core.Singleton<GamePlayManager>.Instance.Alert -= BlitzTimer_Instance_Alert;
        }
    }

    void GamePlayManager_Instance_OnProgressionPercentage()
    {
        if (Core.Singleton<PlayersManager>.Instance.players[playerNumber].mode != PlayerMode.Off)
        {
            // The text, the rotated text and the stored playerProgression each come from their own
            // GetPercentDone call over the same pawn data.
            percentDoneText.text = GetPercentDone().ToString() + "%";
            Core.Singleton<PlayersManager>.Instance.players[playerNumber].playerProgression = GetPercentDone();
            if (rotatedPercentDoneText != null)
            {
                rotatedPercentDoneText.text = GetPercentDone().ToString() + "%";
            }
        }
        else
        {
            Core.Singleton<GamePlayManager>.Instance.OnProgressionPercentage -= GamePlayManager_Instance_OnProgressionPercentage;
        }
    }

    /// <summary>
    /// Returns the seat's progress as a whole percentage. Each present pawn among the first four
    /// slots adds its targetNumberOfMoves, plus addedWeightForExitingBase when it is not in base_.
    /// The sum is scaled against a divisor fixed per game type, and multiplying by 100 before the
    /// integer division gives a truncated whole number.
    /// </summary>
    int GetPercentDone()
    {
        int numerator = 0;
        for (int i = 0; i < 4; i++)
        {

            if (Core.Singleton<PlayersManager>.Instance.players[playerNumber].pawns[i] != null)
            {

                numerator += Core.Singleton<PlayersManager>.Instance.players[playerNumber].pawns[i].GetComponent<Pawn>().targetNumberOfMoves;
                if (Core.Singleton<PlayersManager>.Instance.players[playerNumber].pawns[i].GetComponent<Pawn>().mode != PlayersManager.PawnMode.base_)
                {
                    numerator += GameConfig.addedWeightForExitingBase;
                }
            }
        }
        if (Core.Singleton<GameStateManager>.Instance.CurrentGameType == GameStateManager.GameType.Normal)
        {
            // Example with a weight of 3: the divisor is 228 + 12 = 240, so a numerator of 120
            // gives 12000 / 240 = 50. Other game types use 104 instead of 228.
            return (numerator * 100) / (228 + (GameConfig.addedWeightForExitingBase * 4));
        }
        else
        {
            return (numerator * 100) / (104 + (GameConfig.addedWeightForExitingBase * 4));
        }
    }

	/// <summary>
	/// Resets this HUD for seat newPlayerNumber; call it after the player data for that seat is filled in,
	/// since it reads mode, name and picture from it.
	/// </summary>
	public void ChangePlayerNumber(int newPlayerNumber){
		playerNumber=newPlayerNumber;
		gameObject.GetComponent<CanvasGroup>().alpha=1f;
		lifeContainer.gameObject.SetActive(true);
		playerName.gameObject.SetActive(true);
		percentDoneText.gameObject.SetActive(true);
		playerName.text=string.Empty;
		// The rotated texts start cleared and hidden and are only turned back on at the end for
		// local multiplayer.
		if (rotatedPlayerName!=null) {
			rotatedPlayerName.text=string.Empty;
			rotatedPlayerName.gameObject.SetActive(false);
			rotatedPercentDoneText.text=string.Empty;
			rotatedPercentDoneText.gameObject.SetActive(false);
		}

		// Lives are shown only in the three online modes, which overrides the SetActive(true) a
		// few lines above.
		if(Core.Singleton<GameStateManager>.Instance.CurrentGameMode==GameStateManager.GameMode.OnlineSpecific||Core.Singleton<GameStateManager>.Instance.CurrentGameMode==GameStateManager.GameMode.OnlineRandom||Core.Singleton<GameStateManager>.Instance.CurrentGameMode==GameStateManager.GameMode.OnlineRandomBot)
		 {
		 	lifeContainer.gameObject.SetActive(true);
		 }else{
		 	lifeContainer.gameObject.SetActive(false);
		 }

		// An Off seat keeps an empty name and hides its picture and lives. Otherwise the
		// uppercased name and the picture data are copied into InGamePic before SetUpPicture runs.
		if(Core.Singleton<PlayersManager>.Instance.players[playerNumber].mode!=PlayerMode.Off){
			playerName.text=Core.Singleton<PlayersManager>.Instance.players[playerNumber].name.ToUpper();
			InGamePic.picNameToUse=Core.Singleton<PlayersManager>.Instance.players[playerNumber].profilePicName;
			InGamePic.userID=Core.Singleton<PlayersManager>.Instance.players[playerNumber].PlayerID;
			InGamePic.SetUpPicture();
			InGamePic.gameObject.SetActive(true);
		} else {
			gameObject.GetComponent<CanvasGroup>().alpha=1f;
			lifeContainer.gameObject.SetActive(false);
			InGamePic.gameObject.SetActive(false);
		}
		
        if (Core.Singleton<PlayersManager>.Instance.players[playerNumber].mode != PlayerMode.Off)
        {
            percentDoneText.text = "0%";
        }
        else
        {
            percentDoneText.text = string.Empty;
        }
        // In local multiplayer with rotated texts, the already filled name and percentage are
        // copied over and the plain texts are hidden. This step must therefore stay after those
        // texts are set.
        if (Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer && rotatedPlayerName != null)
        {
            rotatedPlayerName.text = playerName.text;
            playerName.gameObject.SetActive(false);
            rotatedPlayerName.gameObject.SetActive(true);
            rotatedPercentDoneText.text = percentDoneText.text;
            percentDoneText.gameObject.SetActive(false);
            rotatedPercentDoneText.gameObject.SetActive(true);
        }

	}

	/// <summary>
	/// The foreground colour goes to the name bar, the arc and the life icons; the background
	/// colour goes only to the three life backgrounds.
	/// </summary>
	public void SetColor(GamePlayScreen.ColorCombo colorToBe){

		nameBar.color=colorToBe.fgColor;
		arc.color=colorToBe.fgColor;
		life1fg.color=colorToBe.fgColor;
		life2fg.color=colorToBe.fgColor;
		life3fg.color=colorToBe.fgColor;
		life1bg.color=colorToBe.bgColor;
		life2bg.color=colorToBe.bgColor;
		life3bg.color=colorToBe.bgColor;

	}

	/// <summary>
	/// Each call takes one life and hides the matching icon: life1fg at 2, life2fg at 1, life3fg at
	/// 0. Calls past zero keep counting down, hide nothing and return the negative count.
	/// </summary>
	public int RemoveLife(){
		remainingLives=remainingLives-1;
		if(remainingLives==2){
			life1fg.gameObject.SetActive(false);
		}
		if(remainingLives==1){
			life2fg.gameObject.SetActive(false);
		}
		if(remainingLives==0){
			life3fg.gameObject.SetActive(false);
		}
		Debug.Log("remainingLives : "+remainingLives);
		return remainingLives;
	}

	public void ShowChat(ChatEmojiEnum chatEmojiToShow){
		if(chatController!=null){
			chatController.ShowChatMsg(chatEmojiToShow);
		}
	}

    /// <summary>
    /// Undoes the two subscriptions made in OnEnable, so a disabled HUD no longer reacts to
    /// progress or alerts.
    /// </summary>
    private void OnDisable()
    {
        Core.Singleton<GamePlayManager>.Instance.OnProgressionPercentage -= GamePlayManager_Instance_OnProgressionPercentage;
        Core.Singleton<GamePlayManager>.Instance.Alert -= BlitzTimer_Instance_Alert;
    }
}
