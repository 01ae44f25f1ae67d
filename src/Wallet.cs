/*
 * Keeps the gem balance, gems spent, gems earned per source and the buyer flag in PlayerPrefs as
 * strings, reading and saving them on every access with no cache. Lowering GemCount adds the
 * difference to GemsSpent, so DoesGemsCountTally can compare the balance with earned minus spent.
 * Start applies one-time install grants, and the FB login reward raises the balance and its earned
 * total together.
 */
using System;
using Core;
using UnityEngine;

public class Wallet : Singleton<Wallet> 
{
	public class NotEnoughResourcesException : Exception{}

	public delegate void WalletContentChange();
	public event WalletContentChange OnGemsCountChanged;
	public string FB_CONNECT_REWARD_RECIEVED = "FB.ConnectRewardRecieved";
	const long INITIAL_GEM_COUNT = 10;
	const long BONUS_GEM_COUNT_FOR_V3 = 10;
	const long BONUS_GEM_COUNT_FOR_FB_LOGIN = 10;
	const int INITIAL_HEAD_START_COUNT = 3;
	public const int HEAD_START_LIMIT = 99;
	
	void GemCountChanged()
	{
		if (OnGemsCountChanged != null) 
		{
			OnGemsCountChanged ();
		}
	}

	public long GetGemsEarned(GameConfig.GemsEarnedMode earningMode)
	{
		// The key is the enum member's name, and a missing key reads as 0.
		return long.Parse(PlayerPrefs.GetString(earningMode.ToString(), "0"));
	}

	public void SetGemsEarned (GameConfig.GemsEarnedMode earningMode, long amount)
	{
		long currentGems = GetGemsEarned (earningMode);
		PlayerPrefs.SetString (earningMode.ToString (), (currentGems + amount).ToString ());
		PlayerPrefs.Save ();
	}
	
	#region Variables
	public long GemCount
	{
		get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.GEM_COUNT, "0")); }
		set 
		{ 
			// A negative target throws before anything is written, so spending more than the
			// balance leaves it unchanged.
			if(value < 0)
				throw new NotEnoughResourcesException();

			// Only decreases count as spending: setting 25 to 15 adds 10 to GemsSpent, while
			// raising the count leaves GemsSpent alone.
			if(GemCount > value)
			{
				GemsSpent += (GemCount - value);
				DailyMetrics.Instance.GemsSpent = GemsSpent;
			}

			PlayerPrefs.SetString(PlayerPrefsStrings.GEM_COUNT, value.ToString()); 
			PlayerPrefs.Save();
			GemCountChanged();
		}
	}

	public long GemsSpent 
	{
		get { return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.GEM_SPENT, "0")); }
		set 
		{ 
			PlayerPrefs.SetString(PlayerPrefsStrings.GEM_SPENT, value.ToString()); 
			PlayerPrefs.Save();
		}
	}

	public bool DoesGemsCountTally()
	{
		// Sums all six earned categories. For example, Initial 10, Bonus 10 and 5 spent tally only
		// at a balance of 15.
		long tally = Wallet.Instance.GetGemsEarned (GameConfig.GemsEarnedMode.Bought) +
			Wallet.Instance.GetGemsEarned (GameConfig.GemsEarnedMode.FB_Login) +
			Wallet.Instance.GetGemsEarned (GameConfig.GemsEarnedMode.Initial) +
			Wallet.Instance.GetGemsEarned (GameConfig.GemsEarnedMode.Referrals) +
			Wallet.Instance.GetGemsEarned (GameConfig.GemsEarnedMode.Bonus) +
			Wallet.Instance.GetGemsEarned (GameConfig.GemsEarnedMode.Videos);
		
		if(this.GemCount != (tally - this.GemsSpent))
			return false;

		return true;
	}

	public bool IsBuyer
	{
		get { return bool.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.IS_BUYER, bool.FalseString)); } 
		set 
		{ 
			PlayerPrefs.SetString(PlayerPrefsStrings.IS_BUYER, value.ToString()); 
			PlayerPrefs.Save();
		} 
	}
	#endregion

	void Start () 
	{
		// The install stages are separate ifs, not else-ifs. A fresh install therefore goes from 0
		// to 1 to 2 to 3 in one call and ends with 10 initial plus 10 bonus gems; an install
		// already at stage 2 gets only the bonus.
		if(PlayerPrefs.GetInt("Wallet.Installed", 0) == 0)
		{
			PlayerPrefs.SetInt ("Wallet.Installed", 1);
			PlayerPrefs.Save ();
		}

		if(PlayerPrefs.GetInt ("Wallet.Installed", 0) == 1){
			GemCount = INITIAL_GEM_COUNT;
			SetGemsEarned (GameConfig.GemsEarnedMode.Initial, INITIAL_GEM_COUNT);

			PlayerPrefs.SetInt ("Wallet.Installed", 2);
			PlayerPrefs.Save ();

		}

		if(PlayerPrefs.GetInt ("Wallet.Installed", 0) == 2){
			GemCount += BONUS_GEM_COUNT_FOR_V3;
			SetGemsEarned (GameConfig.GemsEarnedMode.Bonus, BONUS_GEM_COUNT_FOR_V3);

			PlayerPrefs.SetInt ("Wallet.Installed", 3);
			PlayerPrefs.Save ();
		}

	}

	/// <summary>
	/// The reward flag is saved at once, so a restart does not grant the reward again.
	/// </summary>
	public void GiveFBLoginReward(){
		// Raising GemCount and the FB_Login earned total by the same amount keeps
		// DoesGemsCountTally true.
		GemCount += BONUS_GEM_COUNT_FOR_FB_LOGIN;
		SetGemsEarned (GameConfig.GemsEarnedMode.FB_Login, BONUS_GEM_COUNT_FOR_FB_LOGIN);
		PlayerPrefs.SetInt (Wallet.Instance.FB_CONNECT_REWARD_RECIEVED, 1);
		PlayerPrefs.Save ();
		new UserInfo().Log ();
	}
	
	
	private class PlayerPrefsStrings
	{
		public const string GEM_COUNT = "Wallet.GemCount";
		public const string GEM_SPENT = "Wallet.GemSpent";
		public const string IS_BUYER = "Wallet.IsBuyer";
	}
}
