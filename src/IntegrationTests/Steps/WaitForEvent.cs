/*
 * Finishes on the first T event raised after it starts. The handler detaches itself so it runs
 * once, and WaitUntil checks the flag each frame.
 */
using System.Collections;

namespace IntegrationTests.Steps
{
	public class WaitForEvent<T> : TestStep where T: EventManager.IEvent
	{
		protected override IEnumerator InternalExecute()
		{
			var eventFired = false;
			System.Action<T> handler = null;
			handler = e =>
			{
				eventFired = true;
				EventManager.Detach<T>(handler);
			};
			EventManager.Attach<T>(handler);
			yield return new UnityEngine.WaitUntil(() => eventFired);
		}
	}
}
