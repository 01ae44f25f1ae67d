/*
 * Decides, from update data stored in PlayerPrefs, whether to show a soft-update prompt, and opens
 * the store link. ShouldUIBeShown needs a stored newer version and shows at most once per day,
 * measured from StoreLastLogDate.
 */
using System;
using System.Text;
using UnityEngine;

namespace Core
{
    public class SoftUpdate : Singleton<SoftUpdate>
    {
        public void NavigateToStore()
        {
            Application.OpenURL("https://share.example/invite");
        }

        /// <summary>
        /// Shown only when the flag is set, at least a day has passed since the last stored date,
        /// and the stored version is newer, or equal with a higher build. For example, stored 1.2
        /// build 5 against running 1.2 build 4 returns true. A missing date reads as zero ticks, so
        /// the day check passes.
        /// </summary>
        public bool ShouldUIBeShown()
        {
            var softUpdate = bool.Parse(PlayerPrefs.GetString("SoftUpdate.SoftUpdate", "false"));
            var version = PlayerPrefs.GetFloat("SoftUpdate.Version", 0);
            var build = PlayerPrefs.GetInt("SoftUpdate.Build", 0);

            var lastLogDate = new DateTime(long.Parse(PlayerPrefs.GetString("SoftUpdate.LastLogDate", "0")));

            if (lastLogDate.AddDays(1).CompareTo(DateTime.UtcNow) > 0)
            {
                return false;
            }
            if (!softUpdate)
            {
                return false;
            }
            if (version < BuildInfo.Instance.GetVersion())
            {
                return false;
            }
            if (version == BuildInfo.Instance.GetVersion())
            {
                if (build <= BuildInfo.Instance.GetBuildNumber())
                {
                    return false;
                }
            }
            return true;
        }

        public string GetVersionString()
        {
            var version = PlayerPrefs.GetFloat("SoftUpdate.Version");
            var build = PlayerPrefs.GetInt("SoftUpdate.Build");
            // Joins version and build with no separator: 1.2 and 5 give 1.25.
            return new StringBuilder(version.ToString()).Append(build.ToString()).ToString();
        }

        public void SetUpdateNotification()
        {
            if (PlayerPrefs.GetInt("SoftUpdate.SetLocalNotification") == 1)
            {
            }
        }

        private void SetSoftUpdate(bool softUpdate, bool setLocalNotification, float version, int build)
        {
            PlayerPrefs.SetString("SoftUpdate.SoftUpdate", softUpdate.ToString());
            PlayerPrefs.SetInt("SoftUpdate.SetLocalNotification", setLocalNotification ? 1 : 0);
            PlayerPrefs.SetFloat("SoftUpdate.Version", version);
            PlayerPrefs.SetInt("SoftUpdate.Build", build);
            PlayerPrefs.Save();

            SetUpdateNotification();
        }

        public void StoreLastLogDate()
        {
            // Not followed by Save, so it is persisted whenever PlayerPrefs next saves.
            PlayerPrefs.SetString("SoftUpdate.LastLogDate", DateTime.UtcNow.Ticks.ToString());
        }
    }
}
