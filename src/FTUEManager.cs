/*
 * Keeps the first-run tutorial flags. The done flag lives only in PlayerPrefs and is read back on
 * every access. The enabled flag is held in memory and also rewrites the stored done flag while no
 * game is running. GameStateManager calls FTUEDone when the tutorial ends and reads IsFTUEDone
 * when a game resumes.
 */
using UnityEngine;
using UnityEngine.UI;

public class FTUEManager : Core.Singleton<FTUEManager>
{
    public const string FIRST_CHARACTER_SELECTED = "FTUEManager.FirstCharacterSelected";

    private bool tapEnabled;
    private bool isFTUEEnabled = true;

    public bool IsFTUEDone
    {
        // Read from PlayerPrefs on each get and not cached. A missing key reads as 0, so a fresh
        // install counts as not done.
        get { return PlayerPrefs.GetInt("FTUEManager.IsFTUEDone") == 1 ? true : false; }
        set 
        { 
            PlayerPrefs.SetInt("FTUEManager.IsFTUEDone", value ? 1 : 0); 
            PlayerPrefs.Save(); 
        }
    }

    public void FTUEDone()
    {
        IsFTUEDone = true;
    }

    public bool IsFTUEEnabled
    {
        get { return isFTUEEnabled; }
        // The in-memory flag always changes, but the stored done flag is written only while no
        // game is running: enabling marks the tutorial not done (0), disabling marks it done (1).
        set 
        { 
            isFTUEEnabled = value;
            if (!Core.Singleton<GameStateManager>.Instance.IsRunning())
            {
                if (value)
                {
                    PlayerPrefs.SetInt("FTUEManager.IsFTUEDone", 0);
                    PlayerPrefs.Save();
                }
                else
                {
                    PlayerPrefs.SetInt("FTUEManager.IsFTUEDone", 1);
                    PlayerPrefs.Save();
                }
            }
        }
    }

    public bool EnableTapText
    {
        get { return tapEnabled; }
        set
        {
            // Each set writes true as 1 and false as 0 and saves at once, but the getter answers
            // only from the field.
            tapEnabled = value;

            if (value)
            {
                PlayerPrefs.SetInt("FTUEManager.tapEnabled", 1);
                PlayerPrefs.Save();
            }
            else
            {
                PlayerPrefs.SetInt("FTUEManager.tapEnabled", 0);
                PlayerPrefs.Save();
            }
        }
    }
}
