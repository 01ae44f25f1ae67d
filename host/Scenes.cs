// The scenes' root objects, as the Unity scenes hold them: the objects at each scene's root with their
// components, and the screens under UiManager with the controller each carries and whether it starts shown.
// Everything else that the scenes held is stood in for by the engine stand-in's placeholders.
using UnityEngine;

namespace Host
{
	public static class Scenes
	{
		public const string First = "Loading";

		public static void Build(string name)
		{
			Engine.BuildScene(() =>
			{
				switch (name)
				{
					case "Loading":
						Root<Load>("Load");
						Root<LoadingTextController>("LoadingScreen");
						break;
					case "Game":
						BuildGame();
						break;
					case "TestCases":
						BuildTestCases();
						break;
					default:
						Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
						break;
				}
			});
		}

		static GameObject Root<T>(string name) where T : Component
		{
			var go = new GameObject(name);
			go.AddComponent<T>();
			return go;
		}

		static GameObject Screen<T>(GameObject parent, string field, bool shown) where T : Component
		{
			var go = Child(parent, field);
			go.SetActive(shown);
			if (typeof(T) != typeof(Transform)) go.AddComponent<T>();
			return go;
		}

		static GameObject Child(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		/// <summary>A button's caption as the scene held it: a Text child that LabelTranslatorController translates.</summary>
		static void Label(GameObject screen, string button, string caption)
		{
			var text = Child(Child(screen, button), "Text");
			text.AddComponent<UnityEngine.UI.Text>().text = caption;
			text.AddComponent<LabelTranslatorController>();
		}

		static void Children(GameObject parent, params string[] names)
		{
			foreach (string name in names) Child(parent, name);
		}

		static void BuildTestCases()
		{
			var ui = Root<TestCases.UIManager>("UIManager");
			ui.GetComponent<TestCases.UIManager>().screens = new[]
			{
				Screen<TestCases.MainScreen>(ui, "MainScreen", true),
				Screen<TestCases.TurnBasedMultiplayer>(ui, "TurnBasedMultiplayer", false),
				Screen<TestCases.PushNotification>(ui, "PushNotification", false),
			};
		}

		static void BuildGame()
		{
			var camera = Root<Camera>("Main Camera");
			camera.tag = "MainCamera";
			Root<AudioManager>("AudioManager");
			var ui = new GameObject("UiManager");
			var main = Screen<MainScreenController>(ui, "mainScreen", true);
			Label(main, "QuickPlayButton", "PLAY WITH COMPUTER");
			Label(main, "LocalPlayButton", "LOCAL MULTIPLAYER");
			Label(main, "GlobalPlayButton", "PLAY ONLINE");
			Label(main, "PlayFriendsButton", "PLAY WITH FRIENDS");
			Label(main, "storeButton", "STORE");
			Label(main, "leaderboardButton", "LEADERBOARD");
			// The video reward popup holds its text and close button and starts hidden.
			var adRewardInfo = Child(main, "adRewardInfo");
			adRewardInfo.SetActive(false);
			Child(adRewardInfo, "videoAdRewardText");
			Child(adRewardInfo, "adRewardInfoCloseButton");
			Screen<LoginScreenController>(ui, "LoginScreen", false);
			Screen<LoginFBController>(ui, "LoginFBScreen", false);
			Screen<NameScreenController>(ui, "nameScreen", false);
			// The back button sits in a bar of its own, which the code hides on the first choice.
			var languageScreen = Screen<LanguageSelectionScreenController>(ui, "languageSelectionScreen", false);
			Child(Child(languageScreen, "backBar"), "backButton");
			Screen<QuickPlayGameSetup>(ui, "QuickPlayScreen", false);
			// The custom rules panel holds its controls, so they take taps only while it is open.
			var customizeScreen = Child(Screen<LocalGameSetup>(ui, "LocalPlayScreen", false), "customizeScreen");
			foreach (var control in new[] { "startRollOne_toggle", "startRollSix_toggle", "extraRollOne_toggle", "extraRollSix_toggle", "botLvl1Button", "botLvl2Button",
				"botLvl3Button", "botLvl4Button", "pawnSpeedSlider", "warningText", "customizeScreenBackButton" })
				Child(customizeScreen, control);
			Screen<GlobalGameSetup>(ui, "GlobalPlayScreen", false);
			// The friends screen's host/join panel and waiting panel hold their own controls.
			var friends = Screen<FriendsGameSetup>(ui, "FriendsPlayScreen", false);
			Children(Child(friends, "JoinCreateScreen"), "host", "join", "enteredRoomNo", "backButtonJoinCreateScreen");
			Children(Child(friends, "waitingScreen"), "roomName", "shareButton", "backButtonWaitingScreen", "userTile", "userTileNameText",
				"myProfilePic", "opponentTile", "thirdOpponentTile", "fourthOpponentTile");
			Screen<Transform>(ui, "FPSChooseColorScreen", false);
			Screen<Transform>(ui, "GPSChooseColorScreen", false);
			var gameScreen = Screen<GamePlayScreen>(ui, "gamePlayScreen", false);
			gameScreen.AddComponent<InGameAdsController>();
			// The blitz countdown sits on the game screen's timer.
			Child(gameScreen, "blitzTimer").AddComponent<BlitzTimer>();
			Screen<WinnerScreen>(ui, "winnerScreen", false);
			Screen<LossResultScreen>(ui, "resultScreen", false);
			Screen<LocalMultiplayerWinnerScreen>(ui, "localMultiPlayerWinnerScreen", false);
			// The purchase popup holds its caption, text and OK button and starts hidden.
			var storePopUp = Child(Screen<StoreScreen>(ui, "storeScreen", false), "acknowlegmentPopUp");
			storePopUp.SetActive(false);
			foreach (var name in new[] { "acknowlegmentPopUpCaption", "acknowlegmentPopUpText", "acknowlegmentPopUpButton" }) Child(storePopUp, name);
			var settings = Screen<SettingsScreen>(ui, "settingsScreen", false);
			Label(settings, "languageChangeButton", "LANGUAGE");
			Label(settings, "creditsButton", "CREDITS");
			Label(settings, "rulesButton", "RULES");
			Screen<StatsScreen>(ui, "statsScreen", false);
			Screen<ProfileScreenController>(ui, "profileScreen", false);
			// The board's Facebook login popup carries its own controller; the board raises it on each open.
			Screen<LeaderboardPopupController>(Screen<LeaderScreenController>(ui, "leaderScreen", false), "fbLoginPopUp", false);
			Screen<AlertScreenController>(ui, "alertScreen", false);
			Screen<ExitScreenController>(ui, "exitScreen", false);
			Screen<DoubleDiceInfoController>(ui, "doubleDiceInfoScreen", false);
			Screen<BlitzInfoScreen>(ui, "blitzInfoScreen", false);
			Screen<ForceUpdateScreen>(ui, "forceUpdateScreen", false);
			Screen<SoftUpdateScreen>(ui, "softUpdateScreen", false);
			Screen<ComingSoonController>(ui, "comingSoonScreen", false);
			Screen<ReferralScreen>(ui, "referralScreen", false);
			Screen<ReferralEarnedPendingNotificationScreen>(ui, "referralEarnedPendingNotificationScreen", false);
			Screen<UserProfileRestoreScreen>(ui, "userProfileRestoreScreen", false);
			Screen<UserProfileRestoreSelectionScreen>(ui, "userProfileRestoreSelectionScreen", false);
			Screen<InterstitialController>(ui, "interstitialPopUp", false);
			Screen<Transform>(ui, "rulesScreen", false);
			Screen<Transform>(ui, "rateUsScreen", false);
			ui.AddComponent<UiManager>();
		}
	}
}
