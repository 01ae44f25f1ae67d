// The start: Unity's player and no more. It creates the root objects of each scene as the scene would,
// runs the frames, and routes a user's input read from standard input, one command a line. At a terminal,
// while no line is waiting, the frames go on in real time, so what another device (another host process)
// does shows as it arrives; input from a file or a pipe runs frames only as its commands do.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var player = new Player();
			player.Start(args.Length > 0 ? args[0] : Scenes.First);
			string line;
			if (Console.IsInputRedirected)
			{
				while ((line = Console.ReadLine()) != null)
				{
					if (!player.Execute(line)) break;
				}
			}
			else
			{
				var typed = new BlockingCollection<string>();
				new Thread(() => { string read; while ((read = Console.ReadLine()) != null) typed.Add(read); typed.CompleteAdding(); }) { IsBackground = true }.Start();
				while (!typed.IsCompleted)
				{
					if (!typed.TryTake(out line, (int)(Engine.frameTime * 1000))) Engine.Frames(1);
					else if (!player.Execute(line)) break;
				}
			}
			player.Quit();
			return 0;
		}
	}
}
