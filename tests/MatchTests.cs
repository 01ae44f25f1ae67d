using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class MatchTests
	{
		static PlayersManager Players { get { return Core.Singleton<PlayersManager>.Instance; } }
		static GamePlayManager Board { get { return Core.Singleton<GamePlayManager>.Instance; } }
		static Pawn PawnOf(int seat, int i) { return Players.players[seat].pawns[i].GetComponent<Pawn>(); }

		/// <summary>Starts a match against the computer with the user on the given colour.</summary>
		static Session VsComputer(string colour)
		{
			var game = Session.Named();
			game.Do("tap UiManager/mainScreen/QuickPlayButton", "tap UiManager/QuickPlayScreen/" + colour + "Button", "tap UiManager/QuickPlayScreen/playButton", "wait 5");
			return game;
		}

		[Fact]
		public void AMatchAgainstTheComputerRunsToItsResultAndTheNextOneStartsClean()
		{
			var game = Session.Named();
			long played = Core.Singleton<Metrics>.Instance.TotalOfflineVSComputerGames;
			game.Do("tap UiManager/mainScreen/QuickPlayButton", "tap UiManager/QuickPlayScreen/redButton", "tap UiManager/QuickPlayScreen/playButton", "wait 5");
			Assert.Equal(PlayerMode.Human, Players.players[3].mode);
			Assert.Equal(PlayerMode.Computer, Players.players[1].mode);
			Assert.Equal(played + 1, Core.Singleton<Metrics>.Instance.TotalOfflineVSComputerGames);

			for (int turn = 0; turn < 400 && !game.Shown("UiManager/winnerScreen"); turn++)
			{
				game.Do("tap UiManager/gamePlayScreen/Dice/SingleDiceButton", "wait 1.5");
				for (int i = 0; i < 4; i++) game.Do("tap pawn_red(Clone)[" + i + "]");
				game.Do("wait 3");
			}

			Assert.True(game.Shown("UiManager/winnerScreen"));
			var human = Players.players[3].GameResult;
			Assert.Contains(human, new[] { GameResultEnum.Winner, GameResultEnum.Loser });
			Assert.NotEqual(human, Players.players[1].GameResult);
			var winner = human == GameResultEnum.Winner ? 3 : 1;
			Assert.All(Enumerable.Range(0, 4), i => Assert.True(PawnOf(winner, i).packedPlayer));
			game.Do("tap UiManager/winnerScreen/mainMenu");
			Assert.True(game.Shown("UiManager/mainScreen"));
			game.Do("tap UiManager/mainScreen/QuickPlayButton", "tap UiManager/QuickPlayScreen/playButton", "wait 5");
			Assert.Equal(GameResultEnum.Null, Players.players[3].GameResult);
			Assert.All(Enumerable.Range(0, 4), i => Assert.Equal(PlayersManager.PawnMode.base_, PawnOf(3, i).mode));
			Assert.Equal(8, Object.FindObjectsOfType<Pawn>().Length);
		}

		[Fact]
		public void EachColourEntersAtItsStartSkipsTheOtherHomeColumnsAndWrapsRound()
		{
			VsComputer("yellow");
			Pawn yellow = PawnOf(0, 0), blue = PawnOf(2, 0);
			Assert.Equal(38, yellow.startField);
			Assert.Equal(2, blue.startField);
			yellow.targetNumberOfMoves = 10;
			blue.targetNumberOfMoves = 10;
			Assert.Equal(19, yellow.GetTargetField(13, 1));  // over red's column 14-18
			Assert.Equal(55, yellow.GetTargetField(48, 2));  // over green's column 50-54
			Assert.Equal(1, yellow.GetTargetField(67, 1));   // over blue's column 68-72, then round to 1
			Assert.Equal(68, blue.GetTargetField(67, 1));    // into its own column
			yellow.targetNumberOfMoves = 50;
			Assert.Equal(32, yellow.GetTargetField(31, 1));  // into its own column
		}

		[Fact]
		public void LandingOnARivalCapturesItOffASafeFieldAndGrantsAnotherRoll()
		{
			var game = VsComputer("yellow");
			Pawn mine = PawnOf(0, 0), rival = PawnOf(2, 0), safeRival = PawnOf(2, 1);
			Place(mine, 0, 41, 4);
			Place(rival, 2, 44, 43);
			Place(safeRival, 2, 46, 45);  // a star

			Roll(3);
			game.Do("tap pawn_yellow(Clone)[0]");
			Engine.WaitUntil(() => !mine.moving, 5);
			Assert.Equal(PlayersManager.PawnMode.base_, rival.mode);
			Assert.Equal(PlayersManager.Turn.Player1, Players.playerTurn);   // the capture grants another roll

			Roll(2);
			game.Do("tap pawn_yellow(Clone)[0]");
			Engine.WaitUntil(() => !mine.moving, 5);
			Assert.Equal(46, mine.currentField);
			Assert.Equal(PlayersManager.PawnMode.ingame, safeRival.mode);  // no capture on a safe field
			Assert.Equal(PlayersManager.Turn.Player3, Players.playerTurn);  // 2 grants no extra turn
		}

		[Fact]
		public void TheComputerPrefersACaptureToLeavingBaseAndAPawnThatCannotMoveIgnoresTheTap()
		{
			var game = Session.Named();
			PlayerPrefs.SetInt("BotLvl", 0);  // the bot that always plays its best-scored pawn
			game.Do("tap UiManager/mainScreen/QuickPlayButton", "tap UiManager/QuickPlayScreen/playButton", "wait 5");
			Place(PawnOf(0, 0), 0, 49, 12);
			Place(PawnOf(2, 0), 2, 43, 42);
			Place(PawnOf(0, 1), 0, 37, 56);  // one step from home

			Roll(6);
			game.Do("tap pawn_yellow(Clone)[1]", "wait 1");
			Assert.Equal(37, PawnOf(0, 1).currentField);    // a 6 would overshoot home: nothing moves
			Assert.Equal(GamePlayManager.GameMode.select, Board.gameMode);

			Players.playerTurn = PlayersManager.Turn.Player3;
			Roll(6);
			Assert.True(Engine.WaitUntil(() => PawnOf(0, 0).mode == PlayersManager.PawnMode.base_, 5));  // the computer took the capture
			Assert.Equal(49, PawnOf(2, 0).currentField);
			Assert.All(Enumerable.Range(1, 3), i => Assert.Equal(PlayersManager.PawnMode.base_, PawnOf(2, i).mode));
		}

		/// <summary>Puts a pawn on a field as a move would have left it.</summary>
		internal static void Place(Pawn pawn, int seat, int field, int moves)
		{
			pawn.mode = PlayersManager.PawnMode.ingame;
			pawn.currentField = field;
			pawn.targetNumberOfMoves = moves;
			pawn.safe = Board.safeFields.Contains(field);
			Board.fields[field] = seat;
			Board.fieldDictionary[field].Add(pawn.gameObject);
		}

		/// <summary>The dice shows this number, its pawns that can move take taps, and the player picks one, as after a roll.</summary>
		internal static void Roll(int number)
		{
			Board.diceNo = number;
			Board.gameMode = GamePlayManager.GameMode.select;
			UiManager.Instance.gamePlayScreen.GetComponent<GamePlayScreen>().diceObject.CheckForMove(number);
		}
	}
}
