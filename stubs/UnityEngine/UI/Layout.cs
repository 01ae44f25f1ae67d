// Stand-in for UnityEngine.UI's layout: ScrollRect and VerticalLayoutGroup hold their values; nothing is laid
// out or drawn.
namespace UnityEngine.UI
{
	public class ScrollRect : MonoBehaviour
	{
		float vertical = 1f;

		/// <summary>0 is the bottom, 1 the top (where a list starts); held within 0..1.</summary>
		public float verticalNormalizedPosition { get { return vertical; } set { vertical = Mathf.Clamp01(value); } }
	}

	public class VerticalLayoutGroup : MonoBehaviour
	{
		public float spacing;
		public RectOffset padding = new RectOffset();
	}
}
