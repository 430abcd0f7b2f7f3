using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using UnityEngine;

public static class SplineUtils
{
	public static Vector3 GetRightWorldSpace(this CurvySpline spline, float normalizedT)
	{
		var tangent = spline.transform.TransformDirection(spline.GetTangentFast(normalizedT).normalized);
		return Vector3.Cross(tangent, Vector3.down);
	}

	public static Vector3 GetRightWorldSpace(this CurvySpline spline, float normalizedT, Vector3 position)
	{
		var tangent = spline.transform.TransformDirection(spline.GetTangentFast(normalizedT).normalized);
		return Vector3.Cross(tangent, Vector3.down);
	}

	/// <summary>
	/// Checks whether t lies within min and max, with wraparound (e.g. t could be 0.9, min 0.8, max 0.2)
	/// </summary>
	public static bool Contains(float t, float min, float max)
	{
		// Inclusive at both ends; equal min and max count as an empty range, not the whole loop.
		if(max > min)
		{
			return t >= min && t <= max;
		}
		else if(min > max)
		{
			return t >= min || t <= max;
		}
		else
		{
			return false;
		}
	}

    /// <summary>
    /// Exclusive at both ends; bounds within 0.0001 of each other count as an empty range.
    /// </summary>
    public static bool IsTfWithinLimits(float tf, float startT, float endT)
    {
        if(endT > startT)
        {
            return tf > startT && tf < endT;
        }
        else if(Mathf.Abs(endT - startT) < .0001f)
        {
            return false;
        }
        else
        {
            return tf > startT || tf < endT;
        }
    }

	/// <summary>
	/// Determines whether the start and end of the the 1st spline part (min1 to max1)
	/// overlaps the 2nd spline part (min2 to max2).
	/// </summary>
	/// <returns><c>true</c> if they overlap the 2nd spline part; otherwise, <c>false</c>.</returns>
	static public bool Overlaps(float min1, float max1, float min2, float max2)
	{
		// A wrapped range is shifted to end above 1, e.g. 0.8 to 0.2 becomes 0.8 to 1.2.
		if(max1 < min1)
		{
			max1++;
		}

		if(max2 < min2)
		{
			max2++;
		}

		return Contains(min1, min2, max2) ||
		Contains(max1, min2, max2) ||
		Contains(min2, min1, max1) ||
		Contains(max2, min1, max1);
	}

	/// <summary>
	/// Signed shortest step from tf1 to tf2 on a loop of length 1, within -0.5 to 0.5; e.g. 0.9 to
	/// 0.1 gives 0.2, and 0.1 to 0.9 gives -0.2.
	/// </summary>
	public static float ShortestDistanceBetween(float tf1, float tf2)
	{
		var dist = tf2 - tf1;

		if (dist <= 0.5f && dist >= -0.5f)
		{
			return dist;
		}
		else if (dist > 0.5f)
		{
			return dist - 1f;
		}
		else if (dist < -0.5f)
		{
			return dist + 1f;
		}

		// Reached only when the difference is NaN, since every comparison above then fails.
		throw new System.InvalidOperationException();
	}
}
