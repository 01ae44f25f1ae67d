/*
 * Drives the profile screen where the player sets a name and picks an avatar, then writes both to
 * the shared player state and the main screen. Awake registers every avatar and bot sprite in the
 * avatar dictionary under its GameObject name and wires the avatar clicks. OnEnable restores the
 * stored name, highlights the stored picture and scrolls to the page that holds it. Update keeps
 * the done button and page markers in step each frame. The done handler saves the choice, extends
 * an avatar history kept in PlayerPrefs, logs a Firebase event and returns to the main screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using UnityEngine.Events;
using System.Collections.Generic;
using Firebase.Analytics;
using System;

public class NameScreenController : MonoBehaviour
{
    public Button doneButton;
    public InputField nameField;
    public Image[] avatarPicArray;
    public Image[] randomBotPicArray;
    public Image fbPicSlot;

    /// <summary>
    /// Holds the currently highlighted avatar so the next click can unhighlight it; a click on this
    /// same object is ignored.
    /// </summary>
    private GameObject prevSelectedImage;
    public GameObject scrollContainer;
    public GameObject page1Marker, page2Marker;
    /// <summary>
    /// OnEnable matches these lists by GameObject name against the stored picture to choose the
    /// starting page.
    /// </summary>
    public List<GameObject> page1Avatar = new List<GameObject>();
    public List<GameObject> page2Avatar = new List<GameObject>();
    public bool isAvatarInFirstPage;

    /// <summary>
    /// Name of the chosen picture; while it is empty Update hides the done button, and the done
    /// handler skips the picture update.
    /// </summary>
    private string selectedImageName = string.Empty;

    /// <summary>
    /// newUser is set in OnEnable when no user name is stored and selects which analytics event is
    /// logged; imgClicked records that a different picture was clicked since the screen opened;
    /// firstLaunch lets Update reset the scroll position once for a new user.
    /// </summary>
    bool newUser;
    bool imgClicked;
    bool firstLaunch = true;

    private Animator anim;

    void Awake()
    {
        doneButton.onClick.AddListener(OnDoneButtonClicked);

        anim = this.gameObject.GetComponent<Animator>();


        foreach (Image img in avatarPicArray)
        {
            // Skipping existing keys stops Add from throwing on a repeated name; the first sprite
            // registered under a name is kept.
            if (AvatarManager.Instance.profilePicImages.ContainsKey(img.gameObject.name) == false)
                AvatarManager.Instance.profilePicImages.Add(img.gameObject.name, img.sprite);

            // The sprite is renamed so its name equals its dictionary key.
            img.sprite.name = img.gameObject.name;
            // Only avatar images get a click listener; the bot pictures below are registered for
            // lookup only.
            img.gameObject.GetComponent<Button>().onClick.AddListener(() => OnImageClicked(img.gameObject));
        }

        foreach (Image img in randomBotPicArray)
        {
            if (AvatarManager.Instance.profilePicImages.ContainsKey(img.gameObject.name) == false)
                AvatarManager.Instance.profilePicImages.Add(img.gameObject.name, img.sprite);

            img.sprite.name = img.gameObject.name;
        }

        isAvatarInFirstPage = true;
    }

    void OnEnable()
    {
        // The flags are reset on each enable; an empty stored name marks a new user and forces the
        // first page.
        newUser = false;
        firstLaunch = false;
        if (string.IsNullOrEmpty(PlayersManager.Instance.UserName))
        {
            newUser = true;
            isAvatarInFirstPage = true;
            firstLaunch = true;
        }

        imgClicked = false;

        nameField.text = PlayersManager.Instance.UserName;

        // this gets the FB PIC if logged in, if not shows a default anonymous image
        if (FacebookManager.Instance.IsLoggedIn())
        {
            GetFBProfilePic();
            fbPicSlot.gameObject.name = FacebookManager.Instance.UserID;
        }
        else
        {
            fbPicSlot.gameObject.name = "BP_KAPU_ANON";
            fbPicSlot.gameObject.GetComponent<Image>().sprite = AvatarManager.Instance.GetImageFromDict("BP_KAPU_ANON", true);
        }
        if (!newUser)
        {
            // Highlights only the avatar whose name equals the stored picture name and clears the
            // rest; if none match, the page flag keeps its previous value.
            for (int a = 0; a < avatarPicArray.Length; a++)
            {
                if (avatarPicArray[a].gameObject.name.Equals(PlayersManager.Instance.PicName))
                {
                    avatarPicArray[a].gameObject.GetComponentInChildren<ImageHighlighter>().SwitchHighlight(true);
                    prevSelectedImage = avatarPicArray[a].gameObject;

                    for (int i = 0; i < page1Avatar.Count; i++)
                    {
                        if (avatarPicArray[a].gameObject.name.Equals(page1Avatar[i].gameObject.name))
                        {
                            isAvatarInFirstPage = true;
                        }
                    }
                    // This check runs after the first-page check, so a name found in both lists
                    // ends on the second page.
                    for (int j = 0; j < page2Avatar.Count; j++)
                    {
                        if (avatarPicArray[a].gameObject.name.Equals(page2Avatar[j].gameObject.name))
                        {
                            isAvatarInFirstPage = false;
                        }
                    }
                }
                else
                    avatarPicArray[a].gameObject.GetComponentInChildren<ImageHighlighter>().SwitchHighlight(false);
            }
        }

        selectedImageName = PlayersManager.Instance.PicName;

        // Jumps straight to the page holding the selection; -721 is the offset this code pairs
        // with the second-page marker.
        if (!isAvatarInFirstPage)
        {
            scrollContainer.transform.localPosition = new Vector3(-721.0f, 0, 0);
            page1Marker.SetActive(false);
            page2Marker.SetActive(true);
        }
        else
        {
            scrollContainer.transform.localPosition = new Vector3(0f, 0, 0);
            page1Marker.SetActive(true);
            page2Marker.SetActive(false);
        }
    }
    private void GetFBProfilePic()
    {
        Sprite sprite;
        // A null result means the picture is not cached yet, so GetImage is subscribed to retry
        // whenever the avatar manager acquires an image.
        sprite = AvatarManager.Instance.GetImageFromDict(FacebookManager.Instance.UserID, true);

        if (sprite == null)
        {
            AvatarManager.Instance.OnAcquiringAnImage += GetImage;
        }
        else
        {
            fbPicSlot.sprite = sprite;
        }
    }

    /// <summary>
    /// Runs on each acquisition event and unsubscribes itself only once the user's picture is
    /// found, so any other image just causes another lookup.
    /// </summary>
    public void GetImage()
    {
        Sprite sprite;
        sprite = AvatarManager.Instance.GetImageFromDict(FacebookManager.Instance.UserID, true);
        if (sprite != null)
        {
            fbPicSlot.sprite = sprite;

            AvatarManager.Instance.OnAcquiringAnImage -= GetImage;
        }
    }
    // Update is called once per frame
    void Update()
    {
        // Handle escape key
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape closes the screen only while the done button is shown and no interstitial
            // popup is active.
            if (doneButton.gameObject.activeSelf && ! UiManager.Instance.interstitialPopUp.activeInHierarchy)
            {
                UiManager.Instance.mainScreen.SetActive(true);
                this.gameObject.SetActive(false);
            }
        }

        // Because && binds tighter than ||, the button hides when the stored name and the typed
        // text are both empty, or whenever no picture is selected.
        if (string.IsNullOrEmpty(PlayersManager.Instance.UserName) && string.IsNullOrEmpty(nameField.text)
            || string.IsNullOrEmpty(selectedImageName))
        {
            doneButton.gameObject.SetActive(false);
                   
            // For a new user the container is snapped back to the first page once; clearing
            // firstLaunch then lets the player scroll freely.
            if (firstLaunch)
            {
                scrollContainer.transform.localPosition = new Vector3(0f, 0, 0);
                firstLaunch = false;
            }
        }
        else
        {
            doneButton.gameObject.SetActive(true);
        }

        // Each frame the markers follow the container's world x, overriding the markers OnEnable
        // set: positive x shows the first-page marker.
        if (scrollContainer.transform.position.x > 0)
        {
            page1Marker.SetActive(true);
            page2Marker.SetActive(false);
        }
        else
        {
            page1Marker.SetActive(false);
            page2Marker.SetActive(true);
        }
    }

    void OnDoneButtonClicked()
    {
        bool nameChanged = false;

        // An empty field leaves the stored name unchanged; nameChanged feeds the analytics key
        // below.
        if (nameField.text != string.Empty)
        {
            if(PlayersManager.Instance.UserName != nameField.text)
            {
                nameChanged = true;
            }
            PlayersManager.Instance.UserName = nameField.text;
            UiManager.Instance.mainScreen.GetComponent<MainScreenController>().nameChangeButtonAndText.text = PlayersManager.Instance.UserName.ToUpper();
            AudioManager.Instance.Click();
        }

        // The indexer lookup requires selectedImageName to be a key already in the avatar
        // dictionary.
        if (selectedImageName != string.Empty)
        {
            PlayersManager.Instance.PicName = selectedImageName;
            UiManager.Instance.mainScreen.GetComponent<MainScreenController>().profilePic.sprite = AvatarManager.Instance.profilePicImages[selectedImageName];
            UiManager.Instance.mainScreen.GetComponent<MainScreenController>().CheckFrame();
        
        }

        string currentAvatar = selectedImageName;
        // Reduces the name to an analytics label: for example PP_KAPU_07 becomes 07, while a name
        // with neither prefix, such as a Facebook user ID, becomes FBImage.
        if (!currentAvatar.Contains("PP_KAPU_") && !currentAvatar.Contains("BP_KAPU_"))
            currentAvatar = "FBImage";
        else
        {
            currentAvatar = currentAvatar.Replace("PP_KAPU_", string.Empty);
            currentAvatar = currentAvatar.Replace("BP_KAPU_", string.Empty);
        }

        #region PlayerPrefs Analytics
        // The history grows only when the label differs from the last saved one, so saving the
        // same avatar again keeps the original change time.
        if (PlayerPrefs.GetString("Avatar.CurrentAvatar", string.Empty) != currentAvatar)
        {
            string prevCurrentAvatar = PlayerPrefs.GetString("Avatar.CurrentAvatar", string.Empty);
            string prevHistoryLog = PlayerPrefs.GetString("Avatar.HistoryLog", string.Empty);
            string prevChangeTime = PlayerPrefs.GetString("Avatar.ChangeTime", string.Empty);

            if (!string.IsNullOrEmpty(prevCurrentAvatar))
            {
                // Times are stored as UTC ticks of 100 nanoseconds; an avatar 07 kept for 90.7
                // seconds appends 07:90; to the log, because the int cast truncates.
                long Start = Convert.ToInt64(prevChangeTime);
                long End = DateTime.UtcNow.Ticks;
                double secondsDuration = new System.TimeSpan(End - Start).TotalSeconds;

                prevHistoryLog += prevCurrentAvatar + ":" + (int)secondsDuration + ";";
                PlayerPrefs.SetString("Avatar.HistoryLog", prevHistoryLog);
            }

            PlayerPrefs.SetString("Avatar.ChangeTime", DateTime.UtcNow.Ticks.ToString());
        }

        PlayerPrefs.SetString("Avatar.CurrentAvatar", currentAvatar);
        #endregion
        UiManager.Instance.mainScreen.SetActive(true);
        this.gameObject.SetActive(false);
        AudioManager.Instance.Click();

        // New users log Newuser_<label>_Done; returning users log keys such as
        // Olduser_Profilescreen_Namescreen_ChangedAvatar_ChangedName_Done, or
        // Olduser_Profilescreen_Namescreen_NoChangeDone when neither flag is set.
        if (newUser)
        {
            FirebaseAnalytics.LogEvent("Newuser_" + currentAvatar + "_Done");
        }
        else
        {
            string keyName = "Olduser_" + "Profilescreen" + "_" + "Namescreen";
            keyName += "_";
            if (imgClicked)
            {
                keyName += "ChangedAvatar_";
            }
            if(nameChanged)
            {
                keyName += "ChangedName_";
            }
            if(!imgClicked && !nameChanged)
            {
                keyName += "NoChange";
            }
            FirebaseAnalytics.LogEvent(keyName + "Done");
        }
        PlayerPrefs.SetString("MainScreen_NewUser", "false");
    } 

    void OnImageClicked(GameObject imgSelected)
    {
        if (prevSelectedImage == imgSelected)
            return;

        imgClicked = true;

        selectedImageName = imgSelected.name;
        imgSelected.GetComponentInChildren<ImageHighlighter>().SwitchHighlight(true);

        if (prevSelectedImage != null)
            prevSelectedImage.GetComponentInChildren<ImageHighlighter>().SwitchHighlight(false);

        prevSelectedImage = imgSelected;

        if (nameField.text == string.Empty)
            nameField.Select();
    }
}
