/*
 * Fills the soft-update dialog from PlayerPrefs each time it is enabled and hides it from either
 * button; the update button also opens the store.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

public class SoftUpdateScreen : MonoBehaviour
{
    public Text titleTextBox;
    public Text textBox;
    public Button updateButton;
    public Button laterButton;

    // Start is called before the first frame update
    void Start()
    {
        updateButton.onClick.AddListener(OnUpdateButtonClicked);
        laterButton.onClick.AddListener(OnLaterButtonClicked);
    }

    void OnUpdateButtonClicked()
    {
        SoftUpdate.Instance.NavigateToStore();
        gameObject.SetActive(false);
    }

    void OnLaterButtonClicked()
    {
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        var softUpdateText = PlayerPrefs.GetString("SoftUpdate.Text", "Upgrade the app  for a better game experience");
        // Each [] marker becomes a new line with a bullet, so A[]B shows B as a bullet under A.
        softUpdateText = softUpdateText.Replace("[]", "\n• ");

        var softUpdateTitle = PlayerPrefs.GetString("SoftUpdate.Title", "Cool new features available!");

        titleTextBox.text = softUpdateTitle;
        textBox.text = softUpdateText;
    }
}
