using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
	/// <summary>
	/// Calls its subscribers once a second of real time, for the countdowns the screens show.
	/// </summary>
	public class TimerUpdater : MonoBehaviour
	{
		private readonly List<Action> _subscribers = new List<Action>();
		private float _elapsed;

		/// <summary>
		/// With unique set, a subscriber already there is not added a second time.
		/// </summary>
		public void Subscribe(Action tick, bool unique)
		{
			if (unique && _subscribers.Contains(tick))
			{
				return;
			}

			_subscribers.Add(tick);
		}

		public void Unsubscribe(Action tick)
		{
			_subscribers.RemoveAll(x => x == tick);
		}

		private void Update()
		{
			_elapsed += Time.unscaledDeltaTime;
			if (_elapsed < 1f)
			{
				return;
			}

			_elapsed -= 1f;
			// A copy, since a subscriber may unsubscribe while it is called.
			foreach (var tick in _subscribers.ToArray())
			{
				tick();
			}
		}
	}
}
