/*
 * Plays a UI click sound when this object is clicked: the normal sound if its Selectable is
 * interactable, the invalid sound if not, and nothing without a Selectable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Audio
{
	public class AudioEventTrigger : MonoBehaviour, IPointerClickHandler
	{
		private Selectable _selectable;

		private void Start ()
		{
			_selectable = GetComponent<Selectable>();
		}

		#region IPointerClickHandler implementation

		public void OnPointerClick (PointerEventData eventData)
		{
			if (_selectable== null)
				return;
			
			if (_selectable.interactable)
			{
				UIAudio.Instance.PlayButton ();
			}
			else
			{
				UIAudio.Instance.PlayButtonInvalid ();
			}
		}

		#endregion
	}
}
