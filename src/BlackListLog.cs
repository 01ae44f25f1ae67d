/*
 * When the wallet's gem count fails its tally check, writes the value of GetDUID under the "Gems"
 * row of the "BlackList" table.
 */
using Core;
public class BlackListLog : FirebaseBase {
	
	public BlackListLog()
	{
		tableName = "BlackList";
	}

	public void Log(){

		if(!Wallet.Instance.DoesGemsCountTally())
        {
            rowName = "Gems";
			SetValue("ID",UserProfileManager.Instance.GetDUID());
        }
	}

}
