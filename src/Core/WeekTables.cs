/*
 * Keeps the player's weekly leaderboard state in PlayerPrefs and syncs it with a Firebase Realtime
 * Database table keyed by week number and user ID. Every score change or top-50 request first asks
 * Metadata for the current leaderboard week, and the shared currentOperation field records what to
 * do when that answer arrives. When the week has changed, the handler first closes out the old
 * week: it awards a medal from the old week's standings and resets the score. Only then does it
 * apply the pending score delta or run the top-50 query. Results reach callers through events, not
 * return values.
 */
using System;
using System.Collections.Generic;
using Firebase.Database;
using Firebase.Unity.Editor;
using Firebase;
using Firebase.Extensions;
using UnityEngine;

namespace Core {
    public class WeekTables : Singleton<WeekTables> {
        /// <summary>
        /// Medal tiers come from the user's 1-based rank in the previous week: Diamond for 1 to 3,
        /// Gold for 4 to 10, Silver for 11 to 20 and Bronze for 21 to 50.
        /// </summary>
        public enum Medal {
            None,
            Diamond,
            Gold,
            Silver,
            Bronze
        }
        public delegate void OnGetCurrentLeaderboardWeek(int currentLeaderboardWeek);
        public delegate void OnGetScore(long value);

        /// <summary>
        /// One leaderboard row read from the database: the child key becomes FacebookID, and the
        /// row's UserName and Score children fill the other two values.
        /// </summary>
        public class Entry {
            public Entry(string facebookID,string userName,long score) {
                FacebookID = facebookID;
                UserName = userName;
                Score = score;
            }
            public string FacebookID { get; private set; }
            public string UserName { get; private set; }
            public long Score { get; private set; }
        }
        /// <summary>
        /// Stored as the enum's name string; the getter compares against each name and falls back
        /// to None for anything unrecognised, including a missing key.
        /// </summary>
        public Medal LastWeekMedal {
            get {
                Medal retVal = Medal.None;
                string value = PlayerPrefs.GetString("WeekTables.LastWeekMedal", Medal.None.ToString());
                if (value.Equals(Medal.None.ToString())) {
                    retVal = Medal.None;
                }
                else if (value.Equals(Medal.Diamond.ToString())) {
                    retVal = Medal.Diamond;
                }
                else if (value.Equals(Medal.Gold.ToString())) {
                    retVal = Medal.Gold;
                }
                else if (value.Equals(Medal.Silver.ToString())) {
                    retVal = Medal.Silver;
                }
                else if (value.Equals(Medal.Bronze.ToString())) {
                    retVal = Medal.Bronze;
                }
                return retVal;
            }
            private set {
                PlayerPrefs.SetString("WeekTables.LastWeekMedal", value.ToString());
                PlayerPrefs.Save();
            }
        }
        /// <summary>
        /// PlayerPrefs has no 64-bit integer type, so long values are kept as decimal strings and
        /// parsed on read; the default "0" means nothing has been recorded yet.
        /// </summary>
        public long LastPlayedWeekScore {
            get {
                return long.Parse(PlayerPrefs.GetString("WeekTables.LastPlayedWeekScore", "0"));
            }
            private set {
                PlayerPrefs.SetString("WeekTables.LastPlayedWeekScore", value.ToString());
                PlayerPrefs.Save();
            }
        }
        /// <summary>
        /// Week number that was current before the latest rollover, written by the week-fetched
        /// handler just before CurrentWeek is replaced.
        /// </summary>
        public long LastPlayedWeek {
            get {
                return long.Parse(PlayerPrefs.GetString("WeekTables.LastPlayedWeek", "0"));
            }
            private set {
                PlayerPrefs.SetString("WeekTables.LastPlayedWeek", value.ToString());
                PlayerPrefs.Save();
            }
        }
        /// <summary>
        /// 1-based position in the previous week's top 50, written only when the user is found
        /// there; 0 until then.
        /// </summary>
        public int LastPlayedWeekRank {
            get {
                return PlayerPrefs.GetInt("WeekTables.LastPlayedWeekRank", 0);
            }
            private set {
                PlayerPrefs.SetInt("WeekTables.LastPlayedWeekRank", value);
                PlayerPrefs.Save();
            }
        }
        public delegate void OnGetTop50(List<Entry> top50);
        public event OnGetScore OnScoreFetched;
        /// <summary>
        /// Raised with the top-50 list ordered highest score first; the list is empty when the
        /// query faulted or no row could be read.
        /// </summary>
        public event OnGetTop50 OnTop50Fetched;
        public event OnGetCurrentLeaderboardWeek OnCurrentLeaderboardWeekFetched;

        /// <summary>
        /// Root of the database, null until Awake assigns it, so no query may run before Awake.
        /// </summary>
        private DatabaseReference dbReference;

        /// <summary>
        /// Path prefix under which each week's table lives, with one child per week number and,
        /// beneath that, one child per user ID.
        /// </summary>
        private string tableName = "/DatabaseWeeklyLeaderboard/WeekTables/";

