/*
 * Shows or hides a picture frame by switching its image and outline on or off together.
 */
using UnityEngine;
using UnityEngine.UI;


	public class PictureFrameController : MonoBehaviour {

		public Image imgComp;
		public GameObject outlineComp;

		public void SwitchFrame(bool state) {
			imgComp.enabled=state;
			outlineComp.SetActive(state);
		}


	}
