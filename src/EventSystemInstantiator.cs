/*
 * At Awake, creates an EventSystem with a standalone input module when the scene has none, and
 * keeps it across scene loads.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

public class EventSystemInstantiator : MonoBehaviour
{
	private void Awake()
	{
		if (FindObjectOfType<EventSystem>() != null)
			return;
		
		var eventObject = new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
		Object.DontDestroyOnLoad(eventObject);
	}
}
