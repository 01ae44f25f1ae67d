/*
 * Keeps lifetime play metrics in PlayerPrefs: games played, total play time, double rolls and gems
 * spent. Game start stamps the time, and game end adds the elapsed span to the total and counts
 * the game. Play time is cached in a field, loaded in OnEnable, while the other counters read and
 * write PlayerPrefs directly on every access.
 */
using System;
using Firebase.Analytics;
using UnityEngine.Advertisements;
using UnityEngine;
using Core;
public class DailyMetrics : Singleton<DailyMetrics> {

	DateTime playStartTime; //used to store DateTime - when game loaded
	TimeSpan oneTimePlayTime; //Stores time in current session
	/// <summary>
	/// Loaded from PlayerPrefs in OnEnable; every set through TotalPlayTime saves it at once.
	/// </summary>
	TimeSpan totalPlayTime = TimeSpan.Zero; 
	public TimeSpan OneTimePlayTime
	{
		get{
			return oneTimePlayTime;
		}
		private set{
			oneTimePlayTime = value;
		}
	}

	public long TotalGames
	{
		get{
			return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_GAMES,"0"));
		}
		set{
			PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_GAMES,value.ToString());
			PlayerPrefs.Save();
		}
	}

	public TimeSpan TotalPlayTime
	{
		get{
			return totalPlayTime;
		}
		set{
			totalPlayTime = value;
			PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_PLAY_TIME,totalPlayTime.Ticks.ToString());
			PlayerPrefs.Save();
		}
	}

	public long TotalDoubleRolls
	{
		get{
			return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_DOUBLEROLLS,"0"));
		}
		private set{
			PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_DOUBLEROLLS,value.ToString());
			PlayerPrefs.Save();
		}
	}

	public long GemsSpent
	{
		get{
			return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.GEM_SPENT, "0"));
		}
		set{
			PlayerPrefs.SetString(PlayerPrefsStrings.GEM_SPENT,value.ToString());
			PlayerPrefs.Save();
		}
	}
	void Awake () {
	}

	void OnEnable(){
		LoadFromPlayerPrefs();
	}

	void Start () {
        GameStateManager.Instance.OnGameStart += HandleOnGameStart;
		GameStateManager.Instance.OnGameEnd += HandleOnGameEnd;
		GameStateManager.Instance.OnDoubleRoll +=HandleOnDoubleRoll;
	}

	void HandleOnGameStart(){
        playStartTime = DateTime.UtcNow;
		OneTimePlayTime = TimeSpan.Zero;

	}

	void HandleOnDoubleRoll (){
		// The increment reads the stored value, adds one and saves it through the private setter.
		TotalDoubleRolls++;
	}


	void HandleOnGameEnd(){
		// OneTimePlayTime was zeroed at game start, so this adds just this game's span. A game
		// from 10:00:00 to 10:12:30 adds 12 minutes 30 seconds to the total.
		OneTimePlayTime += (DateTime.UtcNow - playStartTime) ;
		TotalGames++;
		TotalPlayTime += OneTimePlayTime;
		WriteToPlayerPrefs();
	}

	void OnDestroy(){
		WriteToPlayerPrefs();
	}

	void LoadFromPlayerPrefs(){
		TotalDoubleRolls = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_DOUBLEROLLS,"0"));
		// The value is stored as a tick count; a missing key yields zero.
		totalPlayTime = new TimeSpan(long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_PLAY_TIME,"0")));
	}
	void WriteToPlayerPrefs(){
		PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_GAMES,TotalGames.ToString());
		PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_PLAY_TIME,totalPlayTime.Ticks.ToString());
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Every setter used here saves immediately, so the reset is persisted at once.
	/// </summary>
	public void ResetAllData(){
		TotalPlayTime = TimeSpan.Zero;
		TotalGames=0L;
		TotalDoubleRolls=0L;
		GemsSpent=0L;
	}
		/// <summary>
		/// PlayerPrefs has no long type, so these counters are stored as decimal strings.
		/// </summary>
		private class PlayerPrefsStrings{
		//Constants for play prefs here
		public const string TOTAL_GAMES = "DailyMetrics.GamesPlayedToday"; //Public records total number of games
		public const string TOTAL_DOUBLEROLLS = "DailyMetrics.TotalDoubleRolls"; //Public records total double rolls, accumulated
		public const string TOTAL_PLAY_TIME = "DailyMetrics.TotalPlayTime"; //Private records total play time this day, as "total"
		public const string GEM_SPENT = "DailyMetrics.GemSpent"; //Private records gems spent this day, as "total"
}
}
