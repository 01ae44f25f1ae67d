/*
 * Holds inspector links to the game's screens, camera and pop-ups so other scripts reach them
 * through the static Instance. Awake sets Instance to this object and throws if referralScreen has
 * no link. Each enable picks the camera's orthographic size from the screen's aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using Firebase.Analytics;

public class UiManager : MonoBehaviour
{

	#region Public Data

    public GameObject userProfileRestoreScreen;
    public GameObject userProfileRestoreSelectionScreen;
    public GameObject winnerScreen;
    public GameObject gamePlayScreen;
    public GameObject mainScreen;
    public LeaderScreenController leaderScreen;
    public GameObject statsScreen;
    public GameObject LocalPlayScreen;
	public GameObject QuickPlayScreen;
	public GameObject FriendsPlayScreen;
    public GameObject FPSChooseColorScreen;
	public GameObject GlobalPlayScreen;
	public GameObject GPSChooseColorScreen;
    public GameObject LoginScreen;
    public GameObject LoginFBScreen;
    public GameObject nameScreen;
    public GameObject settingsScreen;
    public GameObject rulesScreen;
    public AlertScreenController alertScreen;
    public GameObject resultScreen;
	public GameObject exitScreen;
	public GameObject storeScreen;
	public GameObject doubleDiceInfoScreen;
    public GameObject profileScreen;
	public GameObject rateUsScreen;
    public GameObject boardFakeShadow;
    public GameObject localMultiPlayerWinnerScreen;
    public GameObject forceUpdateScreen;
    public GameObject softUpdateScreen;
    public GameObject comingSoonScreen;
    public LanguageSelectionScreenController languageSelectionScreen;
    public GameObject referralScreen;
    public GameObject referralEarnedPendingNotificationScreen;


	#endregion

	#region Private Data

	/// <summary>
	/// Set in Awake and overwritten by any later UiManager; it is null for code that reads it
	/// before the first Awake.
	/// </summary>
	public static UiManager Instance;
	public GameObject blitzInfoScreen;

    public GameObject fb_ProfilePool;
    public GameObject interstitialPopUp;
    public Camera mainCam;
    public float defaultCamSize;
    public float modifiedCamSize;

	#endregion

	#region Unity Methods

	void Awake()
	{
		Instance = this;

        // Throwing here ends Awake after Instance is already set, and Unity logs the named field,
        // so a missing referral link shows up at start.
        if(referralScreen == null)
        {
            throw new System.NullReferenceException("referralScreen");
        }
	}

    private void OnEnable()
    {
		float aspect = mainCam.aspect;

		// Aspect is width over height. For example, 1080x2160 gives 0.5 and uses the modified
		// size, while 1080x1920 gives 0.5625 and uses the default.
		if(aspect <= 0.5)
		{
			mainCam.orthographicSize = modifiedCamSize;
		}
		else 
		{
			mainCam.orthographicSize = defaultCamSize;
		} 
    }
	#endregion
}
