/*
 * Starts the games service and completes the operation once login finishes, whether the login
 * succeeded or not.
 */
using Utils.GamesService;
using Zenject;

namespace Operations
{
	public class GameServiceInitOperation : AbstractOperation
	{
		[Inject] private GamesServiceController _gamesServiceController;
	
		protected override void StartOperationInternal()
		{
			// Subscribes before calling Init, so a completion raised from inside Init is not
			// missed.
			_gamesServiceController.LoginCompleted += OnLoginCompleted;
			_gamesServiceController.Init();
		}

		private void OnLoginCompleted(bool result)
		{
			// Unsubscribes so that a later login does not complete the operation again.
			_gamesServiceController.LoginCompleted -= OnLoginCompleted;
			CompleteOperation();
		}
	}
}
