/*
 * Opens the shared Doors instance when this object starts.
 */
using UnityEngine;

namespace UI
{
	public class DoorOpener : MonoBehaviour
	{
		private void Start()
		{
			BehaviourSingleton<Doors>.Instance.Open();
		}
	}
}
