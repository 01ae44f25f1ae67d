/*
 * Restores a player's saved progress from a Firebase Realtime Database row keyed by their social
 * ID, adding it onto local metrics and wallet values. A State field drives the flow: FetchAsync
 * starts the read, the task callback only records the snapshot and the new state, and Update sees
 * FetchCompleted and runs Restore. Restore applies each present child, raises OnRestored, asks the
 * database to delete the row and ends in RestoreCompleted, which Update turns back into None.
 */
using System;
using UnityEngine;
using Core;
using Firebase;
using Firebase.Unity.Editor;
using Firebase.Database;

namespace Core
{
	public class Compensation : Singleton<Compensation> 
	{
		public delegate void GenericEvent();
		
		public event GenericEvent OnRestored;
		public event GenericEvent OnRestoreFailed;
		/// <summary>
		/// Written by the task callback and read by Update. The callback only sets it, so the
		/// restore itself runs inside Update rather than inside the continuation.
		/// </summary>
		State state;
		DatabaseReference dbReference;
		DataSnapshot ds;
		
		string tableName = "Compensation";
		string rowName = string.Empty;
		
		/// <summary>
		/// Only None starts a fetch. FetchFailed is reset to None, so a retry takes two calls: the
		/// first clears the failure and the second fetches. All other states ignore the call, so no
		/// fetch starts while one is running or a restore is pending.
		/// </summary>
		public void FetchAsync ()
		{
			switch (state) 
			{
				case State.None:
					state = State.FetchInProgress;
					Fetch ();
					break;
				
				case State.FetchInProgress:
					break;
				
				case State.FetchFailed:
					state = State.None;
					break;
				
				case State.FetchCompleted:
					break;

				case State.RestoreInProgress:
					break;
				
				case State.RestoreCompleted:
					break;

				case State.RemoveFromDBFailed:
					break;
				
			}
		}
		
		void Fetch ()
		{
			try
			{
				// The row read is Compensation/<social ID>. An exception while setting up the read
				// is caught below and becomes FetchFailed without raising OnRestoreFailed.
				rowName = UserProfileManager.Instance.SocialID;
				
				FirebaseApp.DefaultInstance.SetEditorDatabaseUrl("https://game-database.example/");
				dbReference = FirebaseDatabase.DefaultInstance.RootReference;
				dbReference.Child (tableName).Child (rowName).GetValueAsync().ContinueWith(task => 
				                                                          {
					// Only a faulted task counts as a failure. For a row that does not exist, the
					// snapshot's children have null values, so every branch in Restore is skipped.
					if (!task.IsFaulted) 
					{
						ds = task.Result;
						state = State.FetchCompleted;
					} 
					else 
					{
						state = State.FetchFailed;
						if(OnRestoreFailed != null)
						{
							OnRestoreFailed();
						}
					}
					
				});
			}
			catch (Exception e)
			{
				state = State.FetchFailed;
				Debug.Log(e.Message);
			}
		}
		
		/// <summary>
		/// FetchCompleted moves to RestoreInProgress before Restore is called, so the next pass
		/// cannot restore twice. RestoreCompleted returns to None so FetchAsync can start again.
		/// </summary>
		void Update () 
		{
			switch (state) 
			{
				case State.None:
					break;
				
				case State.FetchInProgress:
					break;
				
				case State.FetchFailed:
					break;
				
				case State.FetchCompleted:
					state = State.RestoreInProgress;
					Restore ();
					break;

				case State.RestoreInProgress:
					break;
				
				case State.RestoreCompleted:
					state = State.None;
					break;

				case State.RemoveFromDBFailed:
					break;
			}
		}
		
