/*
 * Drives level and combo progression during a game. Each level maps to an inclusive range of
 * indices into a list of combo strings, and Combo picks a random string from the current level's
 * range. Setting CurrentComboIndex past combosPerLevel − 1 advances the level and raises
 * OnLevelEnd and OnLevelStart. The combo table and tuning values are written to PlayerPrefs on
 * first launch and read back in Start and after each game ends. GameStateManager's OnGameStart
 * resets progress to the first level.
 */
using UnityEngine;
using Core;
using System.Collections.Generic;

//! @brief Component governing level and combo progression during gameplay
//! @sa LevelManager
//! @ingroup gameplay
public class LevelManager : Singleton<LevelManager>
{

    public delegate void LevelStages();
    public event LevelStages OnLevelStart;
    public event LevelStages OnLevelEnd;

    /// <summary>
    /// LoadFromPlayerPrefs replaces most of these. potionProbability, villainStartBridge and the
    /// progress counters are not read back there and keep their values.
    /// </summary>
    int levelCount = 13, comboCount, orbPlatformInterval = 4, villainProbability = 4, potionProbability = 5, currentLevelIndex, currentComboIndex, noOfPlatformsAnimated;
    float platformAppearenceDelay = 2;
    int combosPerLevel = 3;

    List<string> combos = new List<string>();
    /// <summary>
    /// Parallel lists indexed by level. Entry i gives the first and last combo index for level i,
    /// both inclusive.
    /// </summary>
    List<int> comboSubsetStart = new List<int>(), comboSubsetEnd = new List<int>();

    int villainStartBridge = 5; //which bridge after which villian is created 0-4

    void Start()
    {
        // Loading runs before the first-launch check. On a fresh install the stored counts read as
        // 0 and the lists come back empty, and OnGameFirstLaunch then fills them in memory.
        LoadFromPlayerPrefs();

        GameStateManager.Instance.OnGameStart += OnGameStart;
        GameStateManager.Instance.OnGameEnd += OnGameEnd;

        if (PlayerPrefs.GetInt("LevelManager.Installed", 0) == 0)
        {
            OnGameFirstLaunch();
            PlayerPrefs.SetInt("LevelManager.Installed", 1);
        }
    }

    //! Store PlayerPrefs strings
    public class PlayerPrefsStrings
    {
        /// <summary>
        /// Keys for the tuning values. Combos and level ranges use keys built from
        /// LevelManager.Combo and LevelManager.Level plus an index.
        /// </summary>
        public const string ORB_PLATFORM_INTERVAL = "LevelManager.OrbPlatformInterval";
        public const string VILLAIN_PROBABILITY = "LevelManager.VillainProbability";

        public const string LEVEL_COUNT = "LevelManager.LevelCount";
        public const string COMBO_COUNT = "LevelManager.ComboCount";

        public const string COMBO_SUBSET_START = ".ComboSubsetStart";
        public const string COMBO_SUBSET_END = ".ComboSubsetEnd";

        public const string PLATFORM_APPEARENCE_DELAY = "LevelManager.PlatformAppearenceDelay";
        public const string COMBOS_PER_LEVEL = "LevelManager.CombosPerLevel";

        public const string POTION_PROBABILITY = "LevelManager.PotionProbability";

        public const string VILLAIN_STARTBRIDGE = "LevelManager.VillainStartBridge";

    }

    public int OrbPlatformInterval
    {
        get { return orbPlatformInterval; }
    }

    public int VillainProbability
    {
        get { return villainProbability; }
    }

    public int PotionProbability
    {
        get { return potionProbability; }
        set 
        {
            potionProbability = value;
            // Written with SetFloat, and only while no game is running. LoadFromPlayerPrefs never
            // reads it back.
            if (!GameStateManager.Instance.IsRunning())
                PlayerPrefs.SetFloat(PlayerPrefsStrings.POTION_PROBABILITY, value);
        }
    }

    public int VillainStartBridge
    {
        get { return villainStartBridge; }
        set 
        {
            // Same rule as PotionProbability: the stored copy changes only when IsRunning() is
            // false.
            villainStartBridge = value;
            if (!GameStateManager.Instance.IsRunning())
                PlayerPrefs.SetFloat(PlayerPrefsStrings.VILLAIN_STARTBRIDGE, value);
        }
    }


    public int CurrentLevelIndex
    {
        get { return currentLevelIndex; }
    }

    public float PlatformAppearenceDelay
    {
        get { return platformAppearenceDelay; }
    }

    public int NoOfPlatformsAnimated
    {
        get { return noOfPlatformsAnimated; }
        set 
        { 
            noOfPlatformsAnimated = value;
        }
    }

