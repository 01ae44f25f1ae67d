/*
 * Keeps the player's gameplay statistics: game and win counts, trophies, winning streaks, high
 * scores, play time, game setup time and ad counts. Most counters are stored only in PlayerPrefs
 * as decimal strings, parsed on each get and written and saved on each set. A smaller group lives
 * in fields or auto-properties. That group includes high and weekly scores, trophies, total play
 * time, three win counts, setup times and purchases. LoadFromPlayerPrefs fills these on enable,
 * and WriteToPlayerPrefs flushes them on pause, game end, quit and destroy. Start subscribes to
 * game-state, ad and multiplayer events, and those handlers start the clock, count each game by
 * mode and roll play time into the lifetime total.
 */
using System;
using UnityEngine;
using Core;

/// <summary>
/// Holds per-game state such as the play clock, pause flag and single-game totals in fields, and
/// lifetime totals in PlayerPrefs. Other classes read and change both through the public
/// properties.
/// </summary>
public class Metrics : Singleton<Metrics>
{
    /// <summary>
    /// Raised by the Trophies setter only when the value rises. Handlers get no arguments and read
    /// the new value from Trophies.
    /// </summary>
    public event GenericEvent OnTrophies;
    public event GenericEvent OnOfflineTrophies;
    /// <summary>
    /// Raised by the WeeklyHighScore setter after it has bumped the classic or blitz weekly count,
    /// so handlers see both values already updated.
    /// </summary>
    public event GenericEvent OnWeeklyHighScore;
    /// <summary>
    /// Raised only when HighScore rises. This can happen during LoadFromPlayerPrefs, because the
    /// field starts at 0 and any positive stored value is a rise.
    /// </summary>
    public event GenericEvent OnHighScore;
    /// <summary>
    /// Raised by the OneTimeScore setter before the new value is stored. A handler that reads
    /// OneTimeScore therefore sees the previous score.
    /// </summary>
    public event GenericEvent AddedToScore;
    public delegate void GenericEvent();

    const ulong INITIAL_HIGH_SCORE = 0;

    /// <summary>
    /// UTC start of the current play stretch. It is set at FTUE start, game start and resume, and
    /// it is subtracted at pause, at game end and in GetCurrentGameTime.
    /// </summary>
    private DateTime playStartTime;
    /// <summary>
    /// Set by pause and cleared by game start and resume. HandleOnGameEnd reads it to choose
    /// whether a final stretch is added.
    /// </summary>
    private bool isGamePaused;

    /// <summary>
    /// Play time of the current game only. HandleOnGameStart resets it to zero, and pause and game
    /// end add stretches to it.
    /// </summary>
    private TimeSpan oneTimePlayTime;
    public TimeSpan OneTimePlayTime
    {
        get
        {
            return oneTimePlayTime;
        }
        private set
        {
            oneTimePlayTime = value;
        }
    }

    private long oneTimeScore;

    public long OneTimeScore
    {
        get
        {
            return oneTimeScore;
        }

        set
        {
            // This runs on every set, even when the value doesn't change, so assigning the same
            // score twice raises the event twice.
            if (AddedToScore != null)
            {
                AddedToScore();
            }
            oneTimeScore = value;
        }
    }

