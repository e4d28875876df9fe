// Stand-in for Unity Ads (UnityEngine.Advertisements): never ready, so Show is never reached and its callback never runs.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static void Initialize(string gameId)
		{
		}

		public static bool IsReady(string placementId)
		{
			return false;
		}

		public static void Show(string placementId, ShowOptions showOptions)
		{
		}
	}
}
