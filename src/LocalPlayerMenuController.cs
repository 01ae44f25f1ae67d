/*
 * Hooks the back and play buttons to their private click handlers once, when the component wakes.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalPlayerMenuController : MonoBehaviour {
    public GameObject backButton;
    public GameObject playButton;
    // Use this for initialization
    private void Awake() {
        // Each assigned GameObject must carry a Button component; Awake runs once, so listeners
        // are never added twice.
        backButton.GetComponent<Button>().onClick.AddListener(OnBackButtonClicked);
        playButton.GetComponent<Button>().onClick.AddListener(OnPlayButtonClicked);
    }

    private void OnBackButtonClicked() {
    }

    private void OnPlayButtonClicked() {

    }



}
