/*
 * Places a UI hex image on a grid at a position derived from its hex coordinate and switches its
 * tint between full, half and a configured available colour. Awake caches the RectTransform and
 * starts at half alpha, so SetCoords and SetGrid need Awake to have run.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Campaign
{
	public class SimpleHex : MonoBehaviour
	{
		[SerializeField] Color _availableStateColor;
		[SerializeField] Image _hexImage;

		public static float Size => 71.5f;

		public readonly Color FullColor = Color.white; 
		public readonly Color HalfColor = new Color(1, 1, 1, 0.4f);
		public readonly Color ZeroColor = new Color(1, 1, 1, 0);

		public HexCoord Coords { get; private set; }
		RectTransform Transform { get; set; }

		private void Awake()
		{
			Transform = GetComponent<RectTransform>();
			Lowlight();
		}

		public bool RaycastTarget
		{
			get => _hexImage.raycastTarget;
			set => _hexImage.raycastTarget = value;
		}

		public void Highlight()
		{
			_hexImage.color = FullColor;
		}

		public void Lowlight()
		{
			_hexImage.color = HalfColor;
		}
		
		public void SetAvailableStateColor()
		{
			_hexImage.color = _availableStateColor;
		}

		public void SetCoords(int x, int y)
		{
			SetCoords(new HexCoord(x, y));
		}

		public void SetGrid(RectTransform gridTransform)
		{
			// Passing false keeps the local layout rather than the world position.
			Transform.SetParent(gridTransform, false);
			Transform.localScale = new Vector3(1, 1, 1);
		}

		protected virtual void SetCoords(HexCoord coords)
		{
			Coords = coords;
			SetPosition(Coords.Position() * SimpleHex.Size);
		}

		void SetPosition(Vector2 position)
		{
			// Snaps to quarter units: 12.37 times 4 is 49.48, rounds to 49, giving 12.25.
			position.x = Mathf.RoundToInt(position.x * 4) / 4f;
			position.y = Mathf.RoundToInt(position.y * 4) / 4f;

			Transform.anchoredPosition3D = position;
		}
	}
}
