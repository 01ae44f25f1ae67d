/*
 * Gathers one finished game's details from the game, player, metrics and UI singletons and passes
 * each to the inherited SetValue under a named key, with the row named by the game ID in online
 * games. The constructor picks the row and, on first install, stamps the stored day. Log then
 * advances a per-day run counter kept in PlayerPrefs and writes mode, timing, player IDs, colours
 * and results, the local rule settings and the recorded moves. Last, it marks the game completed.
 * Online games record only the local player's side and its opponent, while other modes walk every
 * active player.
 */
using UnityEngine;
using Firebase.Database;
using System.Text;
using Core;
using System.Collections.Generic;

public  class RunByRunData : FirebaseBase
{
    /// <summary>
    /// PlayerPrefs keys for the values this class keeps between sessions, each prefixed with
    /// "RunByRunData.".
    /// </summary>
    private class PlayerPrefsStrings
    {
        public const string INSTALLED = "RunByRunData.Installed";
        public const string TODAY = "RunByRunData.Today";
        public const string RUN_OF_THE_DAY = "RunByRunData.RunOfTheDay";
        public const string LOG_LAST_ENTRY_ID = "RunByRunData.Log.LastEntryID";
        public const string LOG_ENTRY = "RunByRunData.Log.Entry.";
    }

    private System.DateTime dateStamp = System.DateTime.UtcNow;
    /// <summary>
    /// Only OnlineRandom and OnlineSpecific games with a non-empty game ID get rowName set here;
    /// other cases leave it as the base class holds it.
    /// </summary>
    public RunByRunData()
    {
        tableName = "RunByRunData";
        if (IsOnlineGame() && (!string.IsNullOrEmpty(GameStateManager.Instance.GameID)))
        {
            rowName = GameStateManager.Instance.GameID;
        }

        // GetInt returns 0 for a missing key, so this runs on first launch only: it stores the
        // current UTC time as the saved day and sets the flag to 1.
        if (PlayerPrefs.GetInt(PlayerPrefsStrings.INSTALLED) < 1)
        {
            Today = System.DateTime.UtcNow;
            PlayerPrefs.SetInt(PlayerPrefsStrings.INSTALLED, 1);
        }

    }

