/*
 * Measures the frame rate during play and keeps a running average, across sessions, of each
 * session's highest and lowest FPS in PlayerPrefs. OnEnable loads the run count, wipes the stored
 * averages when a newer version or build is installed, and subscribes to game-state events. Update
 * samples FPS about once per second and updates the session's max and min only while the game
 * runs. OnGameStart clears the session values, OnGamePause marks the session to be skipped, and
 * OnGameEnd folds an unpaused session into the stored averages. Once more than ten runs are
 * recorded, sampling and recording stop.
 */
using UnityEngine;
using System.Text;
namespace Core
{
public class FrameRate : Singleton<FrameRate>
{
	/// <summary>
	/// PlayerPrefs keys for the stored version and build and for the FPS averages.
	/// </summary>
	public class PlayerPrefsStrings
	{
		public static string GAME_VERSION = "gameVersion";
		public static string BUILD_NUMBER = "buildNumber";

		public static string NUMBER_OF_FPS_RUNS = "FrameRate.NumberOfFPSRuns";
		public static string MAX_FPS 					= "FrameRate.MaxFPS";
		public static string MIN_FPS 					= "FrameRate.MinFPS";
	}

	private int screenWidth = Screen.width, screenHeight = Screen.height;
	private GUIStyle style = new GUIStyle();
	private Rect rect = new Rect (0, 0, Screen.width, Screen.height * 2 / 100);
	private ulong numberOfFrames;
	private float totalSeconds;
	private float framesPerSecond;

	private float maxFPS;
	private float minFPS;
	/// <summary>
	/// Set on pause and cleared on start, so a session that was paused at any point is left out of
	/// the averages.
	/// </summary>
	private bool isIgnore;

	private float storedGameVersion;
	private int storedBuildNumber;
	private float installedGameVersion;
	private int installedBuildNumber;

	private StringBuilder displayString;
	/// <summary>
	/// Number of sessions already averaged into the stored values, used as the weight of those
	/// averages.
	/// </summary>
	private int numberOfFPSRuns;

	// Use this for initialization

	public void OnEnable ()
	{
		displayString = new StringBuilder ();
		style.alignment = TextAnchor.UpperLeft;
		style.fontSize = screenHeight * 2 / 100;
		style.normal.textColor = Color.red;

		numberOfFPSRuns = PlayerPrefs.GetInt (PlayerPrefsStrings.NUMBER_OF_FPS_RUNS);

		float storedGameVersion = PlayerPrefs.GetFloat (PlayerPrefsStrings.GAME_VERSION);
		float storedBuildNumber = PlayerPrefs.GetInt (PlayerPrefsStrings.BUILD_NUMBER);

		// Resets when the installed version is higher, or the version is equal and the build is
		// higher. For example, stored 1.2 build 5 and installed 1.2 build 6 resets the averages.
		// GetFloat and GetInt return 0 for missing keys, so a first launch with a positive version
		// also resets.
		if ((BuildInfo.Instance.GetVersion () > storedGameVersion) || (BuildInfo.Instance.GetVersion ()== storedGameVersion && BuildInfo.Instance.GetBuildNumber () > storedBuildNumber)) {
			//new build installed
			PlayerPrefs.SetFloat (PlayerPrefsStrings.GAME_VERSION, BuildInfo.Instance.GetVersion ());
			PlayerPrefs.SetInt (PlayerPrefsStrings.BUILD_NUMBER, BuildInfo.Instance.GetBuildNumber());
			PlayerPrefs.SetInt (PlayerPrefsStrings.NUMBER_OF_FPS_RUNS, 0);
			numberOfFPSRuns = 0;
			PlayerPrefs.SetFloat (PlayerPrefsStrings.MAX_FPS, 0f);
			PlayerPrefs.SetFloat (PlayerPrefsStrings.MIN_FPS, 0f);
		}

		GameStateManager.Instance.OnGameStart 	+= OnGameStart;
		GameStateManager.Instance.OnGamePause 	+= OnGamePause;
		GameStateManager.Instance.OnGameResume 	+= OnGameResume;
		GameStateManager.Instance.OnGameEnd 	+= OnGameEnd;

		GameStateManager.Instance.OnFTUEStart 	+= OnGameStart;
		GameStateManager.Instance.OnFTUEEnd 	+= OnGameEnd;

	}
	
	// Update is called once per frame
	void Update () {
		// Past ten runs the component disables itself, so Unity stops calling Update.
		if (numberOfFPSRuns > 10) {
			gameObject.GetComponent<FrameRate> ().enabled = false;
			return;
		}
		totalSeconds += Time.deltaTime;
		numberOfFrames++;
		// Frames are counted over a window of just over one second. For example, 45 frames over
		// 1.02 s gives about 44.1 FPS, after which the window restarts.
		if (totalSeconds > 1) {
			framesPerSecond = numberOfFrames / totalSeconds;
				
			if (GameStateManager.Instance.IsRunning ()) {
				if (framesPerSecond > maxFPS) {
					maxFPS = framesPerSecond;
				}

				if (framesPerSecond < minFPS) {
					minFPS = framesPerSecond;
				}

				// minFPS starts at 0 after OnGameStart, so the check above can never lower it. The
				// first running sample seeds it here instead.
				if (minFPS == 0) {
					minFPS = framesPerSecond;
				}

			}
				
			totalSeconds = 0.0f;
			numberOfFrames = 0;
		}
	}

	void Start ()
	{
		if (PlayerPrefs.GetInt ("FrameRate.Installed", 0) == 0) {
			OnGameFirstLaunch ();
			PlayerPrefs.SetInt ("FrameRate.Installed", 1);
		}
	}

	void OnGameFirstLaunch ()
	{
	}

	void OnGameStart ()
	{
		isIgnore = false;
		numberOfFrames = 0;
		totalSeconds = 0.0f;
		framesPerSecond = 0.0f;
		maxFPS = 0f;
		minFPS = 0f;
	}
	
	void OnGamePause ()
	{
		isIgnore = true;
	}
	
	void OnGameResume ()
	{
	}
	
	void OnGameEnd ()
	{
		if (isIgnore)
			return;

		if (numberOfFPSRuns > 10)
			return;
	
		// Weighted running average. A stored max of 50 over 2 runs with a session max of 60 gives
		// (100 + 60) / 3 ≈ 53.3.
		float maxFPSSum 	= PlayerPrefs.GetFloat (PlayerPrefsStrings.MAX_FPS) * numberOfFPSRuns + maxFPS; 
		float minFPSSum 	= PlayerPrefs.GetFloat (PlayerPrefsStrings.MIN_FPS) * numberOfFPSRuns + minFPS;
		numberOfFPSRuns++;
		
		maxFPS = maxFPSSum / numberOfFPSRuns;
		minFPS = minFPSSum / numberOfFPSRuns;


		PlayerPrefs.SetInt (PlayerPrefsStrings.NUMBER_OF_FPS_RUNS, numberOfFPSRuns);
		PlayerPrefs.SetFloat (PlayerPrefsStrings.MAX_FPS, maxFPS);
		PlayerPrefs.SetFloat (PlayerPrefsStrings.MIN_FPS, minFPS);
	}
}
}
