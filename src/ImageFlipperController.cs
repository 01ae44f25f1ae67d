/*
 * Holds UI images, a colour swatch and a map pairing index 0 with 2 and 1 with 3.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ImageFlipperController : MonoBehaviour {
	public Image[] imagesToChangeColor;
	public Color[] colorSwatch;
	Dictionary <int, int> oppositeColor = new Dictionary<int, int>(){ { 0, 2 }, { 1, 3 }, { 2, 0 }, { 3, 1 } };

	void OnEnable()
	{
		
	}
}
