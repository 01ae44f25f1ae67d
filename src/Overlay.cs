using UnityEngine;

/// <summary>
/// The overlay laid over a seat that is out of the game. It shows without the X; EnableX, called
/// right after it is shown for a player who quit, adds the X.
/// </summary>
public class Overlay : MonoBehaviour
{
    public GameObject x;

    void OnEnable()
    {
        x.SetActive(false);
    }

    public void EnableX()
    {
        x.SetActive(true);
    }
}
