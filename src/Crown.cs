/*
 * Spins the object about its vertical axis at 15 degrees per second, scaled by frame time.
 */
using UnityEngine;

public class Crown : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        transform.Rotate(new Vector3(0, Time.deltaTime*15,0));
    }
}
