/*
 * Holds per-point track data for a Curvy spline (left and right widths, a racing-line offset and a
 * start-line flag) so the spline can blend it between neighbouring points. Interpolate wraps
 * InterpolateObject, which lerps the numeric fields toward the other point's values.
 */
using FluffyUnderware.Curvy;
using UnityEngine;

public class RacingSplinePointMetadata : MonoBehaviour,
    ICurvyInterpolatableMetadata<RacingSplinePointMetadata.Data>
{
    [SerializeField]
    private Data _data;
    
    public object Value
    {
        get
        {
            return _data;
        }
    }

    public Data DataValue
    {
        get
        {
            return _data;
        }
    }

    public void SetLeftAndRight(float left, float right)
    {
        if ( _data == null )
        {
            // Creates the data block on first use, so widths can be set on a point that has none
            // yet.
            _data = new Data();
        }
        _data._leftWidth = left;
        _data._rightWidth = right;
    }

    public float RacingLineOffset
    {
        get { return _data._racingLine; }
        set { _data._racingLine = value; }
    }

    public object InterpolateObject(ICurvyMetadata metadata, float f)
    {
        // When the other metadata is not of this type, this point's own data is returned
        // unblended.
        RacingSplinePointMetadata m = metadata as RacingSplinePointMetadata;
        if ( m == null )
        {
            return Value;
        }
        // Widths and racing line are lerped by f, so left widths 2 and 6 at f = 0.25 give 3. The
        // start-line flag is copied from this point, not blended.
        return new Data
        {
            _leftWidth = Mathf.Lerp(_data._leftWidth, m._data._leftWidth, f),
            _rightWidth = Mathf.Lerp(_data._rightWidth, m._data._rightWidth, f),
            _isStartLine = _data._isStartLine,
            _racingLine = Mathf.Lerp(_data._racingLine, m._data._racingLine, f)
        };
    }
    public Data Interpolate(ICurvyMetadata b, float f)
    {
        return (Data)InterpolateObject(b, f);
    }

    private void OnDrawGizmosSelected()
    {
        TrackSpline spline = GetComponentInParent<TrackSpline>();
        if ( spline != null )
        {
            spline.OnDrawGizmosSelected();
        }
    }

    [System.Serializable]
    public class Data
    {
        [SerializeField]
        public float _leftWidth;

        [SerializeField]
        public float _rightWidth;

        [SerializeField]
        public float _racingLine;

        [SerializeField]
        public bool _isStartLine;
    }
}