        /// <summary>
        /// Tells the next week-fetched callback what to do once the current week is known.
        /// </summary>
        private enum Operation {
            None,
            UpdateScore,
            FetchTop50
        }
        /// <summary>
        /// Only one pending operation is held. A request made before the previous week fetch
        /// returns replaces it, but any diffScore already accumulated is kept for the next
        /// UpdateScore.
        /// </summary>
        private Operation currentOperation;

        /// <summary>
        /// Points the editor at the database, caches the root reference and subscribes to
        /// Metadata's events; metadata already exists here because field initializers run before
        /// Awake.
        /// </summary>
        private void Awake() {
            FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, "https://leaderboard-database.example/");
            dbReference = FirebaseDatabase.DefaultInstance.RootReference;
            metadata.OnCurrentLeaderboardWeekFetched += Metadata_OnCurrentLeaderboardWeekFetched;
            metadata.OnDaysLeftCalculated += Metadata_OnDaysLeftCalculated;
        }

        /// <summary>
        /// Days remaining in the leaderboard week, as last reported by Metadata; 0 until the first
        /// report arrives.
        /// </summary>
        public int DaysLeft { get; private set; }
        void Metadata_OnDaysLeftCalculated(int daysLeft) {
            DaysLeft = daysLeft;
        }



        /// <summary>
        /// Goes through the CurrentWeekScore setter, so the new score is stored only after the week
        /// fetch completes.
        /// </summary>
        public void IncrementTheCurrentWeekScoreByOne() {
            CurrentWeekScore++;
        }

        /// <summary>
        /// A negative value throws in the setter, unless the total lands on exactly zero, which the
        /// setter treats as a reset.
        /// </summary>
        public void IncrementTheCurrentWeekScore(int value) {
            CurrentWeekScore += value;
        }

        /// <summary>
        /// Does not query directly: it records FetchTop50 and asks for the current week, so the
        /// query runs against the confirmed week and the results arrive through OnTop50Fetched.
        /// </summary>
        public void GetTop50Async() {
            currentOperation = Operation.FetchTop50;
            metadata.FetchCurrentLeaderboardWeekAsync();
        }
        /// <summary>
        /// Supplies the current leaderboard week and the days left through the events subscribed in
        /// Awake.
        /// </summary>
        private Metadata metadata = new Metadata();

        /// <summary>
        /// Score gained but not yet stored: the setter adds to it, and the UpdateScore branch of
        /// the week handler adds it to the stored score and clears it.
        /// </summary>
        private long diffScore;
        public long CurrentWeekScore {
            get {
                return long.Parse(PlayerPrefs.GetString("WeekTables.CurrentWeekScore", "0"));
            }
            // Zero is written straight through as a reset. A larger value is not stored yet: the
            // difference goes into diffScore and a week fetch starts, so reads keep returning the
            // old score until the callback runs. For example, with 7 stored, setting 10 adds 3 to
            // diffScore and 7 stays stored. An equal value does nothing, and a smaller one throws.
            set {
                if (value == 0) {
                    PlayerPrefs.SetString("WeekTables.CurrentWeekScore", "0");
                    PlayerPrefs.Save();
                }
                else if (value > CurrentWeekScore) {
                    diffScore += value - CurrentWeekScore;
                    currentOperation = Operation.UpdateScore;
                    metadata.FetchCurrentLeaderboardWeekAsync();
                }
                else if (value < CurrentWeekScore) {
                    throw new OperationCanceledException("CurrentWeekScore can not be decremented");
                }
            }
        }

