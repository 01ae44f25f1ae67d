/*
 * Runs a one-time, resumable sign-in and profile setup whose progress is stored as a StateEnum
 * name under the PlayerPrefs key "UserProfileManager.CurrentState". The Check coroutine first
 * makes a web request to the Firebase database URL and, if it succeeds, starts the step that
 * matches the stored state: authenticate, fetch the cloud-saved device ID, restore the Firebase
 * profile, create a user ID, and create a referral ID. When a step succeeds it calls
 * OnAProcessCompleted, which moves the stored state forward by one and starts Check again, so the
 * steps run one after another. A failure clears the in-progress flag without restarting, so the
 * chain stops until BeginProcess is called again. Because the state is saved, a new session
 * resumes at the first unfinished step.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using Firebase;
using Firebase.Database;
using Firebase.Unity.Editor;
using Firebase.Extensions;
using System.Text;

/// <summary>
/// Check and OnAProcessCompleted are started with StartCoroutine, so this type has to be a
/// MonoBehaviour through the Core Singleton base. Other code reaches it through Instance.
/// </summary>
public class UserProfileManager : Singleton<UserProfileManager>
{
    /// <summary>
    /// PlayerPrefs key names for the social and user IDs. The keys for the current state, the DUID,
    /// audio settings and IAP data are written as string literals further down, so any rename has
    /// to change those literals as well.
    /// </summary>
    class PlayerPrefsStrings
    {
        public const string USER_ID = "UserProfileManager.UserID";
        public const string SOCIAL_ID = "UserProfileManager.SocialID";        
    };

    public delegate void GenericEvent();

    private bool beginProcess;
    public StateEnum currentState;
    
    /// <summary>
    /// Each event takes no arguments and is raised only after a null check, so a listener only
    /// learns which step passed or failed, never why.
    /// </summary>
    public event GenericEvent OnConnectionUnAvailable;
    public event GenericEvent OnAuthenticationSucceded;
    public event GenericEvent OnAuthenticationFailed;
    public event GenericEvent OnFetchDUIDSucceded;
    public event GenericEvent OnFetchDUIDFailed;
    public event GenericEvent OnFetchProfileSucceded;
    public event GenericEvent OnFetchProfileFailed;
    public event GenericEvent OnRestoreProfileSucceded;
    public event GenericEvent OnUserIDAvailable;
    public event GenericEvent OnReferralIDAvailable;
    public event GenericEvent OnProcessCompleted;
    /// <summary>
    /// Does nothing once the stored state is ProcessCompleted or while a step is still running.
    /// Otherwise it starts Check, which reads the stored state and resumes from there. For example,
    /// after an authentication failure the flag is false and the state is still None, so calling
    /// this again retries the sign-in.
    /// </summary>
    public void BeginProcess()
    {
        if (!IsProcessCompleted())
        {
            if (!isAnyActionInProgress)
            {
                currentState = StateEnum.Authenticated;
                // StartCoroutine with a string looks up the method by name at run time, so
                // renaming Check without changing these strings makes every restart silently do
                // nothing.
                StartCoroutine("Check");
            }
        }
    }
    /// <summary>
    /// Compares the stored string with the ProcessCompleted enum name. A missing key reads as an
    /// empty string and returns false.
    /// </summary>
    public bool IsProcessCompleted()
    {
        if (PlayerPrefs.GetString("UserProfileManager.CurrentState").Equals(StateEnum.ProcessCompleted.ToString()))
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Moves the stored state exactly one step forward along the StateEnum order and saves it at
    /// once, so a crash after this point resumes at the next step. For example, a stored
    /// "FetchedDUID" becomes "RestoredProfile", and the Check started below then runs
    /// CreateUserIDAsync. A missing key reads as None and becomes Authenticated. A stored
    /// ProcessCompleted or an unknown string matches no branch and is left as it is.
    /// </summary>
    private void OnAProcessCompleted()
    {
        string currentStatus = PlayerPrefs.GetString("UserProfileManager.CurrentState", StateEnum.None.ToString());
        
        if (currentStatus == StateEnum.None.ToString())
        {
            PlayerPrefs.SetString("UserProfileManager.CurrentState", StateEnum.Authenticated.ToString());
            PlayerPrefs.Save();
        }
        else if (currentStatus == StateEnum.Authenticated.ToString())
        {
            PlayerPrefs.SetString("UserProfileManager.CurrentState", StateEnum.FetchedDUID.ToString());
            PlayerPrefs.Save();
        }
        else if (currentStatus == StateEnum.FetchedDUID.ToString())
        {
            PlayerPrefs.SetString("UserProfileManager.CurrentState", StateEnum.RestoredProfile.ToString());
            PlayerPrefs.Save();
        }
        else if (currentStatus == StateEnum.RestoredProfile.ToString())
        {
            PlayerPrefs.SetString("UserProfileManager.CurrentState", StateEnum.CreatedUserID.ToString());
            PlayerPrefs.Save();
        }
        else if (currentStatus == StateEnum.CreatedUserID.ToString())
        {
            PlayerPrefs.SetString("UserProfileManager.CurrentState", StateEnum.CreatedReferralCode.ToString());
            PlayerPrefs.Save();
        }
        else if (currentStatus == StateEnum.CreatedReferralCode.ToString())
        {
            PlayerPrefs.SetString("UserProfileManager.CurrentState", StateEnum.ProcessCompleted.ToString());
            PlayerPrefs.Save();
            // Raised only on the final move from CreatedReferralCode to ProcessCompleted, after
            // the state is saved, so a listener already sees IsProcessCompleted return true.
            if (OnProcessCompleted != null)
            {
                OnProcessCompleted();
            }
        }
        // The flag has to be cleared before Check starts, or Check would skip the next step as if
        // one were still running. For ProcessCompleted, the restarted Check makes its connectivity
        // request and then finds no matching branch.
        isAnyActionInProgress = false;        
        StartCoroutine("Check");

    }
    /// <summary>
    /// Set by Check before it starts a step, and cleared by OnAProcessCompleted,
    /// RestartCurrentProcess or AbortProcess. While it is true, BeginProcess and Check do not start
    /// another step. This includes the time the restore selection screen waits for the player.
    /// </summary>
    private bool isAnyActionInProgress;
    /// <summary>
    /// Reruns the current step without moving the stored state. IDBeingUsed relies on this so that
    /// CreateUserIDAsync runs again with a new ID.
    /// </summary>
    private void RestartCurrentProcess()
    {
        isAnyActionInProgress = false;
        StartCoroutine("Check");
    }
    /// <summary>
    /// Clears the flag but starts no coroutine, so after a failure the chain stays at the same
    /// stored state until BeginProcess or Check is called again.
    /// </summary>
    private void AbortProcess()
    {
        isAnyActionInProgress = false;        
    }
    /// <summary>
    /// One pass of the state machine: it makes one connectivity request, starts at most one step
    /// and then ends. Steps that finish later call back into OnAProcessCompleted, which starts a
    /// new pass.
    /// </summary>
    public IEnumerator Check()
    {
        // Requests the database root URL only to test that the network works. The response body is
        // not used, and any error stops this pass.
        WWW firebase = new WWW("https://YOUR_PROJECT_ID.firebaseio.com");
        yield return firebase;
        if (string.IsNullOrEmpty(firebase.error))
        {
            // Uses a local with the same name as the public currentState field. The branches below
            // go by this stored string, read again on every pass.
            string currentState = PlayerPrefs.GetString("UserProfileManager.CurrentState", "None");
            if (currentState == StateEnum.None.ToString())
            {
                if (!isAnyActionInProgress)
                {
                    isAnyActionInProgress = true;
                    AuthenticateAsync();
                }

            }
            else if (currentState == StateEnum.Authenticated.ToString())
            {
                if (!isAnyActionInProgress)
                {
                    isAnyActionInProgress = true;
                    FetchDUIDAsync();
                }

            }
            else if (currentState == StateEnum.FetchedDUID.ToString())
            {
                if (!isAnyActionInProgress)
                {
                    isAnyActionInProgress = true;
                    RestoreProfileAsync();
                }

            }
            else if (currentState == StateEnum.RestoredProfile.ToString())
            {
                if (!isAnyActionInProgress)
                {
                    isAnyActionInProgress = true;
                    CreateUserIDAsync();
                }

            }
            else if (currentState == StateEnum.CreatedUserID.ToString())
            {                
                // This step neither checks nor sets isAnyActionInProgress. It subscribes the two
                // handlers below and asks ReferralManager to create the referral ID, and the
                // handlers either move the state forward or report the lost connection.
                ReferralManager.Instance.OnReferralIDAvailable += Core_ReferralManager_Instance_OnReferralIDAvailable;
                ReferralManager.Instance.OnConnectionUnAvailable += Core_ReferralManager_Instance_OnConnectionUnAvailable;
                ReferralManager.Instance.CreateMyReferralID();

            }
            else if (currentState == StateEnum.CreatedReferralCode.ToString())
            {
                // Nothing is left to do for CreatedReferralCode, so the state moves straight to
                // ProcessCompleted, which raises OnProcessCompleted.
                OnAProcessCompleted();
            }
            yield return null;
        }
        else
        {
            // Raised without touching the flag or the stored state, so the pass simply ends and
            // the step it would have started is retried on the next Check.
            if (OnConnectionUnAvailable != null)
            {
                OnConnectionUnAvailable();
            }
            yield return null;
        }
    }

    /// <summary>
    /// Forwards ReferralManager's connection failure. The error message is dropped because
    /// GenericEvent takes no arguments.
    /// </summary>
    private void Core_ReferralManager_Instance_OnConnectionUnAvailable(string errorMessage)
    {
        if (OnConnectionUnAvailable != null)
        {
            OnConnectionUnAvailable();
        }
    }

    /// <summary>
    /// Raises OnReferralIDAvailable first and then moves the state from CreatedUserID to
    /// CreatedReferralCode. The next Check pass then finishes the process.
    /// </summary>
    private void Core_ReferralManager_Instance_OnReferralIDAvailable()
    {
        if (OnReferralIDAvailable != null)
        {
            OnReferralIDAvailable();
        }
        OnAProcessCompleted();
    }

    /// <summary>
    /// Stored in PlayerPrefs and saved on every set. It returns an empty string until the first
    /// successful authentication writes Social.localUser.id.
    /// </summary>
    public string SocialID
    {
        get
        {
            return PlayerPrefs.GetString(PlayerPrefsStrings.SOCIAL_ID, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.SOCIAL_ID, value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Starts sign-in through Unity's Social API. The result arrives later in the callback, which
    /// either moves the state forward or aborts. isProcessing is set here, and only
    /// ProcessAuthentication clears it.
    /// </summary>
    public void AuthenticateAsync()
    {
        isProcessing = true;
        Social.localUser.Authenticate((bool success) =>
        {
            if (success)
            {
                // SocialID is stored before the state moves forward, so IDNotUsed can later write
                // it under the new user ID.
                SocialID = Social.localUser.id;
                Debug.Log("You've successfully logged in");
                if (OnAuthenticationSucceded != null)
                {
                    OnAuthenticationSucceded();
                }
                OnAProcessCompleted();
            }
            else
            {
                Debug.Log("Login failed for some reason");
                // The flag is cleared before OnAuthenticationFailed is raised, so a listener may
                // call BeginProcess from within the event to retry at once.
                AbortProcess();
                if (OnAuthenticationFailed != null)
                {
                    OnAuthenticationFailed();
                }
            }


        });
    }
    /// <summary>
    /// Handles an authentication result the same way as the callback in AuthenticateAsync. It also
    /// calls Social.CreateAchievement and clears isProcessing afterwards.
    /// </summary>
    private void ProcessAuthentication(bool success)
    {
        if (success)
        {
            Debug.Log("Authentication successful");
            Social.CreateAchievement();            
            SocialID = Social.localUser.id;
            Debug.Log("You've successfully logged in");
            if (OnAuthenticationSucceded != null)
            {
                OnAuthenticationSucceded();
            }
            OnAProcessCompleted();
        }
        else
        {
            Debug.Log("Failed to authenticate");
            AbortProcess();
            if (OnAuthenticationFailed != null)
            {
                OnAuthenticationFailed();
            }
        }
        isProcessing = false;
    }
    private bool isProcessing;
    /// <summary>
    /// Starts the step that finds this player's device ID in Google Play saved games, or writes it
    /// there.
    /// </summary>
    private void FetchDUIDAsync()
    {
        GetFromGooglePlayServices();
    }
    /// <summary>
    /// Always returns the current device's own identifier, while GetDUID may return an identifier
    /// restored from the cloud save.
    /// </summary>
    public string GetDeviceID()
    {
        return GetFromSystemInfo();
    }
    /// <summary>
    /// Seeds the DUID key with this device's identifier the first time it is read, so later reads
    /// return the same value unless OnCloudSavedDataRead has stored a cloud value first.
    /// </summary>
    private string GetFromPlayerPrefs()
    {
        if (!PlayerPrefs.HasKey("UserProfileManager.DUID"))
        {
            PlayerPrefs.SetString("UserProfileManager.DUID", GetFromSystemInfo());
            PlayerPrefs.Save();
        }
        return PlayerPrefs.GetString("UserProfileManager.DUID");
    }
    /// <summary>
    /// Set when the saved game opens, and needed by SaveToCloud because CommitUpdate has to be
    /// given the metadata of the game that was opened.
    /// </summary>
    ISavedGameMetadata gameMetaData;
    /// <summary>
    /// Snapshot of UserInfo/&lt;DUID&gt; read by RestoreProfileAsync. Until it is set, the Get*
    /// stat methods return 0 and Restore only raises its event.
    /// </summary>
    DataSnapshot ds;
    /// <summary>
    /// Returns the cloud-restored ID when one was found, or else this device's identifier, which is
    /// saved on first use.
    /// </summary>
    public string GetDUID()
    {
        return GetFromPlayerPrefs();
    }
    /// <summary>
    /// When the user is not signed in, the step is aborted and OnFetchDUIDFailed is raised, as on
    /// any other failure.
    /// </summary>
    private void GetFromGooglePlayServices()
    {
        // Uses the saved game only when the player is signed in. Opening it calls
        // OnCloudSavedGameOpened later, and an exception thrown while starting the call is caught
        // and treated as a failure.
        if (Social.localUser.authenticated)
        {
            try
            {
                ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
                // Opens the saved game named "Ludo", reading from cache or network. UseOriginal
                // settles any conflict automatically, so the callback always gets a single game.
                savedGameClient.OpenWithAutomaticConflictResolution("Ludo", GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork,
                    GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy.UseOriginal, OnCloudSavedGameOpened);
            }
            catch (Exception e)
            {
                AbortProcess();
                if (OnFetchDUIDFailed != null)
                {
                    OnFetchDUIDFailed();
                }
            }
        }
        else
        {
            AbortProcess();
            if (OnFetchDUIDFailed != null)
            {
                OnFetchDUIDFailed();
            }
        }
    }
    /// <summary>
    /// Keeps the metadata for SaveToCloud before checking the status, then reads the game's bytes
    /// into OnCloudSavedDataRead.
    /// </summary>
    void OnCloudSavedGameOpened(SavedGameRequestStatus status, ISavedGameMetadata data)
    {
        gameMetaData = data;
        if (status == SavedGameRequestStatus.Success)
        {
            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
            savedGameClient.ReadBinaryData(data, OnCloudSavedDataRead);
        }
        else
        {
            AbortProcess();
            if (OnFetchDUIDFailed != null)
            {
                OnFetchDUIDFailed();
            }
        }
    }
    /// <summary>
    /// Decides whose device ID this player uses. If the save holds an ID, that earlier ID is kept,
    /// and if the save is empty, this device's ID is written so that later installs find it.
    /// </summary>
    void OnCloudSavedDataRead(SavedGameRequestStatus status, byte[] savedData)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            // A null array and bytes that decode to an empty string both count as no saved ID and
            // lead to writing one.
            if (savedData == null)
            {
                SaveToCloud();
            }
            else
            {
                // ASCII decoding matches the encoding in SaveToCloud. Any byte above 127 would
                // decode as '?'.
                string fallBackDUID = System.Text.Encoding.ASCII.GetString(savedData);
                if (string.IsNullOrEmpty(fallBackDUID))
                {
                    SaveToCloud();
                }
                else
                {
                    // The cloud ID replaces any local DUID, so RestoreProfileAsync then reads the
                    // Firebase profile stored under this ID instead of the one for the current
                    // device.
                    PlayerPrefs.SetString("UserProfileManager.DUID", fallBackDUID);
                    PlayerPrefs.Save();
                    OnAProcessCompleted();
                }                
            }
        }
        else
        {
            AbortProcess();
            if (OnFetchDUIDFailed != null)
            {
                OnFetchDUIDFailed();
            }
        }
    }
    /// <summary>
    /// Starts as true and becomes false only when no ID was found in the cloud save, which marks a
    /// first install under this Google account.
    /// </summary>
    public bool isOldUser = true;
    /// <summary>
    /// The write stores only the ID bytes, with an empty metadata update. The DUID key is not set
    /// here, so later reads fall back to SystemInfo.deviceUniqueIdentifier, which is the value that
    /// was uploaded.
    /// </summary>
    void SaveToCloud()
    {
        isOldUser = false;
        byte[] fallBackDUID = Encoding.ASCII.GetBytes(GetFromSystemInfo());
        SavedGameMetadataUpdate updatedMetadata;
        var updateForBuilder = new SavedGameMetadataUpdate.Builder();
        updatedMetadata = updateForBuilder.Build();

        (Social.Active as PlayGamesPlatform).SavedGame.CommitUpdate(gameMetaData, updatedMetadata, fallBackDUID, OnCloudSaveDataWritten);
    }
    /// <summary>
    /// A successful write moves the state from Authenticated to FetchedDUID, the same as finding an
    /// existing ID does.
    /// </summary>
    void OnCloudSaveDataWritten(SavedGameRequestStatus status, ISavedGameMetadata data)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            OnAProcessCompleted();
        }
        else
        {
            AbortProcess();
            if (OnFetchDUIDFailed != null)
            {
                OnFetchDUIDFailed();
            }
        }
    }
    /// <summary>
    /// Unity's per-device identifier, which serves as the fallback DUID and as the value written to
    /// the cloud save.
    /// </summary>
    private string GetFromSystemInfo()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }
    /// <summary>
    /// Each Get* stat method returns 0 when no profile has been read or the child is missing.
    /// Otherwise it parses the value's text as a long, which throws on non-numeric text or values
    /// outside the long range. Adding to 0 gives the same result as the plain assignment in
    /// GetGems.
    /// </summary>
    public long GetTotalOnlineRandomGames()
    {
        long value = 0;
        if (ds != null)
        {
            if (ds.Child("TotalOnlineRandomGames").Value != null)
            {
                value += long.Parse(ds.Child("TotalOnlineRandomGames").Value.ToString());
            }
        }
        return value;
    }
    public long GetTotalOnlineRandomWins()
    {
        long value = 0;
        if (ds != null)
        {
            if (ds.Child("TotalOnlineRandomGameWins").Value != null)
            {
                value += long.Parse(ds.Child("TotalOnlineRandomGameWins").Value.ToString());
            }
        }
        return value;
    }
    public long GetTotalFirebaseTrophies()
    {
        long value = 0;
        if (ds != null)
        {
            if (ds.Child("TotalTrophiesFirebase").Value != null)
            {
                value += long.Parse(ds.Child("TotalTrophiesFirebase").Value.ToString());
            }
        }
        return value;
    }
    public long GetTotal2PGamesPlayed()
    {
        long value = 0;
        if (ds != null)
        {
            if (ds.Child("Total2PGamesPlayed").Value != null)
            {
                value += long.Parse(ds.Child("Total2PGamesPlayed").Value.ToString());
            }
        }
        return value;
    }
    public long GetTotal4PGamesPlayed()
    {
        long value = 0;
        if (ds != null)
        {
            if (ds.Child("Total4PGamesPlayed").Value != null)
            {
                value += long.Parse(ds.Child("Total4PGamesPlayed").Value.ToString());
            }
        }
        return value;
    }
    public long GetTotal4PGamesWon()
    {
        long value = 0;
        if (ds != null)
        {
            if (ds.Child("Total4PGameWins").Value != null)
            {
                value += long.Parse(ds.Child("Total4PGameWins").Value.ToString());
            }
        }
        return value;
    }
    public long GetTotal2PGamesWon()
    {
        long value = 0;
        if (ds != null)
        {
            if (ds.Child("Total2PGameWins").Value != null)
            {
                value += long.Parse(ds.Child("Total2PGameWins").Value.ToString());
            }
        }
        return value;
    }
    /// <summary>
    /// Reads the gem balance from the fetched profile rather than from Wallet, so the result stays
    /// the stored figure even if ContinueWithNewProfile skipped restoring it.
    /// </summary>
    public long GetGems()
    {
        long value = 0;
        if (ds != null)
        {
            if (ds.Child("GemWallet").Value != null)
            {
                value = long.Parse(ds.Child("GemWallet").Value.ToString());
            }
        }
        return value;
    }
    /// <summary>
    /// Called after the restore screen is shown. It copies every stored field into the game and
    /// moves the state from FetchedDUID to RestoredProfile, which also clears the flag that kept
    /// Check idle while the screen was up. Calling it in any other state moves that state forward
    /// instead.
    /// </summary>
    public void RestoreOldProfile()
    {
        Restore(true);
        OnAProcessCompleted();
    }
    /// <summary>
    /// Same as RestoreOldProfile, except that gameplay stats and the gem balance are not restored.
    /// Settings, the user ID, wallet history, IAP and referral data are still copied.
    /// </summary>
    public void ContinueWithNewProfile()
    {
        Restore(false);
        OnAProcessCompleted();
    }
    /// <summary>
    /// Set only when an existing profile was found, and never reset in this instance. Later calls
    /// to RestoreProfileAsync in the same session then return without fetching again, while the
    /// player chooses on the restore screen.
    /// </summary>
    bool isProfileReadyForRestore;
    /// <summary>
    /// Reads UserInfo/&lt;DUID&gt; from Firebase. With data, it shows the selection screen and
    /// leaves the step open. Without data, the state moves straight on, and any error aborts with
    /// OnFetchProfileFailed.
    /// </summary>
    private void RestoreProfileAsync()
    {
        if (!isProfileReadyForRestore)
        {
            try
            {
                string rootdata = "UserInfo";
                // Falls back to the device identifier when no DUID was stored, which matches what
                // SaveToCloud uploads for a first install.
                string childRoot = PlayerPrefs.GetString("UserProfileManager.DUID", SystemInfo.deviceUniqueIdentifier);
                // Sets the database URL used in the editor before every read or write. The same
                // call appears before each database access below.
                FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, "https://YOUR_PROJECT_ID.firebaseio.com/");
                DatabaseReference reference = FirebaseDatabase.DefaultInstance.RootReference;
                // The continuation runs on the main thread, where the UI call and OnAProcessCompleted
                // must run.
                reference.Child(rootdata).Child(childRoot).GetValueAsync().ContinueWithOnMainThread(task =>
                {
                    // Only a fault counts as failure here. The snapshot is kept in ds so that the
                    // Get* methods and Restore can use it after the player chooses.
                    if (!task.IsFaulted)
                    {
                        ds = task.Result;
                        // A node with no children counts as no profile, so a fresh install moves
                        // from FetchedDUID to RestoredProfile without showing the selection
                        // screen.
                        if (ds != null && ds.HasChildren)
                        {
                            // The flag isAnyActionInProgress stays true at this point, so Check
                            // starts no new step until RestoreOldProfile or ContinueWithNewProfile
                            // is called.
                            isProfileReadyForRestore = true;
                            //Restore Old Profile                        
                            UiManager.Instance.userProfileRestoreSelectionScreen.SetActive(true);
                        }
                        else
                        {
                            //No Data. Restore New Profile
                            OnAProcessCompleted();
                        }
                    }
                    else
                    {
                        //Error. Abort                    
                        AbortProcess();
                        if (OnFetchProfileFailed != null)
                        {
                            OnFetchProfileFailed();
                        }
                    }
                });
            }
            catch (Exception e)
            {
                AbortProcess();
                if (OnFetchProfileFailed != null)
                {
                    OnFetchProfileFailed();
                }
            }
        }
    }
    /// <summary>
    /// Copies profile fields into Metrics, Wallet, ReferralManager, NativeShare and PlayerPrefs,
    /// skipping each child whose value is null. The first block runs only for an old-profile
    /// restore, and everything after it runs in both cases. A non-numeric or non-boolean value
    /// throws and stops the copy partway.
    /// </summary>
    private void Restore(bool shouldRestoreOld)
    {
        // With no snapshot nothing is copied, but OnRestoreProfileSucceded is still raised at the
        // end.
        if (ds != null)
        {
            // Gameplay counters, trophies and the gem balance are restored only when the player
            // chose to keep the old profile.
            if (shouldRestoreOld)
            {
                //HighScore
                if (ds.Child("HighScore").Value != null)
                {
                    Metrics.Instance.HighScore = long.Parse(ds.Child("HighScore").Value.ToString());
                }
                //TotalGames
                if (ds.Child("TotalGames").Value != null)
                {
                    Metrics.Instance.TotalGames = long.Parse(ds.Child("TotalGames").Value.ToString());
                }
                //Gems
                if (ds.Child("GemWallet").Value != null)
                {
                    Wallet.Instance.GemCount = long.Parse(ds.Child("GemWallet").Value.ToString());
                }
                //TotalOnlineRandomGames
                if (ds.Child("TotalOnlineRandomGames").Value != null)
                {
                    Metrics.Instance.TotalOnlineRandomGames = long.Parse(ds.Child("TotalOnlineRandomGames").Value.ToString());
                }
                //TotalOnlineFriendsGames
                if (ds.Child("TotalOnlineFriendsGames").Value != null)
                {
                    Metrics.Instance.TotalOnlineFriendsGames = long.Parse(ds.Child("TotalOnlineFriendsGames").Value.ToString());
                }
                //TotalOfflineFriendsGames
                if (ds.Child("TotalOfflineFriendsGames").Value != null)
                {
                    Metrics.Instance.TotalOfflineFriendsGames = long.Parse(ds.Child("TotalOfflineFriendsGames").Value.ToString());
                }
                //TotalOfflineVSComputerGames
                if (ds.Child("TotalOfflineVSComputerGames").Value != null)
                {
                    Metrics.Instance.TotalOfflineVSComputerGames = long.Parse(ds.Child("TotalOfflineVSComputerGames").Value.ToString());
                }
                //TotalOnlineRandomGameWins
                if (ds.Child("TotalOnlineRandomGameWins").Value != null)
                {
                    Metrics.Instance.TotalOnlineRandomGameWins = long.Parse(ds.Child("TotalOnlineRandomGameWins").Value.ToString());
                }
                //TotalOnlineFriendsGameWins
                if (ds.Child("TotalOnlineFriendsGameWins").Value != null)
                {
                    Metrics.Instance.TotalOnlineFriendsGameWins = long.Parse(ds.Child("TotalOnlineFriendsGameWins").Value.ToString());
                }
                //TotalOfflineFriendsGameWins
                if (ds.Child("TotalOfflineFriendsGameWins").Value != null)
                {
                    Metrics.Instance.TotalOfflineFriendsGameWins = long.Parse(ds.Child("TotalOfflineFriendsGameWins").Value.ToString());
                }
                //TotalOfflineVSComputerGameWins
                if (ds.Child("TotalOfflineVSComputerGameWins").Value != null)
                {
                    Metrics.Instance.TotalOfflineVSComputerGameWins = long.Parse(ds.Child("TotalOfflineVSComputerGameWins").Value.ToString());
                }
                //BlitzOnlineRandomGames
                if (ds.Child("BlitzOnlineRandomGames").Value != null)
                {
                    Metrics.Instance.BlitzOnlineRandomGames = long.Parse(ds.Child("BlitzOnlineRandomGames").Value.ToString());
                }
                //BlitzOnlineFriendsGames
                if (ds.Child("BlitzOnlineFriendsGames").Value != null)
                {
                    Metrics.Instance.BlitzOnlineFriendsGames = long.Parse(ds.Child("BlitzOnlineFriendsGames").Value.ToString());
                }
                //BlitzOfflineFriendsGames
                if (ds.Child("BlitzOfflineFriendsGames").Value != null)
                {
                    Metrics.Instance.BlitzOfflineFriendsGames = long.Parse(ds.Child("BlitzOfflineFriendsGames").Value.ToString());
                }
                //BlitzOfflineVSComputerGames
                if (ds.Child("BlitzOfflineVSComputerGames").Value != null)
                {
                    Metrics.Instance.BlitzOfflineVSComputerGames = long.Parse(ds.Child("BlitzOfflineVSComputerGames").Value.ToString());
                }
                //BlitzOnlineRandomGameWins
                if (ds.Child("BlitzOnlineRandomGameWins").Value != null)
                {
                    Metrics.Instance.BlitzOnlineRandomGameWins = long.Parse(ds.Child("BlitzOnlineRandomGameWins").Value.ToString());
                }
                //BlitzOnlineFriendsGameWins
                if (ds.Child("BlitzOnlineFriendsGameWins").Value != null)
                {
                    Metrics.Instance.BlitzOnlineFriendsGameWins = long.Parse(ds.Child("BlitzOnlineFriendsGameWins").Value.ToString());
                }
                //BlitzOfflineFriendsGameWins
                if (ds.Child("BlitzOfflineFriendsGameWins").Value != null)
                {
                    Metrics.Instance.BlitzOfflineFriendsGameWins = long.Parse(ds.Child("BlitzOfflineFriendsGameWins").Value.ToString());
                }
                //BlitzOfflineVSComputerGameWins
                if (ds.Child("BlitzOfflineVSComputerGameWins").Value != null)
                {
                    Metrics.Instance.BlitzOfflineVSComputerGameWins = long.Parse(ds.Child("BlitzOfflineVSComputerGameWins").Value.ToString());
                }
                //TotalTrophiesFirebase
                if (ds.Child("TotalTrophiesFirebase").Value != null)
                {
                    Metrics.Instance.TotalTrophiesFirebase = long.Parse(ds.Child("TotalTrophiesFirebase").Value.ToString());
                }
                //Total2PGameWins
                if (ds.Child("Total2PGameWins").Value != null)
                {
                    Metrics.Instance.Total2PgamesWins = long.Parse(ds.Child("Total2PGameWins").Value.ToString());
                }
                //Total4PGameWins
                if (ds.Child("Total4PGameWins").Value != null)
                {
                    Metrics.Instance.Total4PgamesWins = long.Parse(ds.Child("Total4PGameWins").Value.ToString());
                }
                //Total2PGamesPlayed
                if (ds.Child("Total2PGamesPlayed").Value != null)
                {
                    Metrics.Instance.Total2PgamesPlayed = long.Parse(ds.Child("Total2PGamesPlayed").Value.ToString());
                }
                //Total4PGamesPlayed
                if (ds.Child("Total4PGamesPlayed").Value != null)
                {
                    Metrics.Instance.Total4PgamesPlayed = long.Parse(ds.Child("Total4PGamesPlayed").Value.ToString());
                }
                //TotalTrophy2P
                if (ds.Child("TotalTrophy2P").Value != null)
                {
                    Metrics.Instance.TotalTrophy2P = long.Parse(ds.Child("TotalTrophy2P").Value.ToString());
                }
                //TotalTrophy4P
                if (ds.Child("TotalTrophy4P").Value != null)
                {
                    Metrics.Instance.TotalTrophy4P = long.Parse(ds.Child("TotalTrophy4P").Value.ToString());
                }
                //TotalTrophyBlitz
                if (ds.Child("TotalTrophyBlitz").Value != null)
                {
                    Metrics.Instance.TotalTrophyBlitz = long.Parse(ds.Child("TotalTrophyBlitz").Value.ToString());
                }
                //TotalTrophyClassic
                if (ds.Child("TotalTrophyClassic").Value != null)
                {
                    Metrics.Instance.TotalTrophyClassic = long.Parse(ds.Child("TotalTrophyClassic").Value.ToString());
                }
            }

            //UserID
            if (ds.Child("UserID").Value != null)
            {
                // Goes through the UserID setter, which saves and logs. Once a restored ID is set,
                // CreateUserIDAsync finds it non-empty and keeps it instead of generating a new
                // one.
                UserProfileManager.Instance.UserID = ds.Child("UserID").Value.ToString();
            }

            //IsMusicEnabled
            if (ds.Child("IsMusicEnabled").Value != null)
            {
                // The value is parsed as a boolean first, so only "true" or "false" in any letter
                // case is accepted. It is stored as "True" or "False" under the audio key.
                bool value = Boolean.Parse(ds.Child("IsMusicEnabled").Value.ToString());
                PlayerPrefs.SetString("AudioManager.Music", value.ToString());
                PlayerPrefs.Save();
            }
            //IsSoundEffectsEnabled
            if (ds.Child("IsSoundEffectsEnabled").Value != null)
            {
                bool value = Boolean.Parse(ds.Child("IsSoundEffectsEnabled").Value.ToString());
                PlayerPrefs.SetString("AudioManager.SoundEffects", value.ToString());
                PlayerPrefs.Save();
            }

            //TotalInterstitialAdsShown
            if (ds.Child("TotalInterstitialAdsShown").Value != null)
            {
                Metrics.Instance.TotalInterstitialAdsShown = long.Parse(ds.Child("TotalInterstitialAdsShown").Value.ToString());
            }
            //TotalInterstitialAdsTapped
            if (ds.Child("TotalInterstitialAdsTapped").Value != null)
            {
                Metrics.Instance.TotalInterstitialAdsTapped = long.Parse(ds.Child("TotalInterstitialAdsTapped").Value.ToString());
            }
            //CurrentWinningStreakBlitz
            if (ds.Child("CurrentWinningStreakBlitz").Value != null)
            {
                Metrics.Instance.CurrentWinningStreakBlitz = long.Parse(ds.Child("CurrentWinningStreakBlitz").Value.ToString());
            }
            //CurrentWinningStreakClassic
            if (ds.Child("CurrentWinningStreakClassic").Value != null)
            {
                Metrics.Instance.CurrentWinningStreakClassic = long.Parse(ds.Child("CurrentWinningStreakClassic").Value.ToString());
            }
            //CurrentWinningStreakCombined
            if (ds.Child("CurrentWinningStreakCombined").Value != null)
            {
                Metrics.Instance.CurrentWinningStreakCombined = long.Parse(ds.Child("CurrentWinningStreakCombined").Value.ToString());
            }
            //BestWinningStreakCombined
            if (ds.Child("BestWinningStreakCombined").Value != null)
            {
                Metrics.Instance.BestWinningStreakCombined = long.Parse(ds.Child("BestWinningStreakCombined").Value.ToString());
            }
            //BestWinningStreakClassic
            if (ds.Child("BestWinningStreakClassic").Value != null)
            {
                Metrics.Instance.BestWinningStreakClassic = long.Parse(ds.Child("BestWinningStreakClassic").Value.ToString());
            }
            //BestWinningStreakBlitz
            if (ds.Child("BestWinningStreakBlitz").Value != null)
            {
                Metrics.Instance.BestWinningStreakBlitz = long.Parse(ds.Child("BestWinningStreakBlitz").Value.ToString());
            }

            //RequestRematch
            if (ds.Child("TotalRematchRequestsSent").Value != null)
            {
                Metrics.Instance.TotalRematchRequestsSent = long.Parse(ds.Child("TotalRematchRequestsSent").Value.ToString());
            }
            //RequestRematch
            if (ds.Child("TotalRematchRequestsAccepted").Value != null)
            {
                Metrics.Instance.TotalRematchRequestsAccepted = long.Parse(ds.Child("TotalRematchRequestsAccepted").Value.ToString());
            }
            //TotalShares
            if (ds.Child("TotalShares").Value != null)
            {
                NativeShare.Instance.TotalShares = long.Parse(ds.Child("TotalShares").Value.ToString());
            }
            //MainMenuShares
            if (ds.Child("MainMenuShares").Value != null)
            {
                NativeShare.Instance.MainMenuShares = long.Parse(ds.Child("MainMenuShares").Value.ToString());
            }
            //FriendsScreenShares
            if (ds.Child("FriendsScreenShares").Value != null)
            {
                NativeShare.Instance.FriendsScreenShares = long.Parse(ds.Child("FriendsScreenShares").Value.ToString());
            }
            //WinnerScreenShares
            if (ds.Child("WinnerScreenShares").Value != null)
            {
                NativeShare.Instance.WinnerScreenShares = long.Parse(ds.Child("WinnerScreenShares").Value.ToString());
            }

            //AvatarHistoryLog            
            if (ds.Child("AvatarHistoryLog").Value != null)
            {
                PlayerPrefs.SetString("Avatar.HistoryLog", ds.Child("AvatarHistoryLog").Value.ToString());
                PlayerPrefs.Save();
            }

            //GemSpent
            if (ds.Child("GemSpent").Value != null)
            {
                Wallet.Instance.GemsSpent = long.Parse(ds.Child("GemSpent").Value.ToString());
            }
            //GemsEarnedBought
            if (ds.Child("GemsEarnedBought").Value != null)
            {
                Wallet.Instance.SetGemsEarned(GameConfig.GemsEarnedMode.Bought, long.Parse(ds.Child("GemsEarnedBought").Value.ToString()));
            }
            //GemsEarnedFBLogin
            if (ds.Child("GemsEarnedFBLogin").Value != null)
            {
                Wallet.Instance.SetGemsEarned(GameConfig.GemsEarnedMode.FB_Login, long.Parse(ds.Child("GemsEarnedFBLogin").Value.ToString()));
            }
            //GemsEarnedInitial
            if (ds.Child("GemsEarnedInitial").Value != null)
            {
                Wallet.Instance.SetGemsEarned(GameConfig.GemsEarnedMode.Initial, long.Parse(ds.Child("GemsEarnedInitial").Value.ToString()));
            }
            //GemsEarnedReferrals
            if (ds.Child("GemsEarnedReferrals").Value != null)
            {
                Wallet.Instance.SetGemsEarned(GameConfig.GemsEarnedMode.Referrals, long.Parse(ds.Child("GemsEarnedReferrals").Value.ToString()));
            }
            //GemsEarnedBonus
            if (ds.Child("GemsEarnedBonus").Value != null)
            {
                Wallet.Instance.SetGemsEarned(GameConfig.GemsEarnedMode.Bonus, long.Parse(ds.Child("GemsEarnedBonus").Value.ToString()));
            }
            //GemsEarnedVideos
            if (ds.Child("GemsEarnedVideos").Value != null)
            {
                Wallet.Instance.SetGemsEarned(GameConfig.GemsEarnedMode.Videos, long.Parse(ds.Child("GemsEarnedVideos").Value.ToString()));
            }
            //IsBuyer
            if (ds.Child("IsBuyer").Value != null)
            {
                Wallet.Instance.IsBuyer = Boolean.Parse(ds.Child("IsBuyer").Value.ToString());
            }
            //GemRewardFB
            if (ds.Child("GemRewardFB").Value != null)
            {
                // The long is cast to int, which in an unchecked context wraps values outside the
                // int range. This key is not saved here, and neither are the IAP keys below.
                PlayerPrefs.SetInt(Wallet.Instance.FB_CONNECT_REWARD_RECIEVED, (int)long.Parse(ds.Child("GemRewardFB").Value.ToString()));
            }
            //IAPProductsBought
            if (ds.Child("IAPProductsBought").Value != null)
            {
                PlayerPrefs.SetString("IAPMetrics.ProductsBought", ds.Child("IAPProductsBought").Value.ToString());
            }
            //IAPValues
            if (ds.Child("IAPValues").Value != null)
            {
                PlayerPrefs.SetString("IAPMetrics.Values", ds.Child("IAPValues").Value.ToString());
            }
            //IAPCurrencies
            if (ds.Child("IAPCurrencies").Value != null)
            {
                PlayerPrefs.SetString("IAPMetrics.Currencies", ds.Child("IAPCurrencies").Value.ToString());
            }
            //IAPLastItemBought
            if (ds.Child("IAPLastItemBought").Value != null)
            {
                PlayerPrefs.SetString("IAPMetrics.LastItemBought", ds.Child("IAPLastItemBought").Value.ToString());
            }
            //MyReferralID
            if (ds.Child("MyReferralID").Value != null)
            {
                ReferralManager.Instance.MyReferralID = ds.Child("MyReferralID").Value.ToString();
            }
            //ReferralIDOfThePersonWhoReferredMe
            if (ds.Child("ReferralIDOfThePersonWhoReferredMe").Value != null)
            {
                ReferralManager.Instance.ReferralIDOfThePersonWhoReferredMe = ds.Child("ReferralIDOfThePersonWhoReferredMe").Value.ToString();
            }
            //ReferralBonusEarnedInGems
            if (ds.Child("ReferralBonusEarnedInGems").Value != null)
            {
                // Uses the same narrowing cast from long to int as the FB reward above.
                ReferralManager.Instance.ReferralBonusEarnedInGems = (int)long.Parse(ds.Child("ReferralBonusEarnedInGems").Value.ToString());
            }
        }

        // Raised after the copy whether or not a snapshot existed. The state moves forward only
        // through the caller's call to OnAProcessCompleted.
        if (OnRestoreProfileSucceded != null)
        {
            OnRestoreProfileSucceded();
        }
    }
    /// <summary>
    /// Reads return an empty string until an ID is set, and that empty value is what makes
    /// CreateUserIDAsync generate one. Every set saves at once and logs a new UserInfo.
    /// </summary>
    public string UserID
    {
        get
        {
            return PlayerPrefs.GetString(PlayerPrefsStrings.USER_ID);
        }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.USER_ID, value);
            PlayerPrefs.Save();
            new UserInfo().Log();
        }
    }
    /// <summary>
    /// Generates an ID and checks Firebase only when none is stored, for example after a restore
    /// without one. An existing ID raises OnUserIDAvailable and moves the state straight on.
    /// </summary>
    public void CreateUserIDAsync()
    {
        if (string.IsNullOrEmpty(UserID))
        {
            GenerateUserID();
            CheckTheUserIDAvailabilityAsync();
        }
        else
        {
            if (OnUserIDAvailable != null)
            {
                OnUserIDAvailable();
            }
            OnAProcessCompleted();
        }
    }
    /// <summary>
    /// Holds the candidate between GenerateUserID and the availability check, and becomes the
    /// UserID only in IDNotUsed.
    /// </summary>
    string generatedUserID = string.Empty;
    /// <summary>
    /// Restarting reruns CreateUserIDAsync while the state is still RestoredProfile. Since UserID
    /// is still empty, a new candidate with a new random part is generated and checked.
    /// </summary>
    private void IDBeingUsed()
    {
        RestartCurrentProcess();
    }
    /// <summary>
    /// Claims the candidate by writing SocialID under User/&lt;id&gt; without waiting for the write
    /// to finish. It then stores the ID locally and moves the state from RestoredProfile to
    /// CreatedUserID.
    /// </summary>
    private void IDNotUsed()
    {
        string rootdata = "User";
        string childRoot = generatedUserID;
        FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, "https://YOUR_PROJECT_ID.firebaseio.com/");
        DatabaseReference reference = FirebaseDatabase.DefaultInstance.RootReference;
        //Store SocialId
        reference.Child(rootdata).Child(childRoot).Child("SocialID").SetValueAsync(SocialID);
        // Stored after the write is started, so the local ID is set even if that write later
        // fails.
        UserID = generatedUserID;
        if (OnUserIDAvailable != null)
        {
            OnUserIDAvailable();
        }
        OnAProcessCompleted();
    }
    /// <summary>
    /// Builds an 8-character ID from 4 name characters and 4 characters from
    /// Util.ULongToBase62String of a random number. Example: the name "Jo Ann" has its spaces
    /// removed to "JoAnn", giving "JoAn" plus the 4 random characters.
    /// </summary>
    private void GenerateUserID()
    {
        string gamerName = Core.Singleton<PlayersManager>.Instance.UserName;
        // A local name that is too short is replaced by the platform user name only when one is
        // signed in and non-empty. Otherwise the short name is kept and caught by the check below.
        if (string.IsNullOrEmpty(gamerName) || gamerName.Length < 4)
        {
            if (Social.localUser.authenticated && !string.IsNullOrEmpty(Social.localUser.userName))
            {
                gamerName = Social.localUser.userName;
            }
        }
        if (!string.IsNullOrEmpty(gamerName))
        {
            // Spaces are removed before the length check, so "A B C" shrinks to 3 characters and
            // falls back to the tick-based name.
            gamerName = gamerName.Replace(" ", string.Empty);
        }
        // The Trim check rejects names whose first 4 characters include other whitespace, such as
        // a tab, which Replace above leaves in.
        if (string.IsNullOrEmpty(gamerName) || gamerName.Length < 4 || gamerName.Substring(0, 4).Trim().Length < 4)
        {
            // The fallback uses the current UTC tick count, so two players who both need it at
            // different times get different name parts.
            gamerName = Util.ULongToBase62String((ulong)DateTime.UtcNow.Ticks);
        }

        // Safe to take because every path above leaves at least 4 characters or uses the
        // tick-based string.
        string namePart = gamerName.Substring(0, 4);
        // Unity's integer Random.Range excludes the upper bound, so the value lies between
        // 10000000 and 99999998.
        int randomNumber = UnityEngine.Random.Range(10000000, 99999999);
        string randomPart = Util.ULongToBase62String((ulong)randomNumber).Substring(0, 4);
        generatedUserID = namePart + randomPart;
    }
    /// <summary>
    /// Looks up User/&lt;candidate&gt; to see whether the ID is taken. A value there leads to
    /// IDBeingUsed and a retry, while a missing value, a null snapshot, a faulted task or an
    /// exception all lead to IDNotUsed, which claims it.
    /// </summary>
    private void CheckTheUserIDAvailabilityAsync()
    {
        try
        {
            string rootdata = "User";
            string childRoot = generatedUserID;
            FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, "https://YOUR_PROJECT_ID.firebaseio.com/");
            DatabaseReference reference = FirebaseDatabase.DefaultInstance.RootReference;
            reference.Child(rootdata).Child(childRoot).GetValueAsync().ContinueWithOnMainThread(task =>
            {
                // A faulted lookup also claims the ID, so a network error at this point does not
                // stop the chain.
                if (!task.IsFaulted)
                {
                    DataSnapshot snapshot = task.Result;
                    if (snapshot != null)
                    {
                        // Any non-null value at the node counts as taken, even one with only a
                        // SocialID child.
                        if (snapshot.Value != null)
                        {
                            //Exists
                            IDBeingUsed();
                        }
                        else
                        {
                            //Doesn't Exists. Available
                            IDNotUsed();
                        }
                    }
                    else
                    {
                        //Not Available
                        IDNotUsed();
                    }
                }
                else
                {
                    //Error
                    IDNotUsed();
                }
            });
        }
        catch (Exception e)
        {
            // An exception thrown while starting the lookup claims the candidate just as a faulted
            // task does.
            IDNotUsed();
        }
    }
    /// <summary>
    /// The members are in step order, and OnAProcessCompleted moves from each one to the next.
    /// Their ToString names are what is stored in PlayerPrefs, so renaming a member stops existing
    /// installs from matching their saved state.
    /// </summary>
    public enum StateEnum
    {
        None,
        Authenticated,
        FetchedDUID,
        RestoredProfile,
        CreatedUserID,
        CreatedReferralCode,
        ProcessCompleted
    };
}
