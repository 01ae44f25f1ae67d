/*
 * Caches profile sprites by user id and copies in each new image that FacebookManager reports,
 * raising its own OnAcquiringAnImage once per newly added id. Lookups return a cached sprite, or
 * request the image and return null so the caller picks it up on a later event.
 */
using Core;
using UnityEngine;
using System.Collections.Generic;

public class AvatarManager : Singleton<AvatarManager> {
	public delegate void GenericEvent();
	public event GenericEvent OnAcquiringAnImage;
	public Dictionary<string,Sprite> profilePicImages = new Dictionary<string, Sprite>();

	void Start()
	{
		Core.FacebookManager.Instance.OnAcquiringAnImage += Core_FacebookManager_Instance_OnAcquiringAnImage;
		// Pictures that arrived before this manager listened, such as the player's own one fetched
		// while loading, are taken over now.
		Core_FacebookManager_Instance_OnAcquiringAnImage();
	}

	public void OnFBLogout()
	{
		// Only a picture name lacking both prefixes is replaced; "BP_KAPU_ANON" must already be a
		// key in profilePicImages, since the indexer throws otherwise.
		if(!PlayersManager.Instance.PicName.Contains("BP_KAPU_") && !PlayersManager.Instance.PicName.Contains("PP_KAPU_"))
			{
				PlayersManager.Instance.PicName = "BP_KAPU_ANON";
				UiManager.Instance.mainScreen.GetComponent<MainScreenController>().profilePic.sprite = AvatarManager.Instance.profilePicImages[PlayersManager.Instance.PicName];
				UiManager.Instance.mainScreen.GetComponent<MainScreenController>().CheckFrame();
			}
	}

	void Core_FacebookManager_Instance_OnAcquiringAnImage ()
	{
		foreach (KeyValuePair<string,Sprite> friendImage in FacebookManager.Instance.friendsImages) {
			// Existing ids are never overwritten, so the event fires only for ids not seen before.
			if(!profilePicImages.ContainsKey(friendImage.Key)){
				profilePicImages.Add(friendImage.Key,friendImage.Value);
				if(OnAcquiringAnImage != null)
					OnAcquiringAnImage();
			}
		}
	}

	public Sprite GetImageFromDict(string userId, bool getIfAbsent = true)
	{
		if(userId != null && profilePicImages.ContainsKey(userId))
			return profilePicImages[userId];

		else if(getIfAbsent && !string.IsNullOrEmpty(userId))
		{	
			FacebookManager.Instance.GetImageFromID(userId);
			return null;
		}

		else
			return null;
	}
}
