/*
 * Drives the pass and play flow from start to finish. A Session taps, types and waits by scene
 * path, and the test reads the outcome from the PlayersManager and GamePlayManager singletons. The
 * constructor points the remote-config environment variable at a temporary JSON file that enables
 * custom rules, and Dispose clears it, so each test runs with custom rules unless it clears them
 * first. The long test plays a whole match while the per-frame Watch component records turns and
 * base exits. It then opens a new Session on the same folder to check that the rules were saved.
 * The other tests cover seat cycling, the rule list checks, and how saved rules reach the dice,
 * the pawns and the bot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>Pass and play: LocalGameSetup's seats and custom rules, the match, LocalMultiplayerWinnerScreen.</summary>
	public class LocalMultiplayerTests : IDisposable
	{
		/// <summary>
		/// Rules is nested under Setup, so every rule control is addressed inside the local play
		/// screen's customize panel.
		/// </summary>
		const string Setup = "UiManager/LocalPlayScreen/", Rules = Setup + "customizeScreen/";
		/// <summary>
		/// Indexed by seat number, so seat 0 is yellow; the play loop builds pawn paths such as
		/// pawn_yellow(Clone)[i] from it.
		/// </summary>
		static readonly string[] Colours = { "yellow", "green", "blue", "red" };
		static PlayersManager Players { get { return Core.Singleton<PlayersManager>.Instance; } }
		static GamePlayManager Board { get { return Core.Singleton<GamePlayManager>.Instance; } }
		static LocalGameSetup Screen(Session game) { return game.At("UiManager/LocalPlayScreen").GetComponent<LocalGameSetup>(); }
		/// <summary>
		/// Seat and i are both 0-based and must be below 4; the Pawn is read from the seat's pawn
		/// GameObject.
		/// </summary>
		static Pawn PawnOf(int seat, int i) { return Players.players[seat].pawns[i].GetComponent<Pawn>(); }

		/// <summary>Remote Config turns the custom rules on, as the live game's config may.</summary>
		public LocalMultiplayerTests()
		{
			// Each test instance gets a fresh temporary directory, and the file is reached only
			// through the environment variable set below.
			string file = Path.Combine(Directory.CreateTempSubdirectory("ludo-config").FullName, "remote-config.json");
			File.WriteAllText(file, "{\"CustomRules_Enable\": true}");
			// Environment variables are process-wide, so every Session started while this instance
			// lives reads this config.
			Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE", file);
		}

		/// <summary>
		/// Clearing the variable means later sessions start without custom rules; the Theory calls
		/// this early for its disabled case.
		/// </summary>
		public void Dispose() { Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE", null); }

		[Fact]
		public void TwoPeopleAndTheComputerPlayByTheirOwnRulesToEveryPlaceRankedAndTheRulesOutliveARestart()
		{
			var game = Session.Named();
			// The settings' rules controls sit in its rules panel: tappable only once it opens.
			game.Do("tap UiManager/mainScreen/SettingsButton");
			var settings = game.At("UiManager/settingsScreen").GetComponent<SettingsScreen>();
			// The assertion fails if either control is interactable before the rules panel opens.
			Assert.False(settings.startRollOne_toggle.IsInteractable() || settings.botLvl1Button.IsInteractable());
			game.Do("tap UiManager/settingsScreen/customizeButton");
			Assert.True(settings.startRollOne_toggle.IsInteractable() && settings.botLvl1Button.IsInteractable());
			game.Do("tap UiManager/settingsScreen/homeButton");
			// Seeds Unity's random generator so the dice in the match below follow a repeatable
			// sequence.
			UnityEngine.Random.InitState(6);
			// player2Button is tapped twice, which takes seat 1 from Off through Human to
			// Computer. inputPlayer3 gets an empty name.
			game.Do("tap UiManager/mainScreen/LocalPlayButton", "tap " + Setup + "player2Button", "tap " + Setup + "player2Button",
				"type " + Setup + "inputPlayer1 asha", "type " + Setup + "inputPlayer3", "tap " + Setup + "playButton");
			Assert.True(game.Shown("UiManager/LocalPlayScreen"));   // a Human seat without a name: refused
			// Only the empty field's animator gets the EmptyField trigger; the named first field
			// gets none.
			Assert.Equal(new[] { "EmptyField" }, Screen(game).inputAnim3.triggers);
			Assert.Empty(Screen(game).inputAnim1.triggers);

			// Turning off the start roll of 1 and the extra roll of 1 leaves 6 as the only number
			// in each list, and the match assertions below depend on that.
			game.Do("type " + Setup + "inputPlayer3 ravi", "tap " + Setup + "customizeButton", "tap " + Rules + "startRollOne_toggle", "tap " + Rules + "extraRollOne_toggle");
			// The value is set on the Slider directly, and 1 is the slider's top.
			game.At(Rules + "pawnSpeedSlider").GetComponent<Slider>().value = 1f;   // dragged to fastest
			game.Do("tap " + Rules + "customizeScreenBackButton", "tap " + Setup + "playButton", "wait 3");
			// Moving the slider to its top must give the manager's maximum classic move speed.
			Assert.Equal(Board.maxPawnMoveSpeed_Classic, Board.pawnMoveSpeed_Classic);
			Assert.True(game.Shown("UiManager/gamePlayScreen"));
			// No chat in pass and play, and the quit's yes and no wait for its confirmation.
			var chat = game.At("UiManager/gamePlayScreen/playerHUD1/chatController").GetComponent<ChatController>();
			var quit = game.At("UiManager/gamePlayScreen").GetComponent<GamePlayScreen>();
			// Select calls IsInteractable on each of the four controls, so DoesNotContain(true)
			// means none of them can be used.
			Assert.DoesNotContain(true, new[] { chat.angryEmoji, chat.closePlaneButton, quit.yesButton, quit.noButton }.Select(b => b.IsInteractable()));
			// Seat 4 was never touched and stays Off.
			Assert.Equal(new[] { PlayerMode.Human, PlayerMode.Computer, PlayerMode.Human, PlayerMode.Off }, Players.players.Select(p => p.mode));
			// Names are stored in upper case, and the computer seat is named COMPUTER.
			Assert.Equal(new[] { "ASHA", "COMPUTER", "RAVI" }, Players.players.Take(3).Select(p => p.name));

			// Watch records from this frame on, after the match has started.
			var watch = new GameObject("watch").AddComponent<Watch>();
			// The loop stops after 3000 seconds of game time or as soon as the winner screen
			// shows.
			for (float end = Time.time + 3000; Time.time < end && !game.Shown("UiManager/localMultiPlayerWinnerScreen");)
			{
				// The playerTurn enum's numeric value is used directly as the seat index.
				int seat = (int)Players.playerTurn;
				// Returns the first pawn index that can move with the current dice number, or -1
				// when none can.
				Func<int> movable = () => Enumerable.Range(0, 4).FirstOrDefault(i => PawnOf(seat, i).CanMove(Board.diceNo, seat), -1);
				// Computer seats, and the time after a winner is set, are left to the game; the
				// test only waits.
				if (Players.players[seat].mode != PlayerMode.Human || Board.winner != 0) game.Do("wait 0.5");
				else if (Board.gameMode == GamePlayManager.GameMode.dice) game.Do("tap UiManager/gamePlayScreen/Dice/SingleDiceButton");
				else if (Board.gameMode == GamePlayManager.GameMode.select && movable() >= 0) game.Do("tap pawn_" + Colours[seat] + "(Clone)[" + movable() + "]");
				else game.Do("wait 0.5");
			}

			Assert.True(game.Shown("UiManager/localMultiPlayerWinnerScreen"));
			var places = Players.players.Take(3).Select(p => p.GameResult).ToList();
			// The sort depends on the enum order Winner, FirstRunnerUp, Loser, and passes only if
			// the three seats got three different places.
			Assert.Equal(new[] { GameResultEnum.Winner, GameResultEnum.FirstRunnerUp, GameResultEnum.Loser }, places.OrderBy(r => r));
			// The Off seat is never ranked.
			Assert.Equal(GameResultEnum.Null, Players.players[3].GameResult);
			string screen = "UiManager/localMultiPlayerWinnerScreen/";
			// Take(3) keeps seat order, so an index in places is also a seat index.
			Assert.Equal(Players.players[places.IndexOf(GameResultEnum.Winner)].name, game.Text(screen + "winnerContainer/WinnerName"));
			Assert.Equal(Players.players[places.IndexOf(GameResultEnum.FirstRunnerUp)].name, game.Text(screen + "firstRunnerUpContainer/FirstRunnerUpName"));
			Assert.Equal(Players.players[places.IndexOf(GameResultEnum.Loser)].name, game.Text(screen + "looserContainer/LoserName"));

			// Only 6 brought a pawn out, for the people and for the computer, whose pawns nobody tapped.
			Assert.Equal(new[] { 0, 1, 2 }, watch.leftBase.Keys.OrderBy(s => s));
			// Each entry is the dice number on the frame a pawn went from base_ to ingame.
			Assert.All(watch.leftBase.Values.SelectMany(rolls => rolls), roll => Assert.Equal(6, roll));
			Assert.NotEmpty(watch.exitRolls);
			// exitRolls come from OnGettingSix events, and every one must have been a 6.
			Assert.All(watch.exitRolls, roll => Assert.Equal(6, roll));
			// The turn passed on seat to seat, past the empty seat and the seats already ranked.
			Assert.DoesNotContain(3, watch.turns);
			// Seat 3 never appears in turns, so seats are counted modulo 3. Every seat stepped
			// over between two recorded turns must already be ranked. For example, turns 0 then 2
			// skip seat 1, so seat 1 must have a result.
			for (int i = 1; i < watch.turns.Count; i++)
				for (int skipped = (watch.turns[i - 1] + 1) % 3; skipped != watch.turns[i]; skipped = (skipped + 1) % 3)
					Assert.NotEqual(GameResultEnum.Null, Players.players[skipped].GameResult);

			game.Do(string.Format("tap {0}mainMenu", screen));
			Assert.True(game.Shown("UiManager/mainScreen"));
			// In a fresh match all results are reset, only eight Pawn components are found, and
			// seat 0's pawns are back in base.
			game.Do("tap UiManager/mainScreen/LocalPlayButton", "tap " + Setup + "playButton", "wait 3");
			Assert.All(Players.players, p => Assert.Equal(GameResultEnum.Null, p.GameResult));
			Assert.Equal(8, UnityEngine.Object.FindObjectsOfType<Pawn>().Length);
			Assert.All(Enumerable.Range(0, 4), i => Assert.Equal(PlayersManager.PawnMode.base_, PawnOf(0, i).mode));

			// A new Session on the same folder restarts the game, which must read the saved rules
			// back.
			var again = new Session(game.folder);
			again.Do("tap UiManager/mainScreen/LocalPlayButton");
			// After the restart only the two toggles for 6 are on, matching the taps made before
			// the match.
			Assert.Equal(new[] { false, true, false, true }, new[] { "startRollOne_toggle", "startRollSix_toggle", "extraRollOne_toggle", "extraRollSix_toggle" }
				.Select(t => again.At(Rules + t).GetComponent<Toggle>().isOn));
			// Both reloaded lists hold only 6.
			Assert.Equal(new[] { 6 }, Screen(again).customNumbersToExitBase);
			Assert.Equal(new[] { 6 }, Screen(again).customNumbersForExtraTurn);
			Assert.Equal(1f, again.At(Rules + "pawnSpeedSlider").GetComponent<Slider>().value);
		}

		[Fact]
		public void EachSeatCyclesOffHumanComputerAndPlayShowsForTwoSeatsOrMore()
		{
			var game = Session.Named();
			game.Do("tap UiManager/mainScreen/LocalPlayButton");
			var seat2 = new[] { "player2Status", "inputPlayer2", "overlay2" };
			// Each tuple is the expected seat mode, status text and name-field visibility before
			// the next tap, and a null status means the label is hidden. The second Off status
			// ends with a trailing space, so the two Off texts differ.
			var cycle = new[] { (PlayerMode.Off, "Tap to add\nplayer", false), (PlayerMode.Human, null, true), (PlayerMode.Computer, "COMPUTER", false),
				(PlayerMode.Off, "Tap to add\nplayer ", false), (PlayerMode.Human, null, true) };
			// There are five taps in all, so seat 1 ends in Computer, as the seat check below
			// expects.
			foreach (var (mode, status, named) in cycle)
			{
				Assert.Equal(mode, Players.players[1].mode);
				Assert.Equal(status != null, game.Shown(Setup + "player2Status"));
				if (status != null) Assert.Equal(status, game.Text(Setup + "player2Status"));
				Assert.Equal(named, game.Shown(Setup + "inputPlayer2"));
				// The overlay shows exactly when the seat is Off.
				Assert.Equal(mode == PlayerMode.Off, game.Shown(Setup + "overlay2"));
				game.Do("tap " + Setup + "player2Button");
			}

			// Two taps each take seats 1 and 3 from Human through Computer to Off, which leaves
			// only seat 2's computer.
			game.Do("tap " + Setup + "player1Button", "tap " + Setup + "player1Button", "tap " + Setup + "player3Button", "tap " + Setup + "player3Button");
			Assert.Equal(new[] { PlayerMode.Off, PlayerMode.Computer, PlayerMode.Off, PlayerMode.Off }, Players.players.Select(p => p.mode));
			Assert.False(game.Shown(Setup + "playButton"));   // one seat alone cannot play
			// Seat 4 goes from Off to Human, which makes two seats and brings back Play.
			game.Do("tap " + Setup + "player4Button");
			Assert.True(game.Shown(Setup + "playButton"));
		}

		[Fact]
		public void TheRuleListsHoldEachNumberOnceAndNeitherMayBeLeftEmpty()
		{
			var game = Session.Named();
			// The component is read once; the same instance is checked after the taps below.
			var setup = Screen(game);
			// Opening, leaving and reopening the screen checks that the lists are reloaded without
			// duplicates.
			game.Do("tap UiManager/mainScreen/LocalPlayButton", "tap " + Setup + "backButton", "tap UiManager/mainScreen/LocalPlayButton", "tap " + Setup + "customizeButton");
			Assert.Equal(new[] { 1, 6 }, setup.customNumbersToExitBase);   // loaded on each opening, each number once
			Assert.Equal(new[] { 1, 6 }, setup.customNumbersForExtraTurn);
			game.Do("tap " + Rules + "startRollOne_toggle", "tap " + Rules + "startRollOne_toggle", "tap " + Rules + "extraRollSix_toggle", "tap " + Rules + "extraRollSix_toggle");
			// A toggle turned off and on again is appended at the end: 1 is removed and re-added,
			// giving 6 then 1. The extra-turn 6 goes back to the end of [1], giving 1 then 6.
			Assert.Equal(new[] { 6, 1 }, setup.customNumbersToExitBase);
			Assert.Equal(new[] { 1, 6 }, setup.customNumbersForExtraTurn);

			// With both exit numbers off, Back is refused and the panel stays open.
			game.Do("tap " + Rules + "startRollOne_toggle", "tap " + Rules + "startRollSix_toggle", "tap " + Rules + "customizeScreenBackButton");
			Assert.True(game.Shown("UiManager/LocalPlayScreen/customizeScreen"));
			Assert.Equal("Please select numbers to exit base", game.Text(Rules + "warningText"));
			Assert.True(setup.warningStar_StartRoll.activeSelf);
			// This restores the exit list to 6 and empties the extra-turn list, so the second
			// warning is shown.
			game.Do("tap " + Rules + "startRollSix_toggle", "tap " + Rules + "extraRollOne_toggle", "tap " + Rules + "extraRollSix_toggle", "tap " + Rules + "customizeScreenBackButton");
			Assert.Equal("Please select numbers for extra turn", game.Text(Rules + "warningText"));
			Assert.True(setup.warningStar_ExtraRoll.activeSelf);
			// The StartRollOne key is missing, so none of the refused Back taps saved anything.
			Assert.False(PlayerPrefs.HasKey("StartRollOne"));   // nothing saved while a list is empty

			game.Do("tap " + Rules + "extraRollOne_toggle", "tap " + Rules + "customizeScreenBackButton");
			Assert.False(game.Shown("UiManager/LocalPlayScreen/customizeScreen"));
			// Each toggle is saved as the string "True" or "False".
			Assert.Equal(new[] { "False", "True", "True", "False" }, new[] { "StartRollOne", "StartRollSix", "ExtraRollOne", "ExtraRollSix" }.Select(k => PlayerPrefs.GetString(k)));
		}

		/// <summary>The same saved rules (only 6 brings a pawn out or another roll) count only when Remote Config enables custom rules.</summary>
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void TheSavedRulesReachTheDiceThePawnsAndTheComputer(bool enabled)
		{
			// The variable is cleared before the Session starts, so for the false case Remote
			// Config does not enable custom rules.
			if (!enabled) Dispose();
			var game = Session.Named();
			// Written after the Session starts, but before the local play screen loads the rules.
			foreach (var key in new[] { "StartRollOne", "ExtraRollOne" }) PlayerPrefs.SetString(key, "False");
			PlayerPrefs.SetInt("BotLvl", 0);   // the bot that always plays its best-scored pawn
			// Two taps make seat 1 a computer seat.
			game.Do("tap UiManager/mainScreen/LocalPlayButton", "tap " + Setup + "player2Button", "tap " + Setup + "player2Button", "tap " + Setup + "playButton", "wait 3");
			// With custom rules disabled, both lists fall back to GameConfig.numbersToExitBase.
			var rules = enabled ? new[] { 6 } : GameConfig.numbersToExitBase;
			var dice = game.At("UiManager/gamePlayScreen").GetComponent<GamePlayScreen>().diceObject;
			// Dice keeps both lists in non-public instance fields, which are read by reflection;
			// if a field is renamed, GetField returns null and the test throws.
			foreach (var field in new[] { "numbersToExitBase", "numbersForExtraTurn" })
				Assert.Equal(rules, (int[])typeof(Dice).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(dice));
			// i / 4 is the seat and i % 4 the pawn, covering the first three seats; for example, i
			// = 9 is seat 2, pawn 1.
			Assert.All(Enumerable.Range(0, 12), i => Assert.Equal(rules, PawnOf(i / 4, i % 4).numbersToExitBase));
			Assert.All(Enumerable.Range(0, 12), i => Assert.Equal(rules, PawnOf(i / 4, i % 4).numbersForExtraTurn));

			// Sets up a board position with the MatchTests helpers so the roll of 1 below can be
			// checked with and without custom rules.
			MatchTests.Place(PawnOf(0, 0), 0, 40, 3);
			MatchTests.Roll(1);
			// A base pawn tapped on a 1 leaves base only when 1 is an exit number, which is the
			// case only with custom rules off.
			game.Do("tap pawn_yellow(Clone)[1]");
			Assert.Equal(enabled ? PlayersManager.PawnMode.base_ : PlayersManager.PawnMode.ingame, PawnOf(0, 1).mode);
			// With custom rules the base pawn stays, so the pawn on the board is moved instead.
			if (enabled) game.Do("tap pawn_yellow(Clone)[0]");
			// Waits up to 5 seconds for both pawns to stop.
			Assert.True(Engine.WaitUntil(() => !PawnOf(0, 0).moving && !PawnOf(0, 1).moving, 5));
			Assert.Equal(enabled ? PlayersManager.Turn.Player2 : PlayersManager.Turn.Player1, Players.playerTurn);   // 1 brings another roll only by default

			// The turn is handed straight to the computer seat.
			Players.playerTurn = PlayersManager.Turn.Player2;
			MatchTests.Place(PawnOf(1, 0), 1, 60, 5);
			MatchTests.Roll(1);
			// Waits until the bot has acted: either its placed pawn's target changed or one of its
			// base pawns left.
			Assert.True(Engine.WaitUntil(() => PawnOf(1, 0).targetNumberOfMoves != 5 || Enumerable.Range(1, 3).Any(i => PawnOf(1, i).mode != PlayersManager.PawnMode.base_), 5));
			// 6 means the placed pawn moved one step from 5; 5 means the bot brought a pawn out
			// instead.
			Assert.Equal(enabled ? 6 : 5, PawnOf(1, 0).targetNumberOfMoves);   // by default the computer prefers bringing a pawn out
		}

		/// <summary>Per frame: the turns as they pass, the roll each seat's pawns left their base on, and the rolls the dice reported as exit rolls.</summary>
		class Watch : MonoBehaviour
		{
			/// <summary>
			/// turns holds seat numbers; exitRolls holds the dice numbers seen on frames with an
			/// OnGettingSix event.
			/// </summary>
			public readonly List<int> turns = new List<int>(), exitRolls = new List<int>();
			public readonly Dictionary<int, List<int>> leftBase = new Dictionary<int, List<int>>();
			/// <summary>
			/// Holds the last seen mode of each pawn at index seat * 4 + i, so a change is found by
			/// comparing with the previous frame.
			/// </summary>
			readonly PlayersManager.PawnMode[] modes = new PlayersManager.PawnMode[16];
			bool exitRolled;

			/// <summary>
			/// The handler only sets a flag, and LateUpdate reads the dice number in the same
			/// frame.
			/// </summary>
			void Awake() { GameStateManager.Instance.OnGettingSix += () => exitRolled = true; }

			void LateUpdate()
			{
				// A turn is added only when it differs from the last one recorded, so the list
				// holds changes of turn, not frames.
				if (turns.Count == 0 || turns[turns.Count - 1] != (int)Players.playerTurn) turns.Add((int)Players.playerTurn);
				if (exitRolled) exitRolls.Add(Board.diceNo);
				// Resetting the flag each frame makes every event count once.
				exitRolled = false;
				for (int seat = 0; seat < 4; seat++)
					for (int i = 0; i < 4 && Players.players[seat].pawns[i] != null; i++)
					{
						var mode = PawnOf(seat, i).mode;
						// For example, a pawn of seat 1 that was base_ last frame and is ingame
						// now adds the current dice number under seat 1.
						if (modes[seat * 4 + i] == PlayersManager.PawnMode.base_ && mode == PlayersManager.PawnMode.ingame)
						{
							if (!leftBase.ContainsKey(seat)) leftBase[seat] = new List<int>();
							leftBase[seat].Add(Board.diceNo);
						}
						modes[seat * 4 + i] = mode;
					}
			}
		}
	}
}
