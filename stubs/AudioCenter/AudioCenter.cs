// Stand-in for the AudioCenter native Android audio plugin: loadSound remembers the sound's name and
// answers an id for it; playSound plays nothing, as all audio in the stand-in.
using System.Collections.Generic;

public static class AudioCenter
{
	static readonly List<string> sounds = new List<string>();

	public static int loadSound(string name)
	{
		sounds.Add(name);
		return sounds.Count;
	}

	public static void playSound(int soundId)
	{
	}
}
