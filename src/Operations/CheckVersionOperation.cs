/*
 * Sends a version-check request to the server and completes the operation from that request's
 * callback.
 */
using Server.Request;
using Zenject;

namespace Operations
{
	public class CheckVersionOperation : AbstractOperation
	{
		[Inject] private ServerManager _serverManager;

		protected override void StartOperationInternal()
		{
			var request = new CheckVersionRequest(CompleteOperation);
			_serverManager.Send(request);
		}
	}
}
