// Stand-in for the OneSignal push notification SDK for Unity: initialising is logged, the device's player id
// ("onesignal-" + the device id) is handed over at once, and a notification posted is logged and counts as sent.
// No notification ever arrives, so the opened handler is never called.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public static class OneSignal
{
	public enum OSInFocusDisplayOption { None, InAppAlert, Notification }

	public delegate void NotificationOpened(OSNotificationOpenedResult result);
	public delegate void IdsAvailableCallback(string playerID, string pushToken);

	public sealed class UnityBuilder
	{
		internal string appID;
		internal OSInFocusDisplayOption displayOption = OSInFocusDisplayOption.InAppAlert;

		public UnityBuilder HandleNotificationOpened(NotificationOpened handler) { return this; }
		public UnityBuilder InFocusDisplaying(OSInFocusDisplayOption display) { displayOption = display; return this; }
		public void EndInit()
		{
			Debug.Log("OneSignal: initialised for app " + appID + " (in-focus display " + displayOption + ")");
		}
	}

	public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
	{
		return new UnityBuilder { appID = appID };
	}

	public static void IdsAvailable(IdsAvailableCallback inIdsAvailableDelegate)
	{
		inIdsAvailableDelegate("onesignal-" + SystemInfo.deviceUniqueIdentifier, string.Empty);
	}

	public static void PostNotification(Dictionary<string, object> data)
	{
		Debug.Log("OneSignal: notification sent: " + JsonSerializer.Serialize(data));
	}
}

public class OSNotificationOpenedResult { }
