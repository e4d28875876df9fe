// Stand-in for the GoogleMobileAds plug-in (GoogleMobileAds.Api): ads are never loaded or ready.
// A load request answers with OnAdFailedToLoad on the next frame; Opening, Closed and Rewarded are never raised.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public static class MobileAds
	{
		public static void Initialize(string appId)
		{
		}
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class Reward : EventArgs
	{
		public string Type { get; set; }
		public double Amount { get; set; }
	}

	internal static class AdEvents
	{
		// Answers a load request on the next frame. Handlers whose owner was destroyed (e.g. by Engine.Reset) are skipped.
		public static void FailNextFrame(object sender, Func<EventHandler<AdFailedToLoadEventArgs>> handlers)
		{
			Engine.InvokeNextFrame(() =>
			{
				EventHandler<AdFailedToLoadEventArgs> h = handlers();
				if (h == null)
					return;
				AdFailedToLoadEventArgs args = new AdFailedToLoadEventArgs { Message = "No fill" };
				foreach (Delegate d in h.GetInvocationList())
				{
					UnityEngine.Object owner = d.Target as UnityEngine.Object;
					if (!ReferenceEquals(owner, null) && owner == null)
						continue;
					((EventHandler<AdFailedToLoadEventArgs>)d)(sender, args);
				}
			});
		}
	}

	public class InterstitialAd
	{
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		public InterstitialAd(string adUnitId)
		{
		}

		public void LoadAd(AdRequest request)
		{
			AdEvents.FailNextFrame(this, () => OnAdFailedToLoad);
		}

		public bool IsLoaded()
		{
			// Always false in this stub; the plug-in returns true once an ad has loaded.
			return false;
		}

		/// <summary>
		/// Does nothing here; the plug-in would display a loaded ad.
		/// </summary>
		public void Show()
		{
		}

		public void Destroy()
		{
		}
	}

	public class RewardBasedVideoAd
	{
		static readonly RewardBasedVideoAd _instance = new RewardBasedVideoAd();

		public static RewardBasedVideoAd Instance { get { return _instance; } }

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdStarted;
		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		RewardBasedVideoAd()
		{
		}

		public void LoadAd(AdRequest request, string adUnitId)
		{
			AdEvents.FailNextFrame(this, () => OnAdFailedToLoad);
		}

		public bool IsLoaded()
		{
			// Always false in this stub, unlike the plug-in after a successful load.
			return false;
		}

		public void Show()
		{
		}
	}
}
