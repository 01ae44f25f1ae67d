// Stand-in for UnityEngine's audio: AudioClip and AudioSource hold their settings and play nothing. A clip holds
// no samples, so a source that does not loop has finished as soon as it starts; a looping one plays until Stop.
namespace UnityEngine
{
	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		bool playing;
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop, playOnAwake = true;

		public bool isPlaying { get { return playing && loop && clip != null && isActiveAndEnabled; } }
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
	}
}
