// Stand-in for the Firebase Analytics SDK: every call prints one line to the console through
// UnityEngine.Debug.Log instead of sending it anywhere.
using UnityEngine;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name)
        {
            Debug.Log("Firebase Analytics: event " + name);
        }

        public static void SetUserProperty(string name, string property)
        {
            Debug.Log("Firebase Analytics: user property " + name + " = " + property);
        }
    }
}
