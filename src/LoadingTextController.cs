/*
 * Runs the loading screen: it shows a random hint, animates the localised "LOADING" text with zero
 * to three dots, and starts loading the "Game" scene asynchronously. ChangeText and
 * WaitForFewSeconds call each other every half second to cycle the dots, and Update copies the
 * load progress into loadingBar once loading has started.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class LoadingTextController : MonoBehaviour {

    public Text hintToDisplay;
    public Text textToChange;
    public Image loadingBar;
    AsyncOperation async;
    List<string> hintTextList = new List<string>();
    bool startLoading;
    int count;

    void OnEnable()
    {
        ChangeText();
        LoadHintText();
    }

    void Start ()
    {
        StartCoroutine(LoadMainScene());
    }
	
	void ChangeText()
    {
        string t_loadingText = Core.Singleton<LanguageManager>.Instance.Localise("LOADING");

        // count goes 0,1,2,3 and resets on reaching 4, so the text shows zero to three dots.
        if(count > 3)
        {
            count = 0;
        }

        for(int i =0; i <count; i++)
        {
            // For Arabic the dots are put in front of the text instead of after it.
            if(Core.Singleton<LanguageManager>.Instance.LanguageSelected == "Arabic")
            {
                t_loadingText = "." + t_loadingText;
            }
            else
            {
                t_loadingText = t_loadingText + ".";
            }
        }

        textToChange.text = t_loadingText;

        StartCoroutine(WaitForFewSeconds());
    }

    void Update ()
    {
        // async is only read after LoadMainScene has assigned it and set startLoading.
        if(startLoading)
        {
            loadingBar.fillAmount = async.progress;
        }
    }

    IEnumerator WaitForFewSeconds()
    {
        yield return new WaitForSeconds(0.5f);
        count++;
        ChangeText();

    }

    IEnumerator LoadMainScene()
    {
        // Waits one frame before starting the load.
        yield return null;
        async = Application.LoadLevelAsync("Game");
        startLoading = true;
    }

    void LoadHintText()
    {
        hintTextList.Clear();

        string hintContent = PlayerPrefs.GetString("LoadingScreen_Hints", "Have you tried double roll yet?");

        // Hints are stored as one '#'-separated string; "A#B" gives two hints, and Range with an
        // int upper bound picks index 0 or 1.
        hintTextList = hintContent.Split(new char[] { '#' }).ToList();

        int hintIndex = UnityEngine.Random.Range(0, hintTextList.Count);

        hintToDisplay.text = "TIP: " + hintTextList[hintIndex];
    }

}
