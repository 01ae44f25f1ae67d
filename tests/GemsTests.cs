using System;
using System.IO;
using System.Linq;
using System.Threading;
using Core;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Gems besides the store: video ads, interstitials and the double roll.</summary>
	public class GemsTests
	{
		const string VideoButton = "UiManager/mainScreen/videoAdButton";
		const string RewardAds = "{\"AdPolicyManager_IsRewardAdEnabled\": true, \"AdPolicyManager_VideoAdsPerDay\": 3, \"AdPolicyManager_GemsForRewardAd\": 2, \"AdManager_EnableUnityAdSystem\": true, \"AdManager_EnableGoogleAdSystem\": true}";

		static string Gems(Session game) { return game.Text("UiManager/mainScreen/gemCountText"); }

		/// <summary>A start with these Remote Config values served (the stand-in reads them at the start's fetch).</summary>
		static Session WithRemoteConfig(string json, string folder, Func<string, Session> start)
		{
			string file = Path.Combine(Path.GetTempPath(), "ludo-remote-config-" + Guid.NewGuid() + ".json");
			File.WriteAllText(file, json);
			Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE", file);
			try { return start(folder); }
			finally { Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE", null); }
		}

		/// <summary>Serves new Remote Config values to a running game and applies them once the fetch is in
		/// (the reward's gem count, a value of its own in each call, tells when).</summary>
		static void Serve(int marker, string values)
		{
			string file = Path.Combine(Path.GetTempPath(), "ludo-remote-config-" + Guid.NewGuid() + ".json");
			File.WriteAllText(file, "{" + values + ", \"AdPolicyManager_GemsForRewardAd\": " + marker + "}");
			Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE", file);
			try
			{
				Singleton<RemoteConfig>.Instance.FetchAsync();
				Assert.True(SpinWait.SpinUntil(() => { Singleton<RemoteConfig>.Instance.ApplyUpdate(); return PlayerPrefs.GetInt("AdPolicyManager.GemsForRewardAd") == marker; }, 2000));
			}
			finally { Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE", null); }
		}

		[Fact]
		public void TheVideoAdButtonRewardsGemsUpToTheDailyCapAndNotWhileRemoteConfigLeavesItOff()
		{
			var game = Session.Named();
			Assert.False(game.Shown(VideoButton));
			game.player.Quit();

			game = WithRemoteConfig(RewardAds, game.folder, f => new Session(f));
			Assert.True(game.Shown(VideoButton));
			game.Do("tap " + VideoButton);
			Assert.Equal("22", Gems(game));
			Assert.True(game.Shown("UiManager/mainScreen/adRewardInfo"));
			Assert.Equal("You got 2 gems", game.Text("UiManager/mainScreen/adRewardInfo/videoAdRewardText"));
			game.Do("tap UiManager/mainScreen/adRewardInfo/adRewardInfoCloseButton", "tap " + VideoButton, "tap " + VideoButton);
			Assert.Equal("26", Gems(game));
			Assert.False(game.Shown(VideoButton));
			Assert.Equal(6, Wallet.Instance.GetGemsEarned(GameConfig.GemsEarnedMode.Videos));
			game.player.Quit();

			// A day after the first video of the three, the count starts again.
			PlayerPrefs.SetString("AdPolicyManager.LastAdFinishedAt", DateTime.UtcNow.AddHours(-25).Ticks.ToString());
			PlayerPrefs.Save();
			game = WithRemoteConfig(RewardAds, game.folder, f => new Session(f));
			Assert.True(game.Shown(VideoButton));
			game.Do("tap " + VideoButton);
			Assert.Equal("28", Gems(game));
			game.player.Quit();
		}

		[Fact]
		public void AfterAGameAgainstTheComputerTheMainScreenShowsAnInterstitial()
		{
			var game = Session.Named();
			game.player.Quit();
			// A player with ten games and an hour of play, as InGameAdsController asks.
			PlayerPrefs.SetString("Metrics.TotalGames", "12");
			PlayerPrefs.SetString("Metrics.TotalPlayTime", TimeSpan.FromHours(2).Ticks.ToString());
			PlayerPrefs.Save();

			game = WithRemoteConfig(RewardAds, game.folder, f => new Session(f));
			int shown = 0;
			AdManager.Instance.OnInterstitialAdShown += () => shown++;
			game.Do("tap UiManager/mainScreen/QuickPlayButton", "tap UiManager/QuickPlayScreen/playButton", "wait 2",
				"tap UiManager/gamePlayScreen/exitButton", "tap UiManager/gamePlayScreen/confirmationScreen/yesButton", "wait 2");
			Assert.Equal(0, shown);
			game.Do("tap UiManager/winnerScreen/mainMenu");
			Assert.Equal(1, shown);
			game.player.Quit();
			Assert.Equal(0, PlayerPrefs.GetInt("AdPolicyManager.GamesSinceLastInterstitialAd"));
		}

		[Fact]
		public void InterstitialsFollowTheFrequencyThePercentagesAndTheBuyersAdBlock()
		{
			var game = new Session();
			try
			{
				game.Do("wait 0.5");
				int interstitials = 0;
				AdManager.Instance.OnInterstitialAdShown += () => interstitials++;

				Serve(1, "\"AdManager_EnableGoogleAdSystem\": true, \"AdPolicyManager_PaidInterstatialAdsAppearancePercentage\": 100");
				game.Do("call Core AdPolicyManager.ShowInterstitialAd False");
				Assert.Equal(0, interstitials);   // no game since the last one
				game.Do("call Core AdPolicyManager.ShowInterstitialAd True");
				Assert.Equal(1, interstitials);
				game.Do("call Core AdPolicyManager.ShowScreenChangeInterstitialAd");
				Assert.Equal(2, interstitials);

				Serve(2, "\"AdPolicyManager_PaidInterstatialAdsAppearancePercentage\": 100");
				game.Do("call Core AdPolicyManager.ShowInterstitialAd True");
				Assert.Equal(2, interstitials);   // no network enabled to show it

				Serve(3, "\"AdManager_EnableGoogleAdSystem\": true, \"AdPolicyManager_PaidInterstatialAdsAppearancePercentage\": 0");
				game.Do("call Core AdPolicyManager.ShowInterstitialAd True");
				Assert.Equal(2, interstitials);   // 0 % paid, 0 % cross-promotion

				// The cross-promotion screen, built during the loading scene, lives on into the Game scene.
				Serve(4, "\"AdPolicyManager_PaidInterstatialAdsAppearancePercentage\": 0, \"AdPolicyManager_CrossPromotionalInterstatialAdsAppearancePercentage\": 100");
				game.Do("call Core AdPolicyManager.ShowScreenChangeInterstitialAd");
				Assert.True(game.Shown("CrossPromoScreen(Clone)"));

				Serve(5, "\"AdManager_EnableGoogleAdSystem\": true, \"AdPolicyManager_PaidInterstatialAdsAppearancePercentage\": 100");
				Wallet.Instance.IsBuyer = true;   // a player who bought anything sees none
				game.Do("call Core AdPolicyManager.ShowInterstitialAd True", "call Core AdPolicyManager.ShowScreenChangeInterstitialAd");
				Assert.Equal(2, interstitials);
			}
			finally { game.player.Quit(); }
		}

		[Fact]
		public void TheCrossPromotionWaitCountsFromTheFirstStartNotFromEachStart()
		{
			const string ShownAt = "CrossPromotionManager.LastAdShownAt";
			var game = new Session();
			Assert.False(Singleton<CrossPromotionManager>.Instance.IsAdReady());
			string firstStart = PlayerPrefs.GetString(ShownAt);
			Assert.NotEmpty(firstStart);
			game.player.Quit();

			new Session(game.folder);
			Assert.False(Singleton<CrossPromotionManager>.Instance.IsAdReady());
			Assert.Equal(firstStart, PlayerPrefs.GetString(ShownAt));
		}

		[Fact]
		public void TheDoubleRollOffersAsManyRollsAsTheGemsPayForUpToThePerGameMaximum()
		{
			var game = Session.Named();
			try
			{
				const string count = "UiManager/gamePlayScreen/Dice/doublRollCount";
				// The rolls cost 0, 2, 4, 6, 8 ... gems: 20 gems pay for five, the Remote Config maximum.
				game.Do("tap UiManager/mainScreen/QuickPlayButton", "tap UiManager/QuickPlayScreen/playButton");
				Assert.Equal("5", game.Text(count));
				game.Do("tap UiManager/gamePlayScreen/exitButton", "tap UiManager/gamePlayScreen/confirmationScreen/yesButton", "wait 2", "tap UiManager/winnerScreen/mainMenu");

				Wallet.Instance.GemCount = 5;
				game.Do("tap UiManager/mainScreen/QuickPlayButton", "tap UiManager/QuickPlayScreen/playButton");
				Assert.Equal("2", game.Text(count));
			}
			finally { game.player.Quit(); }
		}

		[Fact]
		public void TheDoubleRollSpendsRisingGemsForTwoDiceToPickFromAndShowsUnaffordableWhenGemsAreShort()
		{
			var game = Session.Named();
			PlayerPrefs.SetInt("FTUE_DoubleRoll", 3);  // the double roll's tutorial done in an earlier game
			game.Do("tap UiManager/mainScreen/QuickPlayButton", "tap UiManager/QuickPlayScreen/playButton", "wait 5");
			const string dice = "UiManager/gamePlayScreen/Dice/";
			var board = Singleton<GamePlayManager>.Instance;
			var button = game.At(dice + "doubleRollButton").GetComponent<Animator>();
			Func<bool> myRoll = () => Singleton<PlayersManager>.Instance.playerTurn == PlayersManager.Turn.Player1 && board.gameMode == GamePlayManager.GameMode.dice;
			// Plays out the user's turn with plain rolls, then waits for the computer to hand it back.
			Action nextTurn = () =>
			{
				for (int i = 0; i < 10 && Engine.WaitUntil(myRoll, 3); i++)
					game.Do("tap " + dice + "SingleDiceButton", "wait 2", "tap pawn_yellow(Clone)[0]", "tap pawn_yellow(Clone)[1]", "wait 2");
				Assert.True(Engine.WaitUntil(myRoll, 60));
			};

			nextTurn();  // the screen's first turn opens with the button hidden; it shows from the next turn on
			Assert.True(game.Shown(dice + "doubleRollButton"));
			game.Do("tap " + dice + "SingleDiceButton", "tap " + dice + "doubleRollButton");  // once rolled, no dice to pick
			Assert.False(game.Shown(dice + "doubleDice1"));
			nextTurn();
			Assert.Equal(2, button.integers["DoubleRollButtonStatus"]);  // the first double roll is free
			game.Do("tap " + dice + "doubleRollButton");
			Assert.Equal(20, Wallet.Instance.GemCount);
			var first = game.At(dice + "doubleDice1/Parent/Dice").GetComponent<Animator>().triggers.Last();
			var second = game.At(dice + "doubleDice2/Parent/Dice").GetComponent<Animator>().triggers.Last();
			Assert.NotEqual(first, second);
			Assert.Equal("4", game.Text(dice + "doublRollCount"));
			game.Do("tap " + dice + "doubleDice2");
			Assert.Equal(Array.IndexOf(new[] { "one", "two", "three", "four", "five", "six" }, second) + 1, board.diceNo);
			game.Do("tap pawn_yellow(Clone)[0]", "tap pawn_yellow(Clone)[1]");

			nextTurn();
			Assert.Equal(1, button.integers["DoubleRollButtonStatus"]);  // now it costs 2
			game.Do("tap " + dice + "doubleRollButton");
			Assert.Equal(18, Wallet.Instance.GemCount);
			game.Do("tap " + dice + "doubleDice1", "tap pawn_yellow(Clone)[0]", "tap pawn_yellow(Clone)[1]");

			Wallet.Instance.GemCount = 3;
			nextTurn();
			Assert.Equal(0, button.integers["DoubleRollButtonStatus"]);  // 4 gems needed, 3 held
			game.Do("tap " + dice + "doubleRollButton");  // rolls nothing and takes nothing
			Assert.False(game.Shown(dice + "doubleDice1"));
			Assert.Equal(3, Wallet.Instance.GemCount);
		}
	}
}
