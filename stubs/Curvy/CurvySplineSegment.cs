// Stand-in for FluffyUnderware.Curvy's CurvySplineSegment: a control point (child of its CurvySpline) and the segment starting there, with Bezier handles and metadata.
using System;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public class CurvySplineSegment : MonoBehaviour
    {
        public bool AutoHandles = true;
        public Vector3 HandleIn;
        public Vector3 HandleOut;

        [NonSerialized] internal CurvySpline _spline;
        [NonSerialized] internal int _index;

        public int SegmentIndex => _index;
        public float TF => (float)_index / _spline.Count;

        public T GetMetadata<T>() where T : ICurvyMetadata => GetComponent<T>();
    }
}
