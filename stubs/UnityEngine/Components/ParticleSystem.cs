// Stand-in for UnityEngine.ParticleSystem: no particles are simulated, so none is ever alive (isPlaying is false);
// the start colour is held.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public Color startColor = Color.white;
		public bool isPlaying { get { return false; } }
	}
}
