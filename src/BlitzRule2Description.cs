/*
 * Each time it is enabled, it rebuilds two rule sentences using the stored timer minutes and
 * localises them.
 */
using UnityEngine;
using UnityEngine.UI;

// Manages text for Blitz 2 description (Time limit)
public class BlitzRule2Description : MonoBehaviour
{

    public Text description1;
    public Text description2;

    private void OnEnable()
    {
        // The timer defaults to 3 when the key is unset, and the float is printed as is, so 2.5
        // gives "A 2.5-minute time-limit".
        string des1 = "A " + PlayerPrefs.GetFloat("BlitzTimer", 3f).ToString() + "-minute time-limit is present in Global and Friends mode.";
        string des2 = "The winner is the player with higher completion % after " + PlayerPrefs.GetFloat("BlitzTimer", 3f).ToString() + "-minutes.";
        description1.text = Core.Singleton<LanguageManager>.Instance.Localise(des1);
        description2.text = Core.Singleton<LanguageManager>.Instance.Localise(des2);
    }

}
