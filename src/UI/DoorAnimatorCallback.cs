/*
 * Relays OnClose and OnOpen calls to the matching methods on Doors.
 */
using UnityEngine;

namespace UI
{
	public class DoorAnimatorCallback : MonoBehaviour
	{
		public void OnClose()
		{
			BehaviourSingleton<Doors>.Instance.OnClose();
		}

		public void OnOpen()
		{
			BehaviourSingleton<Doors>.Instance.OnOpen();
		}
	}
}
