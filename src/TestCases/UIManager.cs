/*
 * Shows exactly one screen by name from the screens assigned in the inspector and hides the rest.
 * Awake publishes this component as a static instance for the screen classes to call.
 */
using UnityEngine;

namespace TestCases {
    public class UIManager : MonoBehaviour {

        public GameObject[] screens;
        static UIManager instance;
        public static UIManager Instance { get { return instance; } }
           
        public void Awake() {
            instance = gameObject.GetComponent<UIManager>();
        }

        /// <summary>
        /// Names are compared exactly, including case. With no match every screen is hidden, and if
        /// names repeat, all matching screens are shown.
        /// </summary>
        public void DisplayScreen(string screenName) {
            foreach(GameObject screen in screens) {
                if (screen.name.Equals(screenName)) {
                    screen.SetActive(true);
                }
                else {
                    screen.SetActive(false);
                }
            }
        }
    }
}
