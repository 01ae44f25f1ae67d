/*
 * Gathers a snapshot of device, account, gameplay, purchase, avatar, wallet and referral data and
 * passes each item to SetValue from FirebaseBase under a fixed key name. The constructor sets
 * tableName to "UserInfo" and rowName to the device ID from UserProfileManager, and records the
 * install moment once. InstallDate and LastLogDate keep DateTimes in PlayerPrefs as tick strings.
 * Log reads the singletons and PlayerPrefs at the moment it is called and writes nothing back, so
 * its values follow whatever state those objects hold then. Some keys are set only under a
 * condition, such as a signed-in social user, a non-empty referral ID or at least one game played
 * in a mode.
 */
using System;
using Core;
using Firebase.Database;
using UnityEngine;

public class UserInfo : FirebaseBase
{
    #region constructors
    public UserInfo()
    {
        tableName = "UserInfo";
        // The row is named after the device ID rather than UserID, so every instance made on the
        // same device gets the same rowName.
        rowName = Singleton<UserProfileManager>.Instance.GetDUID();
        // PlayerPrefs.GetInt returns 0 for a missing key, so on a first run 1 > 0 holds. The flag
        // is set only after the date is stored, so later constructions skip this block. If the
        // flag is ever cleared while the date stays, the install date is overwritten with the
        // current time.
        if (1 > PlayerPrefs.GetInt(PlayerPrefsStrings.INSTALLED))
        {
            InstallDate = DateTime.UtcNow;
            PlayerPrefs.SetInt(PlayerPrefsStrings.INSTALLED, 1);
        }
    }

    #endregion constructors

