/*
 * Builds a snapshot of the player's device, build, account, game statistics, purchases, avatar and
 * gem wallet, and passes each value to the inherited SetValue under the "UserInfoLog" table name.
 * The constructor records an install date in PlayerPrefs the first time it runs on a device. Log
 * is gated by a last-log timestamp, also kept in PlayerPrefs, so a full snapshot is sent at most
 * once per 24 hours however often Log is called. That timestamp is written only after every value
 * has been set. Most values are read from singleton managers, which must already exist when Log
 * runs.
 */
using System;
using Core;
using Firebase.Database;
using UnityEngine;

public class UserInfoLog : FirebaseBase {
  /// <summary>
  /// PlayerPrefs keys for the install flag and date. UserInfoLogDaily declares the same key strings
  /// so that it can read the install date written here.
  /// </summary>
  private class PlayerPrefsStrings {
    public const string INSTALLED = "UserInfoLog.Installed";
    public const string INSTALL_DATE = "UserInfoLog.InstallDate";
  }

  public UserInfoLog()
      : base() {
    // The table name is set after the base constructor has run, so the base class sees the default
    // value until this line.
    tableName = "UserInfoLog";

    // GetInt returns 0 for a missing key, so this branch runs only on the first construction on a
    // device. That is when the install date is stamped; later constructions leave it untouched.
    if(PlayerPrefs.GetInt(PlayerPrefsStrings.INSTALLED) < 1) {
      InstallDate = DateTime.UtcNow;
      PlayerPrefs.SetInt(PlayerPrefsStrings.INSTALLED, 1);
    }
  }

  /// <summary>
  /// The date is stored as a tick count in a string because PlayerPrefs has no 64-bit integer or
  /// date type.
  /// </summary>
  private DateTime InstallDate {
    get {
      // If no date was ever stored, the getter falls back to the current time, so the reported
      // install date is "now" rather than an error.
      return new DateTime(Convert.ToInt64(PlayerPrefs.GetString(PlayerPrefsStrings.INSTALL_DATE, DateTime.UtcNow.Ticks.ToString())));
    }
    set {
      PlayerPrefs.SetString(PlayerPrefsStrings.INSTALL_DATE, value.Ticks.ToString());
      PlayerPrefs.Save();
    }
  }

  /// <summary>
  /// Drives the 24-hour gate in Log. Its key is separate from the one UserInfoLogDaily uses, so the
  /// two gates run independently.
  /// </summary>
  private DateTime LastLogDate {
    get {
      // The default "0" becomes a DateTime of zero ticks (year 1), so the very first Log call on a
      // device always passes the gate.
      return new DateTime(Int64.Parse(PlayerPrefs.GetString("UserInfoLog.LastLogDate", "0")));
    }
    set {
      PlayerPrefs.SetString("UserInfoLog.LastLogDate", value.Ticks.ToString());
      PlayerPrefs.Save();
    }
  }

