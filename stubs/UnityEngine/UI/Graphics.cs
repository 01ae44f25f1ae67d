// Stand-in for UnityEngine.UI's graphics: Graphic (a colour), Text, Image and the Shadow effect. They hold what
// the code sets and draw nothing.
namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		string value = "";
		public Font font;
		public int fontSize = 14;
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public bool resizeTextForBestFit;

		/// <summary>Null is held as an empty string, as Unity's Text does.</summary>
		public string text { get { return value; } set { this.value = value ?? ""; } }

		/// <summary>No glyphs are measured: each character counts half the font size, the average advance of a
		/// proportional font.</summary>
		public float preferredWidth { get { return value.Length * fontSize * 0.5f; } }
	}

	public class Image : Graphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }

		float fill = 1f;
		/// <summary>The art the scene gave it: a blank sprite.</summary>
		public Sprite sprite = new Sprite();
		public Type type = Type.Simple;

		/// <summary>Clamped to 0..1, as in Unity.</summary>
		public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
	}

	public class Shadow : MonoBehaviour { }
}
