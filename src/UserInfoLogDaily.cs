/*
 * Sends a smaller per-day snapshot under the "UserInfoLogDaily" table name, gated by its own
 * 24-hour timestamp in PlayerPrefs. It reads the install date that UserInfoLog stores but never
 * writes it. Game counts, play time and gems spent come from DailyMetrics, which is reset after
 * each snapshot, so each one covers the period since the previous reset. Device, build and
 * high-score values are the same ones UserInfoLog reads.
 */
using System;
using Core;
using Firebase.Database;
using UnityEngine;

public class UserInfoLogDaily : FirebaseBase {
  /// <summary>
  /// These strings match UserInfoLog's keys, which is how the install date recorded there is read
  /// here.
  /// </summary>
  private class PlayerPrefsStrings {
    public const string INSTALLED = "UserInfoLog.Installed";
    public const string INSTALL_DATE = "UserInfoLog.InstallDate";
  }

  public UserInfoLogDaily()
      : base() {
    tableName = "UserInfoLogDaily";
  }

  /// <summary>
  /// The property has no setter. If UserInfoLog has never stored a date, the getter's fallback
  /// reports the current time.
  /// </summary>
  private DateTime InstallDate {
    get {
      return new DateTime(Convert.ToInt64(PlayerPrefs.GetString(PlayerPrefsStrings.INSTALL_DATE, DateTime.UtcNow.Ticks.ToString())));
    }
  }

  private DateTime LastLogDate {
    get {
      // A separate key from UserInfoLog's, so logging here neither blocks nor is blocked by that
      // class's gate.
      return new DateTime(Int64.Parse(PlayerPrefs.GetString("UserInfoLogDaily.LastLogDate", "0")));
    }
    set {
      PlayerPrefs.SetString("UserInfoLogDaily.LastLogDate", value.Ticks.ToString());
      PlayerPrefs.Save();
    }
  }

  public void Log(){
    // Same gate as UserInfoLog: a call proceeds only once at least one full day has passed since
    // the stored stamp. The "0" default lets the first call through.
    if(LastLogDate.AddDays(1).CompareTo(DateTime.UtcNow) > 0)
      return;

    SetValue("ServerTimeStamp", ServerValue.Timestamp);
    SetValue("DUID", UserProfileManager.Instance.GetDUID());
    SetValue("UserID", UserProfileManager.Instance.UserID);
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
    SetValue("NumberOfFPSRuns", PlayerPrefs.GetInt(FrameRate.PlayerPrefsStrings.NUMBER_OF_FPS_RUNS));
    SetValue("MAXFPS", PlayerPrefs.GetFloat(FrameRate.PlayerPrefsStrings.MAX_FPS));
    SetValue("MINFPS", PlayerPrefs.GetFloat(FrameRate.PlayerPrefsStrings.MIN_FPS));
    SetValue("HighScore", Metrics.Instance.HighScore);
    SetValue("GameVersionNumber", BuildInfo.Instance.GetVersion());
    SetValue("GameBuildNumber", BuildInfo.Instance.GetBuildNumber());
    // Unlike UserInfoLog, these counters come from DailyMetrics, while GemWallet still reports the
    // full wallet balance.
    SetValue("TotalGames", DailyMetrics.Instance.TotalGames);
    SetValue("TotalDoubleRolls", DailyMetrics.Instance.TotalDoubleRolls);
    SetValue("GemWallet", Wallet.Instance.GemCount);
    SetValue("TotalPlayTime", DailyMetrics.Instance.TotalPlayTime.ToString());
    SetValue("GemSpent", DailyMetrics.Instance.GemsSpent);
    // This must come before the next line. It sends the previous stamp, which is zero ticks (year
    // 1) on a device's first snapshot, before that stamp is overwritten with the current time.
    SetValue("LastLogDate", LastLogDate);
    LastLogDate = DateTime.UtcNow;

    // The reset comes after every DailyMetrics value has been set and the stamp saved. Resetting
    // earlier would send zeros, and an exception before this line leaves the counters to carry
    // over.
    DailyMetrics.Instance.ResetAllData();
  }
}