  /// <summary>
  /// Sets several dozen named values in one pass and then stamps the time, so the next snapshot
  /// waits a full day. If any value read throws, the stamp on the last line is never reached and
  /// the next call tries again.
  /// </summary>
  public void Log(){
    // Returns while last log + 1 day is still later than now. For example, with a last log at
    // 10:00 on day 1, a call at 09:59 on day 2 returns early. A call at exactly 10:00 proceeds,
    // because CompareTo then returns 0, which is not > 0.
    if(LastLogDate.AddDays(1).CompareTo(DateTime.UtcNow) > 0)
      return;

    // ServerValue.Timestamp is a Firebase Database placeholder that the server replaces with its
    // own time, so this field does not depend on the device clock.
    SetValue("ServerTimeStamp", ServerValue.Timestamp);
    SetValue("DUID", UserProfileManager.Instance.GetDUID());
    SetValue("UserID", UserProfileManager.Instance.UserID);
    // Dates and times are sent as long-format strings, which follow the device's current culture
    // rather than a fixed format.
    SetValue("InstallDate", InstallDate.ToLongDateString());
    SetValue("CurrentDate", DateTime.UtcNow.ToLongDateString());
    SetValue("CurrentTime", DateTime.UtcNow.ToLongTimeString());
    SetValue("FacebookUserID", FacebookManager.Instance.UserID);
    SetValue("FacebookUserFirstName", FacebookManager.Instance.UserFirstName);
    SetValue("Language", Application.systemLanguage.ToString());
    SetValue("OneSignalPlayerID", PushNotification.Instance.PlayerID);
    SetValue("DeviceModel", SystemInfo.deviceModel);
    SetValue("DeviceName", SystemInfo.deviceName);
    SetValue("GraphicsDeviceName", SystemInfo.graphicsDeviceName);
    SetValue("GraphicsDeviceVendor", SystemInfo.graphicsDeviceVendor);
    SetValue("GraphicsDeviceVendorID", SystemInfo.graphicsDeviceVendorID);
    SetValue("GraphicsDeviceVersion", SystemInfo.graphicsDeviceVersion);
    SetValue("GraphicsMemorySize", SystemInfo.graphicsMemorySize);
    SetValue("GraphicsShaderLevel", SystemInfo.graphicsShaderLevel);
    SetValue("MaxTextureSize", SystemInfo.maxTextureSize);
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
    // These FPS figures are read straight from PlayerPrefs using keys owned by FrameRate. A
    // missing key yields 0.
    SetValue("NumberOfFPSRuns", PlayerPrefs.GetInt(FrameRate.PlayerPrefsStrings.NUMBER_OF_FPS_RUNS));
    SetValue("MAXFPS", PlayerPrefs.GetFloat(FrameRate.PlayerPrefsStrings.MAX_FPS));
    SetValue("MINFPS", PlayerPrefs.GetFloat(FrameRate.PlayerPrefsStrings.MIN_FPS));
    SetValue("HighScore", Metrics.Instance.HighScore);
    SetValue("GameVersionNumber", BuildInfo.Instance.GetVersion());
    SetValue("GameBuildNumber", BuildInfo.Instance.GetBuildNumber());
    SetValue("TotalGames", Metrics.Instance.TotalGames);
    SetValue("TotalScore", Metrics.Instance.TotalScore);
    SetValue("TotalPlayTime", Metrics.Instance.TotalPlayTime.ToString());
    SetValue("TotalInterstitialAdsShown", Metrics.Instance.TotalInterstitialAdsShown.ToString());
    SetValue("TotalInterstitialAdsTapped", Metrics.Instance.TotalInterstitialAdsTapped.ToString());
    // Audio settings are stored as strings. When the key is missing, the value reported is "True"
    // (Boolean.TrueString).
    SetValue("IsMusicEnabled", PlayerPrefs.GetString("AudioManager.Music", Boolean.TrueString));
    SetValue("IsSoundEffectsEnabled", PlayerPrefs.GetString("AudioManager.SoundEffects", Boolean.TrueString));
    SetValue("LastPlayedDate", Metrics.Instance.LastPlayedTimeStamp.ToLongDateString());
    SetValue("TotalOnlineRandomGames", Metrics.Instance.TotalOnlineRandomGames);
    SetValue("TotalOnlineFriendsGames", Metrics.Instance.TotalOnlineFriendsGames);
    SetValue("TotalOfflineFriendsGames", Metrics.Instance.TotalOfflineFriendsGames);
    SetValue("TotalOfflineVSComputerGames", Metrics.Instance.TotalOfflineVSComputerGames);
    SetValue("TotalOnlineRandomGameWins", Metrics.Instance.TotalOnlineRandomGameWins);
    SetValue("TotalOnlineFriendsGameWins", Metrics.Instance.TotalOnlineFriendsGameWins);
    SetValue("TotalOfflineFriendsGameWins", Metrics.Instance.TotalOfflineFriendsGameWins);
    SetValue("TotalOfflineVSComputerGameWins", Metrics.Instance.TotalOfflineVSComputerGameWins);
    SetValue("TotalDoubleRolls", Metrics.Instance.TotalDoubleRolls);
    SetValue("Total2PGamesPlayed", Metrics.Instance.Total2PgamesPlayed);
    SetValue("Total4PGamesPlayed", Metrics.Instance.Total4PgamesPlayed);
    SetValue("Total2PGamesWins", Metrics.Instance.Total2PgamesWins);
    SetValue("Total4PGamesWins", Metrics.Instance.Total4PgamesWins);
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

    // Each percentage is sent only when its game count is above zero, which avoids division by
    // zero. Otherwise the key is left out of the snapshot altogether. If the counts are integers,
    // the result is truncated: 7 wins out of 9 games gives 700 / 9 = 77.
    if(Metrics.Instance.TotalOnlineRandomGames > 0)
      SetValue("TotalOnlineRandomGameWinsPercentage", (Metrics.Instance.TotalOnlineRandomGameWins * 100) / Metrics.Instance.TotalOnlineRandomGames);

    if(Metrics.Instance.TotalOnlineFriendsGames > 0)
      SetValue("TotalOnlineFriendsGameWinsPercentage", (Metrics.Instance.TotalOnlineFriendsGameWins * 100) / Metrics.Instance.TotalOnlineFriendsGames);

    if(Metrics.Instance.TotalOfflineFriendsGames > 0)
      SetValue("TotalOfflineFriendsGameWinsPercentage", (Metrics.Instance.TotalOfflineFriendsGameWins * 100) / Metrics.Instance.TotalOfflineFriendsGames);

    if(Metrics.Instance.TotalOfflineVSComputerGames > 0)
      SetValue("TotalOfflineVSComputerGameWinsPercentage", (Metrics.Instance.TotalOfflineVSComputerGameWins * 100) / Metrics.Instance.TotalOfflineVSComputerGames);

    if(Metrics.Instance.BlitzOnlineRandomGames > 0)
      SetValue("BlitzOnlineRandomGameWinsPercentage", (Metrics.Instance.BlitzOnlineRandomGameWins * 100) / Metrics.Instance.BlitzOnlineRandomGames);

    if(Metrics.Instance.BlitzOnlineFriendsGames > 0)
      SetValue("BlitzOnlineFriendsGameWinsPercentage", (Metrics.Instance.BlitzOnlineFriendsGameWins * 100) / Metrics.Instance.BlitzOnlineFriendsGames);

    if(Metrics.Instance.BlitzOfflineFriendsGames > 0)
      SetValue("BlitzOfflineFriendsGameWinsPercentage", (Metrics.Instance.BlitzOfflineFriendsGameWins * 100) / Metrics.Instance.BlitzOfflineFriendsGames);

    if(Metrics.Instance.BlitzOfflineVSComputerGames > 0)
      SetValue("BlitzOfflineVSComputerGameWinsPercentage", (Metrics.Instance.BlitzOfflineVSComputerGameWins * 100) / Metrics.Instance.BlitzOfflineVSComputerGames);

    SetValue("TotalRematchRequestsSent", Metrics.Instance.TotalRematchRequestsSent.ToString());
    SetValue("TotalRematchRequestsAccepted", Metrics.Instance.TotalRematchRequestsAccepted.ToString());
    SetValue("AverageOnlineRandomGameSetupTime", Metrics.Instance.AverageOnlineRandomGameSetupTime.ToString());
    SetValue("AverageOnlineFriendsGameSetupTime", Metrics.Instance.AverageOnlineFriendsGameSetupTime.ToString());
    SetValue("AverageOfflineFriendsGameSetupTime", Metrics.Instance.AverageOfflineFriendsGameSetupTime.ToString());
    SetValue("TotalShares", NativeShare.Instance.TotalShares);
    SetValue("MainMenuShares", NativeShare.Instance.MainMenuShares);
    SetValue("FriendsScreenShares", NativeShare.Instance.FriendsScreenShares);
    SetValue("WinnerScreenShares", NativeShare.Instance.WinnerScreenShares);
    SetValue("ABTesting_BotAssigned", PlayerPrefs.GetString("ABTesting_BotAssigned", "Bot0"));
    SetValue("Country", Location.Instance.CountryName);

    // The purchase flag is true only when the stored int is exactly 1. A missing key or any other
    // value reports false.
    bool bought = false;

    if(PlayerPrefs.GetInt("IAPMetrics.Bought", 0) == 1)
      bought = true;

    SetValue("IAPBought", bought);
    SetValue("IAPProductsBought", PlayerPrefs.GetString("IAPMetrics.ProductsBought", string.Empty));
    SetValue("IAPValues", PlayerPrefs.GetString("IAPMetrics.Values", string.Empty));
    SetValue("IAPCurrencies", PlayerPrefs.GetString("IAPMetrics.Currencies", string.Empty));
    SetValue("IAPLastItemBought", PlayerPrefs.GetString("IAPMetrics.LastItemBought", string.Empty));

    //Upload only FB Avatars and Register avatars
    string currentAvatar = PlayerPrefs.GetString("Avatar.CurrentAvatar", PlayersManager.Instance.PicName);
    // A stored avatar is already reported as NameScreenController saved it; the fallback is
    // reported with its prefix removed, or as "FBImage" for any other name.
    if(!PlayerPrefs.HasKey("Avatar.CurrentAvatar") && !currentAvatar.Contains("PP_KAPU_") && !currentAvatar.Contains("BP_KAPU_"))
      currentAvatar = "FBImage";
    else {
      // This branch runs when an avatar key is stored or the name carries either prefix. Both
      // prefixes are removed, so "PP_KAPU_7" is reported as "7". A name with neither prefix passes
      // through unchanged.
      currentAvatar = currentAvatar.Replace("PP_KAPU_", string.Empty);
      currentAvatar = currentAvatar.Replace("BP_KAPU_", string.Empty);
    }

    // The default passed to GetString above is read from PlayersManager even when the stored key
    // exists, so that singleton must be available either way.
    SetValue("CurrentAvatar", currentAvatar);
    SetValue("AvatarHistoryLog", PlayerPrefs.GetString("Avatar.HistoryLog", string.Empty));
    SetValue("GemWallet", Wallet.Instance.GemCount);
    SetValue("GemSpent", Wallet.Instance.GemsSpent);
    SetValue("GemsEarnedBought", Wallet.Instance.GetGemsEarned(GameConfig.GemsEarnedMode.Bought));
    SetValue("GemsEarnedFBLogin", Wallet.Instance.GetGemsEarned(GameConfig.GemsEarnedMode.FB_Login));
    SetValue("GemsEarnedInitial", Wallet.Instance.GetGemsEarned(GameConfig.GemsEarnedMode.Initial));
    SetValue("GemsEarnedReferrals", Wallet.Instance.GetGemsEarned(GameConfig.GemsEarnedMode.Referrals));
    SetValue("GemsEarnedBonus", Wallet.Instance.GetGemsEarned(GameConfig.GemsEarnedMode.Bonus));
    SetValue("GemsEarnedVideos", Wallet.Instance.GetGemsEarned(GameConfig.GemsEarnedMode.Videos));
    SetValue("IsBuyer", Wallet.Instance.IsBuyer);
    // The PlayerPrefs key for this int comes from a Wallet field rather than a literal. A missing
    // key reports 0.
    SetValue("GemRewardFB", PlayerPrefs.GetInt(Wallet.Instance.FB_CONNECT_REWARD_RECIEVED, 0));

    // Both referral IDs are sent only when they are non-empty. Otherwise the keys are left out
    // rather than sent blank.
    if(!string.IsNullOrEmpty(ReferralManager.Instance.MyReferralID))
      SetValue("MyReferralID", ReferralManager.Instance.MyReferralID);

    if(!string.IsNullOrEmpty(ReferralManager.Instance.ReferralIDOfThePersonWhoReferredMe))
      SetValue("ReferralIDOfThePersonWhoReferredMe", ReferralManager.Instance.ReferralIDOfThePersonWhoReferredMe);

    SetValue("ReferralBonusEarnedInGems", ReferralManager.Instance.ReferralBonusEarnedInGems);
    SetValue("TotalSuccessfulReferrals", ReferralManager.Instance.TotalSuccessfulReferrals);
    SetValue("ReferralShares", ReferralManager.Instance.TotalShares);
    SetValue("TotalVideosWatched", AdPolicyManager.Instance.TotalVideosWatched);
    // The stamp is taken at the end, from the device clock. The next snapshot is therefore allowed
    // 24 hours after this call finished, not after it started.
    LastLogDate = DateTime.UtcNow;
  }
}
