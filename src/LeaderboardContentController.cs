/*
 * Fills one leaderboard row with rank, name, trophy count and profile picture, and highlights the
 * row when it belongs to the current player (the Facebook user ID or the "ME" marker). If the
 * picture is not cached yet, GetImage is subscribed to the FacebookManager image event and
 * unsubscribed once the sprite is applied or the row is disabled. For the player's own row, a
 * check on enable and every frame compares its height with universalLowerBound and sets the leader
 * screen's global or social scroll flags, chosen by isGlobal.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardContentController : MonoBehaviour
{
    public Image generalBGFill;
    public Image mineBGFill;

    public Image profilePic;
    public Image medal;
    public Sprite lastElementBG;

    public Text rankLabel, nameLabel, trophyLabel;
    /// <summary>
    /// Set by Populate and read by GetImage and the bounds check; it is null until Populate runs.
    /// </summary>
    string userID;

    public GameObject universalUpperBound,universalLowerBound,upperLocalBound,lowerLocalBound,scrollPanel;
    public ScrollRect socialScrollRect, globalScrollRect;
    public bool isGlobal;
    int count;

    void Awake()
    {
        
    }

    void OnEnable()
    {
        CheckIfLBEntryOutOfBounds();
    }

    void Start()
    {



    }

    void Update()
    {
        CheckIfLBEntryOutOfBounds();
    }

    /// <summary>
    /// When lastElement is false both sprites are cleared but the Image type is left as it was, so
    /// a row reused after being last keeps the Sliced type.
    /// </summary>
    public void Populate(int rank, string name, long trophy, string uID, Color fillColor, Color meFillColor, bool lastElement, bool isGLobal)
    {
        rankLabel.text = rank.ToString();
        nameLabel.text = name;
        trophyLabel.text = trophy.ToString();
        userID = uID;
        

       

        if (lastElement)
        {          
                mineBGFill.sprite = lastElementBG;
                generalBGFill.sprite = lastElementBG;
                mineBGFill.type = Image.Type.Sliced;
                generalBGFill.type = Image.Type.Sliced;                
        }
        else
        {
            mineBGFill.sprite = null;
            generalBGFill.sprite = null;
        }

        // Just Coloring
        if (Core.Singleton<Core.FacebookManager>.Instance.UserID == userID || userID == "ME")
        {
            // Exactly one of the two backgrounds is active after this, and only that one gets its
            // colour.
            mineBGFill.gameObject.SetActive(true);
            generalBGFill.gameObject.SetActive(false);
            mineBGFill.color = meFillColor;
        }
        else
        {
            generalBGFill.gameObject.SetActive(true);
            mineBGFill.gameObject.SetActive(false);
            generalBGFill.color = fillColor;
        }

        // "ME" rows keep whatever picture they had, while an empty ID clears the picture.
        if (userID != "ME" && userID != string.Empty)
        {
            Sprite image = Core.Singleton<Core.FacebookManager>.Instance.GetImageFromDict(userID);
            if (image == null)
            {
                // Removing before adding keeps at most one GetImage handler when Populate is
                // called again on the same row.
                Core.Singleton<Core.FacebookManager>.Instance.OnAcquiringAnImage -= GetImage;
                Core.Singleton<Core.FacebookManager>.Instance.OnAcquiringAnImage += GetImage;
            }
            else
            {
                profilePic.GetComponent<Image>().sprite = image;
            }
        }
        else if (userID == string.Empty)
        {
            profilePic.GetComponent<Image>().sprite = null;
        }
    }

    /// <summary>
    /// Runs on every image event, not just this row's, and looks up this row's ID each time; it
    /// stays subscribed until a sprite for that ID exists.
    /// </summary>
    public void GetImage()
    {
        Sprite image = Core.Singleton<Core.FacebookManager>.Instance.GetImageFromDict(userID);

        if (image != null)
        {
            if (profilePic != null)
            {
                profilePic.GetComponent<Image>().sprite = image;
                Core.Singleton<Core.FacebookManager>.Instance.OnAcquiringAnImage -= GetImage;
            }
        }
    }

    void OnDisable()
    {
        // Stops disabled rows from reacting to later image events.
        Core.Singleton<Core.FacebookManager>.Instance.OnAcquiringAnImage -= GetImage;
    }

    void CheckIfLBEntryOutOfBounds()
    {
        // Only the player's own row drives the scroll flags; other rows do nothing here.
        if (Core.Singleton<Core.FacebookManager>.Instance.UserID == userID || userID == "ME")
        {
            if (UiManager.Instance.leaderScreen.globalScroll.gameObject.activeInHierarchy && isGlobal)
            {
                float offset; 
                // The threshold is lifted by 10 only while the results button is hidden. Example:
                // lower bound at y=100 with offset 10 gives a row at y=105 allowScrollGlobal true,
                // and a row at y=120 false with didGlobalScrollOnce set.
                if (UiManager.Instance.leaderScreen.resultsButton.gameObject.activeInHierarchy)
                {                    
                    offset = 0f;
                }
                else
                {
                    offset = 10f;
                }

                if (transform.position.y < universalLowerBound.transform.position.y + offset)
                {
                    UiManager.Instance.leaderScreen.allowScrollGlobal = true;                                      
                }
                else
                {                    
                    UiManager.Instance.leaderScreen.allowScrollGlobal = false;
                    UiManager.Instance.leaderScreen.didGlobalScrollOnce = true;
                }
            }

            // The social list always uses the fixed 10 offset.
            if (UiManager.Instance.leaderScreen.socialScroll.gameObject.activeInHierarchy && !isGlobal )
            {               
                if (transform.position.y < universalLowerBound.transform.position.y + 10f)
                {
                    UiManager.Instance.leaderScreen.allowScrollSocial = true;
                }
                else
                {
                    UiManager.Instance.leaderScreen.allowScrollSocial = false;
                    UiManager.Instance.leaderScreen.didSocialScrollOnce = true;
                }
            }
        }
                
    }
}
