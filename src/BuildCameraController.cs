using DG.Tweening;
using UI;
using UnityEngine;

/// <summary>
/// Lets the player swipe along the row of shipyard slots: on the Yard panel, a drag over the scene (not over the UI)
/// slides the camera with the pointer, and on release the shipyard shows the slot nearest to where the camera
/// stopped. ForceEndDrag ends a swipe at once and goes back to the shown slot, for a screen that opens on top.
/// </summary>
[RequireComponent(typeof(Camera))]
public class BuildCameraController : NonPersistentSingleton<BuildCameraController>
{
	/// <summary>
	/// Pixels the pointer must travel before a press counts as a swipe.
	/// </summary>
	[SerializeField]
	private float m_swipeThreshold = 20f;

	private Camera m_camera;
	private bool m_pressed;
	private bool m_swiping;
	private float m_pressX;
	private Vector3 m_lastWorldPoint;

	private void Start()
	{
		m_camera = GetComponent<Camera>();
	}

	private void Update()
	{
		var shipyard = NonPersistentSingleton<ShipyardUI>.Instance;
		if (shipyard == null || shipyard.CurrentTab != ShipyardTabType.Yard || shipyard.swipeDisabled)
		{
			m_pressed = false;
			m_swiping = false;
			return;
		}

		if (!Input.GetMouseButton(0))
		{
			if (m_swiping)
				shipyard.ShowSlot(shipyard.SlotAt(transform.position.x));
			m_pressed = false;
			m_swiping = false;
			return;
		}

		var point = m_camera.ScreenToWorldPoint(Input.mousePosition);
		if (!m_pressed)
		{
			var overUi = NonPersistentSingleton<MouseOverFix>.Instance != null && NonPersistentSingleton<MouseOverFix>.Instance.isOver;
			if (!Input.GetMouseButtonDown(0) || overUi)
				return;
			m_pressed = true;
			m_pressX = Input.mousePosition.x;
			m_lastWorldPoint = point;
			return;
		}

		if (!m_swiping && Mathf.Abs(Input.mousePosition.x - m_pressX) < m_swipeThreshold)
			return;

		if (!m_swiping)
		{
			m_swiping = true;
			DOTween.Kill(transform);
		}

		// The row follows the pointer sideways.
		transform.position -= new Vector3(point.x - m_lastWorldPoint.x, 0f, 0f);
		m_lastWorldPoint = m_camera.ScreenToWorldPoint(Input.mousePosition);
	}

	public void ForceEndDrag()
	{
		var swiped = m_swiping;
		m_pressed = false;
		m_swiping = false;
		var shipyard = NonPersistentSingleton<ShipyardUI>.Instance;
		if (swiped && shipyard != null)
			shipyard.ShowSlot(shipyard.CurrentSlot);
	}
}