    #region properties
    public DateTime InstallDate
    {
        get
        {
            // PlayerPrefs has no 64-bit integer type, so ticks are kept as a decimal string. When
            // the key is missing, the default is the current UTC tick count, so reads before the
            // constructor has stored a date return "now". A stored string that is not a number
            // makes Convert.ToInt64 throw FormatException.
            return new DateTime(Convert.ToInt64(PlayerPrefs.GetString(PlayerPrefsStrings.INSTALL_DATE, DateTime.UtcNow.Ticks.ToString())));
        }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.INSTALL_DATE, value.Ticks.ToString());
            // Save writes the preferences to disk straight away, so the install date survives a
            // crash right after first launch.
            PlayerPrefs.Save();
        }
    }

    private DateTime LastLogDate
    {
        get
        {
            // A missing key falls back to "0", which parses to 0 ticks, DateTime.MinValue. A
            // non-numeric stored string makes long.Parse throw.
            return new DateTime(long.Parse(PlayerPrefs.GetString("UserInfoLog.LastLogDate", "0")));
        }
        set
        {
            PlayerPrefs.SetString("UserInfoLog.LastLogDate", value.Ticks.ToString());
            PlayerPrefs.Save();
        }
    }
    #endregion properties

    #region public methods
    /// <summary>
    /// Every value is read fresh on each call, and keys are passed to SetValue one at a time in
    /// this order. A key that a branch skips is simply not passed on this call.
    /// </summary>
    public void Log()
    {
        // ServerValue.Timestamp is the Firebase placeholder that the database server replaces with
        // its own time when the write lands, so this field does not depend on the device clock.
        SetValue("ServerTimeStamp", ServerValue.Timestamp);
        // SocialID is sent only when the platform social user is signed in. Otherwise the key is
        // left out of this call.
        if (UnityEngine.Social.localUser.authenticated)
        {
            SetValue("SocialID", UnityEngine.Social.localUser.id);
        }
        SetValue("DUID", Singleton<UserProfileManager>.Instance.GetDUID());
        SetValue("UserID", Singleton<UserProfileManager>.Instance.UserID);
        // ToLongDateString and ToLongTimeString format with the current culture, so these three
        // strings differ in wording between device languages. CurrentDate and CurrentTime come
        // from UTC.
        SetValue("InstallDate", InstallDate.ToLongDateString());
        SetValue("CurrentDate", DateTime.UtcNow.ToLongDateString());
        SetValue("CurrentTime", DateTime.UtcNow.ToLongTimeString());
        SetValue("FacebookUserID", Singleton<FacebookManager>.Instance.UserID);
        SetValue("FacebookUserFirstName", Singleton<FacebookManager>.Instance.UserFirstName);
        SetValue("Language", Application.systemLanguage.ToString());
        SetValue("OneSignalPlayerID", Singleton<PushNotification>.Instance.PlayerID);

        SetValue("DeviceModel", SystemInfo.deviceModel);
        SetValue("DeviceName", SystemInfo.deviceName);
        SetValue("GraphicsDeviceName", SystemInfo.graphicsDeviceName);
        SetValue("GraphicsDeviceVendor", SystemInfo.graphicsDeviceVendor);
        SetValue("GraphicsDeviceVendorID", SystemInfo.graphicsDeviceVendorID);
        SetValue("GraphicsDeviceVersion", SystemInfo.graphicsDeviceVersion);
        SetValue("GraphicsMemorySize", SystemInfo.graphicsMemorySize);
        SetValue("GraphicsShaderLevel", SystemInfo.graphicsShaderLevel);
        SetValue("MaxTextureSize", SystemInfo.maxTextureSize);
        // Enum values such as npotSupport and operatingSystemFamily are sent by their names
        // through ToString, not as numbers.
        SetValue("NpotSupported", SystemInfo.npotSupport.ToString());
        SetValue("OperatingSystem", SystemInfo.operatingSystem);
        SetValue("OperatingSystemFamily", SystemInfo.operatingSystemFamily.ToString());
        SetValue("ProcessorCount", SystemInfo.processorCount);
        SetValue("ProcessorFrequency", SystemInfo.processorFrequency);
        SetValue("ProcessorType", SystemInfo.processorType);
        SetValue("SupportedRenderTargetCount", SystemInfo.supportedRenderTargetCount);
        SetValue("Supports3DTextures", SystemInfo.supports3DTextures);
        SetValue("SupportsAccelerometer", SystemInfo.supportsAccelerometer);
        SetValue("SupportsComputeShaders", SystemInfo.supportsComputeShaders);
        SetValue("SupportsGyroscope", SystemInfo.supportsGyroscope);
        SetValue("SupportsImageEffects", SystemInfo.supportsImageEffects);
        SetValue("SupportsInstancing", SystemInfo.supportsInstancing);
        SetValue("SupportsLocationService", SystemInfo.supportsLocationService);
        SetValue("SupportsRenderToCubemap", SystemInfo.supportsRenderToCubemap);
        SetValue("SupportsShadows", SystemInfo.supportsShadows);
        SetValue("SupportsSparseTextures", SystemInfo.supportsSparseTextures);
        SetValue("SupportsVibration", SystemInfo.supportsVibration);
        SetValue("SystemMemorySize", SystemInfo.systemMemorySize);

        SetValue("BuildType", BuildInfo.Instance.GetBuildType());
        SetValue("GameVersion", BuildInfo.Instance.GetVersionString());

        SetValue("ScreenResolutionHeight", Screen.currentResolution.height);
        SetValue("ScreenResolutionWidth", Screen.currentResolution.width);
        SetValue("ScreenRefreshRate", Screen.currentResolution.refreshRate);
        SetValue("ScreenDPI", Screen.dpi);

        // The FPS entries read 0 when the FrameRate keys were never written.
        SetValue("NumberOfFPSRuns", PlayerPrefs.GetInt(FrameRate.PlayerPrefsStrings.NUMBER_OF_FPS_RUNS));
        SetValue("MAXFPS", PlayerPrefs.GetFloat(FrameRate.PlayerPrefsStrings.MAX_FPS));
        SetValue("MINFPS", PlayerPrefs.GetFloat(FrameRate.PlayerPrefsStrings.MIN_FPS));

        SetValue("HighScore", Metrics.Instance.HighScore);
        SetValue("TotalGames", Metrics.Instance.TotalGames);
        SetValue("TotalScore", Metrics.Instance.TotalScore);
        SetValue("TotalPlayTime", Metrics.Instance.TotalPlayTime.ToString());

        // Audio settings are stored as strings, so "True" or "False" is sent as text. A missing
        // key reports "True".
        SetValue("IsMusicEnabled", PlayerPrefs.GetString("AudioManager.Music", bool.TrueString));
        SetValue("IsSoundEffectsEnabled", PlayerPrefs.GetString("AudioManager.SoundEffects", bool.TrueString));

        SetValue("LastPlayedDate", Metrics.Instance.LastPlayedTimeStamp.ToLongDateString());

        SetValue("TotalInterstitialAdsShown", Metrics.Instance.TotalInterstitialAdsShown);
        SetValue("TotalInterstitialAdsTapped", Metrics.Instance.TotalInterstitialAdsTapped);

        SetValue("TotalOnlineRandomGames", Metrics.Instance.TotalOnlineRandomGames);
        SetValue("TotalOnlineFriendsGames", Metrics.Instance.TotalOnlineFriendsGames);
        SetValue("TotalOfflineFriendsGames", Metrics.Instance.TotalOfflineFriendsGames);
        SetValue("TotalOfflineVSComputerGames", Metrics.Instance.TotalOfflineVSComputerGames);

        SetValue("Total2PGamesPlayed", Metrics.Instance.Total2PgamesPlayed);
        SetValue("Total4PGamesPlayed", Metrics.Instance.Total4PgamesPlayed);
        SetValue("Total2PGameWins", Metrics.Instance.Total2PgamesWins);
        SetValue("Total4PGameWins", Metrics.Instance.Total4PgamesWins);

        SetValue("TotalOnlineRandomGameWins", Metrics.Instance.TotalOnlineRandomGameWins);
        SetValue("TotalOnlineFriendsGameWins", Metrics.Instance.TotalOnlineFriendsGameWins);
        SetValue("TotalOfflineFriendsGameWins", Metrics.Instance.TotalOfflineFriendsGameWins);
        SetValue("TotalOfflineVSComputerGameWins", Metrics.Instance.TotalOfflineVSComputerGameWins);

        SetValue("BlitzOnlineRandomGames", Metrics.Instance.BlitzOnlineRandomGames);
        SetValue("BlitzOnlineFriendsGames", Metrics.Instance.BlitzOnlineFriendsGames);
        SetValue("BlitzOfflineFriendsGames", Metrics.Instance.BlitzOfflineFriendsGames);
        SetValue("BlitzOfflineVSComputerGames", Metrics.Instance.BlitzOfflineVSComputerGames);

        SetValue("BlitzOnlineRandomGameWins", Metrics.Instance.BlitzOnlineRandomGameWins);
        SetValue("BlitzOnlineFriendsGameWins", Metrics.Instance.BlitzOnlineFriendsGameWins);
        SetValue("BlitzOfflineFriendsGameWins", Metrics.Instance.BlitzOfflineFriendsGameWins);
        SetValue("BlitzOfflineVSComputerGameWins", Metrics.Instance.BlitzOfflineVSComputerGameWins);

        SetValue("CurrentWinningStreakCombined", Metrics.Instance.CurrentWinningStreakCombined);
        SetValue("CurrentWinningStreakBlitz", Metrics.Instance.CurrentWinningStreakBlitz);
        SetValue("CurrentWinningStreakClassic", Metrics.Instance.CurrentWinningStreakClassic);

        SetValue("BestWinningStreakCombined", Metrics.Instance.BestWinningStreakCombined);
        SetValue("BestWinningStreakClassic", Metrics.Instance.BestWinningStreakClassic);
        SetValue("BestWinningStreakBlitz", Metrics.Instance.BestWinningStreakBlitz);

        SetValue("TotalTrophiesFirebase", Metrics.Instance.TotalTrophiesFirebase);

        SetValue("TotalDoubleRolls", Metrics.Instance.TotalDoubleRolls);

        // The guard keeps the division from running with zero games, and a mode with no games
        // sends no percentage key. With integer counts the result truncates: 2 wins of 3 games
        // gives 200 / 3 = 66.
        if (0 < Metrics.Instance.TotalOnlineRandomGames)
        {
            SetValue("TotalOnlineRandomGameWinsPercentage", (Metrics.Instance.TotalOnlineRandomGameWins * 100) / Metrics.Instance.TotalOnlineRandomGames);
        }
        if (0 < Metrics.Instance.TotalOnlineFriendsGames)
        {
            SetValue("TotalOnlineFriendsGameWinsPercentage", (Metrics.Instance.TotalOnlineFriendsGameWins * 100) / Metrics.Instance.TotalOnlineFriendsGames);
        }
        if (0 < Metrics.Instance.TotalOfflineFriendsGames)
        {
            SetValue("TotalOfflineFriendsGameWinsPercentage", (Metrics.Instance.TotalOfflineFriendsGameWins * 100) / Metrics.Instance.TotalOfflineFriendsGames);
        }
        if (0 < Metrics.Instance.TotalOfflineVSComputerGames)
        {
            SetValue("TotalOfflineVSComputerGameWinsPercentage", (Metrics.Instance.TotalOfflineVSComputerGameWins * 100) / Metrics.Instance.TotalOfflineVSComputerGames);
        }

        // The Blitz percentages follow the same guard and arithmetic as the Total ones above, each
        // using its own games count as the divisor.
        if (0 < Metrics.Instance.BlitzOnlineRandomGames)
        {
            SetValue("BlitzOnlineRandomGameWinsPercentage", (Metrics.Instance.BlitzOnlineRandomGameWins * 100) / Metrics.Instance.BlitzOnlineRandomGames);
        }
        if (0 < Metrics.Instance.BlitzOnlineFriendsGames)
        {
            SetValue("BlitzOnlineFriendsGameWinsPercentage", (Metrics.Instance.BlitzOnlineFriendsGameWins * 100) / Metrics.Instance.BlitzOnlineFriendsGames);
        }
        if (0 < Metrics.Instance.BlitzOfflineFriendsGames)
        {
            SetValue("BlitzOfflineFriendsGameWinsPercentage", (Metrics.Instance.BlitzOfflineFriendsGameWins * 100) / Metrics.Instance.BlitzOfflineFriendsGames);
        }
        if (0 < Metrics.Instance.BlitzOfflineVSComputerGames)
        {
            SetValue("BlitzOfflineVSComputerGameWinsPercentage", (Metrics.Instance.BlitzOfflineVSComputerGameWins * 100) / Metrics.Instance.BlitzOfflineVSComputerGames);
        }

        // Rematch counts and average setup times are converted with ToString, so they arrive as
        // text rather than numbers.
        SetValue("TotalRematchRequestsSent", Metrics.Instance.TotalRematchRequestsSent.ToString());
        SetValue("TotalRematchRequestsAccepted", Metrics.Instance.TotalRematchRequestsAccepted.ToString());

        SetValue("AverageOnlineRandomGameSetupTime", Metrics.Instance.AverageOnlineRandomGameSetupTime.ToString());
        SetValue("AverageOnlineFriendsGameSetupTime", Metrics.Instance.AverageOnlineFriendsGameSetupTime.ToString());
        SetValue("AverageOfflineFriendsGameSetupTime", Metrics.Instance.AverageOfflineFriendsGameSetupTime.ToString());

        SetValue("TotalShares", NativeShare.Instance.TotalShares);
        SetValue("MainMenuShares", NativeShare.Instance.MainMenuShares);
        SetValue("FriendsScreenShares", NativeShare.Instance.FriendsScreenShares);
        SetValue("WinnerScreenShares", NativeShare.Instance.WinnerScreenShares);

        // Devices with no A/B bot assignment stored report "Bot0".
        SetValue("ABTesting_BotAssigned", PlayerPrefs.GetString("ABTesting_BotAssigned", "Bot0"));

        SetValue("Country", Location.Instance.CountryName);

        bool iapBought = false;
        // Only a stored value of exactly 1 counts as bought. A missing key reads 0, and any other
        // number, including 2, leaves iapBought false.
        if (1 == PlayerPrefs.GetInt("IAPMetrics.Bought", 0))
        {
            iapBought = true;
        }
        SetValue("IAPBought", iapBought);
        // The IAP strings are sent as stored, and a missing key sends an empty string.
        SetValue("IAPProductsBought", PlayerPrefs.GetString("IAPMetrics.ProductsBought", string.Empty));
        SetValue("IAPValues", PlayerPrefs.GetString("IAPMetrics.Values", string.Empty));
        SetValue("IAPCurrencies", PlayerPrefs.GetString("IAPMetrics.Currencies", string.Empty));
        SetValue("IAPLastItemBought", PlayerPrefs.GetString("IAPMetrics.LastItemBought", string.Empty));

        // PlayersManager.Instance.PicName is read on every call, even when the stored key exists,
        // because it is evaluated as the default argument.
        string currentAvatar = PlayerPrefs.GetString("Avatar.CurrentAvatar", PlayersManager.Instance.PicName);
        // A stored avatar is already reported as NameScreenController saved it: a built-in one by
        // its name without the prefix, a Facebook picture as "FBImage". The PlayersManager fallback,
        // when nothing is stored, is reported the same way: "PP_KAPU_7" as "7", any other as "FBImage".
        if (!PlayerPrefs.HasKey("Avatar.CurrentAvatar") && !currentAvatar.Contains("PP_KAPU_") && !currentAvatar.Contains("BP_KAPU_"))
        {
            currentAvatar = "FBImage";
        }
        else
        {
            // A stored value also comes through this branch, so a stored "FBImage" is unchanged
            // while any prefix it carries is stripped. For example, "BP_KAPU_3" becomes "3".
            // Replace removes every occurrence of a prefix, not only a leading one.
            currentAvatar = currentAvatar.Replace("PP_KAPU_", string.Empty);
            currentAvatar = currentAvatar.Replace("BP_KAPU_", string.Empty);
        }
        SetValue("CurrentAvatar", currentAvatar);
        SetValue("AvatarHistoryLog", PlayerPrefs.GetString("Avatar.HistoryLog", string.Empty));

        SetValue("GemWallet", Wallet.Instance.GemCount);
        SetValue("GemSpent", Wallet.Instance.GemsSpent);
        // Gems earned are sent separately for each GameConfig.GemsEarnedMode listed here, one key
        // per mode.
        SetValue("GemsEarnedBought", Wallet.Instance.GetGemsEarned(GameConfig.GemsEarnedMode.Bought));
        SetValue("GemsEarnedFBLogin", Wallet.Instance.GetGemsEarned(GameConfig.GemsEarnedMode.FB_Login));
        SetValue("GemsEarnedInitial", Wallet.Instance.GetGemsEarned(GameConfig.GemsEarnedMode.Initial));
        SetValue("GemsEarnedReferrals", Wallet.Instance.GetGemsEarned(GameConfig.GemsEarnedMode.Referrals));
        SetValue("GemsEarnedBonus", Wallet.Instance.GetGemsEarned(GameConfig.GemsEarnedMode.Bonus));
        SetValue("GemsEarnedVideos", Wallet.Instance.GetGemsEarned(GameConfig.GemsEarnedMode.Videos));

        SetValue("IsBuyer", Wallet.Instance.IsBuyer);
        // The PlayerPrefs key name comes from the Wallet field. The int stored there is sent as
        // is, with 0 when it is missing.
        SetValue("GemRewardFB", PlayerPrefs.GetInt(Wallet.Instance.FB_CONNECT_REWARD_RECIEVED, 0));

        // Referral IDs are sent only when non-empty, so a null or empty ID adds no key. The
        // referral counts below are sent unconditionally.
        if (!string.IsNullOrEmpty(ReferralManager.Instance.MyReferralID))
        {
            SetValue("MyReferralID", ReferralManager.Instance.MyReferralID);
        }
        if (!string.IsNullOrEmpty(ReferralManager.Instance.ReferralIDOfThePersonWhoReferredMe))
        {
            SetValue("ReferralIDOfThePersonWhoReferredMe", ReferralManager.Instance.ReferralIDOfThePersonWhoReferredMe);
        }

        SetValue("ReferralBonusEarnedInGems", ReferralManager.Instance.ReferralBonusEarnedInGems);
        SetValue("TotalSuccessfulReferrals", ReferralManager.Instance.TotalSuccessfulReferrals);
        SetValue("ReferralShares", ReferralManager.Instance.TotalShares);

        SetValue("TotalVideosWatched", AdPolicyManager.Instance.TotalVideosWatched);
    }
    #endregion public methods

    #region inner classes
    /// <summary>
    /// These hold the PlayerPrefs key names used by the constructor and InstallDate, so the install
    /// flag and the install date are read and written under the same keys.
    /// </summary>
    private class PlayerPrefsStrings
    {
        public const string INSTALLED = "UserInfo.Installed";

        public const string INSTALL_DATE = "UserInfo.InstallDate";
    }
    #endregion inner classes
}
