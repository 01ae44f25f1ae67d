// Stand-in for UnityEngine.BoxCollider: nothing collides or is hit-tested here; the collider holds whether it is enabled.
namespace UnityEngine
{
	public class BoxCollider : Component
	{
		public bool enabled = true;
	}
}
