/*
 * Acts as a front for the WeekTables and Medals singletons. Start initialises both and subscribes
 * to the week table's top-50 event, which this class raises again for its own listeners. Score
 * updates and top-50 fetches return early when the Facebook user ID is empty.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Core {
public class DatabaseWeeklyLeaderboard : Singleton<DatabaseWeeklyLeaderboard> {

	public delegate void GenericEvent(List<WeekTables.Entry> top50);


	public event GenericEvent OnTop50Fetched;



	public DatabaseWeeklyLeaderboard () {
	}

	/// <summary>
	/// Both flags are read from PlayerPrefs as strings and default to "true" when the key is
	/// missing; bool.Parse throws if the stored text isn't "true" or "false".
	/// </summary>
	public bool ShowGlobalLB => bool.Parse (PlayerPrefs.GetString ("Leaderboard.Global.Show", "true"));
	public bool GlobalLBBackdoor => bool.Parse (PlayerPrefs.GetString ("Leaderboard.Global.Backdoor", "true"));

	void Start() {
		Debug.Log ("Leadearboard:DatabaseWeeklyLeaderboard:Start");
		Singleton<WeekTables>.Instance.Init ();
		Singleton<Medals>.Instance.Init ();
		// Top-50 results raised before this subscription runs never reach this class's listeners.
		Singleton<WeekTables>.Instance.OnTop50Fetched += WeekTables_Instance_OnTop50Fetched;

	}



	/// <summary>
	/// The value is simply dropped, not queued, when either flag is off or the profile fetch has
	/// not completed.
	/// </summary>
	public void UpdateWinsForTheCurrentLeaderboardWeek(int value){
		if (ShowGlobalLB || GlobalLBBackdoor) {
			if (string.IsNullOrEmpty (Singleton<FacebookManager>.Instance.UserID)) {
				return;
			}
			if (!Singleton<DBWeeklyLeaderboardProfileFetcher>.Instance.IsProcessCompleted) {
				return;
			}
			Singleton<WeekTables>.Instance.IncrementTheCurrentWeekScore (value);
		}
	}

	public Dictionary<string, long> GetMedals(){
		return new Dictionary<string, long> {
			{"DiamondMedalCount", Singleton<Medals>.Instance.DiamondMedalCount},
			{"GoldMedalCount", Singleton<Medals>.Instance.GoldMedalCount},
			{"SilverMedalCount", Singleton<Medals>.Instance.SilverMedalCount},
			{"BronzeMedalCount", Singleton<Medals>.Instance.BronzeMedalCount}
		};
	}

	public void FetchTop50Async(){
		if (string.IsNullOrEmpty (Singleton<FacebookManager>.Instance.UserID)) {
			return;
		}
		Singleton<WeekTables>.Instance.GetTop50Async ();
	}

	public long LastPlayedWeekScore(){
		return Singleton<WeekTables>.Instance.LastPlayedWeekScore;
	}

	public WeekTables.Medal LastWeekMedal(){
		return Singleton<WeekTables>.Instance.LastWeekMedal;
	}

	public int DaysLeft(){
		return Singleton<WeekTables>.Instance.DaysLeft;
	}

	public long LastPlayedWeek(){
		return Singleton<WeekTables>.Instance.LastPlayedWeek;
	}

	public int LastPlayedWeekRank(){
		return Singleton<WeekTables>.Instance.LastPlayedWeekRank;
	}

	void WeekTables_Instance_OnTop50Fetched (List<WeekTables.Entry> top50)
	{
		// Without this null check, raising the event with no subscribers would throw.
		if (OnTop50Fetched != null) {
			OnTop50Fetched (top50);
		}
	}
}

}
