/*
 * Fills the versus intro each time it is enabled. It hides all four player containers, then shows
 * one per active seat, packed from the first container, with that seat's colour banner and
 * upper-cased name. The number shown selects the extra display: the VS object for two players, and
 * the three- or four-player title for three or four. Start hides the confetti, which BurstConfetti
 * turns on, and PlaySFX plays the versus sound.
 */
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;
using Core;
public class VSGameAnimController : MonoBehaviour
{
    #region Public Data
    public GameObject confetti;
    public Image[] PlayerContainer;
    public Sprite[] colorBanners;
    public GameObject vs;
    int noOfPlayers;
    public GameObject threePlayerTitle;
    public GameObject fourPlayerTitle;
    #endregion
    // Use this for initialization
    void Start()
    {
        confetti.SetActive(false);
    }

    public void BurstConfetti()
    {
        confetti.SetActive(true);
    }

    public void PlaySFX()
    {
        AudioManager.Instance.PlayVsSFX();
    }

    void OnEnable () {
        // VS is hidden first, and only a count of exactly two turns it back on.
        vs.SetActive(false); //To keep it off screen
        noOfPlayers = 0;
        for (int i = 0; i < 4; i++)
        {
            PlayerContainer[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < 4; i++)
        {
            if (Singleton<PlayersManager>.Instance.players[i].mode != PlayerMode.None)
            {
                noOfPlayers++;
                print(noOfPlayers);
                // Containers are filled in order while banners follow the seat. For example,
                // active seats 0 and 2 fill containers 0 and 1 with banners 0 and 2.
                PlayerContainer[noOfPlayers - 1].gameObject.SetActive(true);
                PlayerContainer[noOfPlayers - 1].sprite = colorBanners[i]; //Assign Colour Banners
                // Each container needs a child named "Name" with a Text component.
                PlayerContainer[noOfPlayers - 1].transform.Find("Name").GetComponent<Text>().text = Singleton<PlayersManager>.Instance.players[i].name.ToUpper();
            }
        }
        if (noOfPlayers == 2)
        {
            vs.gameObject.SetActive(true);
        }
        //Alter the text bar above the containers to show 3 or 4 players title
        if(noOfPlayers == 3)
        {
            threePlayerTitle.SetActive(true);
            fourPlayerTitle.SetActive(false);
        }
        else if(noOfPlayers == 4)
        {
            threePlayerTitle.SetActive(false);
            fourPlayerTitle.SetActive(true);
        }
        else
        {
            // Counts of 0, 1 or 2 show neither title.
            threePlayerTitle.SetActive(false);
            fourPlayerTitle.SetActive(false);
        }
    }
}
