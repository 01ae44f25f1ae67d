/*
 * Stores four medal counts in PlayerPrefs as strings and copies every write to the Firebase
 * Realtime Database under the medals path, keyed by the FacebookManager user ID. Reads use local
 * storage only. Awake must run before any setter, since it creates the database reference.
 */
using System;
using GooglePlayGames;
using Firebase;
using Firebase.Unity.Editor;
using Firebase.Database;
using Core;
using UnityEngine;

namespace Core
{
	public class Medals : Singleton<Medals>
	{

		/// <summary>
		/// Keys under which each count is saved in PlayerPrefs.
		/// </summary>
		class PlayerPrefsStrings
		{
			
			public const string DIAMOND_MEDAL_COUNT = "DatabaseWeeklyLeaderboard.DiamondMedalCount";
			public const string GOLD_MEDAL_COUNT = "DatabaseWeeklyLeaderboardo.GoldMedalCount";
			public const string SILVER_MEDAL_COUNT = "DatabaseWeeklyLeaderboard.SilverMedalCount";
			public const string BRONZE_MEDAL_COUNT = "DatabaseWeeklyLeaderboard.BronzeMedalCount";

		}

		/// <summary>
		/// Assigned in Awake; a setter run earlier throws a null reference inside its try, which
		/// the empty catch ignores.
		/// </summary>
		private DatabaseReference dbReference;
		private string tableName = "/DatabaseWeeklyLeaderboard/Medals/";

		private void Awake()
		{
			FirebaseApp.DefaultInstance.SetEditorDatabaseUrl("https://YOUR_FIREBASE_PROJECT_ID.firebaseio.com/");
			dbReference = FirebaseDatabase.DefaultInstance.RootReference;
		}

		public long DiamondMedalCount
		{
			// A missing key falls back to "0", giving 0; a stored text that is not a whole number
			// makes long.Parse throw.
			get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.DIAMOND_MEDAL_COUNT, "0")); }
			set
			{
				// Local save comes first, so the count stays stored even when the database write
				// fails.
				PlayerPrefs.SetString(PlayerPrefsStrings.DIAMOND_MEDAL_COUNT, value.ToString());
				PlayerPrefs.Save();
				try
				{
					// The path runs table, user ID, field. SetValueAsync is not awaited, so only
					// errors thrown at once reach the catch.
					dbReference.Child(tableName).Child(Singleton<FacebookManager>.Instance.UserID).Child("DiamondMedalCount").SetValueAsync(value);
				}
				catch (Exception e) { }
			}
		}

		/// <summary>
		/// Same pattern as DiamondMedalCount, with its own key and field.
		/// </summary>
		public long GoldMedalCount
		{
			get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.GOLD_MEDAL_COUNT, "0")); }
			set
			{
				PlayerPrefs.SetString(PlayerPrefsStrings.GOLD_MEDAL_COUNT, value.ToString());
				PlayerPrefs.Save();
				try
				{
					dbReference.Child(tableName).Child(Singleton<FacebookManager>.Instance.UserID).Child("GoldMedalCount").SetValueAsync(value);
				}
				catch (Exception e) { }
			}
		}

		public long SilverMedalCount
		{
			get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.SILVER_MEDAL_COUNT, "0")); }
			set
			{
				PlayerPrefs.SetString(PlayerPrefsStrings.SILVER_MEDAL_COUNT, value.ToString());
				PlayerPrefs.Save();
				try
				{
					dbReference.Child(tableName).Child(Singleton<FacebookManager>.Instance.UserID).Child("SilverMedalCount").SetValueAsync(value);
				}
				catch (Exception e) { }
			}
		}

		public long BronzeMedalCount
		{
			get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.BRONZE_MEDAL_COUNT, "0")); }
			set
			{
				PlayerPrefs.SetString(PlayerPrefsStrings.BRONZE_MEDAL_COUNT, value.ToString());
				PlayerPrefs.Save();
				try
				{
					// Writes the bronze field under the same user node as the other three counts.
					dbReference.Child(tableName).Child(Singleton<FacebookManager>.Instance.UserID).Child("BronzeMedalCount").SetValueAsync(value);
				}
				catch (Exception e) { }
			}
		}
	}
}
