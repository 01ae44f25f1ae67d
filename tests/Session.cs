// Starts the game through the host as a user would, with PlayerPrefs and the database in a folder of its own.
using System;
using System.IO;
using Host;
using HostPlayer = Host.Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public sealed class Session
	{
		public readonly string folder;
		public readonly HostPlayer player = new HostPlayer();

		public Session(string folder = null, string scene = Scenes.First)
		{
			this.folder = folder ?? Directory.CreateTempSubdirectory("ludo-test").FullName;
			Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(this.folder, "prefs.json"));
			Environment.SetEnvironmentVariable("FIREBASE_DATABASE_FILE", Path.Combine(this.folder, "database.json"));
			Environment.SetEnvironmentVariable("GPGS_SAVED_GAMES_FILE", Path.Combine(this.folder, "saved-games.json"));
			Engine.Reset();
			player.Start(scene);
		}

		/// <summary>A new user past the first start: English, no login, a name and the first avatar.</summary>
		public static Session Named(string folder = null, string name = "Asha")
		{
			var game = new Session(folder);
			game.Do("tap UiManager/languageSelectionScreen/contentContainer/languageChoicePrefab(Clone)[0]", "tap UiManager/languageSelectionScreen/okButton",
				"tap UiManager/LoginScreen/guestButton", "type UiManager/nameScreen/nameField " + name, "tap UiManager/nameScreen/PP_KAPU_TYRION",
				"tap UiManager/nameScreen/doneButton", "tap UiManager/interstitialPopUp/okButton");
			return game;
		}

		/// <summary>Runs the commands; the object at a path, for reading what the screen shows.</summary>
		public void Do(params string[] commands) { foreach (var c in commands) player.Execute(c); }
		public GameObject At(string path) { return HostPlayer.Find(path); }
		public bool Shown(string path) { var go = HostPlayer.Find(path); return go != null && go.activeInHierarchy; }
		public string Text(string path) { return HostPlayer.Find(path).GetComponent<UnityEngine.UI.Text>().text; }
	}
}
