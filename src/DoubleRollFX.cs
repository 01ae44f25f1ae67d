/*
 * Its one public method hides its own GameObject when called.
 */
using UnityEngine;

public class DoubleRollFX : MonoBehaviour
{
    public void Disable()
	{
        gameObject.SetActive(false);
    }
}
