using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The alert pop-up: shows a message until its OK button, or Escape (Android's back key), closes
/// it.
/// </summary>
public class AlertScreenController : MonoBehaviour
{
    public Text messageText;
    public Button okButton;

    private void Awake()
    {
        okButton.onClick.AddListener(OnOkButtonClicked);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnOkButtonClicked();
        }
    }

    public void DisplayMessage(string message)
    {
        gameObject.SetActive(true);
        messageText.text = message;
    }

    private void OnOkButtonClicked()
    {
        gameObject.SetActive(false);
    }
}
