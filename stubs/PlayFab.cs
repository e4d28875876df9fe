// Stand-in for the PlayFab SDK (PlayFab, PlayFab.ClientModels): never signed in; a login answers the error callback.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace PlayFab.ClientModels
{
	public class LoginWithCustomIDRequest
	{
		public string CustomId;
		public bool? CreateAccount;
	}

	public class LoginResult
	{
	}
}

namespace PlayFab
{
	public static class PlayFabSettings
	{
		public static string TitleId { get; set; }
	}

	public class PlayFabError
	{
		public string GenerateErrorReport()
		{
			return "not signed in";
		}
	}

	public static class PlayFabClientAPI
	{
		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			// Sends no request and never calls resultCallback, unlike the SDK.
			if (errorCallback != null)
				errorCallback(new PlayFabError());
		}
	}
}
