/*
 * Decides from stored PlayerPrefs values whether the running build must be updated before play,
 * and opens the store page. SetForceUpdate stores the flag, version, build and notification
 * setting, and saves them; ShouldUpdateBeForced reads them back and compares them against
 * BuildInfo.
 */
using UnityEngine;

namespace Core
{
    public class ForceUpdate : Singleton<ForceUpdate>
    {
        public void NavigateToStore()
        {
            Application.OpenURL("https://store-link.example/update");
        }

        public bool ShouldUpdateBeForced()
        {
            // bool.Parse accepts the "True" or "False" written by SetForceUpdate; a missing key
            // falls back to "false".
            bool forceUpdate = bool.Parse(PlayerPrefs.GetString("ForceUpdate.ForceUpdate", "false"));
            float version = PlayerPrefs.GetFloat("ForceUpdate.Version", 0);
            int build = PlayerPrefs.GetInt("ForceUpdate.Build", 0);
            bool android = bool.Parse(PlayerPrefs.GetString("ForceUpdate.Android", "false"));

            if (!forceUpdate)
            {
                return false;
            }

            if (!android)
            {
                return false;
            }

            // An update is forced only when the stored version is newer. For example, stored 1.2
            // build 5 against a running 1.2 build 4 returns true, while the same version with
            // build 5 or higher returns false.
            if (version < Singleton<BuildInfo>.Instance.GetVersion())
            {
                return false;
            }
            if (version == Singleton<BuildInfo>.Instance.GetVersion() && build <= Singleton<BuildInfo>.Instance.GetBuildNumber())
            {
                return false;
            }

            return true;
        }

        public string GetVersionString()
        {
            float version = PlayerPrefs.GetFloat("ForceUpdate.Version");
            int build = PlayerPrefs.GetInt("ForceUpdate.Build");
            // Joins the version and build with no separator, so version 1.2 and build 5 yield
            // "1.25".
            return new System.Text.StringBuilder(version.ToString()).Append(build.ToString()).ToString();
        }

        public void SetUpdateNotification()
        {
            if (PlayerPrefs.GetInt("ForceUpdate.SetLocalNotification") == 1)
            {
            }
        }

        private void SetForceUpdate(bool force, bool setLocalNotification , float version, int build)
        {
            PlayerPrefs.SetString("ForceUpdate.ForceUpdate", force.ToString());
            PlayerPrefs.SetInt("ForceUpdate.SetLocalNotification", setLocalNotification ? 1 : 0);
            PlayerPrefs.SetFloat("ForceUpdate.Version", version);
            PlayerPrefs.SetInt("ForceUpdate.Build", build);

            PlayerPrefs.Save();

            SetUpdateNotification();
        }
    }
}
