/*
 * On enable and every frame, sets this RectTransform's sizeDelta to the target's, clamped per axis
 * by the limits object's sizeDelta.
 */
using UnityEngine;

namespace UI.Helpers
{
	[RequireComponent(typeof(RectTransform))]
	public class ObjectEqualityResizer : MonoBehaviour
	{

		[SerializeField]
		private RectTransform _targetForEquality;
		[SerializeField]
		private RectTransform _limits;
		
		private RectTransform _thisTransform;


		private void Awake()
		{
			_thisTransform = GetComponent<RectTransform>();
		}

		private void OnEnable()
		{
			UpdateSize();
		}

		private void Update()
		{
			UpdateSize();
		}

		private void UpdateSize()
		{
			// Example: a target of 300×50 with limits of 200×100 gives 200×50.
			var x = Mathf.Min(_targetForEquality.sizeDelta.x, _limits.sizeDelta.x);
			var y = Mathf.Min(_targetForEquality.sizeDelta.y, _limits.sizeDelta.y);
			_thisTransform.sizeDelta = new Vector2(x, y);
		}
	}
}
