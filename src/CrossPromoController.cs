/*
 * Shows a cross-promotion image; tapping it opens the matching store link and logs an analytics
 * event, and the close button hides the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Firebase.Analytics;

public class CrossPromoController : MonoBehaviour 
{
	List<Sprite> images = new List<Sprite>();
	List<string> urls = new List<string>();

	public Image imageToChange;
	public Sprite img1;
    public Sprite img2;
	public Button closeButton;
	int index;

	void OnEnable()
	{
		// Removing each listener before adding it keeps re-enables from stacking duplicate
		// handlers.
		closeButton.onClick.RemoveListener(OnCloseButtonClicked);
		closeButton.onClick.AddListener(OnCloseButtonClicked);
		imageToChange.GetComponent<Button>().onClick.RemoveListener(OnImageClicked);
		imageToChange.GetComponent<Button>().onClick.AddListener(OnImageClicked);
		
		// Every enable appends one image and one URL, so both lists stay the same length and index
		// fits both; integer Random.Range excludes the upper bound.
		images.Add(img1);
		urls.Add("https://play.google.com/store/apps/details?id=com.evtetor.RideIndia");

        index = UnityEngine.Random.Range(0, urls.Count);
        
		imageToChange.sprite = images[index];
	}

	private void OnCloseButtonClicked()
	{
		gameObject.SetActive (false);
    }

	private void OnImageClicked()
	{
		Application.OpenURL(urls[index]);

        FirebaseAnalytics.LogEvent("CrossPromotion_Tapped");
	}
}
