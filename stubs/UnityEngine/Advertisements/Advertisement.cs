// Stand-in for Unity Ads (UnityEngine.Advertisements): the platform is supported, initializing makes every
// placement ready at once, and a shown ad (the game shows only a ready one) logs one line and reports that it was
// watched to the end (ShowResult.Finished) one frame later (Engine.NextFrame), so the game's own reward handling runs.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool isSupported { get { return true; } }
		public static bool isInitialized { get; private set; }

		public static void Initialize(string gameId, bool testMode)
		{
			isInitialized = true;
		}

		public static bool IsReady(string placementId) { return isInitialized; }

		public static void Show(string placementId, ShowOptions options)
		{
			Debug.Log("UnityAds: placement " + placementId + " shown and watched to the end");
			Engine.NextFrame(() => options.resultCallback(ShowResult.Finished));
		}
	}

}
