// Stand-in for the Google Mobile Ads (AdMob) Unity plugin: an interstitial reports loaded in the next frame and,
// shown, logs one line, opens in the next frame and closes in the one after (Engine.NextFrame, on the main loop),
// so the game's own shown and close handling runs.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		AdRequest() { }

		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class InterstitialAd
	{
		readonly string adUnitId;
		bool loaded, destroyed;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

		public void LoadAd(AdRequest request)
		{
			Engine.NextFrame(() =>
			{
				if (destroyed) return;
				loaded = true;
				OnAdLoaded?.Invoke(this, EventArgs.Empty);
			});
		}

		public bool IsLoaded() { return loaded && !destroyed; }

		public void Show()
		{
			if (!IsLoaded()) return;
			loaded = false;
			Debug.Log("GoogleMobileAds: interstitial " + adUnitId + " shown and watched to the end");
			Engine.NextFrame(() =>
			{
				OnAdOpening?.Invoke(this, EventArgs.Empty);
				Engine.NextFrame(() => OnAdClosed?.Invoke(this, EventArgs.Empty));
			});
		}

		public void Destroy() { destroyed = true; loaded = false; }
	}

}