        public long CurrentWeek {
            get {
                return long.Parse(PlayerPrefs.GetString("WeekTables.CurrentWeek", "0"));
            }
            // A positive stored week is closed out first: medals are worked out from its table,
            // its score is copied to LastPlayedWeekScore and the score is reset. A stored week of
            // 0 skips this. The copy must come before the reset, or LastPlayedWeekScore would
            // always be 0.
            set {
                if (CurrentWeek > 0) {
                    UpdateMedalCounts(CurrentWeek.ToString());
                    LastPlayedWeekScore = CurrentWeekScore;
                    CurrentWeekScore = 0; //week changed and we got the previous weeks result so reset the score to 0
                }
                PlayerPrefs.SetString("WeekTables.CurrentWeek", value.ToString());
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Reads the top 50 of the week being closed. If the user's ID is among them, it records
        /// the medal and the 1-based rank and increments the matching count in Medals.
        /// </summary>
        private void UpdateMedalCounts(string week) {
            List<Entry> top50Entries = new List<Entry>();
            // CurrentWeek is read here synchronously, while it still holds the old week; the
            // callback runs later on the main thread.
            dbReference.Child(tableName).Child(CurrentWeek.ToString()).OrderByChild("Score").LimitToLast(50).GetValueAsync().ContinueWithOnMainThread(task => {
                if (!task.IsFaulted) {
                    foreach (DataSnapshot snapshot in task.Result.Children) {
                        // Rows with no UserName or Score, or with a score that does not parse,
                        // throw and are skipped.
                        try {
                            top50Entries.Add(
                            new Entry(snapshot.Key.ToString(),snapshot.Child("UserName").Value.ToString(),long.Parse(snapshot.Child("Score").Value.ToString()))
                            );
                        }
                        catch (Exception) {
                        }
                    }
                }
                // The query returns rows in ascending Score order, so reversing puts the highest
                // score at index 0.
                top50Entries.Reverse();
                int rank = 0;
                foreach (Entry entry in top50Entries) {
                    if (entry.FacebookID.Equals(Singleton<FacebookManager>.Instance.UserID)) {
                        // Cleared before the tier is chosen. If the user is absent from the list,
                        // the previous medal and rank stay as they were.
                        LastWeekMedal = Medal.None;
                        // Example: the user at index 12 is in 13th place, gets Silver, and
                        // LastPlayedWeekRank becomes 13.
                        if (rank < 3) {
                            LastWeekMedal = Medal.Diamond;
                            Singleton<Medals>.Instance.DiamondMedalCount++;
                        }
                        else if (rank < 10) {
                            LastWeekMedal = Medal.Gold;
                            Singleton<Medals>.Instance.GoldMedalCount++;
                        }
                        else if (rank < 20) {
                            LastWeekMedal = Medal.Silver;
                            Singleton<Medals>.Instance.SilverMedalCount++;
                        }
                        else if (rank < 50) {
                            LastWeekMedal = Medal.Bronze;
                            Singleton<Medals>.Instance.BronzeMedalCount++;
                        }
                        LastPlayedWeekRank = rank + 1;
                        break;
                    }
                    rank++;
                }
            });

        }

        /// <summary>
        /// Handles every week fetch: it rolls the week over when it changed, then performs
        /// whichever operation is pending and resets it to None.
        /// </summary>
        private void Metadata_OnCurrentLeaderboardWeekFetched(long leaderboardWeek) {
            Debug.Log("On Current week leaderboard fetched");
            // The rollover runs before the operation, so a pending delta counts toward the new
            // week. Example: stored week 12 with score 7 and diffScore 3, and the fetch returns
            // 13. LastPlayedWeek becomes 12, medals come from week 12 and LastPlayedWeekScore
            // becomes 7. The score resets, then 0 + 3 = 3 is written for week 13.
            if(CurrentWeek != leaderboardWeek) {
                LastPlayedWeek = CurrentWeek;
                CurrentWeek = leaderboardWeek;
            }
            switch(currentOperation) {
                case Operation.None:
                    break;
                case Operation.UpdateScore:
                    try {
                        long currentScore = long.Parse(PlayerPrefs.GetString("WeekTables.CurrentWeekScore", "0"));
                        currentScore += diffScore;
                        diffScore = 0;
                        // Written directly rather than through CurrentWeekScore, whose setter
                        // would see an increase and start yet another fetch.
                        PlayerPrefs.SetString("WeekTables.CurrentWeekScore", currentScore.ToString());
                        PlayerPrefs.Save();
                        if(currentScore >= 0) {
                            // Name and score are two separate writes under the user's ID in the
                            // current week's table; any exception in this branch is swallowed.
                            dbReference.Child(tableName).Child(CurrentWeek.ToString()).Child(Singleton<FacebookManager>.Instance.UserID).Child("UserName").SetValueAsync(Singleton<FacebookManager>.Instance.UserFirstName);
                            dbReference.Child(tableName).Child(CurrentWeek.ToString()).Child(Singleton<FacebookManager>.Instance.UserID).Child("Score").SetValueAsync(currentScore);
                        }
                    }
                    catch (Exception) {
                    }
                    break;
                case Operation.FetchTop50:
                    List<Entry> top50Entries = new List<Entry>();
                    // Same top-50 query as UpdateMedalCounts, but run for the week just confirmed,
                    // and the list goes to listeners instead of the medal logic.
                    dbReference.Child(tableName).Child(CurrentWeek.ToString()).OrderByChild("Score").LimitToLast(50).GetValueAsync().ContinueWithOnMainThread(task => {
                        if (!task.IsFaulted) {
                            foreach(DataSnapshot snapshot in task.Result.Children) {
                                try {
                                    top50Entries.Add(
                                    new Entry(snapshot.Key.ToString(),snapshot.Child("UserName").Value.ToString(),long.Parse(snapshot.Child("Score").Value.ToString()))
                                    );
                                }
                                catch (Exception) {
                                }
                            }
                        }
                        top50Entries.Reverse();
                        if(OnTop50Fetched != null) {
                            OnTop50Fetched(top50Entries);
                        }
                    });
                    break;
            }
            // Cleared at once, before the asynchronous query finishes, so a later fetch with no
            // new request does nothing.
            currentOperation = Operation.None;

        }
    }
}