    /// <summary>
    /// Counters of this shape store a decimal string under their own key. They parse it on every
    /// get, and on every set they write it and call PlayerPrefs.Save, so x++ costs one parse, one
    /// write and one disk save. A missing key reads as 0, and a stored string that long.Parse
    /// rejects throws from the getter.
    /// </summary>
    public long TotalGames
    {
        // Example: with "41" stored, TotalGames++ reads 41, writes "42" and saves. HandleOnGameEnd
        // is where this class increments it.
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_GAMES, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_GAMES, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Read from its key and written back unchanged by WriteToPlayerPrefs, so its value stays
    /// whatever the last direct set left.
    /// </summary>
    public long TotalGamesBlitz
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_GAMES_BLITZ, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_GAMES_BLITZ, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Blitz share of online random games. HandleOnGameStart increments it next to
    /// TotalOnlineRandomGames when the game type is Blitz.
    /// </summary>
    public long BlitzOnlineRandomGames
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.BLITZ_ONLINE_RANDOM_GAMES, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.BLITZ_ONLINE_RANDOM_GAMES, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// The three Blitz game counts for online friends, offline friends and versus the computer are
    /// each bumped beside their mode total in HandleOnGameStart, and only for Blitz games.
    /// </summary>
    public long BlitzOnlineFriendsGames
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.BLITZ_ONLINE_FRIENDS_GAMES, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.BLITZ_ONLINE_FRIENDS_GAMES, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long BlitzOfflineFriendsGames
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.BLITZ_OFFLINE_FRIENDS_GAMES, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.BLITZ_OFFLINE_FRIENDS_GAMES, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long BlitzOfflineVSComputerGames
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.BLITZ_OFFLINE_VS_COMPUTER_GAMES, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.BLITZ_OFFLINE_VS_COMPUTER_GAMES, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long BlitzOnlineRandomGameWins
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.BLITZ_ONLINE_RANDOM_GAME_WINS, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.BLITZ_ONLINE_RANDOM_GAME_WINS, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long BlitzOnlineFriendsGameWins
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.BLITZ_ONLINE_FRIENDS_GAME_WINS, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.BLITZ_ONLINE_FRIENDS_GAME_WINS, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long BlitzOfflineFriendsGameWins
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.BLITZ_OFFLINE_FRIENDS_GAME_WINS, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.BLITZ_OFFLINE_FRIENDS_GAME_WINS, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long BlitzOfflineVSComputerGameWins
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.BLITZ_OFFLINE_VS_COMPUTER_GAME_WINS, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.BLITZ_OFFLINE_VS_COMPUTER_GAME_WINS, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Read back and rewritten with the same value by WriteToPlayerPrefs, so that flush never
    /// changes it.
    /// </summary>
    public long TotalScore
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_SCORE, "0")); }
        set 
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_SCORE, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Kept in a field and mirrored to PlayerPrefs on each set. LoadFromPlayerPrefs assigns the
    /// field directly, so loading does not write it back.
    /// </summary>
    private TimeSpan totalPlayTime = TimeSpan.Zero;
    public TimeSpan TotalPlayTime
    {
        get
        {
            return totalPlayTime;
        }

        set
        {
            // Stored as Ticks (100 ns units) so the span round-trips exactly. For example, 7
            // minutes is stored as "4200000000".
            totalPlayTime = value;
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_PLAY_TIME, totalPlayTime.Ticks.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Exposes the current stretch start, not the game start. After a resume it holds the resume
    /// time.
    /// </summary>
    public DateTime PlayStartTime { get { return playStartTime; } }

    /// <summary>
    /// Counts both OnlineRandom and OnlineRandomBot starts. It is also the divisor for
    /// AverageOnlineRandomGameSetupTime.
    /// </summary>
    public long TotalOnlineRandomGames
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_ONLINE_RANDOM_GAMES, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_ONLINE_RANDOM_GAMES, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Bumped only for online random or bot games whose player count is Two. Four goes to
    /// Total4PgamesPlayed, and any other count bumps neither.
    /// </summary>
    public long Total2PgamesPlayed
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_2PGAMES_PLAYED, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_2PGAMES_PLAYED, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long Total4PgamesPlayed
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_4PGAMES_PLAYED, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_4PGAMES_PLAYED, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long Total2PgamesWins
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_2PGAMES_WINS, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_2PGAMES_WINS, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long Total4PgamesWins
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_4PGAMES_WINS, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_4PGAMES_WINS, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long TotalTrophyClassic
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_TROPHY_CLASSIC, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_TROPHY_CLASSIC, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long TotalTrophyBlitz
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_TROPHY_BLITZ, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_TROPHY_BLITZ, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long TotalTrophy2P
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_TROPHY_2P, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_TROPHY_2P, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long TotalTrophy4P
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_TROPHY_4P, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_TROPHY_4P, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// HandleOnGameStart bumps this for each of its four handled modes when FacebookManager reports
    /// no login, not only for random games.
    /// </summary>
    public long TotalGamesWhenFBIsOffline
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_OFFLINEFB_RANDOM_GAMES, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_OFFLINEFB_RANDOM_GAMES, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Incremented for OnlineSpecific starts and used as the divisor for
    /// AverageOnlineFriendsGameSetupTime.
    /// </summary>
    public long TotalOnlineFriendsGames
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_ONLINE_FRIENDS_GAMES, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_ONLINE_FRIENDS_GAMES, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Incremented for LocalMultiPlayer starts and used as the divisor for
    /// AverageOfflineFriendsGameSetupTime.
    /// </summary>
    public long TotalOfflineFriendsGames
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_OFFLINE_FRIENDS_GAMES, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_OFFLINE_FRIENDS_GAMES, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Incremented for LocalSinglePlayer starts.
    /// </summary>
    public long TotalOfflineVSComputerGames
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_OFFLINE_VS_COMPUTER_GAMES, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_OFFLINE_VS_COMPUTER_GAMES, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long TotalOnlineRandomGameWins
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_ONLINE_RANDOM_GAME_WINS, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_ONLINE_RANDOM_GAME_WINS, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// These three win counts live only in memory between LoadFromPlayerPrefs and
    /// WriteToPlayerPrefs. A change reaches disk only at the next flush: pause, game end, quit or
    /// destroy.
    /// </summary>
    public long TotalOnlineFriendsGameWins { get; set; }
    public long TotalOfflineFriendsGameWins { get; set; }
    public long TotalOfflineVSComputerGameWins { get; set; }

    /// <summary>
    /// LoadFromPlayerPrefs assigns this and the next counter through their setters, which writes
    /// the just-read value back and saves once each.
    /// </summary>
    public long TotalRematchRequestsSent
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_REMATCH_REQUESTS_SENT, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_REMATCH_REQUESTS_SENT, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long TotalRematchRequestsAccepted
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_REMATCH_REQUESTS_ACCEPTED, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_REMATCH_REQUESTS_ACCEPTED, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Set when matchmaking or hosting begins and read, then cleared, when the game starts. A game
    /// start with no new begin event, such as a rematch, adds no setup time.
    /// </summary>
    DateTime OnlineRandomGameSetupStartTime { get; set; }
    /// <summary>
    /// Both hosting and joining a friend's game stamp this one value. If both events fire before
    /// the game starts, the later stamp is the one measured.
    /// </summary>
    DateTime OnlineFriendsGameSetupStartTime { get; set; }
    DateTime OfflineFriendsGameSetupStartTime { get; set; }
    /// <summary>
    /// The three setup-time totals are kept in memory. LoadFromPlayerPrefs parses them from ticks,
    /// HandleOnGameStart adds to the online two, and WriteToPlayerPrefs stores their ticks.
    /// </summary>
    public TimeSpan TotalOnlineRandomGameSetupTime { get; set; }
    public TimeSpan TotalOnlineFriendsGameSetupTime { get; set; }
    public TimeSpan TotalOfflineFriendsGameSetupTime { get; set; }

    /// <summary>
    /// Incremented by the ad-shown handler, and it saves on each increment.
    /// </summary>
    public long TotalInterstitialAdsShown
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_INTERSTITIAL_ADS_SHOWN, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_INTERSTITIAL_ADS_SHOWN, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long TotalInterstitialAdsTapped
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_INTERSTITIAL_ADS_TAPPED, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_INTERSTITIAL_ADS_TAPPED, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Uses integer tick division, which truncates. A zero count divides by 1, so the raw total
    /// comes back. Example: 90 s total over 4 games is 900,000,000 / 4 = 225,000,000 ticks, or 22.5
    /// s. Reading the count parses it from PlayerPrefs on each call.
    /// </summary>
    public TimeSpan AverageOnlineRandomGameSetupTime { get { return new TimeSpan(TotalOnlineRandomGameSetupTime.Ticks / (TotalOnlineRandomGames > 0 ? TotalOnlineRandomGames : 1)); } }
    /// <summary>
    /// Same formula, with TotalOnlineFriendsGames as the divisor.
    /// </summary>
    public TimeSpan AverageOnlineFriendsGameSetupTime { get { return new TimeSpan(TotalOnlineFriendsGameSetupTime.Ticks / (TotalOnlineFriendsGames > 0 ? TotalOnlineFriendsGames : 1)); } }
    /// <summary>
    /// Same formula, with TotalOfflineFriendsGames as the divisor.
    /// </summary>
    public TimeSpan AverageOfflineFriendsGameSetupTime { get { return new TimeSpan(TotalOfflineFriendsGameSetupTime.Ticks / (TotalOfflineFriendsGames > 0 ? TotalOfflineFriendsGames : 1)); } }

    /// <summary>
    /// The private setter means only this class changes it, through HandleOnDoubleRoll and the
    /// load.
    /// </summary>
    public long TotalDoubleRolls
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_DOUBLEROLLS, "0")); }
        private set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_DOUBLEROLLS, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Double rolls in the current game. HandleOnGameStart clears it, and HandleOnDoubleRoll adds
    /// one per roll.
    /// </summary>
    private int oneTimedoubleRollCount;
    public int OneTimeDoubleRollCount
    {
        get { return oneTimedoubleRollCount; }
        private set { oneTimedoubleRollCount = value; }
    }

    /// <summary>
    /// Changing this streak also drives the combined streak and the best classic streak.
    /// </summary>
    public long CurrentWinningStreakClassic
    {
        get
        {
            return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.CURRENT_WINNING_STREAK_CLASSIC, "0"));
        }
        set
        {
            // The getter reads the stored streak before the new value is saved, so the difference
            // is taken against it. Going from 3 to 4 bumps the combined streak and setting 0
            // clears it. Any other change, such as 4 to 6 or re-setting 4, leaves the combined
            // streak alone.
            if (value - CurrentWinningStreakClassic == 1)
                CurrentWinningStreakCombined++;
            else if (value == 0)
                CurrentWinningStreakCombined = 0;

            PlayerPrefs.SetString(PlayerPrefsStrings.CURRENT_WINNING_STREAK_CLASSIC, value.ToString());
            PlayerPrefs.Save();

            // The best is raised only after the current value is saved, and only upward. Current 5
            // with best 7 keeps 7.
            if (value > BestWinningStreakClassic)
                BestWinningStreakClassic = value;
        }
    }

    /// <summary>
    /// Classic and Blitz feed the same combined streak, so a win in either mode extends it and a
    /// reset in either mode clears it.
    /// </summary>
    public long CurrentWinningStreakBlitz
    {
        get
        {
            return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.CURRENT_WINNING_STREAK_BLITZ, "0"));
        }
        set
        {
            if (value - CurrentWinningStreakBlitz == 1)
                CurrentWinningStreakCombined++;
            else if (value == 0)
                CurrentWinningStreakCombined = 0;

            PlayerPrefs.SetString(PlayerPrefsStrings.CURRENT_WINNING_STREAK_BLITZ, value.ToString());
            PlayerPrefs.Save();

            if (value > BestWinningStreakBlitz)
                BestWinningStreakBlitz = value;
        }
    }

    /// <summary>
    /// Each ++ from the streak setters reads, writes and saves this value, then may raise the
    /// combined best.
    /// </summary>
    public long CurrentWinningStreakCombined
    {
        get
        {
            return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.CURRENT_WINNING_STREAK_COMBINED, "0"));
        }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.CURRENT_WINNING_STREAK_COMBINED, value.ToString());
            PlayerPrefs.Save();

            // Same only-upward rule as the per-mode bests. The combined best follows the combined
            // current streak, not either mode's streak.
            if (value > BestWinningStreakCombined)
                BestWinningStreakCombined = value;
        }
    }

    /// <summary>
    /// The public setter has no check, so a direct assignment can lower it. Only the streak setters
    /// apply the only-upward rule.
    /// </summary>
    public long BestWinningStreakClassic
    {
        get
        {
            return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.BEST_WINNING_STREAK_CLASSIC, "0"));
        }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.BEST_WINNING_STREAK_CLASSIC, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long BestWinningStreakBlitz
    {
        get
        {
            return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.BEST_WINNING_STREAK_BLITZ, "0"));
        }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.BEST_WINNING_STREAK_BLITZ, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long BestWinningStreakCombined
    {
        get
        {
            return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.BEST_WINNING_STREAK_COMBINED, "0"));
        }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.BEST_WINNING_STREAK_COMBINED, value.ToString());
            PlayerPrefs.Save();
        }
    }

    public long TotalWinsWithoutRating
    {
        get
        {
            return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_WITHOUT_RATE_WINS, "0"));
        }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_WITHOUT_RATE_WINS, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Memory only: it starts false on each run and is never loaded or saved here.
    /// </summary>
    private bool oneGameCompletedThisSession;
    public bool OneGameCompletedThisSession
    {
        get
        {
            return oneGameCompletedThisSession;
        }
        set
        {
            oneGameCompletedThisSession = value;
        }
    }

    /// <summary>
    /// Holds the PlayerPrefs key for each persisted value. Renaming a key leaves the value saved
    /// under the old name unread, and it then reads as its default.
    /// </summary>
    private class PlayerPrefsStrings
    {
        public const string TOTAL_GAMES = "Metrics.TotalGames";
        public const string TOTAL_ONLINE_RANDOM_GAMES = "Metrics.TotalOnlineRandomGames";
        public const string TOTAL_2PGAMES_PLAYED = "Metrics.Total2PGamesPlayed";
        public const string TOTAL_4PGAMES_PLAYED = "Metrics.Total4PGamesPlayed";
        public const string TOTAL_2PGAMES_WINS = "Metrics.Total2PGamesWins";
        public const string TOTAL_4PGAMES_WINS = "Metrics.Total4PGamesWins";
        public const string TOTAL_TROPHY_CLASSIC = "Metrics.TotalTrophyClassic";
        public const string TOTAL_TROPHY_BLITZ = "Metrics.TotalTrophyBlitz";
        public const string TOTAL_TROPHY_2P = "Metrics.TotalTrophy2P";
        public const string TOTAL_TROPHY_4P = "Metrics.TotalTrophy4P";
        public const string TOTAL_ONLINE_FRIENDS_GAMES = "Metrics.TotalOnlineFriendsGames";
        public const string TOTAL_OFFLINE_FRIENDS_GAMES = "Metrics.TotalOfflineFriendsGames";
        public const string TOTAL_OFFLINE_VS_COMPUTER_GAMES = "Metrics.TotalOfflineVSComputerGames";
        public const string TOTAL_ONLINE_RANDOM_GAME_WINS = "Metrics.TotalOnlineRandomGameWins";
        public const string TOTAL_ONLINE_FRIENDS_GAME_WINS = "Metrics.TotalOnlineFriendsGameWins";
        public const string TOTAL_OFFLINE_FRIENDS_GAME_WINS = "Metrics.TotalOfflineFriendsGameWins";
        public const string TOTAL_OFFLINE_VS_COMPUTER_GAME_WINS = "Metrics.TotalOfflineVSComputerGameWins";
        public const string TOTAL_ONLINE_RANDOM_GAME_SETUP_TIME = "Metrics.TotalOnlineRandomGameSetupTime";
        public const string TOTAL_ONLINE_FRIENDS_GAME_SETUP_TIME = "Metrics.TotalOnlineFriendsGameSetupTime";
        public const string TOTAL_OFFLINE_FRIENDS_GAME_SETUP_TIME = "Metrics.TotalOfflineFriendsGameSetupTime";
        public const string TOTAL_SCORE = "Metrics.TotalScore";
        public const string TOTAL_PLAY_TIME = "Metrics.TotalPlayTime";
        public const string HIGH_SCORE = "Metrics.HighScore";
        public const string TOTAL_TROPHY = "Metrics.Trophies";
        public const string TOTAL_TROPHY_FIREBASE = "Metrics.Trophies.Firebase";
        public const string WEEKLY_HIGH_SCORE = "Metrics.WeeklyHighScore";
        public const string WEEKLY_HIGH_SCORE_CLASSIC = "Metrics.WeeklyHighScoreClassic";
        public const string WEEKLY_HIGH_SCORE_BLITZ = "Metrics.WeeklyHighScoreBlitz";
        public const string TOTAL_OFFLINE_TROPHY = "Metrics.OfflineTrophies";
        public const string IAPS_BOUGHT = "Metrics.IAPSBought";
        public const string LAST_CASH_PURCHASE_AT = "Metrics.LastCashPurchaseAt";
        public const string LAST_PLAYED_ON = "Metrics.LastPlayedOn";
        public const string TOTAL_INTERSTITIAL_ADS_SHOWN = "Metrics.TotalInterstitialAdsShown";
        public const string TOTAL_INTERSTITIAL_ADS_TAPPED = "Metrics.TotalInterstitialAdsTapped";
        public const string TOTAL_DOUBLEROLLS = "Metrics.TotalDoubleRolls";
        public const string TOTAL_OFFLINEFB_RANDOM_GAMES = "Metrics.TotalGamesWhenFBIsOffline";
        public const string TOTAL_REMATCH_REQUESTS_SENT = "Metrics.TotalRematchRequestsSent";
        public const string TOTAL_REMATCH_REQUESTS_ACCEPTED = "Metrics.TotalRematchRequestsAccepted";
        public const string TOTAL_GAMES_BLITZ = "Metrics.TotalGamesBlitz";
        public const string TOTAL_GAMES_CLASSIC = "Metrics.TotalGamesClassic";
        public const string BLITZ_ONLINE_RANDOM_GAMES = "Metrics.BlitzOnlineRandomGames";
        public const string BLITZ_ONLINE_FRIENDS_GAMES = "Metrics.BlitzOnlineFriendsGames";
        public const string BLITZ_OFFLINE_FRIENDS_GAMES = "Metrics.BlitzOfflineFriendsGames";
        public const string BLITZ_OFFLINE_VS_COMPUTER_GAMES = "Metrics.BlitzOfflineVSComputerGames";
        public const string BLITZ_ONLINE_RANDOM_GAME_WINS = "Metrics.BlitzOnlineRandomGameWins";
        public const string BLITZ_ONLINE_FRIENDS_GAME_WINS = "Metrics.BlitzOnlineFriendsGameWins";
        public const string BLITZ_OFFLINE_FRIENDS_GAME_WINS = "Metrics.BlitzOfflineFriendsGameWins";
        public const string BLITZ_OFFLINE_VS_COMPUTER_GAME_WINS = "Metrics.BlitzOfflineVSComputerGameWins";
        public const string CURRENT_WINNING_STREAK_CLASSIC = "Metrics.CurrentWinningStreakClassic";
        public const string CURRENT_WINNING_STREAK_BLITZ = "Metrics.CurrentWinningStreakBlitz";
        public const string CURRENT_WINNING_STREAK_COMBINED = "Metrics.CurrentWinningStreakCombined";
        public const string BEST_WINNING_STREAK_CLASSIC = "Metrics.BestWinningStreakClassic";
        public const string BEST_WINNING_STREAK_BLITZ = "Metrics.BestWinningStreakBlitz";
        public const string BEST_WINNING_STREAK_COMBINED = "Metrics.BestWinningStreakCombined";

        public const string TOTAL_WITHOUT_RATE_WINS = "Metrics.TotalWithoutRateWins";

        public const string PREVIOUS_POSITIONS = "Metrics.PreviousPositions";

    }

    /// <summary>
    /// Creates one new instance of each of five record types and calls Log on each, in the listed
    /// order. Nothing from this class is passed to their constructors.
    /// </summary>
    public void SyncWithDatabase()
    {
        new RunByRunData                ().Log();
        new UserInfo                    ().Log();
        new UserInfoLog                 ().Log();
        new UserInfoLogDaily            ().Log();
        new BlackListLog                ().Log();

    }

    /// <summary>
    /// Only rises. A lower or equal value is ignored, with no event, no Facebook update and no
    /// write.
    /// </summary>
    public long Trophies
    {
        get { return trophies; }
        set
        {
            if (value > trophies)
            {
                trophies = value;
                if (OnTrophies != null)
                    OnTrophies();

                // Each rise goes to FacebookManager, including the rise during LoadFromPlayerPrefs
                // when the stored value is positive. FacebookManager.Instance and
                // GameStateManager.Instance must therefore be reachable when this object is
                // enabled.
                FacebookManager.Instance.UpdateScore(trophies);

                // During a game the value stays in memory until WriteToPlayerPrefs. Outside a game
                // it is written here but not saved, so it reaches disk with the next
                // PlayerPrefs.Save from any setter.
                if (!GameStateManager.Instance.IsRunning())
                {
                    PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_TROPHY, trophies.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Plain PlayerPrefs-backed counter. WriteToPlayerPrefs rewrites it with the value it just
    /// read.
    /// </summary>
    public long OfflineTrophies
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_OFFLINE_TROPHY, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_OFFLINE_TROPHY, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Plain PlayerPrefs-backed counter under its own key, separate from the in-memory Trophies
    /// value.
    /// </summary>
    public long TotalTrophiesFirebase
    {
        get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_TROPHY_FIREBASE, "0")); }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_TROPHY_FIREBASE, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Sets the three weekly values directly and saves them at once. This bypasses the only-rise
    /// setters, so no event fires. With addAWin, the overall value and the mode picked by isClassic
    /// start at 1 and the other mode at 0. For example, (true, false) gives overall 1, classic 0
    /// and blitz 1.
    /// </summary>
    public void ResetAllWeeklyScores(bool addAWin = false, bool isClassic = true)
    {
        if (!addAWin)
        {
            weeklyHighScore = 0;
            weeklyHighScoreClassic = 0;
            weeklyHighScoreBlitz = 0;
            PlayerPrefs.SetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE, weeklyHighScore.ToString());
            PlayerPrefs.SetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE_CLASSIC, weeklyHighScoreClassic.ToString());
            PlayerPrefs.SetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE_BLITZ, weeklyHighScoreBlitz.ToString());
            PlayerPrefs.Save();
        }
        else
        {
            if (isClassic)
            {
                weeklyHighScore = 1;
                weeklyHighScoreClassic = 1;
                weeklyHighScoreBlitz = 0;
                PlayerPrefs.SetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE, weeklyHighScore.ToString());
                PlayerPrefs.SetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE_CLASSIC, weeklyHighScoreClassic.ToString());
                PlayerPrefs.SetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE_BLITZ, weeklyHighScoreBlitz.ToString());
                PlayerPrefs.Save();
            }
            else
            {
                weeklyHighScore = 1;
                weeklyHighScoreClassic = 0;
                weeklyHighScoreBlitz = 1;
                PlayerPrefs.SetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE, weeklyHighScore.ToString());
                PlayerPrefs.SetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE_CLASSIC, weeklyHighScoreClassic.ToString());
                PlayerPrefs.SetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE_BLITZ, weeklyHighScoreBlitz.ToString());
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// A rise adds exactly 1 to the mode's weekly count, however large the rise. Going from 3 to 10
    /// in a Normal game adds one to WeeklyHighScoreClassic, and any game type other than Normal
    /// counts toward Blitz.
    /// </summary>
    public long WeeklyHighScore
    {
        get { return weeklyHighScore; }
        set
        {
            if (value > weeklyHighScore)
            {
                weeklyHighScore = value;
                if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Normal)
                    WeeklyHighScoreClassic++;
                else
                    WeeklyHighScoreBlitz++;

                if (OnWeeklyHighScore != null)
                    OnWeeklyHighScore();

                // Same persistence rule as Trophies: written outside a game without a save, and
                // left for WriteToPlayerPrefs during one.
                if (!GameStateManager.Instance.IsRunning())
                {
                    PlayerPrefs.SetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE, weeklyHighScore.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Only rises. WeeklyHighScore's ++ is the normal path, and ResetAllWeeklyScores is the only
    /// way down.
    /// </summary>
    public long WeeklyHighScoreClassic
    {
        get { return weeklyHighScoreClassic; }
        set
        {
            if (value > weeklyHighScoreClassic)
            {
                weeklyHighScoreClassic = value;
                if (!GameStateManager.Instance.IsRunning())
                {
                    PlayerPrefs.SetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE_CLASSIC, weeklyHighScoreClassic.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Only rises, and it is persisted outside a game as the classic value is.
    /// </summary>
    public long WeeklyHighScoreBlitz
    {
        get { return weeklyHighScoreBlitz; }
        set
        {
            if (value > weeklyHighScoreBlitz)
            {
                Debug.LogError("Setting weeklyHighScoreBlitz to : " + value);
                weeklyHighScoreBlitz = value;
                if (!GameStateManager.Instance.IsRunning())
                {
                    PlayerPrefs.SetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE_BLITZ, weeklyHighScoreBlitz.ToString());
                }
            }
        }
    }    

    /// <summary>
    /// Only rises. Lowering it needs a direct write to the field, which nothing here does after
    /// load.
    /// </summary>
    public long HighScore
    {
        get { return highScore; }
        set
        {
            if (value > highScore)
            {
                highScore = value;
                if (OnHighScore != null)
                    OnHighScore();

                if (!GameStateManager.Instance.IsRunning())
                {
                    PlayerPrefs.SetString(PlayerPrefsStrings.HIGH_SCORE, highScore.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Returns time since the last start or resume, not the game's total. After a resume it
    /// restarts from zero, and while paused it keeps growing.
    /// </summary>
    public TimeSpan GetCurrentGameTime()
    {
        return DateTime.UtcNow - playStartTime;
    }

    /// <summary>
    /// These fields back the only-rise properties. Starting at 0 lets the first load through the
    /// setters take any positive stored value.
    /// </summary>
    private long highScore;
    private long trophies;
    private long offlineTrophies;

    private long weeklyHighScore;
    private long weeklyHighScoreClassic;
    private long weeklyHighScoreBlitz;
	/// <summary>
	/// Comma-terminated list built by UpdateCashPurchase. For example, buying "a" then "b" gives
	/// "a,b,".
	/// </summary>
	private string iapsBought = string.Empty;
	private DateTime lastCashPurchaseAt;

    private bool wasInFTUE;

    /// <summary>
    /// Sets the Metrics.Installed flag to 1 on first run. The key is not in PlayerPrefsStrings, and
    /// it is set without a save, so it reaches disk with the next save.
    /// </summary>
    void Awake()
    {
        if (PlayerPrefs.GetInt("Metrics.Installed", 0) < 1)
        {
            PlayerPrefs.SetInt("Metrics.Installed", 1);
        }
    }

    /// <summary>
    /// Loading here, before Start subscribes the handlers, puts stored values in place before any
    /// event can change them. Each re-enable reloads.
    /// </summary>
    void OnEnable()
    {
        LoadFromPlayerPrefs();
    }

    /// <summary>
    /// The three other singletons must exist by Start. Handlers are only added here, so each call
    /// to Start adds another subscription.
    /// </summary>
    void Start()
    {
        GameStateManager.Instance.OnFTUEStart       += HandleOnFTUEStart;
        GameStateManager.Instance.OnGameStart       += HandleOnGameStart;
        GameStateManager.Instance.OnGamePause       += HandleOnGamePause;
        GameStateManager.Instance.OnGameResume      += HandleOnGameResume;
        GameStateManager.Instance.OnGameEnd         += HandleOnGameEnd;
        GameStateManager.Instance.OnScoreboardDisplay += GameStateManager_Instance_OnScoreboardDisplay;
        GameStateManager.Instance.OnDoubleRoll      += HandleOnDoubleRoll;

        AdManager.Instance.OnInterstitialAdClosed += AdManager_Instance_OnInterstitialAdClosed;
        AdManager.Instance.OnInterstitialAdTapped += AdManager_Instance_OnInterstitialAdTapped;
        AdManager.Instance.OnInterstitialAdShown += AdManager_Instance_OnInterstitialAdShown;

        Multiplayer.Instance.OnHostingAGameBegin += Core_Multiplayer_Instance_OnHostingAGameBegin;
        Multiplayer.Instance.OnJoiningARandomGameBegin += Core_Multiplayer_Instance_OnJoiningARandomGameBegin;
        Multiplayer.Instance.OnJoiningAFriendsGameBegin += Core_Multiplayer_Instance_OnJoiningAFriendsGameBegin;
        Multiplayer.Instance.OnGameStart += Core_Multiplayer_Instance_OnGameStart;
    }

    /// <summary>
    /// Hosting and joining a friend's game share one stamp, which HandleOnGameStart measures for
    /// OnlineSpecific games.
    /// </summary>
    private void Core_Multiplayer_Instance_OnHostingAGameBegin()
    {
        OnlineFriendsGameSetupStartTime = DateTime.UtcNow;
    }

    private void Core_Multiplayer_Instance_OnJoiningAFriendsGameBegin()
    {
        OnlineFriendsGameSetupStartTime = DateTime.UtcNow;
    }

    /// <summary>
    /// This stamp is measured and cleared in HandleOnGameStart for OnlineRandom and OnlineRandomBot
    /// games.
    /// </summary>
    private void Core_Multiplayer_Instance_OnJoiningARandomGameBegin()
    {
        OnlineRandomGameSetupStartTime = DateTime.UtcNow;
    }

    private void Core_Multiplayer_Instance_OnGameStart()
    {       
    }

    private void AdManager_Instance_OnInterstitialAdClosed()
    {        
    }

    /// <summary>
    /// Each tap is read, incremented, written and saved at once.
    /// </summary>
    private void AdManager_Instance_OnInterstitialAdTapped()
    {
        TotalInterstitialAdsTapped++;
    }

    private void AdManager_Instance_OnInterstitialAdShown()
    {
        TotalInterstitialAdsShown++;
    }

    /// <summary>
    /// Starts the play clock for the tutorial without the game-start counting. A later pause or end
    /// measures from this stamp.
    /// </summary>
    void HandleOnFTUEStart()
    {
        playStartTime = DateTime.UtcNow;
        wasInFTUE = true;
    }

    /// <summary>
    /// Stored as a ticks string. With no key saved, the getter returns the current UTC time, so a
    /// player who never played reads as having just played.
    /// </summary>
    public DateTime LastPlayedTimeStamp
    {
        get { return new DateTime(Convert.ToInt64(PlayerPrefs.GetString(PlayerPrefsStrings.LAST_PLAYED_ON, DateTime.UtcNow.Ticks.ToString()))); }
        // Written without a save; it reaches disk with the next PlayerPrefs.Save.
        private set { PlayerPrefs.SetString(PlayerPrefsStrings.LAST_PLAYED_ON, value.Ticks.ToString()); }
    }

    private long wins;

    /// <summary>
    /// Resets per-game state, then counts the game once by mode. A mode outside the four cases gets
    /// only the reset and timestamp. Each ++ here reads, writes and saves, so a Blitz online random
    /// start saves several times.
    /// </summary>
    void HandleOnGameStart()
    {
        playStartTime = DateTime.UtcNow;
        isGamePaused = false;
        // Uses the same instant as the play clock, so both record the exact start.
        LastPlayedTimeStamp = playStartTime;
        OneTimePlayTime = TimeSpan.Zero;
        oneTimedoubleRollCount = 0;
        switch (GameStateManager.Instance.CurrentGameMode)
        {
            // Online friend games add their setup time, which is measured from the hosting or
            // joining event; a start with no new such event adds none.
            case GameStateManager.GameMode.OnlineSpecific:
                TotalOnlineFriendsGames++;
                if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz) BlitzOnlineFriendsGames++;
                // If the stamp was taken 45 s before the start, 45 s is added. Setting it back to
                // default afterward means the same stamp can't be added twice.
                if (OnlineFriendsGameSetupStartTime != default(DateTime)) TotalOnlineFriendsGameSetupTime += DateTime.UtcNow.Subtract(OnlineFriendsGameSetupStartTime);
                OnlineFriendsGameSetupStartTime = default(DateTime);
                if (!FacebookManager.Instance.IsLoggedIn()) TotalGamesWhenFBIsOffline++;
                break;
            case GameStateManager.GameMode.OnlineRandom:
            case GameStateManager.GameMode.OnlineRandomBot:
                TotalOnlineRandomGames++;
                if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz) BlitzOnlineRandomGames++;
                // default(DateTime) is the no-stamp marker. The random-game stamp is measured and
                // cleared the same way as the friends one.
                if (OnlineRandomGameSetupStartTime != default(DateTime)) TotalOnlineRandomGameSetupTime += DateTime.UtcNow.Subtract(OnlineRandomGameSetupStartTime);
                OnlineRandomGameSetupStartTime = default(DateTime);
                if (!FacebookManager.Instance.IsLoggedIn()) TotalGamesWhenFBIsOffline++;
                // A game counts as two-player or four-player only in the random modes; friend and
                // local games change neither count.
                if (Multiplayer.Instance.NoOfPlayers == Multiplayer.NoOfPlayersGame.Two) Total2PgamesPlayed++;
                if (Multiplayer.Instance.NoOfPlayers == Multiplayer.NoOfPlayersGame.Four) Total4PgamesPlayed++;
                break;
            case GameStateManager.GameMode.LocalSinglePlayer:
                TotalOfflineVSComputerGames++;
                if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz) BlitzOfflineVSComputerGames++;
                if (!FacebookManager.Instance.IsLoggedIn()) TotalGamesWhenFBIsOffline++;
                break;
            case GameStateManager.GameMode.LocalMultiPlayer:
                TotalOfflineFriendsGames++;
                if (GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz) BlitzOfflineFriendsGames++;
                if (!FacebookManager.Instance.IsLoggedIn()) TotalGamesWhenFBIsOffline++;
                break;
        }
    }

    /// <summary>
    /// Bumps both the lifetime total, which saves at once, and the current game's count, which is
    /// kept in memory.
    /// </summary>
    void HandleOnDoubleRoll()
    {
        TotalDoubleRolls++;
        OneTimeDoubleRollCount++;
    }

    /// <summary>
    /// Play time is built from stretches. Pause adds the stretch since the last start or resume,
    /// and Resume restarts the clock. For example, 4 min played, paused, then 3 min more before the
    /// end gives 7 min, with the paused time left out; a game ended while paused adds nothing more.
    /// </summary>
    void HandleOnGamePause()
    {
        OneTimePlayTime += DateTime.UtcNow - playStartTime;
        isGamePaused = true;
        // Flushes so the values built up so far are on disk while the game sits paused.
        WriteToPlayerPrefs();
    }

    void HandleOnGameResume()
    {
        // Restarts the stretch clock. The paused span between pause and this call is never added.
        playStartTime = DateTime.UtcNow;
        isGamePaused = false;
    }

    /// <summary>
    /// Adds the final stretch (none when the game ends while paused), then rolls the game into the
    /// lifetime totals. This must come after the stretch is added, or the last stretch is missed.
    /// </summary>
    void HandleOnGameEnd()
    {
        if (!isGamePaused) OneTimePlayTime += DateTime.UtcNow - playStartTime;

        // TotalGames saves on its own. The TotalPlayTime setter writes ticks and saves, and
        // WriteToPlayerPrefs then writes everything again and saves once more.
        TotalGames++;
        TotalPlayTime += oneTimePlayTime;
        WriteToPlayerPrefs();
    }

    private void GameStateManager_Instance_OnScoreboardDisplay()
    {
    }

    /// <summary>
    /// Final flush so the in-memory values reach disk when the app closes.
    /// </summary>
    void OnApplicationQuit()
    {
        WriteToPlayerPrefs();
    }
    
    /// <summary>
    /// Appends the purchase and stamps the time in memory only. Both reach PlayerPrefs at the next
    /// WriteToPlayerPrefs.
    /// </summary>
    public void UpdateCashPurchase(string iapBought)
    {
		iapsBought += iapBought + ",";
		lastCashPurchaseAt = DateTime.UtcNow;

    }

    /// <summary>
    /// Flushes on destroy too, so the in-memory values are saved even if quit isn't reached.
    /// </summary>
    void OnDestroy()
    {
        WriteToPlayerPrefs();
    }

    /// <summary>
    /// Loads in three ways. Plain auto-properties and fields take the parsed value directly.
    /// PlayerPrefs-backed properties are set through their setters, which write the same value back
    /// and save. HighScore and Trophies keep their current value if it is higher, so a reload can't
    /// lower them within a run.
    /// </summary>
    private void LoadFromPlayerPrefs()
    {
        TotalOnlineFriendsGameWins = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_ONLINE_FRIENDS_GAME_WINS, "0"));
        TotalOfflineFriendsGameWins = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_OFFLINE_FRIENDS_GAME_WINS, "0"));
        TotalOfflineVSComputerGameWins = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_OFFLINE_VS_COMPUTER_GAME_WINS, "0"));

        TotalOnlineRandomGameSetupTime = new TimeSpan(long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_ONLINE_RANDOM_GAME_SETUP_TIME, "0")));
        TotalOnlineFriendsGameSetupTime = new TimeSpan(long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_ONLINE_FRIENDS_GAME_SETUP_TIME, "0")));
        TotalOfflineFriendsGameSetupTime = new TimeSpan(long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_OFFLINE_FRIENDS_GAME_SETUP_TIME, "0")));

        TotalGamesWhenFBIsOffline = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_OFFLINEFB_RANDOM_GAMES, "0"));
        TotalRematchRequestsSent = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_REMATCH_REQUESTS_SENT, "0"));
        TotalRematchRequestsAccepted = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_REMATCH_REQUESTS_ACCEPTED, "0"));

        HighScore = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.HIGH_SCORE, "0"));
		// No default is given, so a missing key yields PlayerPrefs' empty string and the list
		// starts empty.
		iapsBought = PlayerPrefs.GetString(PlayerPrefsStrings.IAPS_BOUGHT);
		// A missing stamp reads as the current UTC time, and the next flush stores that time.
		lastCashPurchaseAt = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(PlayerPrefsStrings.LAST_CASH_PURCHASE_AT, DateTime.UtcNow.Ticks.ToString())));

        Trophies = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_TROPHY       , "0"));
        OfflineTrophies = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_OFFLINE_TROPHY, "0"));
        // The weekly fields are assigned directly, which bypasses the setters. This avoids raising
        // OnWeeklyHighScore and bumping a mode count on load.
        weeklyHighScore = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE, "0"));
        weeklyHighScoreClassic = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE_CLASSIC, "0"));
        weeklyHighScoreBlitz = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE_BLITZ, "0"));
        // Assigned to the field, not the property, so loading doesn't trigger the setter's write
        // and save.
        totalPlayTime = new TimeSpan(long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_PLAY_TIME, "0")));
        TotalDoubleRolls = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_DOUBLEROLLS, "0"));
        TotalWinsWithoutRating = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_WITHOUT_RATE_WINS, "0"));

        Total2PgamesPlayed = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_2PGAMES_PLAYED, "0"));
        Total4PgamesPlayed = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_4PGAMES_PLAYED, "0"));
        Total2PgamesWins = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_2PGAMES_WINS, "0"));
        Total4PgamesWins = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_4PGAMES_WINS, "0"));
        TotalTrophyClassic = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_TROPHY_CLASSIC, "0"));
        TotalTrophyBlitz = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_TROPHY_BLITZ, "0"));
        TotalTrophy2P = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_TROPHY_2P, "0"));
        TotalTrophy4P = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_TROPHY_4P, "0"));
        TotalOnlineRandomGames = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_ONLINE_RANDOM_GAMES, "0"));
        BlitzOnlineRandomGames = long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.BLITZ_ONLINE_RANDOM_GAMES, "0"));
    }

    /// <summary>
    /// Writes each in-memory value and rewrites the PlayerPrefs-backed counters with what their
    /// getters just read, then saves once at the end. The in-memory values reach disk only here, or
    /// through the setters that persist outside a game.
    /// </summary>
    void WriteToPlayerPrefs()
    {
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_GAMES, TotalGames.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_ONLINE_RANDOM_GAMES   , TotalOnlineRandomGames.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_2PGAMES_PLAYED        , Total2PgamesPlayed.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_4PGAMES_PLAYED        , Total4PgamesPlayed.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_2PGAMES_WINS          , Total2PgamesWins.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_4PGAMES_WINS          , Total4PgamesWins.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_ONLINE_FRIENDS_GAMES  , TotalOnlineFriendsGames.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_OFFLINE_FRIENDS_GAMES , TotalOfflineFriendsGames.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_OFFLINE_VS_COMPUTER_GAMES, TotalOfflineVSComputerGames.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_TROPHY_CLASSIC        , TotalTrophyClassic.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_TROPHY_BLITZ          , TotalTrophyBlitz.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_TROPHY_2P             , TotalTrophy2P.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_TROPHY_4P             , TotalTrophy4P.ToString());        
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_ONLINE_RANDOM_GAME_WINS    , TotalOnlineRandomGameWins.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_ONLINE_FRIENDS_GAME_WINS   , TotalOnlineFriendsGameWins.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_OFFLINE_FRIENDS_GAME_WINS  , TotalOfflineFriendsGameWins.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_OFFLINE_VS_COMPUTER_GAME_WINS, TotalOfflineVSComputerGameWins.ToString());

        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_GAMES_BLITZ, TotalGamesBlitz.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.BLITZ_ONLINE_RANDOM_GAMES, BlitzOnlineRandomGames.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.BLITZ_ONLINE_FRIENDS_GAMES, BlitzOnlineFriendsGames.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.BLITZ_OFFLINE_FRIENDS_GAMES, BlitzOfflineFriendsGames.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.BLITZ_OFFLINE_VS_COMPUTER_GAMES, BlitzOfflineVSComputerGames.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.BLITZ_ONLINE_RANDOM_GAME_WINS, BlitzOnlineRandomGameWins.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.BLITZ_ONLINE_FRIENDS_GAME_WINS, BlitzOnlineFriendsGameWins.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.BLITZ_OFFLINE_FRIENDS_GAME_WINS, BlitzOfflineFriendsGameWins.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.BLITZ_OFFLINE_VS_COMPUTER_GAME_WINS, BlitzOfflineVSComputerGameWins.ToString());

        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_ONLINE_RANDOM_GAME_SETUP_TIME, TotalOnlineRandomGameSetupTime.Ticks.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_ONLINE_FRIENDS_GAME_SETUP_TIME, TotalOnlineFriendsGameSetupTime.Ticks.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_OFFLINE_FRIENDS_GAME_SETUP_TIME, TotalOfflineFriendsGameSetupTime.Ticks.ToString());

        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_SCORE                 , TotalScore.ToString());
        // Uses the field's ticks, the same format the TotalPlayTime setter and the load use.
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_PLAY_TIME             , totalPlayTime.Ticks.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.HIGH_SCORE                  , HighScore.ToString());
		PlayerPrefs.SetString(PlayerPrefsStrings.IAPS_BOUGHT                 , iapsBought);

        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_DOUBLEROLLS           , TotalDoubleRolls.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_OFFLINEFB_RANDOM_GAMES, TotalGamesWhenFBIsOffline.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_REMATCH_REQUESTS_SENT, TotalRematchRequestsSent.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_REMATCH_REQUESTS_ACCEPTED, TotalRematchRequestsAccepted.ToString());
        // Written here whether or not a game is running, so Trophies and the weekly and high
        // scores held back during a game land on disk now.
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_TROPHY                , Trophies.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_OFFLINE_TROPHY        , OfflineTrophies.ToString());

        PlayerPrefs.SetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE, weeklyHighScore.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE_CLASSIC, weeklyHighScoreClassic.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.WEEKLY_HIGH_SCORE_BLITZ, weeklyHighScoreBlitz.ToString());
        PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_WITHOUT_RATE_WINS, TotalWinsWithoutRating.ToString());
		PlayerPrefs.SetString(PlayerPrefsStrings.LAST_CASH_PURCHASE_AT		 , lastCashPurchaseAt.Ticks.ToString());
        
        // One save covers all the writes above. If the app stops before this line, the writes made
        // here may not reach disk.
        PlayerPrefs.Save();
    }

}
