// Stand-in for the Google Play Games saved games API (GooglePlayGames.BasicApi.SavedGame): saved games live in
// memory keyed by file name and are written through to one JSON file (GPGS_SAVED_GAMES_FILE, default
// gpgs-saved-games.json in the working folder; name -> base64 data), the way the cloud keeps them for the
// account, so another device (a fresh PlayerPrefs file) reads back what the first committed.
// Only the signed-in user may open a saved game. Every callback comes one frame later on the main loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SavedGameRequestStatus { Success = 1, AuthenticationError = -3, BadInputError = -4 }

	/// <summary>There is one copy of each saved game, so no conflict ever arises.</summary>
	public enum ConflictResolutionStrategy { UseOriginal }

	public interface ISavedGameMetadata { }

	/// <summary>The code commits an empty update; only the data changes.</summary>
	public struct SavedGameMetadataUpdate
	{
		public class Builder
		{
			public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate(); }
		}
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
	}

	sealed class SavedGameClient : ISavedGameClient
	{
		sealed class Metadata : ISavedGameMetadata
		{
			internal readonly string filename;
			internal bool isOpen;
			internal Metadata(string filename, bool isOpen) { this.filename = filename; this.isOpen = isOpen; }
		}

		static Dictionary<string, byte[]> games;
		static string loadedFrom;

		static string FilePath
		{
			get { return Environment.GetEnvironmentVariable("GPGS_SAVED_GAMES_FILE") ?? Path.Combine(Environment.CurrentDirectory, "gpgs-saved-games.json"); }
		}

		/// <summary>Read from the file at first use, and again when the file setting changes.</summary>
		static Dictionary<string, byte[]> Games
		{
			get
			{
				if (games != null && loadedFrom == FilePath) return games;
				loadedFrom = FilePath;
				games = File.Exists(loadedFrom)
					? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(loadedFrom)).ToDictionary(p => p.Key, p => Convert.FromBase64String(p.Value))
					: new Dictionary<string, byte[]>();
				return games;
			}
		}

		readonly ILocalUser user;
		internal SavedGameClient(ILocalUser user) { this.user = user; }

		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			var status = user.authenticated ? SavedGameRequestStatus.Success : SavedGameRequestStatus.AuthenticationError;
			var metadata = user.authenticated ? new Metadata(filename, true) : null;
			Debug.Log("Google Play Games: open saved game " + filename + ": " + status);
			Engine.NextFrame(() => callback(status, metadata));
		}

		/// <summary>A saved game that was never committed reads as no bytes.</summary>
		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			var open = metadata as Metadata;
			byte[] data = null;
			var status = SavedGameRequestStatus.BadInputError;
			if (open != null && open.isOpen)
			{
				data = Games.TryGetValue(open.filename, out var saved) ? (byte[])saved.Clone() : new byte[0];
				status = SavedGameRequestStatus.Success;
			}
			Debug.Log("Google Play Games: read saved game " + open?.filename + ": " + status + (data != null ? " (" + data.Length + " bytes)" : ""));
			Engine.NextFrame(() => completedCallback(status, data));
		}

		/// <summary>Stores the data and closes the opened metadata; the answer is the committed, closed metadata.</summary>
		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			var open = metadata as Metadata;
			Metadata committed = null;
			var status = SavedGameRequestStatus.BadInputError;
			if (open != null && open.isOpen && updatedBinaryData != null)
			{
				open.isOpen = false;
				Games[open.filename] = (byte[])updatedBinaryData.Clone();
				File.WriteAllText(FilePath, JsonSerializer.Serialize(Games.ToDictionary(p => p.Key, p => Convert.ToBase64String(p.Value)),
					new JsonSerializerOptions { WriteIndented = true }));
				committed = new Metadata(open.filename, false);
				status = SavedGameRequestStatus.Success;
			}
			Debug.Log("Google Play Games: commit saved game " + open?.filename + ": " + status + (status == SavedGameRequestStatus.Success ? " (" + updatedBinaryData.Length + " bytes)" : ""));
			Engine.NextFrame(() => callback(status, committed));
		}
	}
}
