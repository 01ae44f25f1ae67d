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
						Root<TestCases.UIManager>("UIManager");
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

		static void BuildGame()
		{
			var camera = Root<Camera>("Main Camera");
			camera.tag = "MainCamera";
			Root<AudioManager>("AudioManager");
			var ui = new GameObject("UiManager");
			Screen<MainScreenController>(ui, "mainScreen", true);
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
			Screen<FriendsGameSetup>(ui, "FriendsPlayScreen", false);
			Screen<Transform>(ui, "FPSChooseColorScreen", false);
			Screen<Transform>(ui, "GPSChooseColorScreen", false);
			Screen<GamePlayScreen>(ui, "gamePlayScreen", false);
			Screen<WinnerScreen>(ui, "winnerScreen", false);
			Screen<LossResultScreen>(ui, "resultScreen", false);
			Screen<LocalMultiplayerWinnerScreen>(ui, "localMultiPlayerWinnerScreen", false);
			Screen<StoreScreen>(ui, "storeScreen", false);
			Screen<SettingsScreen>(ui, "settingsScreen", false);
			Screen<StatsScreen>(ui, "statsScreen", false);
			Screen<ProfileScreenController>(ui, "profileScreen", false);
			Screen<LeaderScreenController>(ui, "leaderScreen", false);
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