    //! Get random combo in the current level, which happens when you need to move to the next bridge after a throw
    int CurrentComboSubsetStart
    {
        // Indexed by currentLevelIndex, so both lists need at least levelCount entries.
        // MoveToNextLevel keeps the index below levelCount.
        get { return comboSubsetStart[currentLevelIndex];  }
    }

    int CurrentComboSubsetEnd
    {
        get { return comboSubsetEnd[currentLevelIndex]; }
    }

    public string Combo
    {
        // The int Random.Range excludes its upper bound, hence the + 1. Example: level 0 spans 0
        // to 9, so Range(0, 10) picks one of combos 0 to 9.
        get { return combos[UnityEngine.Random.Range(CurrentComboSubsetStart, CurrentComboSubsetEnd + 1)]; }
    }

    public int CurrentComboIndex
    {
        get { return currentComboIndex; } 
        set
        {
            // With combosPerLevel 3, only 0 to 2 are stored. A value of 3 or more calls
            // MoveToNextLevel instead, which resets the index to 0.
            if (value > combosPerLevel-1)  // 0 - 2
                MoveToNextLevel();
            else
                currentComboIndex = value;
        }
    }

    public void MoveToNextLevel()
    {
        // OnLevelEnd fires before the index moves, so its listeners still see the finished level.
        if (OnLevelEnd != null)
            OnLevelEnd();

        // With 13 levels the index stops at 12. Further level-ups replay level 12 with the combo
        // index reset to 0.
        if (currentLevelIndex + 1 < levelCount) //levelCount -> 12 index
        {
            currentLevelIndex++;
            currentComboIndex = 0;
        }
        else
        {
            currentComboIndex = 0;
        }

        if (OnLevelStart != null)
            OnLevelStart();
    }

