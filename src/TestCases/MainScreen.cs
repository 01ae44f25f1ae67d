/*
 * Menu buttons for the test UI: each one asks UIManager to show one named screen, which also hides
 * every other screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

namespace TestCases {
    public class MainScreen : MonoBehaviour {
        public void OnTurnBasedMultiplayerClicked() {
            UIManager.Instance.DisplayScreen("TurnBasedMultiplayer");
        }

        public void OnPushNotificationClicked() {
            UIManager.Instance.DisplayScreen("PushNotification");
        }

        void OnDisable() {
        }
    }
}
