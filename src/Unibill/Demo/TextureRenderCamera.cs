/*
 * Uses DOTween to animate an orthographic camera so that it frames a ship. The camera first zooms
 * out to fit the ship's grid plus a height margin; when that tween completes, ZoomTo moves the
 * camera and zooms it in to a point inside the ship's bounds. Fitting takes the larger grid
 * dimension as the full height of the view.
 */
using DG.Tweening;
using UnityEngine;

namespace Unibill.Demo
{
	public class TextureRenderCamera : MonoBehaviour
	{
		[SerializeField] private int _heightMarginInCells = 2;
		[SerializeField] private float _zoomOutCameraSize = 1.1f;
		[SerializeField] private float _zoomOutDuration = 2f;
		[SerializeField] private float _zoomInDuration = 1f;
		[SerializeField] private Ease _zoomEase = Ease.InOutQuad;

		private Camera _camera;

		private void Awake()
		{
			_camera = GetComponent<Camera>();
		}
		
		public void ZoomOutToShip(Ship ship, float delay, bool instant = false, bool centerCamera = true)
		{
			var targetPosition = Vector3.back;
			// For a 6x3 grid with a margin of 2, the size is max(6,5)*0.5 = 3, and times 1.1 that
			// gives 3.3.
			var zoomOut = ConvertSizeToOrthoSize(ship.GridSize.x, ship.GridSize.y + _heightMarginInCells) * _zoomOutCameraSize;

			if(!instant)
			{
				// Kills any running tweens on the camera first, so the new zoom does not fight an
				// old one.
				_camera.DOKill();

				_camera.DOOrthoSize(zoomOut, _zoomOutDuration)
					.SetDelay(delay)
					.SetEase(_zoomEase)
					.OnComplete(() => OnZoomOutComplete(ship)).Play();

				if(centerCamera)
				{
					_camera.transform.DOKill();
					
					_camera.transform.DOMove(targetPosition, _zoomOutDuration)
						.SetEase(_zoomEase)
						.SetDelay(delay).Play();
				}
			}
			else
			{
				_camera.orthographicSize = zoomOut;
				transform.position = targetPosition;
			}
		}

		private float ConvertSizeToOrthoSize(float x, float y)
		{
			return (y > x ? y : x) * 0.5f;
		}

		private void OnZoomOutComplete(Ship ship)
		{
			ZoomTo(ship);
		}

		private void ZoomTo(Ship ship)
		{
			var targetPosition = Vector3.back;

			_camera.DOKill();
			_camera.transform.DOKill();
				
			// Clamps the origin-based target into the ship's grid bounds. For a ship at x=4 with
			// width 2, the range is 3 to 5, so x=0 becomes 3.
			targetPosition.x = Mathf.Clamp(targetPosition.x, ship.transform.position.x - ship.GridSize.x / 2f,
				ship.transform.position.x + ship.GridSize.x / 2f);
			targetPosition.y = Mathf.Clamp(targetPosition.y, ship.transform.position.y - ship.GridSize.y / 2f,
				ship.transform.position.y + ship.GridSize.y / 2f);
				
			_camera.transform.DOMove(targetPosition, _zoomInDuration).SetEase(_zoomEase).Play();

			// Uses the same size as the zoom-out but without the _zoomOutCameraSize factor, so the
			// view tightens around the ship.
			var zoomFactor = ConvertSizeToOrthoSize(ship.GridSize.x, ship.GridSize.y + _heightMarginInCells);
				
			_camera.DOOrthoSize(zoomFactor, _zoomInDuration).SetEase(_zoomEase).Play();
		}
	}
}
