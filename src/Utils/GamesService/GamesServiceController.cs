namespace Utils.GamesService
{
	using System;

	/// <summary>
	/// Logs in to the games service at start-up and tells the boot operation the result.
	/// </summary>
	public class GamesServiceController
	{
		public event Action<bool> LoginCompleted;

		/// <summary>
		/// Raises LoginCompleted once the login answers, whether it succeeded or not.
		/// </summary>
		public void Init()
		{
			GamesServiceManager.Instance.Login(OnLogin);
		}

		private void OnLogin(bool result)
		{
			if (LoginCompleted != null)
			{
				LoginCompleted(result);
			}
		}
	}
}
