// Stand-in for the Google Play Games plug-in (GooglePlayGames, GooglePlayGames.BasicApi) and Unity's Social API
// (UnityEngine.Social, UnityEngine.SocialPlatforms.ILocalUser): the player is never signed in, every callback answers false.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine
{
	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated { get { return false; } }

			public void Authenticate(Action<bool> callback)
			{
				// Answers false at once without any sign-in attempt, whereas Unity's Social API
				// tries to authenticate the local user.
				callback(false);
			}
		}

		static readonly ILocalUser _localUser = new LocalUser();

		public static ILocalUser localUser { get { return _localUser; } }

		public static void ShowAchievementsUI()
		{
		}

		public static void ShowLeaderboardUI()
		{
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}

namespace GooglePlayGames
{
	using GooglePlayGames.BasicApi;

	public class PlayGamesPlatform
	{
		static readonly PlayGamesPlatform _instance = new PlayGamesPlatform();

		public static PlayGamesPlatform Instance { get { return _instance; } }

		public static bool DebugLogEnabled { get; set; }

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
		}

		public static PlayGamesPlatform Activate()
		{
			return _instance;
		}

		public void ShowLeaderboardUI()
		{
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			// No score is posted to any leaderboard in this stub.
			if (callback != null)
				callback(false);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null)
				callback(false);
		}
	}
}
