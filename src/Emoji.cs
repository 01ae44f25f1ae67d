/*
 * Hides its own object about three seconds after each enable; every enable restarts the timer from
 * zero.
 */
using UnityEngine;

public class Emoji : MonoBehaviour {
    float time = 0;
    private void OnEnable() {
        time = 0;
    }

    // Update is called once per frame
    void Update()
    {
        time += Time.deltaTime;
        if(time > 3) {
            gameObject.SetActive(false);
        }
    }
}
