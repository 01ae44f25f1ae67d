/*
 * Exit confirmation panel: the exit button kills the running process at once, while the home
 * button or Escape only hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExitScreenController : MonoBehaviour
{
    public GameObject exitButton, homeButton;

    private void Awake()
    {
        exitButton.GetComponent<Button>().onClick.AddListener(OnExitClicked);
        homeButton.GetComponent<Button>().onClick.AddListener(OnHomeClicked);
    }


    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            OnHomeClicked();
    }

    private void OnExitClicked()
	{
        // Ends the process immediately instead of going through Unity's normal quit sequence.
        System.Diagnostics.Process.GetCurrentProcess().Kill();
    }

    private void OnHomeClicked()
	{
        gameObject.SetActive(false);
    }
}
