/*
 * Shows a player's avatar on the in-game HUD. SetUpPicture first puts the anonymous sprite in
 * place. It then either hides the picture in modes that have none or picks a source: the player's
 * own pic name, a bot picture after a two-second delay, or a named profile picture for online
 * opponents. Profile pictures come from AvatarManager; when one is not yet available, GetImage
 * subscribes to OnAcquiringAnImage, retries the lookup on each event and unsubscribes once it
 * succeeds. PictureFrameController on the picture then turns the frame on or off.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class InGamePicController : MonoBehaviour
{
    public Image profilePic;
    public Image photoFrame;
    public PlayerState playerState;
    public Image anonImg;
    public GameObject photoAlbum;
    public List<Sprite> botRandomPicList = new List<Sprite>();
    public List<string> botNameList = new List<string>();
    public string picNameToUse;
    public string userID;

    public enum PlayerState
    {
        PlayerMe, 
        PlayerOther,
        PlayerLeft,
        PlayerRight}
    ;

    void OnEnable ()
    {
        // The names are appended on each enable, so repeated enables add duplicates; the later
        // Contains checks give the same answers either way.
        botNameList.Add("AVRIL");
        botNameList.Add("POKOYO");
        botNameList.Add("BLAXSAW");
        botNameList.Add("LUDO SLAYER");
        botNameList.Add("MOTTAIAN");
        botNameList.Add("NIGHTRIDER");
        botNameList.Add("UNHINGED TOKER");
        botNameList.Add("CANNIBALGOO");
        botNameList.Add("BIG WHALE");
        botNameList.Add("ADHITHRI");
        botNameList.Add("MADDY");
        botNameList.Add("KANDY");
        botNameList.Add("SALMAN");
        botNameList.Add("LUCKY");
        botNameList.Add("SHIKARY");
        botNameList.Add("SACHIN");
        botNameList.Add("ARUN");
        botNameList.Add("ARVIND");
        botNameList.Add("NAMO");
        botNameList.Add("MAYA");
        botNameList.Add("KALEL");
        botNameList.Add("NARI");
        botNameList.Add("MAX");
        botNameList.Add("DHONI");
        botNameList.Add("ANON");
    }

    public void SetUpPicture()
    {
        // The placeholder goes in first, so the anonymous picture stays if no other sprite is
        // found or the setup returns early.
        profilePic.GetComponent<Image>().sprite = anonImg.GetComponent<Image>().sprite;

        if (Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom
            || Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot
            || Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific
            || Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer)
        {
            GetComponent<Image>().enabled = true;
            profilePic.gameObject.SetActive(true);
            photoFrame.gameObject.SetActive(true);
            if (playerState == PlayerState.PlayerMe)
            {
                picNameToUse = Core.Singleton<PlayersManager>.Instance.PicName;
                GetProfilePic();
            }
            else
            {

                if (Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer)
                {
                    // Null becomes empty so the Replace in GetBotPic has a string to work on; an
                    // empty name ends with the ANON picture.
                    if (string.IsNullOrEmpty(picNameToUse))
                    {
                        picNameToUse = string.Empty;
                    }
                    StartCoroutine(GetBotPic());
                }
                else if (Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
                {
                    // An empty name becomes BOTPLAYER, which is not in botNameList, so the bot
                    // gets a random picture with no frame.
                    if (string.IsNullOrEmpty(picNameToUse))
                    {
                        picNameToUse = "BOTPLAYER";
                    }
                    StartCoroutine(GetBotPic());
                }
                else
                {
                    // Online opponents: null falls back to userID, empty keeps the placeholder,
                    // and anything else is looked up.
                    if (picNameToUse != null)
                    {
                        if (string.IsNullOrEmpty(picNameToUse))
                        {
                            return;
                        }
                        GetProfilePic();
                    }else
                    {
                        picNameToUse = userID;
                        GetProfilePic();
                    }
                }
            }

        }
        else
        {
            GetComponent<Image>().enabled = false;
            photoFrame.gameObject.SetActive(false);
            profilePic.gameObject.SetActive(false);
        }
    }

    IEnumerator GetBotPic()
    {
        // picNameToUse is read after the wait, so a value set during the two seconds is the one
        // used.
        yield return new WaitForSeconds(2f);
        // Accepts names with or without the "BP_OBVATRO_" prefix. Known names get their own
        // picture, unknown non-empty names get a random one, and empty names get ANON.
        string nameOfBot = picNameToUse.Replace("BP_OBVATRO_", string.Empty);

        Sprite picture;
        if (botNameList.Contains(nameOfBot) && !string.IsNullOrEmpty(nameOfBot))
        {
            picture = Core.Singleton<AvatarManager>.Instance.GetImageFromDict("BP_OBVATRO_" + nameOfBot, false);
        }
        else if (!botNameList.Contains(nameOfBot) && !string.IsNullOrEmpty(nameOfBot))
        {
            // Random.Range with int arguments excludes the upper bound, so the index runs from 0
            // to Count − 1.
            picture = botRandomPicList[Random.Range(0, botRandomPicList.Count)];
        }
        else
        {
            picture = Core.Singleton<AvatarManager>.Instance.GetImageFromDict("BP_OBVATRO_ANON", false);
        }

        if (picture != null)
        {
            profilePic.GetComponent<Image>().sprite = picture;
            // Only listed names get a frame: "BP_OBVATRO_MAX" becomes MAX and is framed, while
            // random and ANON pictures are not, because their names (BOTPLAYER, or empty) are not
            // in the list.
            if (botNameList.Contains(nameOfBot))
            {
                
                profilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(true);
            }
            else
            {
                profilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(false);
            }
        }
    }

    void GetProfilePic()
    {
        // On a miss nothing changes now; GetImage tries again each time AvatarManager raises
        // OnAcquiringAnImage.
        Sprite profileSprite = Core.Singleton<AvatarManager>.Instance.GetImageFromDict(picNameToUse, true);
        if (null == profileSprite)
        {
            Core.Singleton<AvatarManager>.Instance.OnAcquiringAnImage += new AvatarManager.GenericEvent(GetImage);
        }
        else
        {
            profilePic.GetComponent<Image>().sprite = profileSprite;
            // Sprites named with "PP_OBVATRO_" are shown without a frame, and every other sprite
            // gets one.
            if (profilePic.GetComponent<Image>().sprite.name.Contains("PP_OBVATRO_"))
            {
                profilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(false);
            }
            else
            {
                profilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(true);
            }
        }
    }

    public void GetImage()
    {
        // Runs from the event and stays subscribed until the lookup returns a sprite. A delegate
        // built from the same method and target compares equal, so the -= below cancels the
        // earlier +=.
        Sprite profileSprite = Core.Singleton<AvatarManager>.Instance.GetImageFromDict(picNameToUse, true);
        if (null != profileSprite)
        {
            profilePic.GetComponent<Image>().sprite = profileSprite;
            if (profilePic.GetComponent<Image>().sprite.name.Contains("PP_OBVATRO_"))
            {
                profilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(false);
            }
            else
            {
                profilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(true);
            }
            Core.Singleton<AvatarManager>.Instance.OnAcquiringAnImage -= new AvatarManager.GenericEvent(GetImage);
        }
    }

    void OnDisable()
    {
        // Drops any pending subscription so a disabled HUD no longer reacts to image events;
        // removing a handler that isn't subscribed has no effect.
        Core.Singleton<AvatarManager>.Instance.OnAcquiringAnImage -= new AvatarManager.GenericEvent(GetImage);
    }
}
