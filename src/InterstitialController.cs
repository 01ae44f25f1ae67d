/*
 * Hides this popup when its OK button is clicked, or when Escape is pressed while the UI manager's
 * interstitial popup is active in the hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class InterstitialController : MonoBehaviour {
	public Button okButton;

	void Awake () 
	{
		okButton.onClick.AddListener (OnCloseClicked);
	}

	void Start()
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (Input.GetKeyDown (KeyCode.Escape)) 
		{
			if(UiManager.Instance.interstitialPopUp.activeInHierarchy)
				this.gameObject.SetActive (false);
		}
	}

	void OnCloseClicked()
	{
		this.gameObject.SetActive (false);
	}
}
