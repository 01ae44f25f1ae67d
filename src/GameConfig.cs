/*
 * Holds the game's tunable defaults as public static fields: dice values for extra turns and for
 * leaving the base, matchmaking and turn timers, bot display names, ad pacing, store listings
 * packed into delimited strings, and seat pairings. Every field is writable, so a change made
 * anywhere lasts for the rest of the process. Static initializers run top to bottom, which matters
 * where one field is computed from another.
 */
using System.Collections.Generic;
using System.Globalization;

public class GameConfig
{
    public static string LB_DATABASE_NAME = "General";
    /// <summary>
    /// InvariantCulture uses a dot as the decimal separator whatever the device's regional settings
    /// are.
    /// </summary>
    public static CultureInfo cultureUsed = CultureInfo.InvariantCulture;
	public static float globalMatchmakeWaitTimeOut = 2;
	public static float globalMatchmakeWaitTimeOutFourPlayer = 4;
	public static int[] numbersForExtraTurn = new int[]{1,6};
	/// <summary>
	/// This is a separate array from numbersForExtraTurn even though both hold the same values, so
	/// editing one leaves the other unchanged.
	/// </summary>
	public static int[] numbersToExitBase = new int[]{1,6};
	/// <summary>
	/// Integer division of 6 by the array length: with two values this gives 3, while four values
	/// would give 1 because the fraction is dropped. It must stay below numbersForExtraTurn, since
	/// initializers run in order and the array would otherwise still be null.
	/// </summary>
	public static int addedWeightForExitingBase = 6 / numbersForExtraTurn.Length;
	public static string[] botNames = new string[]{"Zenridor", "Arvind" , "Tharu" , "Ahmed", "Achu", "Rulu", 
        "Pokoyo", "Kalel", "Krish", "Kandy", "Sheila", "Sunny", "Lucky",
        "Baby Doll", "Dhoni", "Salman", "Kohli", "Bahubali", 
        "Pandey ji", "NaMo", "PeeCee", "Big whale", 
        "Ludo slayer", "Nightrider", "Max", "Shikary",
        "Cool Dude", "Pooja", "Mottaian", "Nari", "Blaxsaw", "CannibalGoo", "UnhingedToker", 
        "Maddy", "Avril",
        // Indo
        "Arun", "Nivin", "Pratik", "Sachin", "Maya",
        // Indo
        "Putri", "Annisa", "Gita", "Syifa", "Bayu", "Bintang", "Ahmad",
        // Pak
        "Laiba", "Manahil", "Omran", "Zoya", "Nimra", "Kiyaan", "Shayaan",
        // India
        "Nidhi", "Dhruv", "Kevin", "Michael", "Jonathan", "Zenridor", "Krish", "Aarav", "Vihaan",
        "Arjun", "Krishna", "Kabir", "Murugan", "Rudra", "Kamal", "Yash", "Tejas",
        "Pranav", "Gaurav", "Jai", "Karan", "Karthik", "Nakul", "Dinesh", "Aditi",
        "Avantika", "Chaitali", "Chinmayi", "Divya", "Gayatri", "Gautami", "Harshita", "Jaya",
        "Kalyani", "Nalini", "Diann", "Joyo", "Legi", "Kabul", 
        // Indo
        "Siti", "Abdul", "Agus", "Nur", "Kemala", "Mega", 
        // Kuwait
        "Hassan", "Imani", "Malik", "Nasir", "Samir", "Ali", "Amir", "Rayan",
        // Pak
        "Aabidah", "Aasma", "Daisha", "Fatima", "Haniya", "Radwa", "Salena", "Tehzib", "Veeda",
        // Indo
        "Zahirah",
        // Pak
        "Zaira", "Zoya", "Alexis", "Elizabeth"
    };
    public enum StoreCategory { Ads, Gems, GemsAndAds}

    public enum GemsEarnedMode { Initial, FB_Login, Bought, Referrals, Bonus, Videos }
	/// <summary>
	/// Maps each of four seats to the seat two places on, computed as (i + 2) % 4, so the pairs
	/// mirror each other: 0 and 2, 1 and 3.
	/// </summary>
	public static Dictionary<int, int> opponentPosDict = new Dictionary<int, int>(){
		{0, 2}, {1, 3}, {2, 0}, {3, 1},};

	/// <summary>
	/// Pairs are separated by semicolons and each holds two comma-separated numbers. Here every
	/// second number is 0.
	/// </summary>
	public static string defaultBotQuitProbabilityString = "1,0;2,0;3,0;4,0;6,0";

	public static int defaultInGameInterstitialAd_TimeFrequency = 4;
	public static int defaultInGameInterstitialAd_AdCapPerGame = 2;
	public static int defaultInGameInterstitialAd_MinimumTime = 60;
	public static int defaultInGameInterstitialAd_MinimumGames = 10;
	public static int turnTimerNormal = 20;
	public static int turnTimerBlitz = 7;

	/// <summary>
	/// Six entries separated by semicolons, each with nine comma-separated fields. The last entry
	/// has no trailing semicolon, so splitting on ';' yields exactly six pieces.
	/// </summary>
	public static string defaultStoreItems = "Handful of gems,80,Rs,35,0,pile1,com.evtetor.ludo.35gems,Consumable,Gems;" 
		+ "Wallet of gems,160,Rs,75,0,pile2,com.evtetor.ludo.75gems,Consumable,Gems;" 
		+ "Stack of gems,250,Rs,125,0,pile3,com.evtetor.ludo.125gems,Consumable,Gems;" 
		+ "Pile of gems,500,Rs,275,0,pile4,com.evtetor.ludo.275gems,Consumable,Gems;" 
		+ "Heap of gems,1000,Rs,600,0,pile5,com.evtetor.ludo.600gems,Consumable,Gems;" 
		+ "Treasury of gems,3000,Rs,2100,0,pile6,com.evtetor.ludo.2100gems,Consumable,Gems";

	public static int rematchBenchmarkVersion = 2;

	public static int trophyIncrementer = 1;

	public static int WeeklyHighScore_FirstWeekIndex = 33;

	public static float defautBlitzTimer = 4;
	public static float defautBlitzTimer_3p = 5;
	public static float defautBlitzTimer_4p = 6;
}
