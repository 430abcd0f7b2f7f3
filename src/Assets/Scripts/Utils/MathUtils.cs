using UnityEngine;

/// <summary>
/// Helper static methods
/// </summary>
public static class MathUtils
{
	/// <summary>
	/// Projects a point onto a line at the closest position on the line.
	/// </summary>
	/// <param name="linePoint">Any point on the line.</param>
	/// <param name="lineVec">Normalized direction of the line.</param>
	/// <param name="point">Point being projected onto the line.</param>
	public static Vector3 ProjectPointOnLine(Vector3 linePoint, Vector3 lineVec, Vector3 point)
	{
		Vector3 linePointToPoint = point - linePoint;
		float t = Vector3.Dot(linePointToPoint, lineVec);
		return linePoint + lineVec * t;
	}

	/// <summary>
	/// Projects a point onto a line segment at the closest position on the line.
	/// </summary>
	/// <param name="linePoint1">One end of the line segment.</param>
	/// <param name="linePoint2">The other end of the line segment.</param>
	/// <param name="point">Point being projected onto the line.</param>
	public static Vector3 ProjectPointOnLineSegment(Vector3 linePoint1, Vector3 linePoint2, Vector3 point)
	{
		Vector3 line = linePoint2 - linePoint1;
		Vector3 projected = ProjectPointOnLine(linePoint1, line.normalized, point);
		int side = PointOnWhichSideOfLineSegment(linePoint1, linePoint2, projected);
		if (side == 0)
		{
			return projected;
		}

		if (side == 1)
		{
			return linePoint1;
		}

		if (side == 2)
		{
			return linePoint2;
		}

		return Vector3.zero;
	}

	/// <summary>
	/// Given a line segment, returns if a point is before its start (1), within it (0), or beyond its end (2)
	/// </summary>
	/// <param name="linePoint1">One end of the line segment.</param>
	/// <param name="linePoint2">The other end of the line segment.</param>
	/// <param name="point">Point being tested.</param>
	public static int PointOnWhichSideOfLineSegment(Vector3 linePoint1, Vector3 linePoint2, Vector3 point)
	{
		Vector3 line = linePoint2 - linePoint1;
		Vector3 linePointToPoint = point - linePoint1;
		float dot = Vector3.Dot(linePointToPoint, line);

		if (dot > 0)
		{
			if (linePointToPoint.magnitude <= line.magnitude)
			{
				return 0;
			}
			else
			{
				return 2;
			}
		}

		return 1;
	}

	/// <summary>
	/// Easing equation function for a cubic (t^3) easing in/out: acceleration until halfway, then deceleration.
	/// </summary>
	/// <param name="t">Current time (in frames or seconds).</param>
	/// <param name="b">Starting value.</param>
	/// <param name="c">Change needed in value.</param>
	/// <param name="d">Expected easing duration (in frames or seconds).</param>
	/// <returns>The correct value.</returns>
	public static float CubicEaseInOut(float t, float b, float c, float d)
	{
		if ((t /= d / 2) < 1) return c / 2 * t * t * t + b;
		return c / 2 * ((t -= 2) * t * t + 2) + b;
	}

	/// <summary>
	/// Moves within the modulus m, more accurate than % operator for negative numbers
	/// e.g. Mod( -2, 10 ) = 8
	/// See http://stackoverflow.com/questions/1082917/mod-of-negative-number-is-melting-my-brain
	/// </summary>
	public static int Mod( int x, int m)
	{
		return (x % m + m) % m;
	}

	/// <summary>
	/// Angle between 2 Vectors (clockwise)
	/// </summary>
	/// <param name="p1">The vector from which the angular difference is measured.</param>
	/// <param name="p2">The vector to which the angular difference is measured.</param>
	/// <param name="o">Optional Vector allows calculate clockwise angle between two points when rotated around this one.</param>
	/// <returns>float (Positive Degree) </returns>
	public static float Angle360(Vector2 p1, Vector2 p2, Vector2 o = new Vector2())
	{
		Vector2 v1, v2;
		if (o == new Vector2())
		{
			v1 = p1.normalized;
			v2 = p2.normalized;
		}
		else
		{
			v1 = (p1 - o).normalized;
			v2 = (p2 - o).normalized;
		}

		float angle = Vector2.Angle(v1, v2);
		float sign = Mathf.Sign(Vector3.Cross(v1, v2).z);
		return (sign < 0) ? (360 - angle) % 360 : angle;
	}
}
