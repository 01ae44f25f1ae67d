/*
 * Works out the current weekly leaderboard number and the days left in the week from the Firebase
 * server clock rather than the device clock. FetchCurrentLeaderboardWeekAsync starts a chain: the
 * server timestamp placeholder is written to MetaData/ServerTime, that value is read back as
 * milliseconds since 1970, and OnGetServerTime turns it into a week count and days remaining. The
 * results reach callers only through the OnDaysLeftCalculated and OnCurrentLeaderboardWeekFetched
 * events, which fire from main-thread continuations, so handlers must be attached before the fetch
 * starts.
 */
using UnityEngine;
using System;
using Core;
using System.Globalization;

using Firebase.Database;
using Firebase;
using Firebase.Extensions;
using Firebase.Unity.Editor;
using UnityEngine.UI;

namespace Core
{
    public class Metadata
    {
        DatabaseReference dbReference;
        private string tableName = "/DatabaseWeeklyLeaderboard/";
        private string rowName = "MetaData";
        public delegate void GetEvent(DateTime serverTime);
        public delegate void GetWeekEvent(long leaderboardWeek);
        public delegate void DaysLeftEvent(int daysLeft);
        public event GetEvent OnGetCompleted;
        public event GetWeekEvent OnCurrentLeaderboardWeekFetched;
        public event DaysLeftEvent OnDaysLeftCalculated;

        /// <summary>
        /// The editor database URL is set on the default app before the default database instance
        /// is taken, so the root reference points at that database.
        /// </summary>
        public Metadata()
        {
            FirebaseApp.DefaultInstance.SetEditorDatabaseUrl("https://weekly-leaderboard.example/");
            dbReference = FirebaseDatabase.DefaultInstance.RootReference;
        }

        void GetServerTimeAsync()
        {
            SetServerTime();
        }

        public void FetchCurrentLeaderboardWeekAsync()
        {
            GetServerTimeAsync();
        }

        void SetServerTime()
        {
            try
            {
                // ServerValue.Timestamp is filled in by the server on write; the read in
                // OnSetServerTime runs whether or not this write succeeded. The catch only covers
                // exceptions thrown while starting the call, not failures of the task itself.
                dbReference.Child(tableName).Child(rowName).Child("ServerTime")
                    .SetValueAsync(ServerValue.Timestamp).ContinueWithOnMainThread(task =>
                    {
                        OnSetServerTime();
                    });
            }
            catch (Exception)
            {
            }
        }