    #region Event Listeners
    //! @brief Just for trying and storing combos
    public void OnGameFirstLaunch()
    {
        // Defaults are reset and both lists are cleared before rebuilding, so a second call
        // replaces the data rather than appending to it.
        levelCount = 13; currentLevelIndex = 0; currentComboIndex = 0; orbPlatformInterval = 4; villainProbability = 4; platformAppearenceDelay = 2; combosPerLevel = 3; noOfPlatformsAnimated = 0; villainStartBridge = 5;

        // Fifty combos, indices 0 to 49. Each string holds five slash-separated PL entries, each
        // followed by two colon-separated codes.
        combos.Clear();

        combos.Add("PL1:CM:S/PL2:CM:M/PL3:FM:S/PL4:CM:M/PL5:CM:S"); //1
        combos.Add("PL1:BL:S/PL2:BM:S/PL3:BR:S/PL4:BM:S/PL5:CM:S");
        combos.Add("PL1:CM:M/PL2:FM:M/PL3:CM:S/PL4:FM:M/PL5:CM:S");
        combos.Add("PL1:CM:S/PL2:CM:M/PL3:FM:S/PL4:FM:M/PL5:CM:S");//4

        combos.Add("PL1:CM:S/PL2:FM:S/PL3:FM:S/PL4:CM:S/PL5:CM:S"); //5
        combos.Add("PL1:BL:S/PL2:BM:S/PL3:BR:S/PL4:BM:S/PL5:CM:S");
        combos.Add("PL1:FM:M/PL2:CL:S/PL3:CM:M/PL4:CR:S/PL5:FM:M");
        combos.Add("PL1:FM:S/PL2:FM:S/PL3:CM:M/PL4:CM:S/PL5:FM:S");//8

        combos.Add("PL1:CM:S/PL2:CM:M/PL3:CR:S/PL4:CM:M/PL5:CM:S");//9 L2-S3-M4
        combos.Add("PL1:CM:S/PL2:CM:M/PL3:CL:S/PL4:FM:M/PL5:CM:S");
        combos.Add("PL1:CM:M/PL2:CL:S/PL3:CL:M/PL4:CM:S/PL5:CM:M");
        combos.Add("PL1:BL:S/PL2:BM:S/PL3:BR:S/PL4:BM:S/PL5:CM:S");//12

        combos.Add("PL1:CM:M/PL2:CL:S/PL3:CL:M/PL4:CM:S/PL5:CM:M");//13 FIXED in editor
        combos.Add("PL1:CM:M/PL2:CR:S/PL3:CR:M/PL4:CM:S/PL5:CM:M");
        combos.Add("PL1:CM:F/PL2:CR:M/PL3:FM:M/PL4:CL:S/PL5:CM:F");//15
        combos.Add("PL1:BL:S/PL2:BM:S/PL3:BR:S/PL4:BM:S/PL5:CM:S");//16

        combos.Add("PL1:CM:S/PL2:CL:S/PL3:CM:F/PL4:CR:M/PL5:FM:M");//17
        combos.Add("PL1:FM:M/PL2:CL:M/PL3:FM:S/PL4:CL:S/PL5:FM:M");//18
        combos.Add("PL1:BL:S/PL2:BM:S/PL3:BR:S/PL4:BM:S/PL5:CM:S");//19

        combos.Add("PL1:CM:S/PL2:CM:S/PL3:CM:F/PL4:CM:F/PL5:CM:S");//20
        combos.Add("PL1:CM:S/PL2:CM:F/PL3:CM:M/PL4:CM:F/PL5:CM:S");
        combos.Add("PL1:CM:S/PL2:OL:S/PL3:CM:S/PL4:OR:S/PL5:CM:S");
        combos.Add("PL1:OR:S/PL2:OR:S/PL3:CM:M/PL4:OL:S/PL5:OL:S");//23

        combos.Add("PL1:CM:S/PL2:CL:M/PL3:CM:F/PL4:CL:M/PL5:CM:S");//24

        combos.Add("PL1:FM:M/PL2:OL:S/PL3:FM:F/PL4:OR:S/PL5:FM:M");//25 FIXED in editor
        combos.Add("PL1:CM:M/PL2:OL:S/PL3:OL:S/PL4:OL:S/PL5:CM:M");
        combos.Add("PL1:CM:M/PL2:OR:S/PL3:OR:S/PL4:OR:S/PL5:CM:M");
        combos.Add("PL1:CM:F/PL2:CL:S/PL3:OL:S/PL4:CL:S/PL5:CM:S");
        combos.Add("PL1:CM:F/PL2:CR:S/PL3:OR:S/PL4:CR:S/PL5:CM:S");
        combos.Add("PL1:CM:M/PL2:CL:M/PL3:FM:S/PL4:CR:M/PL5:CM:M");
        combos.Add("PL1:OL:M/PL2:CM:F/PL3:FM:F/PL4:CM:M/PL5:OL:M");
        combos.Add("PL1:OR:M/PL2:CM:F/PL3:CM:M/PL4:CM:F/PL5:OR:M");
        combos.Add("PL1:CM:F/PL2:CL:M/PL3:CM:F/PL4:CR:M/PL5:CM:M");
        combos.Add("PL1:CM:F/PL2:CR:M/PL3:FM:F/PL4:CL:M/PL5:CM:M");

        combos.Add("PL1:OL:M/PL2:OL:M/PL3:CM:F/PL4:OR:M/PL5:OR:M");
        combos.Add("PL1:OL:M/PL2:CM:F/PL3:OR:M/PL4:CM:F/PL5:OL:M");
        combos.Add("PL1:OR:M/PL2:CM:F/PL3:OL:M/PL4:CM:F/PL5:OR:M");

        combos.Add("PL1:CL:M/PL2:CM:M/PL3:CM:F/PL4:CM:M/PL5:CR:M");
        combos.Add("PL1:CM:M/PL2:CM:F/PL3:CM:S/PL4:CM:F/PL5:CM:M");
        combos.Add("PL1:CM:M/PL2:CM:F/PL3:FM:F/PL4:CM:F/PL5:CM:M");

        combos.Add("PL1:CM:F/PL2:CM:F/PL3:CM:S/PL4:CL:F/PL5:CR:F");
        combos.Add("PL1:OL:F/PL2:OR:F/PL3:CM:F/PL4:OL:F/PL5:OR:F");
        combos.Add("PL1:CM:F/PL2:CM:F/PL3:FM:F/PL4:CR:F/PL5:CL:F");

        combos.Add("PL1:CL:F/PL2:CR:F/PL3:FM:F/PL4:CR:F/PL5:CR:F");
        combos.Add("PL1:CL:F/PL2:CR:F/PL3:CM:F/PL4:CR:F/PL5:CL:F");
        combos.Add("PL1:CL:F/PL2:CL:F/PL3:CR:F/PL4:CR:F/PL5:CL:F");

        combos.Add("PL1:CL:F/PL2:OL:F/PL3:CR:F/PL4:OR:F/PL5:CL:F");
        combos.Add("PL1:OL:F/PL2:CL:F/PL3:OR:F/PL4:CR:F/PL5:OL:F");
        combos.Add("PL1:OL:F/PL2:OR:F/PL3:OL:F/PL4:OR:F/PL5:OL:F");

        combos.Add("PL1:OL:F/PL2:OL:F/PL3:FM:S/PL4:OR:F/PL5:OR:F");

        // The tutorial combo goes straight to its own key and is not part of the combos list or
        // any level range.
        PlayerPrefs.SetString("ComboTutorial", "PL1:CM:S/PL2:CM:S/PL3:CM:S/PL4:OL:S/PL5:CM:S");

        // Thirteen entries, one per level. Levels 3 and 4 share the range 30 to 39, and levels 5
        // to 12 all use 40 to 49.
        comboSubsetStart.Clear();
        comboSubsetStart.Add(0);
        comboSubsetStart.Add(10);
        comboSubsetStart.Add(20);
        comboSubsetStart.Add(30);
        comboSubsetStart.Add(30);
        comboSubsetStart.Add(40);
        comboSubsetStart.Add(40);
        comboSubsetStart.Add(40);
        comboSubsetStart.Add(40);
        comboSubsetStart.Add(40);
        comboSubsetStart.Add(40);
        comboSubsetStart.Add(40);
        comboSubsetStart.Add(40);

        comboSubsetEnd.Clear();
        comboSubsetEnd.Add(9);
        comboSubsetEnd.Add(19);
        comboSubsetEnd.Add(29);
        comboSubsetEnd.Add(39);
        comboSubsetEnd.Add(39);
        comboSubsetEnd.Add(49);
        comboSubsetEnd.Add(49);
        comboSubsetEnd.Add(49);
        comboSubsetEnd.Add(49);
        comboSubsetEnd.Add(49);
        comboSubsetEnd.Add(49);
        comboSubsetEnd.Add(49);
        comboSubsetEnd.Add(49);

        // LEVEL_COUNT is taken from the list size, 13, so it matches the number of Level keys
        // written below.
        PlayerPrefs.SetInt(PlayerPrefsStrings.LEVEL_COUNT, comboSubsetStart.Count);
        PlayerPrefs.SetInt(PlayerPrefsStrings.COMBO_COUNT, combos.Count);
        PlayerPrefs.SetInt(PlayerPrefsStrings.ORB_PLATFORM_INTERVAL, orbPlatformInterval);
        PlayerPrefs.SetInt(PlayerPrefsStrings.VILLAIN_PROBABILITY, villainProbability);
        PlayerPrefs.SetFloat(PlayerPrefsStrings.PLATFORM_APPEARENCE_DELAY, platformAppearenceDelay);
        PlayerPrefs.SetInt(PlayerPrefsStrings.COMBOS_PER_LEVEL, combosPerLevel);
        PlayerPrefs.SetInt(PlayerPrefsStrings.VILLAIN_STARTBRIDGE, villainStartBridge);

        for (int i = 0; i < combos.Count; i++)
        {
            PlayerPrefs.SetString("LevelManager.Combo" + i, combos[i]);
        }

        for (int i = 0; i < levelCount; i++)
        {
            // Each level is stored as a string such as C:0:9 for level 0. LoadFromPlayerPrefs
            // splits it on ':' and reads fields 1 and 2.
            PlayerPrefs.SetString("LevelManager.Level" + i, "C:" + comboSubsetStart[i] + ":" + comboSubsetEnd[i]);
        }

        PlayerPrefs.Save();
    }

