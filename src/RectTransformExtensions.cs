/*
 * Extension helpers for a RectTransform: one gives the world position of the rectangle's centre,
 * and the others change a single axis of offsetMin or offsetMax while keeping the other axis as it
 * is.
 */
using UnityEngine;

public static class RectTransformExtensions
{
	/// <summary>
	/// The world position of the rectangle's centre.
	/// </summary>
	public static Vector3 GetCenter(this RectTransform rectTransform)
	{
		return rectTransform.TransformPoint(rectTransform.rect.center);
	}

	public static void SetOffsetMinX(this RectTransform rectTransform, float x)
	{
		// offsetMin returns a Vector2 struct, so the whole vector is built and assigned back.
		rectTransform.offsetMin = new Vector2(x, rectTransform.offsetMin.y);
	}

	public static void SetOffsetMinY(this RectTransform rectTransform, float y)
	{
		rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, y);
	}

	public static void SetOffsetMaxX(this RectTransform rectTransform, float x)
	{
		rectTransform.offsetMax = new Vector2(x, rectTransform.offsetMax.y);
	}

	public static void SetOffsetMaxY(this RectTransform rectTransform, float y)
	{
		rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, y);
	}
}
