/*
 * Fills one player banner. SetName shows either a left-aligned name with a percentage or a centred
 * name without one, and sets the stat text. The stat box and both side banners are shown only when
 * the stats mention "Wins". OnEnable hides the score each time until SetScore shows it again. The
 * chat image is toggled separately, and its Animator is triggered by emoji name.
 */
using UnityEngine.UI;
using UnityEngine;

public class BannerContainer : MonoBehaviour
{
    public Text leftAlignedName;
    public Text middleAlignedName;
    public Text percentage;
    public Image chatDisplay;
    public GameObject statBox;
    public int gameResult;
    public GameObject scoreContainer;
    public Text score;

    public GameObject leftBanner;
    public GameObject rightBanner;

    public void SetName(string name, string per, string stats)
    {
        // Only an exact empty string picks the centred layout, so a null percentage still takes
        // the left-aligned branch.
        if(per != string.Empty)
        {
            leftAlignedName.gameObject.SetActive(true);
            middleAlignedName.gameObject.SetActive(false);
            percentage.gameObject.SetActive(true);

            leftAlignedName.text = name;
            percentage.text = per;
        }
        else{   
            leftAlignedName.gameObject.SetActive(false);
            middleAlignedName.gameObject.SetActive(true);
            percentage.gameObject.SetActive(false);

            middleAlignedName.text = name;
            percentage.text = per;

        }
        // Empty stats are never written into the box; the "Wins" check below then decides
        // visibility again anyway.
        if(stats == string.Empty)
        {
            statBox.SetActive(false);
        }
        else
        {
            statBox.GetComponent<Text>().text = stats;
        }

        // Stats that are non-empty but lack "Wins" still get their text set, yet the box stays
        // hidden.
        if(stats.Contains("Wins"))
        {
            leftBanner.SetActive(true);
            rightBanner.SetActive(true);
            statBox.SetActive(true);
        }
        else
        {
            leftBanner.SetActive(false);
            rightBanner.SetActive(false);
            statBox.SetActive(false);
        }
    }

    public void SetScore( string value)
    {
        print("SetScore");
        scoreContainer.gameObject.SetActive(true);
        score.text = value;
    }

    // Disables the score by default
    void OnEnable()
    {
        print("OnEnable");
        scoreContainer.gameObject.SetActive(false);
    }

    public void SetChatDisplay(bool enable)
    {
		print ("SetChatDisplay called");
        chatDisplay.gameObject.SetActive(enable);
    }

    public void SetEmoji(ChatEmojiEnum Emoji)
    {
        print("SetEmojiCalled");
        // The trigger name is the enum member's name, so the Animator needs a trigger parameter
        // spelled the same.
        chatDisplay.GetComponent<Animator>().SetTrigger(Emoji.ToString());
    }
}
