using System;
using System.Linq;
using Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>Blitz: the 34-field board, and online the countdown that ends the match and ranks by progression.</summary>
	public class BlitzTests : IDisposable
	{
		static PlayersManager Players { get { return Singleton<PlayersManager>.Instance; } }
		static BlitzTimer Timer { get { return UnityEngine.Object.FindObjectOfType<BlitzTimer>(); } }

		public BlitzTests() { Environment.SetEnvironmentVariable("STANDIN_HTTP_SERVER", LoopbackServer.Url); }
		public void Dispose() { Environment.SetEnvironmentVariable("STANDIN_HTTP_SERVER", null); }

		/// <summary>Blitz against the bot that fills a two-player online game, the user on red.</summary>
		static Session BlitzOnline()
		{
			var game = Session.Named();
			game.Do("tap UiManager/mainScreen/normalButton");
			OnlineRandomTests.Open(game);
			game.Do("tap UiManager/GlobalPlayScreen/twoPlayer", "tap UiManager/GlobalPlayScreen/redButton", "wait 5", "tap UiManager/blitzInfoScreen/letsPlayButton");
			return game;
		}

		/// <summary>Moves the countdown on (it runs on the wall clock) to this many seconds before the end, and runs a frame.</summary>
		static void Remaining(Session game, double seconds)
		{
			Timer.gameStartTime = DateTime.UtcNow.AddMinutes(-PlayerPrefs.GetFloat("BlitzTimer", GameConfig.defautBlitzTimer)).AddSeconds(seconds);
			game.Do("wait 0.1");
		}

		/// <summary>Sets how far each seat has gone and lets the HUDs work out the progression, as after a move.</summary>
		static void Progress(params (int seat, int moves)[] seats)
		{
			foreach (var (seat, moves) in seats)
			{
				var pawn = Players.players[seat].pawns[0].GetComponent<Pawn>();
				pawn.mode = PlayersManager.PawnMode.ingame;
				pawn.targetNumberOfMoves = moves;
			}
			Singleton<GamePlayManager>.Instance.UpdateProgressionPercentage();
		}

		[Fact]
		public void ATimedMatchAlertsShowsTheLeaderEndsByTimeAndRanksByProgression()
		{
			var game = BlitzOnline();
			Assert.Equal(GameStateManager.GameType.Blitz, GameStateManager.Instance.CurrentGameType);
			Assert.Equal(GameStateManager.GameMode.OnlineRandomBot, GameStateManager.Instance.CurrentGameMode);
			Assert.Equal(10, Players.players[3].pawns[0].GetComponent<Pawn>().startField);
			Assert.True(game.Shown("UiManager/gamePlayScreen/blitzTimer"));
			game.Do("tap UiManager/gamePlayScreen/Dice/SingleDiceButton", "wait 2", "tap pawn_red_Blitz(Clone)[0]", "wait 3");

			var alerts = game.At("UiManager/gamePlayScreen/blitzTimer/blitzTimer").GetComponent<Animator>();
			Progress((3, 5), (1, 20));
			Remaining(game, 59);
			Remaining(game, 29.5);
			Assert.Equal((int)Utility.ColorChoices.Green, alerts.GetComponent<TeamLeads>().currentColour);
			Remaining(game, 10);
			Assert.Equal(new[] { "Sixty", "Thirty", "Leads", "Ten" }, alerts.triggers.Where(t => t != "Idle"));

			Remaining(game, -1);
			game.Do("wait 3");
			Assert.True(game.Shown("UiManager/winnerScreen"));
			Assert.True(Singleton<GamePlayManager>.Instance.GameTimedOut);
			Assert.Equal(GameResultEnum.Winner, Players.players[1].GameResult);
			Assert.Equal(GameResultEnum.Loser, Players.players[3].GameResult);  // the empty seats are no quitters
			var shown = game.At("UiManager/winnerScreen").GetComponentsInChildren<Text>().Select(t => t.text).ToList();
			Assert.Contains(Players.players[1].playerProgression.ToString(), shown);
		}

		[Fact]
		public void TheRankingByProgressionGivesADrawOnATieAndLeavesAQuitterOutOfTheTiers()
		{
			var game = BlitzOnline();
			Progress((3, 12), (1, 12));
			Remaining(game, 29.5);
			Assert.Equal(0, game.At("UiManager/gamePlayScreen/blitzTimer/blitzTimer").GetComponent<TeamLeads>().currentColour);  // no leader on a tie
			Remaining(game, -1);
			game.Do("wait 3");
			Assert.Equal(GameResultEnum.Draw, Players.players[3].GameResult);
			Assert.Equal(GameResultEnum.Draw, Players.players[1].GameResult);

			game = BlitzOnline();
			Progress((3, 2), (1, 12));
			Players.players[1].GameResult = GameResultEnum.Quitter;
			Remaining(game, -1);
			game.Do("wait 3");
			// A quitter is left out of the tiers: the one tier left is a draw for every seat.
			Assert.Equal(GameResultEnum.Draw, Players.players[3].GameResult);
			Assert.Equal(GameResultEnum.Draw, Players.players[1].GameResult);

			game = BlitzOnline();
			Singleton<Metrics>.Instance.CurrentWinningStreakBlitz = 2;
			Progress((1, 12));  // the user never left base, as the empty seats
			Remaining(game, -1);
			game.Do("wait 3");
			Assert.Equal(GameResultEnum.Loser, Players.players[3].GameResult);
			Assert.Equal(0, Singleton<Metrics>.Instance.CurrentWinningStreakBlitz);  // a loss ends the streak
		}
	}
}
