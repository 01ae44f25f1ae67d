/*
 * Does the same job as WaitingScreenPicController, but runs on each enable. The opponent's picture
 * name and player id come from a WaitingForOppProfile component three levels up, not from Photon,
 * and the anonymous image object is hidden while the real picture shows. A computer opponent gets
 * the bot picture after two seconds. A picture not yet loaded is awaited through AvatarManager's
 * image-acquired event until GetImage finds it or OnDisable removes the handler.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Core;

public class WaitingScreenPicController_new : MonoBehaviour {
    #region Global Data
    public enum PlayerState {
        PlayerMe,
        PlayerOpponent,
        PlayerLeft,
        PlayerRight
    }
    public Image profilePic;
    public PlayerState playerState;
    public Image anonImg;
    #endregion
    #region Private Data

    /// <summary>
    /// Holds the last picture name resolved, which GetImage retries when an image arrives.
    /// </summary>
    public string picNameToUse;
    private Animator anim;
    private WaitingForOppProfile parent;

    #endregion
    #region Unity Methods
    void Awake() {
        anim = this.gameObject.GetComponent<Animator>();
    }

    void OnEnable() {
        // Looks up exactly three levels up the hierarchy. A shallower hierarchy throws on a null
        // parent, and a missing component leaves parent null for the opponent branch below.
        parent = transform.parent.parent.parent.GetComponent<WaitingForOppProfile>();
        profilePic.GetComponent<Image>().sprite = anonImg.GetComponent<Image>().sprite;

        if (Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom ||
            Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot ||
            Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific ||
            Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer) {
            this.gameObject.GetComponent<Image>().enabled = true;
            profilePic.gameObject.SetActive(true);
            // The anonymous sprite was copied into profilePic above, so hiding its own object
            // leaves a single picture visible.
            anonImg.gameObject.SetActive(false);
            if (playerState == PlayerState.PlayerMe) {
                picNameToUse = Singleton<PlayersManager>.Instance.PicName;
                GetProfilePic();
            }

            else {
                if (Singleton<PlayersManager>.Instance.players[GameConfig.opponentPosDict[(int)Singleton<GamePlayManager>.Instance.playerSelectedColor]].
                mode == PlayerMode.Computer) {
                    StartCoroutine(GetBotPic());
                    return;
                }
                
                // A null name falls back to the parent's playerID, while an empty string returns
                // and keeps the anonymous sprite with no event subscription.
                string profilePicObj = parent.profilePicName;
                
                if (profilePicObj!=null) {
                    picNameToUse = profilePicObj;
                    if (string.IsNullOrEmpty(picNameToUse)) { //Player hasn't completely initialized
                        return;
                    }
                    GetProfilePic();
                }

                else {
                    picNameToUse = parent.playerID;
                    GetProfilePic();
                }
            }

        }

        else {
            this.gameObject.GetComponent<Image>().enabled = false;
            profilePic.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The bot's name is read after the two-second wait; if no bot picture is found, the anonymous
    /// sprite stays.
    /// </summary>
    IEnumerator GetBotPic() {
        yield return new WaitForSeconds(2f);
        string nameOfBot = Singleton<PlayersManager>.Instance.players[GameConfig.opponentPosDict[(int)Singleton<GamePlayManager>.Instance.playerSelectedColor]].name;
        Sprite picture = Singleton<AvatarManager>.Instance.GetImageFromDict("BP_KAPU_" + nameOfBot, false);
        if (picture != null)
            profilePic.GetComponent<Image>().sprite = picture;
    }
    /// <summary>
    /// When the picture is missing, the slot subscribes and waits for AvatarManager to report newly
    /// acquired images.
    /// </summary>
    void GetProfilePic() {
        Sprite picture = Singleton<AvatarManager>.Instance.GetImageFromDict(picNameToUse, true);
        if (picture == null) {
            Singleton<AvatarManager>.Instance.OnAcquiringAnImage += new AvatarManager.GenericEvent(GetImage);

        }

        else
            profilePic.GetComponent<Image>().sprite = picture;
    }

    /// <summary>
    /// Runs on every acquired image and unsubscribes only once this slot's picture is found.
    /// </summary>
    public void GetImage() {
        Sprite picture = Singleton<AvatarManager>.Instance.GetImageFromDict(picNameToUse, true);
        if (picture != null) {
            profilePic.GetComponent<Image>().sprite = picture;
            Singleton<AvatarManager>.Instance.OnAcquiringAnImage -= GetImage;
        }
    }

    /// <summary>
    /// Removing a handler that was never added has no effect in C#, so this runs safely on every
    /// disable.
    /// </summary>
    void OnDisable() {
        Singleton<AvatarManager>.Instance.OnAcquiringAnImage -= GetImage;
    }
    #endregion
}
