/*
 * Sets a layer on a GameObject and every descendant by depth-first recursion over child
 * transforms.
 */
using UnityEngine;

static class GameObjectUtils
{
	static void SetLayerRecursively(Transform transform, int layer)
	{
		transform.gameObject.layer = layer;

		foreach(Transform child in transform)
		{
			SetLayerRecursively(child, layer);
		}
	}

	public static void SetLayerRecursively(this GameObject gameObject, int layer)
	{
		SetLayerRecursively(gameObject.transform, layer);
	}
}
