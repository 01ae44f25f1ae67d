// The start: Unity's player and no more. It creates the root objects of each scene as the scene would,
// runs the frames, and routes a user's input read from standard input, one command a line.
using System;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var player = new Player();
			player.Start(args.Length > 0 ? args[0] : Scenes.First);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (!player.Execute(line)) break;
			}
			player.Quit();
			return 0;
		}
	}
}
