// Stand-in for the Chartboost Unity SDK (namespace ChartboostSDK): caching an interstitial for a location
// succeeds at once, and a shown interstitial or rewarded video logs one line and counts as watched to the
// end (the game subscribes to none of the SDK's events, so nothing else is reported).
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK
{
	public sealed class CBLocation
	{
		public static readonly CBLocation Default = new CBLocation("Default");

		readonly string name;
		CBLocation(string name) { this.name = name; }
		public override string ToString() { return name; }
	}

	public static class Chartboost
	{
		static readonly HashSet<CBLocation> cachedInterstitials = new HashSet<CBLocation>();

		public static void cacheInterstitial(CBLocation location) { cachedInterstitials.Add(location); }

		public static bool hasInterstitial(CBLocation location) { return cachedInterstitials.Contains(location); }

		public static void showInterstitial(CBLocation location)
		{
			Debug.Log("Chartboost: interstitial at " + location + " shown and watched to the end");
		}

		public static void showRewardedVideo(CBLocation location)
		{
			Debug.Log("Chartboost: rewarded video at " + location + " shown and watched to the end");
		}
	}
}
