using Core;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;
using System;
using UnityEngine.UI;

public class CrossPromotionManager : Singleton<CrossPromotionManager> {
	private bool isStoreIconClicked;
	private DateTime lastAdShownAt;
	private GameObject crossPromotionAd;
	void Awake () {
		isStoreIconClicked = PlayerPrefs.GetInt("CrossPromotionManager.StoreIconClicked")==1 ? true : false;
		// The default is now, so on a fresh install the first ad waits 3.5 days; it is stored so
		// that a restart keeps the wait.
		lastAdShownAt = new DateTime(Int64.Parse(PlayerPrefs.GetString("CrossPromotionManager.LastAdShownAt",DateTime.UtcNow.Ticks.ToString())));
		PlayerPrefs.SetString("CrossPromotionManager.LastAdShownAt",lastAdShownAt.Ticks.ToString());
	}

	public bool IsAdReady(){
		return (lastAdShownAt.AddDays(3.5).CompareTo(DateTime.UtcNow)<=0)?true:false;
	}

	//Show Cross Promotional Ad
	//Ad would get shown only if atleast 3.5 days have passed since it was shown last
	public void ShowAd(){
		if(!IsAdReady())
			return;
		crossPromotionAd = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/CrossPromotionAd"));

		if(null == crossPromotionAd)
			return;

		GameObject closeButtonGO = crossPromotionAd.transform.FindChild("CloseButton").gameObject;

		if(null == closeButtonGO)
			return;

		Button closeButton = closeButtonGO.GetComponent<Button>();

		if(null == closeButton)
			return;

		closeButton.onClick.AddListener(OnCloseClicked);

		GameObject storeButtonGO = crossPromotionAd.transform.FindChild("StoreButton").gameObject;

		if(null == storeButtonGO)
			return;

		Button storeButton = storeButtonGO.GetComponent<Button>();

		if(null == storeButton)
			return;

		storeButton.onClick.AddListener(NavigateToStore);

		crossPromotionAd.SetActive(true);
		// The timestamp is saved only after the whole prefab was found and shown.
		lastAdShownAt = DateTime.UtcNow;
		PlayerPrefs.SetString("CrossPromotionManager.LastAdShownAt",lastAdShownAt.Ticks.ToString());
		PlayerPrefs.Save();
	}

	void OnCloseClicked ()
	{
		crossPromotionAd.SetActive(false);
	}

	void NavigateToStore(){
		isStoreIconClicked = true;
		PlayerPrefs.SetInt("CrossPromotionManager.StoreIconClicked",1);
		PlayerPrefs.Save();
		Application.OpenURL(Core.Config.FacebookManager.appLinkURL);
	}
}