        void OnSetServerTime()
        {
            try
            {
                dbReference.Child(tableName).Child(rowName).Child("ServerTime").GetValueAsync().ContinueWithOnMainThread(task =>
                {
                    // On a faulted or empty read no event is raised, so listeners get no result
                    // for this fetch.
                    if (!task.IsFaulted && task.Result != null)
                    {
                        DataSnapshot snapshot = task.Result;
                        // The cast assumes the stored value comes back as a boxed Int64 of
                        // milliseconds; the DateTime built from it is UTC time with Kind
                        // Unspecified.
                        Int64 now = (Int64)snapshot.GetValue(false);
                        Debug.Log("Leaderboard:Metadata:Base_OnSetValue:now:"+now);
                        // Callbacks run on the main thread, so event handlers may touch Unity objects.
                        OnGetServerTime(new DateTime(1970, 1, 1).AddMilliseconds(now));
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        void OnGetServerTime(DateTime serverTime)
        {
            Debug.Log("Leaderboard:DatabaseWeeklyLeaderboard:FetchCurrentLeaderboardWeek");
            // Week 47 of 2017 is leaderboard week 1; years are walked from 2017 up to the server
            // year, adding the week count of each full year.
            int hardCodedWeek = 47;
            int hardCodedYear = 2017;
            DateTime LeaderboardStartTimeStamp = new DateTime(hardCodedYear, 1, 1);
            Debug.Log("Leaderboard:DatabaseWeeklyLeaderboard:FetchCurrentLeaderboardWeek:Before currentyear");
            // The year comes from serverTime rather than the device clock, as do the week numbers
            // below.
            DateTime currentyear = new DateTime(serverTime.Year, 1, 1);
            Debug.Log("Leaderboard:DatabaseWeeklyLeaderboard:FetchCurrentLeaderboardWeek:After currentyear");
            DateTime iterativeDate = LeaderboardStartTimeStamp;
            int currentLeaderboardWeek = 0;
            do
            {
                // Same year: the week is weekOfYear - 47 + 1, so server week 47 gives 1 and week
                // 50 gives 4.
                if (iterativeDate.Year == currentyear.Year)
                {
                    currentLeaderboardWeek += GameConfig.cultureUsed.Calendar.GetWeekOfYear(serverTime, CalendarWeekRule.FirstFullWeek, GameConfig.cultureUsed.DateTimeFormat.FirstDayOfWeek);
                    currentLeaderboardWeek -= hardCodedWeek; //adjustment for initial weeks
                    currentLeaderboardWeek++;   //to make initial week to be "1"
                    break;
                }
                else if (iterativeDate.Year > currentyear.Year)
                {
                    break;
                }
                else
                {
                    // The 2017 portion is counted once here: if 31 December 2017 falls in week 52,
                    // it adds 52 - 47 + 1 = 6; later years then add their whole week counts.
                    currentLeaderboardWeek += GameConfig.cultureUsed.Calendar.GetWeekOfYear(new DateTime(iterativeDate.Year, 12, 31), CalendarWeekRule.FirstFullWeek, GameConfig.cultureUsed.DateTimeFormat.FirstDayOfWeek);
                    currentLeaderboardWeek -= hardCodedWeek;
                    currentLeaderboardWeek++; //to make initial week to be "1"
                    iterativeDate = iterativeDate.AddYears(1);
                    // Each year strictly between 2017 and the server year adds its week number of
                    // 31 December.
                    while (iterativeDate.Year < currentyear.Year)
                    {
                        currentLeaderboardWeek += GameConfig.cultureUsed.Calendar.GetWeekOfYear(new DateTime(iterativeDate.Year, 12, 31), CalendarWeekRule.FirstFullWeek, GameConfig.cultureUsed.DateTimeFormat.FirstDayOfWeek);
                        iterativeDate = iterativeDate.AddYears(1);
                    }
                    // Always true after the loop above, since the years advance by one until they
                    // reach the server year.
                    if (iterativeDate.Year == currentyear.Year)
                    {
                        int weekOfYear = GameConfig.cultureUsed.Calendar.GetWeekOfYear(serverTime, CalendarWeekRule.FirstFullWeek, GameConfig.cultureUsed.DateTimeFormat.FirstDayOfWeek);
                        // Days before the year's first full week get the last week of the year
                        // before, which is already counted above.
                        if (serverTime.Month > 1 || weekOfYear < 52)
                            currentLeaderboardWeek += weekOfYear;
                    }
                    
                    break;
                }
            } while (true);

            // Days since the culture's first weekday, 0 to 6, also when that first day is later in
            // the enum than the current day.
            int weekDaysPassed = ((int)GameConfig.cultureUsed.Calendar.GetDayOfWeek(serverTime) - (int)GameConfig.cultureUsed.DateTimeFormat.FirstDayOfWeek + 7) % 7;
            // E.g. with Sunday as the first day and a Wednesday server date, weekDaysPassed is 3
            // and daysLeft is 3; on the last day of the week daysLeft is 0.
            int daysLeft = 6 - weekDaysPassed;
            // The events are optional; with no subscribers the values are computed and discarded.
            if (OnDaysLeftCalculated != null)
                OnDaysLeftCalculated(daysLeft);

            if (OnCurrentLeaderboardWeekFetched != null)
                OnCurrentLeaderboardWeekFetched(currentLeaderboardWeek);
        }
    }
}
