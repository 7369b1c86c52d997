using System;
using UnityEngine;

namespace Operations
{
	/// <summary>
	/// One step of the game's start: StartOperation begins it, the subclass calls CompleteOperation when it is done.
	/// </summary>
	public abstract class AbstractOperation : MonoBehaviour
	{
		private Action _onComplete;

		public bool IsCompleted { get; private set; }

		public void StartOperation(Action onComplete)
		{
			_onComplete = onComplete;
			StartOperationInternal();
		}

		protected abstract void StartOperationInternal();

		/// <summary>
		/// Only the first call counts.
		/// </summary>
		protected void CompleteOperation()
		{
			if (IsCompleted)
			{
				return;
			}

			IsCompleted = true;
			var onComplete = _onComplete;
			_onComplete = null;
			if (onComplete != null)
			{
				onComplete();
			}
		}
	}
}
