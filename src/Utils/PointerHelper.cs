using UnityEngine;

namespace Utils
{
	/// <summary>
	/// Moves between a transform's world position and the screen through the main camera.
	/// </summary>
	public static class PointerHelper
	{
		public static Vector2 GetScreenCoordinates(Transform transform)
		{
			return Camera.main.WorldToScreenPoint(transform.position);
		}

		public static void SetScreenCoordinates(Transform transform, Vector2 screenPosition)
		{
			var world = Camera.main.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 0));
			transform.position = new Vector3(world.x, world.y, transform.position.z);
		}
	}
}
