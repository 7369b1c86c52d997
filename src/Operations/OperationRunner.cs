using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Operations
{
	/// <summary>
	/// Starts the game: runs the operations on its object one after another, in their order (remote settings, version
	/// check, games-service sign-in), then logs in.
	/// </summary>
	public class OperationRunner : MonoBehaviour
	{
		[Inject] private ServerManager _serverManager;

		private readonly Queue<AbstractOperation> _pending = new Queue<AbstractOperation>();

		private void Start()
		{
			foreach (var operation in GetComponents<AbstractOperation>())
			{
				_pending.Enqueue(operation);
			}

			RunNext();
		}

		private void RunNext()
		{
			if (_pending.Count == 0)
			{
				DebugWrapper.Log("Boot operations done, logging in");
				_serverManager.Login();
				return;
			}

			var operation = _pending.Dequeue();
			DebugWrapper.Log("Boot operation: " + operation.GetType().Name);
			operation.StartOperation(RunNext);
		}
	}
}
