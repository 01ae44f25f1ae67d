/*
 * Keeps the four player records for a match, along with the local user's name and picture choice.
 * Awake creates one Player per seat and adds each to GameStateManager's Players list, and
 * ResetPlayersClass rebuilds both so they hold the same objects. The name and picture are loaded
 * from PlayerPrefs and saved back, uppercased, through their setters. The deep-link methods decide
 * whether an incoming room link ends, replaces or joins a game.
 */
using UnityEngine;
using Core;
using System;

public class PlayersManager : Singleton<PlayersManager> {

	public Player[] players;
	public GameObject screenEnabledOnApplicationPause;

	public bool winnerScreenEnabled;

	string userName=string.Empty;
	string picName=string.Empty;

	public Turn playerTurn;

	public enum PawnMode{
		base_,
		ingame,
		pack
	}

	public enum Turn{
		Player1,Player2,Player3,Player4,Null
	}

	void Awake () {

		players=new Player[4];
		for(int i=0;i<4;i++){
			players[i]=new Player();
			players[i].playerNo=i;
			Core.Singleton<GameStateManager>.Instance.Players.Add(players[i]);
		}
		userName=PlayerPrefs.GetString("UserName",string.Empty);
		// The picture name falls back to a fixed default when nothing was saved; the user name
		// falls back to an empty string.
		picName=PlayerPrefs.GetString("PicName","PP_KAPU_TYRION");

	}

	public string UserName{
		get{return userName;}
		set{userName=value.ToUpper();PlayerPrefs.SetString("UserName",userName);}
	}

	public string PicName{
		get{return picName;}
		set{picName=value.ToUpper();PlayerPrefs.SetString("PicName",picName);}
	}

	/// <summary>
	/// Destroys the pawn GameObjects of all four seats; the Player objects and their pawns arrays
	/// stay in place.
	/// </summary>
	public void ResetPlayers() {

		for(int i=0;i<4;i++){
			foreach(GameObject pawn in players[i].pawns){
				if(pawn!=null){
					Destroy(pawn);
				}
			}
		}
	}

	public void FBSignIn(){
		FacebookManager.Instance.OnFBProfileDataFetched += OnFBDataFetched;
	}

	private void OnFBDataFetched()
    {
        // Starts the leaderboard profile fetch, then stores the Facebook first name and user ID as
        // name and picture, both uppercased by the setters.
        DBWeeklyLeaderboardProfileFetcher.Instance.BeginProcessAsync();
        UserName = FacebookManager.Instance.UserFirstName;
        PicName = FacebookManager.Instance.UserID;

        if (UiManager.Instance.mainScreen.activeInHierarchy)
        {
            UiManager.Instance.mainScreen.GetComponent<MainScreenController>().nameChangeButtonAndText.text = PlayersManager.Instance.UserName.ToUpper();
			UiManager.Instance.mainScreen.GetComponent<MainScreenController>().GetProfilePic();
        }
    }

	public void ResetPlayersClass() {
		
		ResetPlayers();
		// A fresh array replaces the old records, and the shared list is cleared and refilled so
		// GameStateManager holds the new Player objects.
		players=new Player[4];
		GameStateManager.Instance.Players.Clear();
		for(int i=0;i<4;i++){
			players[i]=new Player();
			players[i].playerNo=i;
			players[i].GameResult=GameResultEnum.Null;
			players[i].PlayerID=null;
			players[i].profilePicName=null;
			players[i].playerProgression=0;
			GameStateManager.Instance.Players.Add(players[i]);
		}
	}

	public void ResetPlayersOnRematch(){
		
		ResetPlayers();
		for (int i = 0; i < 4; i++) {
			players[i].GameResult=GameResultEnum.Null;
			players[i].playerProgression=0;
		}
	}

	/// <summary>
	/// Uses the device ID from UserProfileManager unless Facebook is logged in, in which case the
	/// Facebook user ID is used.
	/// </summary>
	public string ChoosePlayerID(){
		string _userId=UserProfileManager.Instance.GetDUID();
		if(FacebookManager.Instance.IsLoggedIn()){
			_userId=FacebookManager.Instance.UserID;
		}
		return _userId;
	}

	public void OnDeepLinkRecieved(){
		
		string roomToConnect= PlayerPrefs.GetString("RoomNumberFromDeepLink",string.Empty);
		Debug.Log("Entered Current GameState: "+GameStateManager.Instance.CurrentGameState);
		Debug.Log("Entered Current GameMode: "+GameStateManager.Instance.CurrentGameMode);
		Debug.Log("Entered ISGameComplted : "+GameStateManager.Instance.IsGameCompleted);
		Debug.Log("Entered Current RoomToConnect: "+roomToConnect);
		// Inside an OnlineSpecific room there are three cases. A link to the same room clears the
		// saved link and sends the winner screen to the main menu. A different room while the
		// winner screen shows quits with NewReferral and returns to the main screen. Otherwise the
		// game quits and Photon disconnects. Outside such a room the link is joined directly.
		if(PhotonNetwork.inRoom&&(GameStateManager.Instance.CurrentGameMode==GameStateManager.GameMode.OnlineSpecific)){
			Debug.Log("Entered PhotonNetwork.room.Name: "+PhotonNetwork.room.Name);
			if(roomToConnect==PhotonNetwork.room.Name){
				Debug.Log("Entered Connected||Connecting||Connected & Ready");
				PlayerPrefs.SetString("RoomNumberFromDeepLink",string.Empty);
				if(UiManager.Instance.winnerScreen.activeInHierarchy){
					UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().OnMainMenuButtonClicked();
				}
			}else if(UiManager.Instance.winnerScreen.activeInHierarchy){
				Debug.Log("Entered else part in winnerscreen active inside playersmanager");
				UiManager.Instance.winnerScreen.SetActive(false);
				UiManager.Instance.gamePlayScreen.SetActive(false);
				Multiplayer.Instance.QuitGame(Multiplayer.DisconnectReasonEnum.NewReferral);
				UiManager.Instance.mainScreen.SetActive(true);
			}
			else{
				Debug.Log("Entered Else part in PlayersMAnaager");
				Multiplayer.Instance.QuitGame(Multiplayer.DisconnectReasonEnum.Quit);
				PhotonNetwork.Disconnect();
			}
		}else{
			Debug.Log("Entered should not come here");
			JoinDeepLink();
		}
	}

	/// <summary>
	/// Hides the screen that was up when the app paused, closes the join/create panel if it is
	/// open, opens the friends play screen at its colour step and flags the main screen for a
	/// direct join.
	/// </summary>
	public void JoinDeepLink(){

		Debug.Log("Entered Screen"+screenEnabledOnApplicationPause.name);
		screenEnabledOnApplicationPause.SetActive(false);
		if(UiManager.Instance.FriendsPlayScreen.GetComponent<FriendsGameSetup>().JoinCreateScreen.activeSelf){
			UiManager.Instance.FriendsPlayScreen.GetComponent<FriendsGameSetup>().JoinCreateScreen.SetActive(false);
		}
		Debug.Log("Entered Disable main screen enable friends play screen");
		UiManager.Instance.FriendsPlayScreen.SetActive(true);
		UiManager.Instance.FPSChooseColorScreen.GetComponent<Animator>().SetTrigger("FPSColorTrigger");
		UiManager.Instance.mainScreen.GetComponent<MainScreenController>().directJoin=true;
	}
}
