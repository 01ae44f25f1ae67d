// Stand-in for Unity Ads (UnityEngine.Advertisements): the platform is supported, initializing makes
// every placement ready at once, and a shown ad logs one line and reports that it was watched to the end
// (ShowResult.Finished) one frame later on the main loop (Engine.NextFrame), so the game's own reward
// handling runs.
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
			Action<ShowResult> callback = options?.resultCallback;
			if (!IsReady(placementId))
			{
				Debug.LogError("UnityAds: placement " + placementId + " is not ready");
				if (callback != null) Engine.NextFrame(() => callback(ShowResult.Failed));
				return;
			}
			Debug.Log("UnityAds: placement " + placementId + " shown and watched to the end");
			if (callback != null) Engine.NextFrame(() => callback(ShowResult.Finished));
		}
	}

}