		void Restore ()
		{
			// With a null snapshot, no values are applied, but the method still logs, raises
			// OnRestored and removes the row.
			if (ds != null)
			{
				//Restoring Metrics objects
				if (ds.Child ("TotalGames").Value != null)
				{
					// Each value is added to the local one, not assigned: 5 stored and 12 local
					// give 17. A value that is not an integer string makes Int64.Parse throw, and
					// the restore stops after the fields already applied.
					Metrics.Instance.TotalGames += Int64.Parse (ds.Child ("TotalGames").Value.ToString ());
				}
				
				if (ds.Child ("TotalOnlineRandomGames").Value != null)
				{
					Metrics.Instance.TotalOnlineRandomGames += Int64.Parse (ds.Child ("TotalOnlineRandomGames").Value.ToString ());
				}
				
				if (ds.Child ("TotalOnlineFriendsGames").Value != null)
				{
					Metrics.Instance.TotalOnlineFriendsGames += Int64.Parse (ds.Child ("TotalOnlineFriendsGames").Value.ToString ());
				}
				
				if (ds.Child ("TotalOfflineFriendsGames").Value != null)
				{
					Metrics.Instance.TotalOfflineFriendsGames += Int64.Parse (ds.Child ("TotalOfflineFriendsGames").Value.ToString ());
				}
				
				if (ds.Child ("TotalOfflineVSComputerGames").Value != null)
				{
					Metrics.Instance.TotalOfflineVSComputerGames += Int64.Parse (ds.Child ("TotalOfflineVSComputerGames").Value.ToString ());
				}
				
				if (ds.Child ("TotalOnlineRandomGameWins").Value != null)
				{
					Metrics.Instance.TotalOnlineRandomGameWins += Int64.Parse (ds.Child ("TotalOnlineRandomGameWins").Value.ToString ());
					// Online random wins also go into Trophies; the Blitz wins below do the same.
					Metrics.Instance.Trophies += Int64.Parse (ds.Child ("TotalOnlineRandomGameWins").Value.ToString ());
				}
				
				if (ds.Child ("TotalGamesBlitz").Value != null)
				{
					Metrics.Instance.TotalGamesBlitz += Int64.Parse (ds.Child ("TotalGamesBlitz").Value.ToString ());
				}
				
				if (ds.Child ("BlitzOnlineRandomGames").Value != null)
				{
					Metrics.Instance.BlitzOnlineRandomGames += Int64.Parse (ds.Child ("BlitzOnlineRandomGames").Value.ToString ());
				}
				
				if (ds.Child ("BlitzOnlineFriendsGames").Value != null)
				{
					Metrics.Instance.BlitzOnlineFriendsGames += Int64.Parse (ds.Child ("BlitzOnlineFriendsGames").Value.ToString ());
				}
				
				if (ds.Child ("BlitzOfflineFriendsGames").Value != null)
				{
					Metrics.Instance.BlitzOfflineFriendsGames += Int64.Parse (ds.Child ("BlitzOfflineFriendsGames").Value.ToString ());
				}
				
				if (ds.Child ("BlitzOfflineVSComputerGames").Value != null)
				{
					Metrics.Instance.BlitzOfflineVSComputerGames += Int64.Parse (ds.Child ("BlitzOfflineVSComputerGames").Value.ToString ());
				}
				
				if (ds.Child ("BlitzOnlineRandomGameWins").Value != null)
				{
					Metrics.Instance.BlitzOnlineRandomGameWins += Int64.Parse (ds.Child ("BlitzOnlineRandomGameWins").Value.ToString ());
					Metrics.Instance.Trophies += Int64.Parse (ds.Child ("BlitzOnlineRandomGameWins").Value.ToString ());
				}
				
				//Restoring Wallet Objects
				if (ds.Child ("GemWallet").Value != null)
				{
					// This goes through the Wallet setter, which saves the count and raises the
					// gem-changed event; a rise leaves GemsSpent untouched.
					Wallet.Instance.GemCount += Int64.Parse (ds.Child ("GemWallet").Value.ToString ());
				}
				
				if (ds.Child ("GemSpent").Value != null)
				{
					Wallet.Instance.GemsSpent += Int64.Parse (ds.Child ("GemSpent").Value.ToString ());
				}
				
				if (ds.Child ("GemsEarnedBought").Value != null)
				{
					// SetGemsEarned adds to the stored per-mode total, so these four values also
					// accumulate.
					Wallet.Instance.SetGemsEarned (GameConfig.GemsEarnedMode.Bought, Int64.Parse (ds.Child ("GemsEarnedBought").Value.ToString ()));
				}
				
				if (ds.Child ("GemsEarnedFBLogin").Value != null)
				{
					Wallet.Instance.SetGemsEarned (GameConfig.GemsEarnedMode.FB_Login, Int64.Parse (ds.Child ("GemsEarnedFBLogin").Value.ToString ()));
				}
				
				if (ds.Child ("GemsEarnedInitial").Value != null)
				{
					Wallet.Instance.SetGemsEarned (GameConfig.GemsEarnedMode.Initial, Int64.Parse (ds.Child ("GemsEarnedInitial").Value.ToString ()));
				}
				
				if (ds.Child ("GemsEarnedReferrals").Value != null)
				{
					Wallet.Instance.SetGemsEarned (GameConfig.GemsEarnedMode.Referrals, Int64.Parse (ds.Child ("GemsEarnedReferrals").Value.ToString ()));
				}
				
				if (ds.Child ("IsBuyer").Value != null)
				{
					// The only wallet value that is overwritten rather than added to.
					Wallet.Instance.IsBuyer = Boolean.Parse (ds.Child ("IsBuyer").Value.ToString ());
				}
				
				if (ds.Child ("GemRewardFB").Value != null)
				{
					// Copied into the reward key that Wallet uses, narrowed from Int64 to int.
					PlayerPrefs.SetInt (Wallet.Instance.FB_CONNECT_REWARD_RECIEVED, (int)Int64.Parse (ds.Child ("GemRewardFB").Value.ToString ()));
				}
			}
			
			new UserInfo().Log ();

			Instance.FetchAsync();

			if (OnRestored != null)
			{
				OnRestored();
			}

			try
			{
				// The removal is not awaited; the state becomes RestoreCompleted as soon as the
				// request is issued.
				dbReference.Child ("Compensation").Child (rowName).RemoveValueAsync ();
				state = State.RestoreCompleted;
			}
			catch (Exception)
			{
				state = State.RemoveFromDBFailed;
			}
		}
		
		enum State
		{
			None,
			FetchInProgress,
			FetchFailed,
			FetchCompleted,
			RestoreInProgress,
			RestoreCompleted,
			RemoveFromDBFailed
		}
	}
}
