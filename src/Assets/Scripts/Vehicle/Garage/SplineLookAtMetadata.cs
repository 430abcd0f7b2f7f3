/*
 * Curvy spline metadata that gives each control point a look-at position and blends toward the
 * neighbouring point's position with an eased fraction.
 */
using FluffyUnderware.Curvy;
using UnityEngine;

public class SplineLookAtMetadata : MonoBehaviour, ICurvyInterpolatableMetadata<Vector3>
{
    [SerializeField] private Transform _lookAt = null;

    public object Value
    {
    	get { return _lookAt.transform.position; }
    }


    public object InterpolateObject(ICurvyMetadata metadata, float f) {
        SplineLookAtMetadata otherMetadata = metadata as SplineLookAtMetadata;
        // If the other metadata is missing or of another type, this point's own position is
        // returned with no blending.
        if (otherMetadata == null)
        {
            return this.Value;
        }
        // Vector3.Lerp clamps the eased fraction to the range 0 to 1.
        return Vector3.Lerp( _lookAt.transform.position, otherMetadata._lookAt.position, MathUtils.CubicEaseInOut(f,0f,1f,1f));
    }
	public Vector3 Interpolate(ICurvyMetadata b, float f)
	{
		return (Vector3)InterpolateObject(b,f);
	}
}
