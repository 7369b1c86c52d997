namespace Utils.GamesService
{
	using System;
	using UnityEngine;

	/// <summary>
	/// The player's games-service account: Game Center on iOS, Google Play Games everywhere else.
	/// </summary>
	public class GamesServiceManager : Singleton<GamesServiceManager>
	{
		public GamesServicePlatform Platform
		{
			get
			{
				return Application.platform == RuntimePlatform.IPhonePlayer
					? GamesServicePlatform.GameCenter
					: GamesServicePlatform.GooglePlayGames;
			}
		}

		public bool IsLoggedIn()
		{
			return Social.localUser.authenticated;
		}

		/// <summary>
		/// Null while not logged in.
		/// </summary>
		public string GetUserId()
		{
			return IsLoggedIn() ? Social.localUser.id : null;
		}

		/// <summary>
		/// The callback gets the result on a later frame.
		/// </summary>
		public void Login(Action<bool> callback)
		{
			Social.localUser.Authenticate(callback);
		}

		public void Logout()
		{
			EngineStub.SocialAccount.SignOut();
		}

		/// <summary>
		/// Reports to the leaderboard with the given id; false when not logged in.
		/// </summary>
		public void ReportScore(string leaderboardId, long score, Action<bool> callback)
		{
			Social.ReportScore(score, leaderboardId, callback);
		}
	}
}
