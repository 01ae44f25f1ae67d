using UnityEngine;

/// <summary>
/// The overlay laid over a seat that is out of the game. EnableX, called right after it is shown
/// for a player who quit, shows its X.
/// </summary>
public class Overlay : MonoBehaviour
{
    public GameObject x;

    public void EnableX()
    {
        x.SetActive(true);
    }
}
