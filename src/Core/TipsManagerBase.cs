/*
 * Cycles through tips by storing the last shown index in PlayerPrefs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Core
{
    public class TipsManagerBase : MonoBehaviour
    {
        protected List<string> tips = new List<string>();

        protected string Get()
        {
            var lastTip = PlayerPrefs.GetInt("lastTip");

            // With 3 tips and a stored 2, the next index is 0. Fresh installs start at index 1,
            // and an empty list throws.
            var nextTip = (lastTip + 1) % tips.Count;

            PlayerPrefs.SetInt("lastTip", nextTip);

            return tips[nextTip];
        }
    }
}
