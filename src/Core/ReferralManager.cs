/*
 * Creates, redeems and pays out referral codes against a Firebase Realtime Database tree under
 * Referral, keeping local results in PlayerPrefs. Each public entry point records the wanted step
 * in currentAction and asks InternetConnectionNotifier for a check. The connectivity handlers then
 * dispatch on currentAction to create an ID, validate a friend's ID or fetch earned bonus. An
 * owner's node holds SocialIDOfReferee plus one child per redeemer, keyed by social ID and holding
 * the gems granted; the bonus fetch sums those children. Results reach callers only through the
 * events, since the database calls finish later on the main thread.
 */
using Firebase.Analytics;
using Firebase.Extensions;
using Firebase.Unity.Editor;
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Core
{
    public class ReferralManager : Singleton<ReferralManager>
    {
        /// <summary>
        /// Defaults used when the matching PlayerPrefs keys have never been written.
        /// </summary>
        public class DefaultValues
        {
            public const int REFERRAL_BONUS_IN_GEMS_FOR_EACH_REFERRAL = 5;
            public const int REFERRAL_BONUS_LIMIT_IN_GEMS = 50;
        }

        public class PlayerPrefsStrings
        {
            public const string REFERRAL_ID                             = "ReferralManager.ReferralID";
            public const string REFEREE_ID                              = "ReferralManager.RefereeID";
            public const string REFERRAL_BONUS_IN_GEMS_FOR_EACH_REFERRAL= "ReferralManager.ReferralBonusInGemsForEachReferral";
            public const string REFERRAL_BONUS_LIMIT_IN_GEMS            = "ReferralManager.ReferralBonusLimitInGems";
            public const string REFERRAL_BONUS_EARNED_IN_GEMS           = "ReferralManager.ReferralBonusEarnedInGems";
            public const string REFERRAL_BONUS_EARNED_IN_GEMS_PENDING_NOTIFICATION = "ReferralManager.ReferralBonusEarnedInGemsPendingNotification";
            public const string IS_REFERRAL_ID_USED                     = "ReferralManager.IsReferralIDUsed";
            public const string TOTAL_SUCCESSFUL_REFERRALS              = "ReferralManager.TotalSuccessfulReferrals";
            public const string TOTAL_SHARES                            = "ReferralManager.TotalShares";
        }

        public class ReferralIDAlreadyExistsException : Exception
        {
        }

        public class RefereeIDAlreadyAddedException : Exception
        {
        }

        public class RefereeIDInvalidException : Exception
        {
        }

        public delegate void ErrorEvent(string error);
        public event ErrorEvent OnConnectionUnAvailable;

        public delegate void GenericEvent();
        public event GenericEvent OnReferralIDAvailable;
        
        public event ErrorEvent OnRefereeIDInvalid;
        public event GenericEvent OnRefereeIDAdded;
        public event GenericEvent OnReferralBonusAvailable;

        private enum ReferralActionEnum
        {
            None,
            CreateID,
            UseID,
            FetchBonus
        }

        private enum GrantedGemsFetchStatusEnum
        {
            None,
            InProgress
        }
        
        /// <summary>
        /// Only one action is tracked at a time. Starting a new request before the previous
        /// connectivity check answers changes what that answer will do.
        /// </summary>
        private ReferralActionEnum currentAction;
        /// <summary>
        /// Guards against overlapping bonus fetches; it is set before the database read and cleared
        /// in every completion path.
        /// </summary>
        private GrantedGemsFetchStatusEnum grantedGemsFetchStatus;

        /// <summary>
        /// Holds the candidate code between generation and the availability check; it is also the
        /// key written once the code is claimed.
        /// </summary>
        private string generatedReferralID      = string.Empty;
        /// <summary>
        /// Keeps the friend's code entered by the user until the connectivity check succeeds and
        /// validation can use it.
        /// </summary>
        private string passedRefereeID          = string.Empty;

        /// <summary>
        /// There is no setter here, so the default of 5 gems applies unless the key is written
        /// elsewhere.
        /// </summary>
        public int ReferralBonusInGemsForEachReferral
        {
            get
            {
                return PlayerPrefs.GetInt(PlayerPrefsStrings.REFERRAL_BONUS_IN_GEMS_FOR_EACH_REFERRAL, DefaultValues.REFERRAL_BONUS_IN_GEMS_FOR_EACH_REFERRAL);
            }
        }

        /// <summary>
        /// Empty when no code has been claimed yet; CreateMyReferralID and the bonus fetch both
        /// treat empty as having no code. Setting it also logs user info.
        /// </summary>
        public string MyReferralID
        {
            get
            {
                return PlayerPrefs.GetString(PlayerPrefsStrings.REFERRAL_ID);
            }
            set
            {
                PlayerPrefs.SetString(PlayerPrefsStrings.REFERRAL_ID, value);
                PlayerPrefs.Save();
                new UserInfo().Log();
            }
        }

        /// <summary>
        /// Written only after the database confirms the code exists. Once it is non-empty, further
        /// redemption attempts throw.
        /// </summary>
        public string ReferralIDOfThePersonWhoReferredMe
        {
            get
            {
                return PlayerPrefs.GetString(PlayerPrefsStrings.REFEREE_ID);
            }
            set
            {
                PlayerPrefs.SetString(PlayerPrefsStrings.REFEREE_ID, value);
                PlayerPrefs.Save();
                new UserInfo().Log();
            }
        }

        /// <summary>
        /// Running total of bonus gems credited from this user's own code; the fetch keeps it at or
        /// below the limit.
        /// </summary>
        public int ReferralBonusEarnedInGems
        {
            get
            {
                return PlayerPrefs.GetInt(PlayerPrefsStrings.REFERRAL_BONUS_EARNED_IN_GEMS);
            }
            set
            {
                PlayerPrefs.SetInt(PlayerPrefsStrings.REFERRAL_BONUS_EARNED_IN_GEMS, value);
                PlayerPrefs.Save();
                new UserInfo().Log();
            }
        }

        /// <summary>
        /// Grows by each fetched delta. NotifyPendingReferralBonusGemsEarned reads it but does not
        /// reset it.
        /// </summary>
        public int ReferralBonusEarnedInGemsPendingNotification
        {
            get
            {
                return PlayerPrefs.GetInt(PlayerPrefsStrings.REFERRAL_BONUS_EARNED_IN_GEMS_PENDING_NOTIFICATION);
            }
            set
            {
                PlayerPrefs.SetInt(PlayerPrefsStrings.REFERRAL_BONUS_EARNED_IN_GEMS_PENDING_NOTIFICATION, value);
                PlayerPrefs.Save();
            }
        }

        public void NotifyPendingReferralBonusGemsEarned()
        {
            if (ReferralBonusEarnedInGemsPendingNotification > 0)
            {
                UiManager.Instance.referralEarnedPendingNotificationScreen.SetActive(true);
            }
        }

        /// <summary>
        /// Cap on the total gems a code owner can earn, defaulting to 50.
        /// </summary>
        private int ReferralBonusLimitInGems
        {
            get
            {
                return PlayerPrefs.GetInt(PlayerPrefsStrings.REFERRAL_BONUS_LIMIT_IN_GEMS, DefaultValues.REFERRAL_BONUS_LIMIT_IN_GEMS);
            }
            set
            {
                PlayerPrefs.SetInt(PlayerPrefsStrings.REFERRAL_BONUS_LIMIT_IN_GEMS, value);
                PlayerPrefs.Save();
            }
        }

        public long TotalSuccessfulReferrals
        {
            get
            {
                return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_SUCCESSFUL_REFERRALS, "0"));
            }
            set
            {
                PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_SUCCESSFUL_REFERRALS, value.ToString());
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Kept under its own key, separate from the NativeShare counter of the same name.
        /// </summary>
        public long TotalShares
        {
            get
            {
                return long.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.TOTAL_SHARES, "0"));
            }
            set
            {
                PlayerPrefs.SetString(PlayerPrefsStrings.TOTAL_SHARES, value.ToString());
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Subscribes both handlers and starts the check coroutine on this object. Each handler
        /// calls Release on the notifier as part of its branch.
        /// </summary>
        private void CheckInternetConnectionAsync()
        {
            InternetConnectionNotifier.Instance.OnConnectionAvailable += InternetConnectionChecker_Instance_OnConnectionAvailable;
            InternetConnectionNotifier.Instance.OnConnectionUnAvailable += InternetConnectionChecker_Instance_OnConnectionUnAvailable;
            StartCoroutine(InternetConnectionNotifier.Instance.Check());
        }

        /// <summary>
        /// Maps the pending action to a message for OnConnectionUnAvailable. A bonus fetch that
        /// finds no connection releases the notifier and returns quietly: no event fires and
        /// currentAction stays FetchBonus.
        /// </summary>
        private void InternetConnectionChecker_Instance_OnConnectionUnAvailable()
        {
            string reason = string.Empty;
            switch (currentAction)
            {
                case ReferralActionEnum.None: break;
                case ReferralActionEnum.CreateID:
                    reason = "We need internet to generate a referral code! \nPlease connect to internet & check again.";
                    break;
                case ReferralActionEnum.UseID:
                    reason = "Please check internet connection and try again.";
                    break;
                case ReferralActionEnum.FetchBonus: InternetConnectionNotifier.Instance.Release(); return;
            }
            currentAction = ReferralActionEnum.None;
            if (OnConnectionUnAvailable != null)
                OnConnectionUnAvailable(reason);

            InternetConnectionNotifier.Instance.Release();
        }

        /// <summary>
        /// Releases the notifier first, then continues whichever action is pending; None does
        /// nothing.
        /// </summary>
        private void InternetConnectionChecker_Instance_OnConnectionAvailable()
        {
            InternetConnectionNotifier.Instance.Release();

            switch (currentAction)
            {
                case ReferralActionEnum.None: break;
                case ReferralActionEnum.CreateID:
                    generatedReferralID = GenerateReferralID();
                    CheckTheAvailabilityAsync();
                    break;
                case ReferralActionEnum.UseID:
                    ValidateRefereeIDAsync(passedRefereeID);
                    break;
                case ReferralActionEnum.FetchBonus:
                    FetchGrantedReferralBonusAsync();
                    break;
            }
        }

        /// <summary>
        /// If a code is already stored, fires OnReferralIDAvailable at once with no network work.
        /// Otherwise the connectivity check leads to generation and the availability lookup.
        /// </summary>
        public void CreateMyReferralID()
        {
            currentAction = ReferralActionEnum.CreateID;
            if (string.IsNullOrEmpty(MyReferralID))
            {
                CheckInternetConnectionAsync();
            }
            else
            {
                if (OnReferralIDAvailable != null)
                    OnReferralIDAvailable();
            }
        }

        /// <summary>
        /// A taken code restarts the loop. With currentAction still CreateID, a successful
        /// connectivity check generates a fresh code and checks it again, repeating until a free
        /// one is found.
        /// </summary>
        private void IDBeingUsed()
        {
            CheckInternetConnectionAsync();
        }

        /// <summary>
        /// Claims the code by writing the owner's social ID under its node, so later lookups see it
        /// as taken, then stores it locally. The write is not awaited, so the event fires before
        /// the write completes.
        /// </summary>
        private void IDNotUsed()
        {
            Firebase.FirebaseApp.DefaultInstance.SetEditorDatabaseUrl("https://YOUR_FIREBASE_PROJECT.firebaseio.com/");
            var firebaseRef = Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference;
            firebaseRef.Child("Referral").Child(generatedReferralID).Child("SocialIDOfReferee").SetValueAsync(UserProfileManager.Instance.SocialID);

            MyReferralID = generatedReferralID;

            currentAction = ReferralActionEnum.None;
            if (OnReferralIDAvailable != null)
                OnReferralIDAvailable();
        }

        /// <summary>
        /// Builds an 8-character code from four name characters and four random ones. For example,
        /// the user name Player One becomes PlayerOne, whose characters at indexes 4 to 7 give
        /// erOn. Names shorter than 8 first fall back to the signed-in social user name.
        /// </summary>
        private string GenerateReferralID()
        {
            string gamerName = PlayersManager.Instance.UserName;
            if (string.IsNullOrEmpty(gamerName) || gamerName.Length < 8)
            {
                if (Social.localUser.authenticated && !string.IsNullOrEmpty(Social.localUser.userName))
                {
                    gamerName = Social.localUser.userName;
                }
            }

            if (!string.IsNullOrEmpty(gamerName))
            {
                gamerName = gamerName.Replace(" ", string.Empty);
            }
            //Fallback name in-case the user has a very-very short name.
            if (string.IsNullOrEmpty(gamerName) || gamerName.Length < 8 || gamerName.Substring(4, 4).Trim().Length < 4)
            {
                // The fallback turns the current UTC tick count into a base-62 string and takes
                // its characters 4 to 7 as the name part.
                gamerName = Util.ULongToBase62String((ulong)DateTime.UtcNow.Ticks);
            }
            var namePart = gamerName.Substring(4, 4);

            // Range with int arguments excludes the upper bound, so the number always has eight
            // digits.
            var randomNumber = UnityEngine.Random.Range(10000000,99999999);
            var randomPart = Util.ULongToBase62String((ulong)randomNumber).Substring(0, 4);

            return namePart + randomPart;
        }

        /// <summary>
        /// A node present at the candidate key means the code is taken. A faulted read or a thrown
        /// exception is treated the same as a free code, so the code is then claimed without a
        /// confirmed check.
        /// </summary>
        private void CheckTheAvailabilityAsync()
        {
            try
            {
                Firebase.FirebaseApp.DefaultInstance.SetEditorDatabaseUrl("https://YOUR_FIREBASE_PROJECT.firebaseio.com/");
                var firebaseRef = Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference;
                firebaseRef.Child("Referral").Child(generatedReferralID).GetValueAsync().ContinueWithOnMainThread(task =>
                {
                    if (!task.IsFaulted)
                    {
                        Firebase.Database.DataSnapshot snapshot = task.Result;
                        if (snapshot != null && snapshot.Value != null)
                        {
                            IDBeingUsed();
                        }
                        else
                        {
                            IDNotUsed();
                        }
                    }
                    else
                    {
                        IDNotUsed();
                    }
                });
            }
            catch (Exception)
            {
                IDNotUsed();
            }
        }

        /// <summary>
        /// Throws RefereeIDAlreadyAddedException if a friend's code was already redeemed. Empty
        /// input and the user's own code are rejected locally with OnRefereeIDInvalid and no
        /// network call. Otherwise the code is kept in the field and the connectivity check
        /// continues to validation.
        /// </summary>
        public void UseReferralIDOfThePersonWhoReferredMe(string passedRefereeID)
        {
            if (!string.IsNullOrEmpty(ReferralIDOfThePersonWhoReferredMe))
            {
                throw new RefereeIDAlreadyAddedException();
            }
            if (string.IsNullOrEmpty(passedRefereeID))
            {
                FirebaseAnalytics.LogEvent("User_FreeGems_UnSuccessfulReferral_Used_Empty_Id");
                OnRefereeIDInValid("You can't use an empty referral ID.");
                return;
            }
            if (MyReferralID == passedRefereeID)
            {
                FirebaseAnalytics.LogEvent("User_FreeGems_UnSuccessfulReferral_Used_Own_Id");
                OnRefereeIDInValid("You can't enter your own referral ID. You need to enter your friend's referral ID.");
                return;
            }
            currentAction = ReferralActionEnum.UseID;
            this.passedRefereeID = passedRefereeID;
            CheckInternetConnectionAsync();
        }

        /// <summary>
        /// Credits this user's gems at once, then writes the same amount under the friend's node,
        /// keyed by this user's social ID; the friend's bonus fetch later sums these entries.
        /// </summary>
        private void OnRefereeIDValid()
        {
            Wallet.Instance.GemCount += ReferralBonusInGemsForEachReferral;
            Wallet.Instance.SetGemsEarned(GameConfig.GemsEarnedMode.Referrals, ReferralBonusInGemsForEachReferral);

            Firebase.FirebaseApp.DefaultInstance.SetEditorDatabaseUrl("https://YOUR_FIREBASE_PROJECT.firebaseio.com/");
            var firebaseRef = Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference;
            // Relies on ReferralIDOfThePersonWhoReferredMe having been set just before this method
            // runs; the write is not awaited.
            firebaseRef.Child("Referral").Child(ReferralIDOfThePersonWhoReferredMe).Child(UserProfileManager.Instance.SocialID).SetValueAsync(ReferralBonusInGemsForEachReferral);

            new UserInfo().Log();

            currentAction = ReferralActionEnum.None;
            if (OnRefereeIDAdded != null)
                OnRefereeIDAdded();

            FirebaseAnalytics.LogEvent("User_FreeGems_SuccessfulReferral");
        }

        private void OnRefereeIDInValid(string reason)
        {
            currentAction = ReferralActionEnum.None;
            if (OnRefereeIDInvalid != null)
                OnRefereeIDInvalid(reason);
        }

        /// <summary>
        /// A code is valid only if its node exists in the database. A missing node, a null snapshot
        /// or a faulted read all report invalid; only a thrown exception reports an unknown error.
        /// </summary>
        private void ValidateRefereeIDAsync(string passedRefereeID)
        {
            try
            {
                Firebase.FirebaseApp.DefaultInstance.SetEditorDatabaseUrl("https://YOUR_FIREBASE_PROJECT.firebaseio.com/");
                var firebaseRef = Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference;
                firebaseRef.Child("Referral").Child(passedRefereeID).GetValueAsync().ContinueWithOnMainThread(task =>
                {
                    if (!task.IsFaulted)
                    {
                        Firebase.Database.DataSnapshot snapshot = task.Result;
                        if (snapshot != null)
                        {
                            if (snapshot.Value != null)
                            {
                                // Must be stored before OnRefereeIDValid runs, because that method
                                // builds the friend's database path from this property.
                                ReferralIDOfThePersonWhoReferredMe = passedRefereeID;
                                OnRefereeIDValid();
                            }
                            else
                            {
                                FirebaseAnalytics.LogEvent("User_FreeGems_UnSuccessfulReferral_Used_Invalid_Id");
                                OnRefereeIDInValid("The referral ID entered was invalid.");
                            }
                        }
                        else
                        {
                            FirebaseAnalytics.LogEvent("User_FreeGems_UnSuccessfulReferral_Used_Invalid_Id");
                            OnRefereeIDInValid("The referral ID entered was invalid.");
                        }
                    }
                    else
                    {
                        FirebaseAnalytics.LogEvent("User_FreeGems_UnSuccessfulReferral_Used_Invalid_Id");
                        OnRefereeIDInValid("The referral ID entered was invalid.");
                    }
                });
            }
            catch (Exception)
            {
                FirebaseAnalytics.LogEvent("User_FreeGems_UnSuccessfulReferral_Unknown_Exception");
                OnRefereeIDInValid("Unknown error occured. Please try again.");
            }
        }

        /// <summary>
        /// Does nothing when this user has no code or a fetch is already running. Only a stored
        /// total above the limit stops it here; a total equal to the limit still fetches.
        /// </summary>
        public void FetchIfAnyReferralBonusAvailableAsync()
        {
            if (string.IsNullOrEmpty(MyReferralID) || grantedGemsFetchStatus == GrantedGemsFetchStatusEnum.InProgress)
            {
                return;
            }
            if (ReferralBonusEarnedInGems > 0 && ReferralBonusEarnedInGems > ReferralBonusLimitInGems)
            {
                return;//Cap hit. No more referral gems can be earned. 
            }
            currentAction = ReferralActionEnum.FetchBonus;
            CheckInternetConnectionAsync();
        }

        /// <summary>
        /// Sums every numeric child of this user's node except SocialIDOfReferee, caps the sum at
        /// the limit and credits only the difference from what was already recorded.
        /// </summary>
        private void FetchGrantedReferralBonusAsync()
        {
            grantedGemsFetchStatus = GrantedGemsFetchStatusEnum.InProgress;
            try
            {
                Firebase.FirebaseApp.DefaultInstance.SetEditorDatabaseUrl("https://YOUR_FIREBASE_PROJECT.firebaseio.com/");
                var firebaseRef = Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference;
                firebaseRef.Child("Referral").Child(MyReferralID).GetValueAsync().ContinueWithOnMainThread(task =>
                {
                    if (!task.IsFaulted)
                    {
                        Firebase.Database.DataSnapshot snapshot = task.Result;
                        int bonusCalculatedInGems = 0;
                        foreach (var child in snapshot.Children)
                        {
                            //SocialIDOfReferee is not the bonus.
                            if (child.Key.Equals("SocialIDOfReferee"))
                            {
                                continue;
                            }
                            try
                            {
                                // Non-numeric child values are skipped by the empty catch.
                                bonusCalculatedInGems += int.Parse(child.Value.ToString());
                            }
                            catch (Exception) { }
                        }

                        //Calculated granted bonus more than the Cap! Fix it!
                        if (bonusCalculatedInGems > ReferralBonusLimitInGems)
                        {
                            bonusCalculatedInGems = ReferralBonusLimitInGems;
                        }

                        // Worked example: children of 5 and 5 with a limit of 50 sum to 10. With 5
                        // already earned, delta is 5, so the total becomes 10 and pending grows by
                        // 5. A sum of 60 is capped to 50 first. A sum below the stored total gives
                        // a negative delta that lowers both values.
                        var deltaBonusEarned = bonusCalculatedInGems - ReferralBonusEarnedInGems;

                        ReferralBonusEarnedInGems += deltaBonusEarned;
                        ReferralBonusEarnedInGemsPendingNotification += deltaBonusEarned;

                        grantedGemsFetchStatus = GrantedGemsFetchStatusEnum.None;
                        if (OnReferralBonusAvailable != null)
                            OnReferralBonusAvailable();
                    }
                    // Runs for faulted reads too, so a failed fetch never leaves the in-progress
                    // flag set.
                    grantedGemsFetchStatus = GrantedGemsFetchStatusEnum.None;
                    currentAction = ReferralActionEnum.None;
                });
            }
            catch (Exception)
            {
                // Covers exceptions thrown while starting the read; errors inside the continuation
                // are not routed here.
                grantedGemsFetchStatus = GrantedGemsFetchStatusEnum.None;
                currentAction = ReferralActionEnum.None;
            }
        }
    }
}
