/*
 * Shows whole seconds counting down from 10 in this object's Text, restarting from 11 seconds each
 * time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountDown : MonoBehaviour {
    float time = 11;
    private void OnEnable() {
        time = 11;
    }
    // Update is called once per frame
    void Update () {
        time -= Time.deltaTime;
        gameObject.GetComponent<Text>().text = ((int)time).ToString();
	}
}
