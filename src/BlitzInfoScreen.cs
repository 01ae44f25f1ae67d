/*
 * Closes this info screen by deactivating its own GameObject, either from the button listener
 * added in Start or when Escape is pressed.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class BlitzInfoScreen : MonoBehaviour
{
    public Button letsPlayButton;

    void Start()
    {
        letsPlayButton.onClick.AddListener(LetsPlayButtonClicked);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            LetsPlayButtonClicked();
        }
    }

    void LetsPlayButtonClicked()
    {
        gameObject.SetActive(false);
    }
}
