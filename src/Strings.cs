/*
 * Holds the fixed user-facing messages for referral ID checks and referral code creation as public
 * constants that callers use by name.
 */
using UnityEngine;

public class Strings
{
	public const string REFERRAL_USED_OWN_REFERRAL_ID = "You can't enter your own referral ID. You need to enter your friend's referral ID.";
	public const string REFERRAL_USED_EMPTY_REFERRAL_ID = "You can't use an empty referral ID.";
	public const string REFERRAL_UNKNOWN_EXCEPTION_WHILE_VALIDATING_ID = "Unknown error occured. Please try again.";
	public const string REFERRAL_INVALID_REFERRAL_ID = "The referral ID entered was invalid.";

	/// <summary>
	/// The "\n" breaks this message onto two lines when shown.
	/// </summary>
	public const string REFERRAL_NO_INTERNET_CREATE_ID = "We need internet to generate a referral code! \nPlease connect to internet & check again.";
	public const string REFERRAL_NO_INTERNET_USE_ID = "Please check internet connection and try again.";
}
