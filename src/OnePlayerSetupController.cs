/*
 * Logs the chosen token colour when the play button of the colour picker is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnePlayerSetupController : MonoBehaviour
{
    public Toggle blueToken;
    public Toggle redToken;
    public Toggle yellowToken;
    public Toggle greenToken;

    public GameObject PlayButton;
    public GameObject BackButton;

    // Use this for initialization
    void Awake()
    {
        PlayButton.GetComponent<Button>().onClick.AddListener(OnPlayButtonClickedInColorPickerDialog);
    }
    /// <summary>
    /// The toggles are checked in the fixed order blue, red, yellow, green, so only the first one
    /// that is on gets logged, and nothing is logged when none are on.
    /// </summary>
    public void OnPlayButtonClickedInColorPickerDialog()
    {
        if (blueToken.isOn == true)
        {
            Debug.Log("BLUE");
        }
        else if (redToken.isOn == true)
        {
            Debug.Log("RED");
        }
        else if (yellowToken.isOn == true)
        {
            Debug.Log("YELLOW");
        }
        else if (greenToken.isOn == true)
        {
            Debug.Log("GREEN");
        }
    }
}
