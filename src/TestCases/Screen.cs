/*
 * Base class for test screens that gives each one a back button returning to MainScreen.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

namespace TestCases {
    public class Screen : MonoBehaviour {
        public void OnBackClicked() {
            UIManager.Instance.DisplayScreen("MainScreen");
        }
    }
}
