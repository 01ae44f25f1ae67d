/*
 * Shows a player's avatar on the HUD as soon as the object is enabled. The local player's picture
 * comes from PlayersManager.PicName. For the opponent, the selected colour is mapped through
 * GameConfig.opponentPosDict to an index into PlayersManager.players. A computer opponent gets its
 * bot picture after two seconds, and a networked one gets the picture named in its Photon
 * ProfilePic property or, without it, its user id. Lookups that miss wait on AvatarManager's
 * OnAcquiringAnImage event.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class InGamePicController_new : MonoBehaviour
{
	public Image profilePic;
	public Image photoFrame;
	public PlayerState playerState;
	public Image anonImg;
	public GameObject photoAlbum;
	string picNameToUse;
	public PlayerHUDController parent;

    public enum PlayerState
	{
		PlayerMe, 
		PlayerOther,
		PlayerLeft,
		PlayerRight
	};

	void OnEnable ()
    {
		// Re-read on every enable from the direct parent; it is null if the parent has no
		// PlayerHUDController.
		parent = transform.parent.GetComponent<PlayerHUDController> ();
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
				// The selected colour's int is a key into opponentPosDict, and the value found
				// indexes players; that player's mode decides between the bot and network paths.
				if (Core.Singleton<PlayersManager> .Instance.players[GameConfig.opponentPosDict[(int)Core.Singleton<GamePlayManager>.Instance.playerSelectedColor]].mode
					== PlayerMode.Computer)
                {
					StartCoroutine(GetBotPic());
				} else if (PhotonNetwork.otherPlayers.Length > 0)
                {
                    object propertyValue = null;
					// Reached for non-bot opponents while another Photon player is in the room; once
					// the opponent has left, the anonymous picture stays.
					bool hasProfilePic = PhotonNetwork.otherPlayers [0].customProperties.TryGetValue ("ProfilePic", out propertyValue);
                    if (hasProfilePic)
                    {
						picNameToUse = propertyValue.ToString();
						if (string.IsNullOrEmpty(picNameToUse))
                        {
							return;
						}
						GetProfilePic();
					} else
                    {
						// Without a ProfilePic property, the opponent's Photon user id serves as
						// the pic name.
						picNameToUse = PhotonNetwork.otherPlayers [0].UserId;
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
        yield return new WaitForSeconds(2f);
		// Read from the same opponent slot after the delay, then prefixed to form the avatar key,
		// so a bot named MAX is looked up as BP_OBVATRO_MAX.
		string nameOfBot = Core.Singleton<PlayersManager> .Instance.players[GameConfig.opponentPosDict[(int)Core.Singleton<GamePlayManager>.Instance.playerSelectedColor]].name;
		Sprite picture = Core.Singleton<AvatarManager>.Instance.GetImageFromDict ("BP_OBVATRO_" + nameOfBot, false);

        if (picture != null)
        {
			profilePic.GetComponent<Image>().sprite = picture;
			// Bot pictures on this path are always framed.
			profilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(true);
		}
	}

    void GetProfilePic()
    {
		Sprite profileSprite = Core.Singleton<AvatarManager>.Instance.GetImageFromDict(picNameToUse, true);
		// A miss subscribes GetImage, which retries on each OnAcquiringAnImage event and
		// unsubscribes after a hit.
		if (null == profileSprite)
        {
			Core.Singleton<AvatarManager>.Instance.OnAcquiringAnImage += new AvatarManager.GenericEvent(GetImage);
		}
        else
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
		}
	}

	public void GetImage()
	{
		Sprite profileSprite = Core.Singleton<AvatarManager>.Instance.GetImageFromDict(picNameToUse, true);
		if (null != profileSprite)
		{
			profilePic.GetComponent<Image>().sprite = profileSprite;
			if (profilePic.GetComponent<Image>().sprite.name.Contains("PP_OBVATRO_"))
            {
				profilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(false);
			}else
			{
				profilePic.gameObject.GetComponent<PictureFrameController>().SwitchFrame(true);
			}
			Core.Singleton<AvatarManager>.Instance.OnAcquiringAnImage -= new AvatarManager.GenericEvent(GetImage);
		}
	}
	
	void OnDisable()
	{
		// Removes a pending subscription; if there is none, the removal has no effect.
		Core.Singleton<AvatarManager>.Instance.OnAcquiringAnImage -= new AvatarManager.GenericEvent(GetImage);
	}

}
