/*
 * Shows or hides one highlight image's game object on request.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageHighlighter : MonoBehaviour {
	public Image highlightImage;
	
	public void SwitchHighlight(bool state)
	{
		highlightImage.gameObject.SetActive(state);
	}
}
