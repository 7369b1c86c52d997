/*
 * Copies the vertical scroll position from one ScrollRect to another each frame, one way only;
 * SetMainScrollRect swaps the source.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Helpers
{
	public class ScrollRectsSynchronizer : MonoBehaviour
	{

		[SerializeField]
		private ScrollRect _fromScrollRect;
		
		[SerializeField]
		private ScrollRect _toScrollRect;

		private void Update()
		{
			// Either end left unset simply skips the frame.
			if (_fromScrollRect == null || _toScrollRect == null)
			{
				return;
			}

			_toScrollRect.verticalNormalizedPosition = _fromScrollRect.verticalNormalizedPosition;
		}

		public void SetMainScrollRect(ScrollRect main)
		{
			_fromScrollRect = main;
		}
	}
}