    /// <summary>
    /// Stored as the DateTime's tick count in a string; with nothing saved, the getter falls back
    /// to the current UTC time, so a missing entry reads as today.
    /// </summary>
    System.DateTime Today
    {
        get
        {
            return new System.DateTime(System.Convert.ToInt64(PlayerPrefs.GetString(PlayerPrefsStrings.TODAY, System.DateTime.UtcNow.Ticks.ToString())));

        }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.TODAY, value.Ticks.ToString());
        }
    }

    /// <summary>
    /// Count of logged games on the saved day; GetInt yields 0 before anything is stored, so the
    /// first Log makes it 1.
    /// </summary>
    int RunOfTheDay
    {
        get
        {
            return PlayerPrefs.GetInt(PlayerPrefsStrings.RUN_OF_THE_DAY);
        }
        set
        {
            PlayerPrefs.SetInt(PlayerPrefsStrings.RUN_OF_THE_DAY, value);
        }
    }


    public void Log()
    {
        System.DateTime savedDate = Today;
        System.DateTime currentDate = System.DateTime.UtcNow;

        // Starts at the stored count plus one and resets to 1 when the current year, month or day
        // is greater than the saved one. E.g. saved 5 March with 3 runs: logging on 6 March gives
        // Day 6 > 5, stores the new date and writes 1, while another log on 5 March writes 4.
        int runOfTheDay = RunOfTheDay + 1;
        if (currentDate.Year > savedDate.Year || currentDate.Month > savedDate.Month || currentDate.Day > savedDate.Day)
        {
            // Writes the same key as the Today setter, so the next Log compares against this date.
            PlayerPrefs.SetString(PlayerPrefsStrings.TODAY, currentDate.Ticks.ToString());
            runOfTheDay = 1;
        }
        RunOfTheDay = runOfTheDay;

        string operatingSystem = "Android";

        // ServerValue.Timestamp is the Firebase placeholder that the database replaces with its
        // own server time on write.
        SetValue("ServerTimeStamp", ServerValue.Timestamp);
        SetValue("GameMode", GameStateManager.Instance.CurrentGameMode.ToString());
        SetValue("StartDate", Core.Singleton<Metrics>.Instance.PlayStartTime.ToShortDateString());
        SetValue("StartTime", Core.Singleton<Metrics>.Instance.PlayStartTime.ToShortTimeString());
        SetValue("PlayTime", Core.Singleton<Metrics>.Instance.OneTimePlayTime.ToString());

        SetValue("IsThisARematch",GamePlayManager.Instance.isThisARematch.ToString());
        SetValue("GameType", GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz?"Blitz":"Classic");

        StringBuilder winnerIDAppendString = new StringBuilder();
        StringBuilder loserIDAppendString = new StringBuilder();
        string winnerID = string.Empty;
        string loserID = string.Empty;
        string quittersID = string.Empty;
        string playerID = string.Empty;
        string opponentID = string.Empty;
        // The local player's ID and colour go under its own player number, and the other active
        // player's ID goes under slot 2 when the local number is 0 and slot 0 otherwise.
        if(IsOnlineGame())
        {
            SetValue("Player" + Core.Multiplayer.Instance.playerNo + "-ID", Core.Singleton<PlayersManager>.Instance.ChoosePlayerID());
            SetValue("Player" + Core.Multiplayer.Instance.playerNo + "-Colour", GamePlayManager.Instance.playerSelectedColor.ToString());
            foreach(Player player in GameStateManager.Instance.Players)
            {
                if(player.mode != PlayerMode.None)
                {
                    // Players are told apart by comparing with the local player's ID; with several
                    // others active, opponentID keeps the last one met.
                    if(player.PlayerID != Core.Singleton<PlayersManager>.Instance.ChoosePlayerID())
                    {
                        opponentID = player.PlayerID;
                        if(Core.Multiplayer.Instance.playerNo == 0)
                          SetValue("Player2-ID", (opponentID));
                        else
                          SetValue("Player0-ID", (opponentID));
                    }
                    else
                        SetValue("Player" + Core.Multiplayer.Instance.playerNo +"-DoubleRolls", Core.Singleton<Metrics>.Instance.OneTimeDoubleRollCount);
                }
            }

            // Player A is the entry at the local colour's index and Player B the entry that
            // GameConfig.opponentPosDict maps that index to.
            if(GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz && GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom)
            {
                SetValue("Player A completion %",GameStateManager.Instance.Players[(int)GamePlayManager.Instance.playerSelectedColor].playerProgression.ToString());
                SetValue("Player B completion %",GameStateManager.Instance.Players[GameConfig.opponentPosDict[(int)GamePlayManager.Instance.playerSelectedColor]].playerProgression.ToString());
            }

            // Results come only from the local player's entry, with the opponent given the other
            // role; a local quitter is written as a comma-ended list, e.g. "p1,".
            switch (GameStateManager.Instance.Players[(int)GamePlayManager.Instance.playerSelectedColor].GameResult)
            {
                case GameResultEnum.Quitter:
                quittersID = quittersID + GameStateManager.Instance.Players[(int)GamePlayManager.Instance.playerSelectedColor].PlayerID + ",";
                loserID = GameStateManager.Instance.Players[(int)GamePlayManager.Instance.playerSelectedColor].PlayerID;
                SetValue("QuittersIDs",quittersID);
                SetValue("LoserID",loserID);
                SetValue("WinnerID",opponentID);
                    break;
                case GameResultEnum.Loser:
                    loserID = GameStateManager.Instance.Players[(int)GamePlayManager.Instance.playerSelectedColor].PlayerID;
                    SetValue("LoserID",loserID);
                    SetValue("WinnerID",opponentID);
                    break;
                case GameResultEnum.Winner:
                    winnerID = GameStateManager.Instance.Players[(int)GamePlayManager.Instance.playerSelectedColor].PlayerID;
                    SetValue("WinnerID",winnerID);
                    SetValue("LoserID",opponentID);
                    // A win before the game is completed records the opponent as the quitter.
                    if(!GameStateManager.Instance.IsGameCompleted)
                        SetValue("QuittersIDs",opponentID);
                    break;
            }
        }
        else
        {
            // Offline modes, OnlineRandomBot included, walk every player whose mode is not None
            // and write ID, colour and double rolls under that player's own number; the
            // double-roll count is the same single metric for each player.
            foreach(Player player in GameStateManager.Instance.Players)
            {
                if(player.mode != PlayerMode.None)
                {
                    // Humans are named by display name in local multiplayer and by PlayerID
                    // otherwise. Bots get "BOT : " plus their name in OnlineRandomBot, which also
                    // writes the assigned bot variant (default "Bot0") and rank, and plain "BOT"
                    // in other modes.
                    if(player.mode == PlayerMode.Human)
                    {
                        if(GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer)
                            playerID = player.name;
                        else
                            playerID = player.PlayerID;
                    }
                    else if( GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
                    {
                        playerID = "BOT : "+ player.name; 

                        SetValue("ABTesting_BotAssigned",PlayerPrefs.GetString("ABTesting.BotAssigned","Bot0"));
                        SetValue("BotRank_BotAssigned",CPU.Instance.botRank.ToString());
                    }
                    else
                        playerID = "BOT"; 
                    SetValue("Player" + player.playerNo + "-ID", playerID);
                    // Casting the player number to Utility.ColorChoices makes number and colour
                    // share one index.
                    SetValue("Player" + player.playerNo + "-Colour", ((Utility.ColorChoices)player.playerNo).ToString());
                    SetValue("Player" + player.playerNo+"-DoubleRolls", Core.Singleton<Metrics>.Instance.OneTimeDoubleRollCount);
                    
                     switch (player.GameResult)
                     {
                     case GameResultEnum.Quitter:
                       // In local multiplayer quitters build up as comma-ended lists, e.g. "p1,"
                       // then "p1,p2,", and the same list is written as LoserID; other modes keep
                       // only the latest quitter.
                       if( GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer)
                       {
                            quittersID = quittersID + playerID + ",";
                            loserID =  loserID + playerID + ",";
                       }
                      else
                      {
                          quittersID = playerID;
                          loserID = playerID;
                      }
                           
                           SetValue("QuittersIDs",quittersID);
                           SetValue("LoserID",loserID);
                           break;
                    case GameResultEnum.Loser:
                        SetValue("LoserID",playerID);
                        break;
                    case GameResultEnum.Winner:
                        SetValue("WinnerID",playerID);
                        break;
                     case GameResultEnum.FirstRunnerUp:
                        SetValue("FirstRunnerUpID",playerID);
                        break;
                    case GameResultEnum.SecondRunnerUp:
                        SetValue("SecondRunnerUpID",playerID);
                        break;
                     }
                }
                
            }

        }

        // Rule settings are recorded only for the two local modes, and BotLevel is written here
        // even in local multiplayer.
        if(GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer)
        {
            bool defaultRules = true;
            SetValue("BotLevel", CPU.Instance.botRank);
            // Normal games read the classic speed and the others the blitz speed; a speed above
            // its minimum marks the rules custom.
            if(GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Normal)
            {
                SetValue("Rule1_PawnSpeed", GamePlayManager.Instance.pawnMoveSpeed_Classic);
                if(GamePlayManager.Instance.pawnMoveSpeed_Classic > GamePlayManager.Instance.minPawnMoveSpeed_Classic)
                    defaultRules = false;
            }
            else
            {
                SetValue("Rule1_PawnSpeed",GamePlayManager.Instance.pawnMoveSpeed_Blitz);
                if(GamePlayManager.Instance.pawnMoveSpeed_Blitz > GamePlayManager.Instance.minPawnMoveSpeed_Blitz)
                    defaultRules = false;
            }
            int[] customNumbersToExitBase;
            int[] customNumbersForExtraTurn;

            // Single-player settings come from the quick-play setup screen, local multiplayer ones
            // from the local-play setup screen.
            if(GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer)
            {
                customNumbersToExitBase = UiManager.Instance.QuickPlayScreen.gameObject.GetComponent<QuickPlayGameSetup>().customNumbersToExitBase.ToArray();
                customNumbersForExtraTurn = UiManager.Instance.QuickPlayScreen.gameObject.GetComponent<QuickPlayGameSetup>().customNumbersForExtraTurn.ToArray();
            }
            else
            {
                customNumbersToExitBase = UiManager.Instance.LocalPlayScreen.gameObject.GetComponent<LocalGameSetup>().customNumbersToExitBase.ToArray();
                customNumbersForExtraTurn = UiManager.Instance.LocalPlayScreen.gameObject.GetComponent<LocalGameSetup>().customNumbersForExtraTurn.ToArray();
            }
            // Each array is stored whole under its key, its numbers joined by commas, e.g. "1,6".
            SetValue("Rule3_StartRollNumbers", string.Join(",", customNumbersToExitBase));
            SetValue("Rule3_ExtraRollNumbers", string.Join(",", customNumbersForExtraTurn));
            
            // "Default" needs the default pawn speed and both arrays holding 1 and 6; any other
            // choice makes the rules "Custom".
            if(!(Extensions.Contains(customNumbersToExitBase, 1) && Extensions.Contains(customNumbersToExitBase, 6)))
                defaultRules = false;

                if(!(Extensions.Contains(customNumbersForExtraTurn, 1) && Extensions.Contains(customNumbersForExtraTurn, 6)))
                    defaultRules = false;
            if(defaultRules)
                SetValue("Rules","Default");
            else
                SetValue("Rules","Custom");
        }


        // Each recorded entry is followed by ";", so ["a","b"] becomes "a;b;" and an empty
        // recording an empty string; online games store it under the local player's numbered key.
        List<string> gameRecord = GameStateManager.Instance.GetRecording();
        StringBuilder sb = new StringBuilder();

        foreach (string str in gameRecord)
        {
            sb.Append(str);
            sb.Append(";");
        }
        if(!IsOnlineGame())
            SetValue("RecordedGame", sb.ToString());
        else
            SetValue("Player"+Core.Multiplayer.Instance.playerNo+"-RecordedGame",sb.ToString());

        SetValue("IsGameCompleted", GameStateManager.Instance.IsGameCompleted);

        // The day counter and OS are written only for games that are not online.
        if(!IsOnlineGame())
        {
            SetValue("GameOfTheDay", RunOfTheDay);
            SetValue("OS",operatingSystem);
        }
        SetValue("Country",Core.Singleton<Core.Location>.Instance.CountryName);

        // Set only after its value was written above, so the record holds the state before this
        // call, and a later Log's quitter check sees the game as completed.
        GameStateManager.Instance.IsGameCompleted = true;
    }

    /// <summary>
    /// OnlineRandomBot is not counted as online, so it takes the offline paths in the constructor
    /// and Log.
    /// </summary>
    bool IsOnlineGame()
    {
        if(GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom || GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific)
            return true;
        return false;
    }
}
