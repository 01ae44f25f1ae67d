/*
 * Sets up OneSignal push notifications when the object awakes, keeps the player ID that OneSignal
 * reports in PlayerPrefs, and sends a text message to a list of player IDs.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Core
{
  /// <summary>
  /// Manige the pushNotification based on OneSignal API
  /// </summary>
  public class PushNotification: Singleton<PushNotification>
  {
    private class PlayerPrefsStrings
    {
      public const string PLAYER_ID = "PushNotification.PlayerID";
    }

    private void Awake()
    {
      // Call this when your app starts
      OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER")
      .HandleNotificationOpened(HandleNotificationOpened)
      .InFocusDisplaying(OneSignal.OSInFocusDisplayOption.None)
      .EndInit();
        // Asks for the IDs only after EndInit finishes setup; the callback stores the player ID.
        OneSignal.IdsAvailable(GetIDsCallBack);
    }

    private void GetIDsCallBack(string playerID, string pushToken) 
    {
         PlayerPrefs.SetString(PlayerPrefsStrings.PLAYER_ID, playerID);
            // Save writes the ID to disk now, so PlayerID can return it after a restart.
            PlayerPrefs.Save();
    }

    public void Send(List<string> userIds, string message)
      {
          var notification = new Dictionary<string, object>();
          var contents = new Dictionary<string, string>();

          // The message text is keyed by the language code "en".
          contents["en"] = message;

          notification["contents"] = contents;
          notification["include_player_ids"] = userIds; // This field for sending to all users: included_segments

          // Send notification
          OneSignal.PostNotification(notification);
    }

    public string PlayerID
      {
          get
          {
              // Gives an empty string until GetIDsCallBack has run once.
              return PlayerPrefs.GetString(PlayerPrefsStrings.PLAYER_ID, string.Empty);
          }
      }

      private static void HandleNotificationOpened(OSNotificationOpenedResult result)
      {
     
      }
  }
}
