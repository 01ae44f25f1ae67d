using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The alert pop-up: shows a message until its OK button closes it.
/// </summary>
public class AlertScreenController : MonoBehaviour
{
    public Text messageText;
    public Button okButton;

    private void Awake()
    {
        okButton.onClick.AddListener(OnOkButtonClicked);
    }

    public void DisplayMessage(string message)
    {
        messageText.text = message;
    }

    private void OnOkButtonClicked()
    {
        gameObject.SetActive(false);
    }
}
