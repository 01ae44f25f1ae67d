/*
 * Lets the player choose between an old profile and the current one by showing games played,
 * trophies and gems for each. The choice goes to the profile manager and the screen hides.
 */
using UnityEngine;
using Core;
using UnityEngine.UI;

public class UserProfileRestoreSelectionScreen : MonoBehaviour 
{
	public Text oldPlayed;
	public Text oldWins;
	public Text oldGems;

	public Text newPlayed;
	public Text newWins;
	public Text newGems;

	void OnEnable()
	{
		// Each Text reference is checked first, and the exception names the one that is missing,
		// so an unassigned field fails on enable before any text is written.
		if (null == oldPlayed)
		{
			throw new System.NullReferenceException("oldPlayed"); 
		}
		if (null == oldWins)
		{
			throw new System.NullReferenceException("oldWins"); 
		}
		if (null == oldGems)
		{
			throw new System.NullReferenceException("oldGems"); 
		}

		if (null == newPlayed)
		{
			throw new System.NullReferenceException("newPlayed"); 
		}
		if (null == newWins)
		{
			throw new System.NullReferenceException("newWins"); 
		}
		if (null == newGems)
		{
			throw new System.NullReferenceException("newGems"); 
		}


		// The old column comes from the profile manager; the new column comes from local Metrics
		// and Wallet.
		oldPlayed.text = UserProfileManager.Instance.GetTotalOnlineRandomGames().ToString();
		oldWins.text = UserProfileManager.Instance.GetTotalFirebaseTrophies().ToString();
		oldGems.text = UserProfileManager.Instance.GetGems ().ToString();

		newPlayed.text = Metrics.Instance.TotalOnlineRandomGames.ToString();
		newWins.text = Metrics.Instance.TotalTrophiesFirebase.ToString();
		newGems.text = Wallet.Instance.GemCount.ToString();
	}

	public void OnClickUseOldProfile()
	{
		UserProfileManager.Instance.RestoreOldProfile();
		this.gameObject.SetActive(false);
	}

	public void OnClickUseNewProfile()
	{
		UserProfileManager.Instance.ContinueWithNewProfile();
		this.gameObject.SetActive(false);
	}
}
