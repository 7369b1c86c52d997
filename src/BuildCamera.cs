using DG.Tweening;
using UnityEngine;

/// <summary>
/// The shipyard's camera: it frames the ship of the shown slot, and zooms out while a module is dragged from the
/// picker, so that the whole grid is in sight above the picker.
/// </summary>
[RequireComponent(typeof(Camera))]
public class BuildCamera : NonPersistentSingleton<BuildCamera>
{
	[SerializeField]
	private float m_margin = 1.5f;
	[SerializeField]
	private float m_zoomOutFactor = 1.3f;
	[SerializeField]
	private float m_zoomTime = 0.25f;
	[SerializeField]
	private float m_moveTime = 0.3f;

	private Camera m_camera;
	private float m_focusSize = 5f;
	private bool m_zoomedOut;

	private Camera Camera
	{
		get { return m_camera != null ? m_camera : (m_camera = GetComponent<Camera>()); }
	}

	/// <summary>
	/// Moves the camera over the point and sizes it to show an area of the given size (in world units) with a margin.
	/// </summary>
	public void Focus(Vector3 position, Vector2 size)
	{
		var aspect = (float)Screen.width / Screen.height;
		m_focusSize = Mathf.Max(size.y / 2f, size.x / aspect / 2f) + m_margin;
		m_zoomedOut = false;
		DOTween.Kill(transform);
		transform.DOMove(new Vector3(position.x, position.y, transform.position.z), m_moveTime).SetTarget(transform).Play();
		Zoom(m_focusSize);
	}

	/// <summary>
	/// Back to the framing of the focused ship.
	/// </summary>
	public void ResetZoomOut()
	{
		m_zoomedOut = false;
		Zoom(m_focusSize);
	}

	/// <summary>
	/// A drag from the picker zooms out; one that picks a module up from the grid keeps the view.
	/// </summary>
	public void OnModuleDragStart(bool fromGrid)
	{
		if (!fromGrid)
		{
			m_zoomedOut = true;
			Zoom(m_focusSize * m_zoomOutFactor);
		}
	}

	/// <summary>
	/// Keeps the zoom of the drag, should something have reset it meanwhile.
	/// </summary>
	public void OnModuleDrag()
	{
		var size = m_zoomedOut ? m_focusSize * m_zoomOutFactor : m_focusSize;
		if (!DOTween.IsTweening(Camera) && !Mathf.Approximately(Camera.orthographicSize, size))
			Zoom(size);
	}

	public void OnModuleDragEnd()
	{
		ResetZoomOut();
	}

	private void Zoom(float size)
	{
		DOTween.Kill(Camera);
		Camera.DOOrthoSize(size, m_zoomTime).Play();
	}
}
