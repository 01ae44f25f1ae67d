/*
 * Holds shared constants: Android local notification IDs, a tag name and lengths of time in
 * seconds; the class derives from MonoBehaviour but has no behaviour of its own.
 */
using UnityEngine;

namespace Core
{
	public class Macros : MonoBehaviour 
	{
        // Local Android Notification IDs, IDs should be unique
        public const int FORCED_UPDATE_LOCAL_NOTIFICATION_ID = 1;
        public const int FREE_GIFT_LOCAL_NOTIFICATION_ID = 2;
        public const int D1_LOCAL_NOTIFICATION_ID = 3;
        public const int D2_LOCAL_NOTIFICATION_ID = 4;
        public const int D3_LOCAL_NOTIFICATION_ID = 5;
        public const int D4_LOCAL_NOTIFICATION_ID = 6;
        public const int D5_LOCAL_NOTIFICATION_ID = 7;
        public const int D6_LOCAL_NOTIFICATION_ID = 8;
        public const int D7_LOCAL_NOTIFICATION_ID = 9;

        // Tag names
        public const string TAG_NAME_UNSCORABLE = "Unscorable";

        // Time constants
        public const uint TIME_ONEDAY_SECS = 604800 / 7;
        /// <summary>
        /// TIME_ONEDAY_SECS above works out to 604800 / 7 = 86400, which is 24 of these hours.
        /// </summary>
        public const uint TIME_ONEHOUR_SECS = 3600;
        public const uint TIME_ONEMINUTE_SECS = 60;
    }
}
