/*
 * Builds a world-space Rect from corner 0, the bottom-left, and corner 2, the top-right.
 */
using UnityEngine;

static class RectTransformUtils
{
	public static Rect GetWorldRect(this RectTransform rectTransform)
	{
		var corners = new Vector3[4];
		rectTransform.GetWorldCorners(corners);
		return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
	}
}
