/*
 * Converts a Vector3 to a Vector2 on the XZ or XY plane and back; the dropped axis comes back as
 * zero.
 */
using UnityEngine;

static class VectorUtils
{
	public static Vector2 ToVector2XZ(this Vector3 vector3)
	{
		return new Vector2(vector3.x, vector3.z);
	}

	public static Vector2 ToVector2XY(this Vector3 vector3)
	{
		return new Vector2(vector3.x, vector3.y);
	}


	public static Vector3 ToVector3XZ(this Vector2 vector2)
	{
		return new Vector3(vector2.x, 0, vector2.y);
	}
	
	public static Vector3 ToVector3XY(this Vector2 vector2)
	{
		return new Vector3(vector2.x, vector2.y, 0);
	}
}
