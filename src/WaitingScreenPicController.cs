/*
 * Puts a profile picture into one player slot on the waiting screen in the online and local
 * single-player modes, and hides the slot otherwise. SetProfilePic starts from the anonymous
 * sprite, then resolves a picture name. For the local player it uses PlayersManager's name. For an
 * opponent it uses the first other Photon player's "ProfilePic" property, or that player's UserId.
 * A computer opponent gets a bot picture after a two-second delay. When AvatarManager has no
 * picture yet, the slot listens to its image-acquired event; GetImage stops listening once the
 * picture arrives, and OnDisable always stops listening.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Core;

public class WaitingScreenPicController : MonoBehaviour {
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
    private string picNameToUse;
    private Animator anim;

    #endregion
    #region Unity Methods
    void Awake() {
        anim = this.gameObject.GetComponent<Animator>();
    }
    #endregion
    #region Private Methods
    void SetProfilePic() {
        // Resets to the anonymous sprite so a previous game's picture is not left showing.
        profilePic.GetComponent<Image>().sprite = anonImg.GetComponent<Image>().sprite;

        if (Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom ||
            Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot ||
            Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific ||
            Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer) {
            this.gameObject.GetComponent<Image>().enabled = true;
            profilePic.gameObject.SetActive(true);

            if(playerState == PlayerState.PlayerMe) {
                picNameToUse = Singleton<PlayersManager>.Instance.PicName;
                GetProfilePic();
            }

            else {
                // The opponent's seat is found by passing the local player's colour index through
                // opponentPosDict.
                if(Singleton<PlayersManager>.Instance.players[GameConfig.opponentPosDict[(int)Singleton<GamePlayManager>.Instance.playerSelectedColor]].
                mode == PlayerMode.Computer) {
                    StartCoroutine(GetBotPic());
                    return;
                }
                object profilePicObj = null;
                //try to get the opponent profile pic name from Photon Network Object
                //this picname will be updated at the beginning of the game and at localMultiPlayerGame for every player clicking the dice
                bool isGot = PhotonNetwork.otherPlayers[0].customProperties.TryGetValue("ProfilePic", out profilePicObj);
                if (isGot) {
                    picNameToUse = profilePicObj.ToString();
                    // An empty name returns with the anonymous sprite and no event subscription,
                    // so this call never updates the slot later.
                    if(string.IsNullOrEmpty(picNameToUse)) { //Player hasn't completely initialized
                        return;
                    }
                    GetProfilePic();
                }

                else { /*bool isGot == false. Handles when PhotonPlayer object might not have been initialized at the time of game start.
                         * For example two Bot games */
                    picNameToUse = PhotonNetwork.otherPlayers[0].UserId;
                    GetProfilePic();
                }
        }

        }

        else {
            this.gameObject.GetComponent<Image>().enabled = false;
            profilePic.gameObject.SetActive(false);
        }
    }

    IEnumerator GetBotPic()
    {
        // The bot's name is read after the wait, so it reflects the roster at that moment.
        yield return new WaitForSeconds(2f);
        string nameOfBot = Singleton<PlayersManager>.Instance.players[GameConfig.opponentPosDict[(int)Singleton<GamePlayManager>.Instance.playerSelectedColor]].name;
        // The bot picture key is the fixed prefix plus the bot's name; player pictures are looked
        // up with the second argument true instead.
        Sprite picture = Singleton<AvatarManager>.Instance.GetImageFromDict("BP_KAPU_" + nameOfBot, false);
        // When no bot picture is found, the anonymous sprite stays.
        if(picture != null)
        profilePic.GetComponent<Image>().sprite = picture;
    }
    void GetProfilePic()
    {
        Sprite picture = Singleton<AvatarManager>.Instance.GetImageFromDict(picNameToUse, true);
        if (picture == null) {
            // Waits for AvatarManager to report a newly acquired image, then retries the same name
            // in GetImage.
            Singleton<AvatarManager>.Instance.OnAcquiringAnImage += new AvatarManager.GenericEvent(GetImage);

        }

        else
            profilePic.GetComponent<Image>().sprite = picture;
    }

    /// <summary>
    /// Runs on every acquired image, whichever image it was, and unsubscribes only once this slot's
    /// picture is found.
    /// </summary>
    public void GetImage() {
        Sprite picture = Singleton<AvatarManager>.Instance.GetImageFromDict(picNameToUse, true);
        if (picture != null) {
            profilePic.GetComponent<Image>().sprite = picture;
            Singleton<AvatarManager>.Instance.OnAcquiringAnImage -= GetImage;
        }
    }

    void OnDisable()
    {
        // Removing a handler that was never added has no effect in C#, so this is harmless on
        // every disable.
        Singleton<AvatarManager>.Instance.OnAcquiringAnImage -= GetImage;
    }
    #endregion
}
