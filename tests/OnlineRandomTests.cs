/*
 * Covers the online random mode. Each test sets STANDIN_HTTP_SERVER to the loopback server's URL
 * and opens the online screen through Open, which waits until the server has seen two more
 * requests, then picks a player count and a colour. With nobody else joining, two players start a
 * bot game played offline, while four players leave the master client to seat multiplayer bots.
 * LastPawnsOneStepFromHome rewrites pawn and board state directly so a match ends within a few
 * rolls, and the tests compare Metrics counters before and after. Dispose clears both variables so
 * a refused connection does not carry over to later tests.
 */
using System;
using System.Linq;
using Core;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The online random game on the Photon stand-in: nobody else joins, so the game's own bots fill the seats.</summary>
	public class OnlineRandomTests : IDisposable
	{
		const string Online = "UiManager/GlobalPlayScreen";
		static PlayersManager Players { get { return Singleton<PlayersManager>.Instance; } }
		static GamePlayManager Board { get { return Singleton<GamePlayManager>.Instance; } }
		static Metrics Stats { get { return Singleton<Metrics>.Instance; } }

		public OnlineRandomTests() { Environment.SetEnvironmentVariable("STANDIN_HTTP_SERVER", LoopbackServer.Url); }  // the colour pick first checks the connection
		public void Dispose() { Environment.SetEnvironmentVariable("STANDIN_HTTP_SERVER", null); Environment.SetEnvironmentVariable("PHOTON_REFUSE_CONNECTION", null); }

		/// <summary>Opens the online screen once its connection check has come back from the server (in real time).</summary>
		internal static void Open(Session game)
		{
			// The request count is read before the tap, so only requests from this opening are
			// counted.
			int asked = LoopbackServer.Requests;
			game.Do("tap UiManager/mainScreen/GlobalPlayButton");
			// Polls until at least two new requests have arrived and fails the test if they never
			// do.
			Assert.True(LeaderboardTests.Until(() => LoopbackServer.Requests >= asked + 2));
		}

		static Session StartOnline(string players, string colour)
		{
			var game = Session.Named();
			Open(game);
			// players is "two" or "four" and colour a button prefix, giving paths such as
			// GlobalPlayScreen/fourPlayer and GlobalPlayScreen/greenButton.
			game.Do("tap " + Online + "/" + players + "Player", "tap " + Online + "/" + colour + "Button");
			return game;
		}

		/// <summary>Each player has three pawns home and the last one step from it: who rolls a 1 first finishes first.</summary>
		static void LastPawnsOneStepFromHome()
		{
			// One field index per seat, indexed by seat.
			var lastField = new[] { 37, 55, 73, 19 };
			foreach (var pawn in UnityEngine.Object.FindObjectsOfType<Pawn>())
			{
				// Finds the seat whose pawn list holds this pawn's GameObject; a Pawn owned by no
				// seat gives -1, and the indexing below throws.
				int seat = Array.FindIndex(Players.players, p => p.pawns.Contains(pawn.gameObject));
				// Pawns 0 to 2 of each seat are marked packed, and only pawn 3 stays in play.
				if (pawn.gameObject != Players.players[seat].pawns[3]) { pawn.mode = PlayersManager.PawnMode.pack; pawn.packedPlayer = true; continue; }
				pawn.mode = PlayersManager.PawnMode.ingame;
				pawn.currentField = lastField[seat];
				// The pawn's target, the board's fields entry and the per-field pawn list are all
				// set, so the pawn and the board agree on its position.
				pawn.targetNumberOfMoves = 56;
				Board.fields[lastField[seat]] = seat;
				Board.fieldDictionary[lastField[seat]].Add(pawn.gameObject);
			}
		}

		[Fact]
		public void TwoPlayersABotTakesTheSeatAcrossTheEmojiShowsAndTheMatchRunsToItsResultWithTrophies()
		{
			var game = StartOnline("two", "red");
			// Counters are read before the wait that starts the bot game, so the increments
			// checked below come from this game.
			long games = Stats.TotalOnlineRandomGames, twoPlayer = Stats.Total2PgamesPlayed, wins = Stats.TotalOnlineRandomGameWins, trophies = Stats.OfflineTrophies;
			Assert.True(game.Shown(Online + "/waitingScreen"));
			Assert.True(PhotonNetwork.inRoom);
			game.Do("wait 5");
			Assert.True(game.Shown("UiManager/gamePlayScreen"));
			Assert.False(PhotonNetwork.connected);  // the bot game is played offline
			Assert.Equal(GameStateManager.GameMode.OnlineRandomBot, GameStateManager.Instance.CurrentGameMode);
			Assert.Equal(PlayerMode.Human, Players.players[3].mode);
			Assert.Equal(PlayerMode.Computer, Players.players[1].mode);
			// The bot name is one of GameConfig.botNames in upper case.
			Assert.Contains(Players.players[1].name, GameConfig.botNames.Select(n => n.ToUpper()));
			// Seat 1's name is shown on playerHUD3.
			Assert.Equal(Players.players[1].name, game.Text("UiManager/gamePlayScreen/playerHUD3/playerName"));
			Assert.Equal(games + 1, Stats.TotalOnlineRandomGames);
			Assert.Equal(twoPlayer + 1, Stats.Total2PgamesPlayed);

			game.Do("tap UiManager/gamePlayScreen/playerHUD1/chatController/chatButton", "tap UiManager/gamePlayScreen/playerHUD1/chatController/chatEmojiContainer/angryEmoji");
			Assert.Equal("Angry", game.At("UiManager/gamePlayScreen/playerHUD1/chatController/chatEmojiDisplayArea").GetComponent<Animator>().triggers.Last());

			LastPawnsOneStepFromHome();
			// At most 200 rounds of rolling, tapping red pawn 3 and waiting; the loop ends once
			// the winner screen shows.
			for (int turn = 0; turn < 200 && !game.Shown("UiManager/winnerScreen"); turn++)
				game.Do("tap UiManager/gamePlayScreen/Dice/SingleDiceButton", "wait 1.5", "tap pawn_red(Clone)[3]", "wait 2");
			Assert.True(game.Shown("UiManager/winnerScreen"));
			// An extra wait before the results and counters are read.
			game.Do("wait 2");
			bool won = Players.players[3].GameResult == GameResultEnum.Winner;
			Assert.Equal(won ? GameResultEnum.Loser : GameResultEnum.Winner, Players.players[1].GameResult);
			// A two-player win adds one win and 2 trophies; a loss adds nothing.
			Assert.Equal(wins + (won ? 1 : 0), Stats.TotalOnlineRandomGameWins);
			Assert.Equal(trophies + (won ? 2 : 0), Stats.OfflineTrophies);
			// A win shows "+2" on banner 0, and a loss shows "0" on banner 1.
			Assert.Equal(won ? "+2" : "0", game.Text("UiManager/winnerScreen/winnerBanner(Clone)[" + (won ? 0 : 1) + "]/score"));

			// A second online game of the same start seats the computer again.
			game.Do("tap UiManager/winnerScreen/mainMenu", "wait 1");
			Open(game);
			// The same two-player, red start as the first game.
			game.Do("tap " + Online + "/twoPlayer", "tap " + Online + "/redButton", "wait 5");
			Assert.True(game.Shown("UiManager/gamePlayScreen"));
			Assert.Equal(PlayerMode.Computer, Players.players[1].mode);
		}

		[Fact]
		public void FourPlayersTheMasterSeatsThreeBotsOnTheWaitingScreenAndRanksAllFourAtTheEnd()
		{
			var game = StartOnline("four", "green");
			var setup = game.At(Online).GetComponent<GlobalGameSetup>();
			game.Do("wait 5");

			Assert.True(game.Shown("UiManager/gamePlayScreen"));
			Assert.Equal(GameStateManager.GameMode.OnlineRandom, GameStateManager.Instance.CurrentGameMode);
			Assert.True(PhotonNetwork.isMasterClient);
			// The room is closed once the bots have filled it to four.
			Assert.False(PhotonNetwork.room.IsOpen);
			Assert.Equal(4, (int)PhotonNetwork.room.CustomProperties["NumberOfPlayerJoinedRoom"]);
			// The user joined first: position 0 is green; the seats go round the board from there, and position 0 plays first.
			Assert.Equal(0, Multiplayer.Instance.playerNo);
			// Position 0, the user, maps to Player2, and the following positions go on round the
			// board.
			Assert.Equal(new[] { PlayersManager.Turn.Player2, PlayersManager.Turn.Player3, PlayersManager.Turn.Player4, PlayersManager.Turn.Player1 },
				Enumerable.Range(0, 4).Select(p => Multiplayer.Instance.playerTurnDict[p]));
			Assert.Equal(PlayersManager.Turn.Player2, Players.playerTurn);
			// Bot n (sequence n, position GetPlayerNo(n): 1->2, 2->1, 3->3) sits on that position's colour and its tile.
			var tiles = new[] { setup.Player1, setup.Player2, setup.Player3, setup.Player4 };
			// The user's tile is Player2, the same seat that position 0 maps to.
			Assert.Same(setup.userTile, setup.Player2);
			// Each tuple pairs a bot's sequence number with its position, and the seat is looked
			// up through playerTurnDict.
			foreach (var (sequence, position) in new[] { (1, 2), (2, 1), (3, 3) })
			{
				int seat = (int)Multiplayer.Instance.playerTurnDict[position];
				var profile = tiles[seat].GetComponent<WaitingForOppProfile>();
				Assert.Equal(PlayerMode.MultiplayerBot, Players.players[seat].mode);
				Assert.Equal("MultiplayerBot" + sequence, profile.playerID);
				Assert.Equal(Players.players[seat].name, profile.nameText.text);
				Assert.Equal("BP_KAPU_" + Players.players[seat].name, profile.profilePicName);
			}
			// The three bot seats got three different names.
			Assert.Equal(3, new[] { 0, 2, 3 }.Select(s => Players.players[s].name).Distinct().Count());

			LastPawnsOneStepFromHome();
			long trophies = Stats.OfflineTrophies, fourPlayer = Stats.TotalTrophy4P;
			for (int turn = 0; turn < 200 && !game.Shown("UiManager/winnerScreen"); turn++)
			{
				game.Do("tap UiManager/gamePlayScreen/Dice/SingleDiceButton", "wait 1.5", "tap pawn_green(Clone)[3]");
				// Waits up to 2 seconds each round without asserting, and returns early once the
				// winner screen shows.
				Engine.WaitUntil(() => game.Shown("UiManager/winnerScreen"), 2);  // read the ranking as it is shown, before any rematch
			}
			Assert.True(game.Shown("UiManager/winnerScreen"));

			var results = Players.players.Select(p => p.GameResult).ToArray();
			Assert.Equal(new[] { GameResultEnum.Winner, GameResultEnum.FirstRunnerUp, GameResultEnum.SecondRunnerUp, GameResultEnum.Loser }, results.OrderBy(r => r));
			// The user sits in seat 1, and the score follows its place. For example, FirstRunnerUp
			// is index 1 in the sorted order, which gives 4 trophies.
			int score = new[] { 6, 4, 2, 0 }[Array.IndexOf(results.OrderBy(r => r).ToArray(), results[1])];
			Assert.Equal(trophies + score, Stats.OfflineTrophies);
			Assert.Equal(fourPlayer + score, Stats.TotalTrophy4P);
		}

		[Fact]
		public void BackOnTheWaitingScreenLeavesTheRoomAndARefusedConnectionShowsTheAlert()
		{
			var game = StartOnline("four", "yellow");
			game.Do("wait 0.5");
			Assert.True(PhotonNetwork.inRoom);
			// Back on the waiting screen leaves the room and disconnects.
			game.Do("back", "wait 1");
			Assert.False(PhotonNetwork.connected);
			Assert.True(game.Shown("UiManager/mainScreen"));
			Assert.False(game.Shown(Online));

			// Set only after the first game has been left, so only the next attempt is refused.
			Environment.SetEnvironmentVariable("PHOTON_REFUSE_CONNECTION", "1");
			Open(game);
			// The colour is picked with no player count tapped first.
			game.Do("tap " + Online + "/blueButton", "wait 1");
			Assert.True(game.Shown("UiManager/mainScreen"));
			Assert.Equal("Please Check Internet Settings", game.Text("UiManager/alertScreen/messageText"));
			game.Do("tap UiManager/alertScreen/okButton");
			Assert.False(game.Shown("UiManager/alertScreen"));
		}

		/// <summary>AddBotAndStart keeps the last BotNameMemoryLimit bot names in PlayerPrefs slots UsedBotName1..n, the count
		/// wrapping to slot 1, and draws the next name from those not in the ring.</summary>
		[Fact]
		public void TheBotNameRingTakesANameNotUsedLatelyAndWrapsToTheFirstSlot()
		{
			var game = Session.Named();
			// The first name is the only one outside the ring, so it is the only name that can be
			// drawn.
			var recent = GameConfig.botNames.Skip(1).ToArray();  // all names but the first are used lately
			// The limit equals the number of filled slots, so the ring is full and the next name
			// goes back to slot 1.
			PlayerPrefs.SetInt("BotNameMemoryLimit", recent.Length);
			for (int i = 0; i < recent.Length; i++) PlayerPrefs.SetString("UsedBotName" + (i + 1), recent[i]);
			PlayerPrefs.SetInt("UsedBotNameListCount", recent.Length);
			Open(game);
			game.Do("tap " + Online + "/twoPlayer", "tap " + Online + "/blueButton", "wait 5");

			Assert.Equal(GameStateManager.GameMode.OnlineRandomBot, GameStateManager.Instance.CurrentGameMode);
			// After writing slot 1 the count is 1.
			Assert.Equal(1, PlayerPrefs.GetInt("UsedBotNameListCount"));
			Assert.Equal(GameConfig.botNames[0], PlayerPrefs.GetString("UsedBotName1"));
			// Slot 2 is untouched by the wrap.
			Assert.Equal(recent[1], PlayerPrefs.GetString("UsedBotName2"));
			// opponentPosDict[2] gives the bot's seat in the two-player game, and the name is
			// stored in upper case.
			Assert.Equal(GameConfig.botNames[0].ToUpper(), Players.players[GameConfig.opponentPosDict[2]].name);
		}
	}
}
