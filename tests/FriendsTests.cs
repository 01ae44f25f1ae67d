/*
 * Drives the play-with-friends flow through Session commands (tap, type, call, wait) and checks
 * screens, PhotonNetwork state and PlayerPrefs: hosting a private room, joining by typed code,
 * room codes carrying table size and Blitz, invite links arriving in the menu, a waiting room or a
 * cold start, and a real second player. Any join of a room nobody hosts ends in AssertJoinFailed,
 * which also dismisses the alert so the test can go on from the main screen. The last test starts
 * the Host program as a second process that shares Photon's rooms through a folder, and talks to
 * it over standard input and output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class FriendsTests
	{
		const string Friends = "UiManager/FriendsPlayScreen";
		/// <summary>
		/// The PlayerPrefs key where an invite link's room code is left for PlayersManager to pick
		/// up.
		/// </summary>
		const string DeepLink = "RoomNumberFromDeepLink";

		static FriendsGameSetup Setup(Session game) { return game.At(Friends).GetComponent<FriendsGameSetup>(); }
		static bool DirectJoin(Session game) { return game.At("UiManager/mainScreen").GetComponent<MainScreenController>().directJoin; }

		/// <summary>
		/// Taps OK at the end, so the next step of a test starts from the main screen with no alert
		/// open.
		/// </summary>
		static void AssertJoinFailed(Session game)
		{
			Assert.True(game.Shown("UiManager/mainScreen"));
			Assert.False(game.Shown(Friends));
			Assert.Equal("Join Failed. Please Check Room Number", game.Text("UiManager/alertScreen/messageText"));
			Assert.False(PhotonNetwork.connected);
			game.Do("tap UiManager/alertScreen/okButton");
		}

		[Fact]
		public void HostingShowsTheRoomCodeSharesItsLinkSeatsTheUserAndBackLeavesTheRoom()
		{
			var game = Session.Named();
			game.Do("tap UiManager/mainScreen/PlayFriendsButton", "tap " + Friends + "/yellowButton", "tap " + Friends + "/JoinCreateScreen/host", "wait 2");

			string code = game.Text(Friends + "/waitingScreen/roomName");
			// A normal two-player room hosted from the menu has a code of exactly six digits.
			Assert.Matches("^[0-9]{6}$", code);
			Assert.True(PhotonNetwork.inRoom);
			Assert.Equal(code, PhotonNetwork.room.Name);
			// The hosted room is not visible, so only its code reaches it.
			Assert.False(PhotonNetwork.room.IsVisible);
			Assert.Equal(GameStateManager.GameMode.OnlineSpecific, GameStateManager.Instance.CurrentGameMode);
			Assert.False(game.Shown(Friends + "/JoinCreateScreen"));
			Assert.Equal("ASHA", game.Text(Friends + "/waitingScreen/userTileNameText"));
			Assert.Same(Setup(game).userTile, Setup(game).Player1);
			Assert.Equal(PlayerMode.Human, PlayersManager.Instance.players[0].mode);
			Assert.Equal(PlayerMode.Off, PlayersManager.Instance.players[2].mode);

			game.Do("tap " + Friends + "/waitingScreen/shareButton");
			// The shared message ends with the invite link built from the room code, and the
			// friends-screen share counter goes up by one.
			Assert.EndsWith("https://share.example/invite/" + code, NativeShare.Instance.message);
			Assert.Equal(1, NativeShare.Instance.FriendsScreenShares);

			game.Do("tap " + Friends + "/waitingScreen/backButtonWaitingScreen");
			Assert.False(PhotonNetwork.connected);
			Assert.True(game.Shown("UiManager/mainScreen"));
			Assert.False(game.Shown(Friends));
		}

		[Fact]
		public void JoiningByCodeRefusesAnEmptyCodeAndAnUnknownRoomShowsTheFailure()
		{
			var game = Session.Named();
			// Join with an empty code field stays on the join screen and never starts a Photon
			// connection.
			game.Do("tap UiManager/mainScreen/PlayFriendsButton", "tap " + Friends + "/redButton", "tap " + Friends + "/JoinCreateScreen/join");
			Assert.True(game.Shown(Friends + "/JoinCreateScreen"));
			Assert.False(game.Shown(Friends + "/waitingScreen"));
			Assert.False(PhotonNetwork.connecting || PhotonNetwork.connected);

			// Nobody hosts 123456, so after the 2 s wait the join fails.
			game.Do("type " + Friends + "/JoinCreateScreen/enteredRoomNo 123456", "tap " + Friends + "/JoinCreateScreen/join", "wait 2");
			AssertJoinFailed(game);
		}

		/// <summary>Config's room number: six digits, T for a table of three, F for four, B before it for Blitz; joining
		/// a code reads the table size and game type back from it, whatever the case typed.</summary>
		[Fact]
		public void TheRoomNumberCarriesTableSizeAndBlitzAndJoiningACodeReadsThemBack()
		{
			var game = Session.Named();
			// Each case is table size, Blitz or not, and the expected code shape; for example
			// three players in Blitz gives B, six digits, then T.
			var cases = new[] { ("two", false, "^[0-9]{6}$"), ("three", true, "^B[0-9]{6}T$"), ("four", false, "^[0-9]{6}F$"), ("two", true, "^B[0-9]{6}$") };
			var sizes = new[] { "two", "three", "four" };
			foreach (var (size, blitz, pattern) in cases)
			{
				bool isBlitz = GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz;
				// A tap only when the current mode differs, since the mode carries over from the
				// previous case.
				if (blitz != isBlitz) game.Do("tap UiManager/mainScreen/" + (blitz ? "normalButton" : "blitzButton"));
				game.Do("tap UiManager/mainScreen/PlayFriendsButton", "tap " + Friends + "/" + size + "Player");
				// The code is already generated once the table size is picked, before any colour
				// is chosen.
				string code = Config.Multiplayer.GetGeneratedRoomNumber();
				Assert.Matches(pattern, code);

				// Back to normal two-player, then the code alone must set them again.
				game.Do("tap " + Friends + "/twoPlayer", "tap " + Friends + "/blueButton");
				// The type is forced back to Normal directly, so the asserts below can only pass
				// if the typed code set the type and size again.
				GameStateManager.Instance.CurrentGameType = GameStateManager.GameType.Normal;
				// Typing the code in lower case checks that the letters are read whatever their
				// case.
				game.Do("type " + Friends + "/JoinCreateScreen/enteredRoomNo " + code.ToLower(), "tap " + Friends + "/JoinCreateScreen/join");
				Assert.Equal(blitz ? GameStateManager.GameType.Blitz : GameStateManager.GameType.Normal, GameStateManager.Instance.CurrentGameType);
				// The cast relies on NoOfPlayersGame numbering two, three and four players as 0, 1
				// and 2, the order of sizes.
				Assert.Equal((Multiplayer.NoOfPlayersGame)System.Array.IndexOf(sizes, size), Multiplayer.Instance.NoOfPlayers);
				game.Do("wait 2");
				AssertJoinFailed(game);
			}
		}

		[Fact]
		public void AnInviteLinkOpensTheFriendsScreenToJoinItsRoomFromTheMenuAWaitingRoomOrAColdStart()
		{
			// Outside a room: the platform stores the code and calls PlayersManager; a colour joins it.
			var game = Session.Named();
			PlayerPrefs.SetString(DeepLink, "654321T");
			// Calls the method on the Core object as the platform does on a link, with the code
			// already in PlayerPrefs.
			game.Do("call Core PlayersManager.OnDeepLinkRecieved");
			Assert.True(game.Shown(Friends));
			Assert.False(game.Shown("UiManager/mainScreen"));
			Assert.True(DirectJoin(game));
			game.Do("tap " + Friends + "/greenButton");
			Assert.Equal("654321T", game.Text(Friends + "/waitingScreen/roomName"));
			Assert.Equal(Multiplayer.NoOfPlayersGame.Three, Multiplayer.Instance.NoOfPlayers);
			// The T in the code gives three players, and the stored code is cleared once it is
			// used.
			Assert.Equal("", PlayerPrefs.GetString(DeepLink));
			game.Do("wait 2");
			AssertJoinFailed(game);

			// Backing out of the colour choice drops the link.
			PlayerPrefs.SetString(DeepLink, "654321");
			game.Do("call Core PlayersManager.OnDeepLinkRecieved", "tap " + Friends + "/backButtonChooseColorScreen");
			Assert.True(game.Shown("UiManager/mainScreen"));
			Assert.False(DirectJoin(game));
			Assert.Equal("", PlayerPrefs.GetString(DeepLink));

			// Waiting in a hosted room: its own link is dropped; another room's link leaves it for the friends screen.
			game.Do("tap UiManager/mainScreen/PlayFriendsButton", "tap " + Friends + "/yellowButton", "tap " + Friends + "/JoinCreateScreen/host", "wait 2");
			string hosted = PhotonNetwork.room.Name;
			PlayerPrefs.SetString(DeepLink, hosted);
			game.Do("call Core PlayersManager.OnDeepLinkRecieved");
			// A link to the room already hosted only clears the stored code; the room and waiting
			// screen stay.
			Assert.True(PhotonNetwork.inRoom);
			Assert.True(game.Shown(Friends + "/waitingScreen"));
			Assert.Equal("", PlayerPrefs.GetString(DeepLink));

			PlayerPrefs.SetString(DeepLink, "111111");
			game.Do("call Core PlayersManager.OnDeepLinkRecieved");
			Assert.False(PhotonNetwork.connected);
			Assert.True(game.Shown(Friends));
			Assert.False(game.Shown(Friends + "/waitingScreen"));
			Assert.False(game.Shown("UiManager/mainScreen"));
			Assert.True(DirectJoin(game));
			// A link to another room leaves the hosted one and keeps its code stored for the join
			// from the colour choice.
			Assert.Equal("111111", PlayerPrefs.GetString(DeepLink));
			game.player.Quit();

			// A start from the link: the code was stored before the game started.
			var opened = new Session(game.folder);
			Assert.True(opened.Shown(Friends));
			Assert.False(opened.Shown("UiManager/mainScreen"));
			Assert.True(DirectJoin(opened));
		}

		/// <summary>A friend on a second device: the host program in a process of its own (its own DEVICE_ID and PlayerPrefs),
		/// sharing Photon's rooms through PHOTON_SHARED_FOLDER, joins by the code that this start hosts, and sees its roll.</summary>
		[Fact]
		public void AFriendInASecondProcessJoinsTheHostedRoomByItsCodeAndSeesTheHostsRoll()
		{
			string folder = Directory.CreateTempSubdirectory("ludo-friend").FullName;
			// Set before start.Environment is first read, since that dictionary starts as a copy
			// of this process's environment; the friend thus inherits the shared folder.
			Environment.SetEnvironmentVariable("PHOTON_SHARED_FOLDER", Path.Combine(folder, "photon"));
			var start = new ProcessStartInfo("dotnet", typeof(Host.Program).Assembly.Location) { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = folder };
			start.Environment["PLAYERPREFS_FILE"] = Path.Combine(folder, "friend-prefs.json");
			start.Environment["FIREBASE_DATABASE_FILE"] = Path.Combine(folder, "friend-database.json");
			start.Environment["DEVICE_ID"] = "friend-device";
			var printed = new StringBuilder();
			using var friend = Process.Start(start);
			// Output lines arrive on another thread, so every access to printed takes the lock.
			friend.OutputDataReceived += (sender, line) => { lock (printed) printed.AppendLine(line.Data); };
			friend.BeginOutputReadLine();
			// Sends the friend's commands and returns what they printed, once the "wait 0" sent after them has begun.
			string Friend(params string[] commands)
			{
				int before;
				lock (printed) before = printed.Length;
				// The trailing wait 0 is a marker: its echo "> wait 0" means every command before
				// it has been taken up.
				foreach (string command in commands.Append("wait 0")) friend.StandardInput.WriteLine(command);
				// Polls for up to 600 × 50 ms = 30 s; on timeout the empty string makes the
				// Contains checks fail.
				for (int i = 0; i < 600; i++, Thread.Sleep(50))
					lock (printed) if (printed.ToString(before, printed.Length - before).Contains("> wait 0")) return printed.ToString(before, printed.Length - before);
				return "";
			}
			try
			{
				var game = Session.Named();
				game.Do("tap UiManager/mainScreen/PlayFriendsButton", "tap " + Friends + "/yellowButton", "tap " + Friends + "/JoinCreateScreen/host", "wait 2");
				// The friend's first start: language, guest sign-in, the name Ravi, then joining
				// the host's room by the code read from the waiting screen.
				Friend("tap UiManager/languageSelectionScreen/contentContainer/languageChoicePrefab(Clone)[0]", "tap UiManager/languageSelectionScreen/okButton",
					"tap UiManager/LoginScreen/guestButton", "type UiManager/nameScreen/nameField Ravi", "tap UiManager/nameScreen/doneButton",
					"tap UiManager/interstitialPopUp/okButton", "tap UiManager/mainScreen/PlayFriendsButton", "tap " + Friends + "/blueButton",
					"type " + Friends + "/JoinCreateScreen/enteredRoomNo " + game.Text(Friends + "/waitingScreen/roomName"), "tap " + Friends + "/JoinCreateScreen/join", "wait 2");
				game.Do("wait 2");
				// The friend takes the fourth HUD, with its name shown in capitals.
				Assert.Equal("RAVI", game.Text("UiManager/gamePlayScreen/playerHUD3/playerName"));

				Friend("wait 2");
				game.Do("wait 3", "tap UiManager/gamePlayScreen/Dice/SingleDiceButton");
				string seen = Friend("wait 2");
				// The friend's output must show the dice property change carrying the host's
				// rolled number, and the roll marked as remote.
				Assert.Contains("OnPropertyChanged:DiceNo:" + Singleton<GamePlayManager>.Instance.diceNo, seen);
				Assert.Contains("Dice rolled from remote", seen);
			}
			finally
			{
				// Runs even when an assert fails, so the variable does not leak into other tests
				// and the friend process does not outlive the test.
				Environment.SetEnvironmentVariable("PHOTON_SHARED_FOLDER", null);
				friend.Kill();
			}
		}
	}
}
