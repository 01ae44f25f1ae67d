// The start: Unity's player and no more. It builds each scene's root objects, runs the frames and routes standard
// input, one command a line; at a terminal the frames go on in real time while no line waits.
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
