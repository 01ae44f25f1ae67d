// Stand-in for UnityEngine's rendering assets and components: Texture, Texture2D, Sprite, Material, Font,
// Renderer, Camera, CanvasGroup, RectOffset, TextAnchor, GUIStyle. They hold what the code sets; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Sprite : Object
	{
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return new Sprite(); }
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public void SetColor(string name, Color value) { colors[name] = value; }
		public void SetFloat(string name, float value) { floats[name] = value; }

		public void CopyPropertiesFromMaterial(Material mat)
		{
			if (mat == this) return;
			colors.Clear();
			floats.Clear();
			foreach (var p in mat.colors) colors[p.Key] = p.Value;
			foreach (var p in mat.floats) floats[p.Key] = p.Value;
		}
	}

	public class Font : Object { }

	public class Renderer : Component
	{
		public Material material;
		public Material sharedMaterial { get { return material; } set { material = value; } }
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		/// <summary>The camera of the object tagged "MainCamera" (a kept placeholder when the scene has none).</summary>
		public static Camera main { get { return GameObject.FindWithTag("MainCamera").GetComponent<Camera>(); } }

		/// <summary>Width over height of the screen.</summary>
		public float aspect { get { return Screen.width / (float)Screen.height; } }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
	}

	public class RectOffset
	{
		public int top;
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIStyleState
	{
		public Color textColor;
	}

	public class GUIStyle
	{
		public TextAnchor alignment;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}
}
