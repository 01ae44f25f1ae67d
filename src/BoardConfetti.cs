using UnityEngine;

/// <summary>
/// Hides its own effect 5 seconds after being enabled. OnEnable resets the timer so each activation
/// lasts the full 5 seconds.
/// </summary>
public class BoardConfetti : MonoBehaviour
{

    float time;

    void OnEnable()
    {
        time = 0;
    }

    // Update is called once per frame
    void Update()
    {
        time += Time.deltaTime;
        if (time > 5)
        {
            gameObject.SetActive(false);
        }
    }
}
