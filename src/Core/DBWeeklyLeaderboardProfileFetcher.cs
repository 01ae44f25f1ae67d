/*
 * Fetches the signed-in user's score for the current leaderboard week and their medal counts from
 * the Firebase Realtime Database, and stores them in the WeekTables and Medals singletons.
 * BeginProcessAsync starts the Check coroutine, which probes connectivity and then asks Metadata
 * for the current week. Metadata's week event runs the score read, which chains into
 * FetchMedalsAsync, and that raises OnProcessCompleted. Both completion flags persist in
 * PlayerPrefs, so a finished fetch is not repeated in later sessions. isInProgress blocks
 * overlapping runs and is cleared when a step fails or when the medals finish.
 */
using System.Collections;
using System.Threading.Tasks;
using Firebase.Database;
using Firebase.Unity.Editor;
using Firebase;
using Firebase.Extensions;
using UnityEngine;


namespace Core
{
	public class DBWeeklyLeaderboardProfileFetcher : Singleton<DBWeeklyLeaderboardProfileFetcher>
	{
		public delegate void GenericEvent();
		public event GenericEvent OnProcessCompleted;
		public event GenericEvent OnConnectionUnAvailable;

		/// <summary>
		/// True only when both persisted flags are set; nothing here resets them.
		/// </summary>
		public bool IsProcessCompleted
		{
			get
			{
				if(IsScoreFetched&&IsMedalsFetched)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Held in memory only, so it starts false in every session.
		/// </summary>
		private bool isInProgress=false;

		/// <summary>
		/// Stored as bool.ToString text and read back with bool.Parse, defaulting to false when the
		/// key is absent; each set is saved at once.
		/// </summary>
		private bool IsScoreFetched
		{
			get
			{
				return bool.Parse (PlayerPrefs.GetString ("DBWeeklyLeaderboardProfileFetcher.IsScoreFetched", bool.FalseString));
			}
			set
			{
				PlayerPrefs.SetString ("DBWeeklyLeaderboardProfileFetcher.IsScoreFetched", value.ToString ());
				PlayerPrefs.Save ();
			}
		}

		private bool IsMedalsFetched
		{
			get
			{
				return bool.Parse (PlayerPrefs.GetString ("DBWeeklyLeaderboardProfileFetcher.IsMedalsFetched", bool.FalseString));
			}
			set
			{
				PlayerPrefs.SetString ("DBWeeklyLeaderboardProfileFetcher.IsMedalsFetched", value.ToString ());
				PlayerPrefs.Save ();
			}
		}
		private DatabaseReference dbReference;

		Metadata metadata=new Metadata ();

		/// <summary>
		/// Sets dbReference and subscribes to the week event; both must be in place before Check's
		/// week fetch reports back.
		/// </summary>
		void Start()
		{
			FirebaseApp.DefaultInstance.SetEditorDatabaseUrl ("https://leaderboard-db.example/");
			dbReference=FirebaseDatabase.DefaultInstance.RootReference;
			Singleton<WeekTables>.Instance.Init ();
			Singleton<Medals>.Instance.Init ();
			metadata.OnCurrentLeaderboardWeekFetched += Metadata_OnCurrentLeaderboardWeekFetched;
		}

		/// <summary>
		/// Records the week on WeekTables before reading, because the score path depends on it:
		/// week 12 and user "abc" read WeekTables/12/abc/Score.
		/// </summary>
		void Metadata_OnCurrentLeaderboardWeekFetched (long leaderboardWeek)
		{
			Singleton<WeekTables>.Instance.CurrentWeek=leaderboardWeek;
			try
			{
				dbReference
					.Child ("/DatabaseWeeklyLeaderboard/WeekTables/")
					.Child(leaderboardWeek.ToString())
					.Child(Singleton<FacebookManager>.Instance.UserID)
					.Child("Score")
					.GetValueAsync().ContinueWithOnMainThread((Task<DataSnapshot> task) => 
						{
							// A faulted read leaves the fetch undone, so a later BeginProcessAsync
							// retries it; a missing or non-integer score leaves 0.
							if (task.IsFaulted) {
								isInProgress=false;
								return;
							}
							// A stored 350 gives 350; a non-numeric value throws in int.Parse and
							// the score stays 0.
							long score=0;
							if (!task.IsFaulted&&task.Result!=null&&task.Result.Value!=null) {
								try
								{
									score=int.Parse(task.Result.Value.ToString());
								}
								catch(System.Exception exception)
								{
								}
								
							}
							// Set before the medals are requested; if the medals then fail, a
							// rerun still reads the score again, since that read doesn't check
							// this flag.
							IsScoreFetched=true;
							Singleton<WeekTables>.Instance.CurrentWeekScore=score;
							FetchMedalsAsync();
						});
			}
			catch(System.Exception exception) {
				isInProgress=false;
			}
		}

		private void FetchMedalsAsync()
		{
			// Holds only the usable children of Medals/<UserID>: entries with an empty key, a null
			// value or a non-numeric value are skipped.
			System.Collections.Generic.Dictionary<string,long> medals=new System.Collections.Generic.Dictionary<string, long> ();
			try
			{
				dbReference
						.Child("/DatabaseWeeklyLeaderboard/Medals/")
						.Child(Singleton<FacebookManager>.Instance.UserID)
						.GetValueAsync().ContinueWithOnMainThread((Task<DataSnapshot> task) => 
							{
						if (!task.IsFaulted) {
							foreach(DataSnapshot dataSnapshot in task.Result.Children)
							{
								string key=dataSnapshot.Key;
								object o=dataSnapshot.GetValue(false);
								if(!string.IsNullOrEmpty(key)&&null!=o)
								{
									try
									{
										medals.Add(key,long.Parse(o.ToString()));
									}
									catch(System.Exception exception)
									{
									}
								}
							}
						}
						else
						{
							// A faulted read leaves the medals unfetched, so a later
							// BeginProcessAsync retries them.
							isInProgress=false;
							return;
						}
						// Each known key adds its value onto the current Medals count rather than
						// replacing it, so a local Gold count of 2 and a stored 3 give 5; unknown
						// keys are ignored.
						foreach(System.Collections.Generic.KeyValuePair<string,long> pair in medals)
						{
							if(pair.Key.Equals("DiamondMedalCount"))
							{
								Singleton<Medals>.Instance.DiamondMedalCount=Singleton<Medals>.Instance.DiamondMedalCount+pair.Value;
							}
							else if(pair.Key.Equals("GoldMedalCount"))
							{
								Singleton<Medals>.Instance.GoldMedalCount=Singleton<Medals>.Instance.GoldMedalCount+pair.Value;
							}
							else if(pair.Key.Equals("SilverMedalCount"))
							{
								Singleton<Medals>.Instance.SilverMedalCount=Singleton<Medals>.Instance.SilverMedalCount+pair.Value;
							}
							else if(pair.Key.Equals("BronzeMedalCount"))
							{
								Singleton<Medals>.Instance.BronzeMedalCount=Singleton<Medals>.Instance.BronzeMedalCount+pair.Value;
							}
						}
						// The flags are set before OnProcessCompleted fires, so its handlers see
						// IsProcessCompleted as true.
						IsMedalsFetched=true;
						isInProgress=false;
						if(null!=OnProcessCompleted)
						{
							OnProcessCompleted();
						}
					});
			}
			catch (System.Exception exception) {
				isInProgress=false;
			}
		}
		
		/// <summary>
		/// Returns without raising any event when the fetch is already done, already running, or
		/// there is no user ID.
		/// </summary>
		public void BeginProcessAsync()
		{
			if (IsProcessCompleted) {
				return;	
			}
			if (isInProgress) {
				return;
			}
			if(string.IsNullOrEmpty(Singleton<FacebookManager>.Instance.UserID))
			{
				return;
			}
			isInProgress=true;
			StartCoroutine ("Check");
		}

		public IEnumerator Check()
		{
			// On any WWW error, OnConnectionUnAvailable fires and the run ends; on success, the
			// chain continues through Metadata's event.
			WWW firebase = new WWW("https://leaderboard-db.example");
			yield return firebase;
			if (string.IsNullOrEmpty (firebase.error)) {
				this.metadata.FetchCurrentLeaderboardWeekAsync ();
			}
			else
			{
				if(null!=OnConnectionUnAvailable)
				{
					OnConnectionUnAvailable();
				}
				isInProgress=false;
			}
			yield return null;
		}
	}
}