    //Called OnStart
    void OnGameStart()
    {
        // Every new game starts at level 0, combo 0, and then raises OnLevelStart for that first
        // level.
        currentLevelIndex = 0;
        currentComboIndex = 0;
        noOfPlatformsAnimated = 0;
        if (OnLevelStart != null)
            OnLevelStart();
    }

    //Called OnEnd
    void OnGameEnd()
    {
        // Reloading after a game restores the stored tuning values. The level index itself is
        // reset only by the next OnGameStart.
        LoadFromPlayerPrefs();
    }
    #endregion

    #region PlayerPrefs
    void LoadFromPlayerPrefs()
    {
        // Missing keys read as 0, which leaves the combo and level lists empty.
        levelCount = PlayerPrefs.GetInt(PlayerPrefsStrings.LEVEL_COUNT);
        comboCount = PlayerPrefs.GetInt(PlayerPrefsStrings.COMBO_COUNT);
        orbPlatformInterval = PlayerPrefs.GetInt(PlayerPrefsStrings.ORB_PLATFORM_INTERVAL);
        villainProbability = PlayerPrefs.GetInt(PlayerPrefsStrings.VILLAIN_PROBABILITY);
        platformAppearenceDelay = PlayerPrefs.GetFloat(PlayerPrefsStrings.PLATFORM_APPEARENCE_DELAY);
        combosPerLevel = PlayerPrefs.GetInt(PlayerPrefsStrings.COMBOS_PER_LEVEL);

        combos.Clear();
        for (int i = 0; i < comboCount; i++)
        {
            combos.Add(PlayerPrefs.GetString("LevelManager.Combo" + i));
        }

        comboSubsetStart.Clear();
        comboSubsetEnd.Clear();
        for (int i = 0; i < levelCount; i++)
        {
            // Example: C:20:29 splits into C, 20 and 29, giving start 20 and end 29. A missing or
            // malformed level key makes the index or int.Parse throw.
            string[] levelString = PlayerPrefs.GetString("LevelManager.Level" + i).Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries);
            comboSubsetStart.Add(int.Parse(levelString[1]));
            comboSubsetEnd.Add(int.Parse(levelString[2]));
        }
    }
    #endregion
}
